/*
 * Tracks the selected unit's abilities during a battle: each ability's button state, which ability
 * or scroll is armed, and the units it may target. setAbilities rebuilds the state list through
 * _initData, which first wipes everything via resetAbilities. Each activate method then arms one
 * ability, starting with resetActiveAbility so the previous one's button state is recomputed and
 * its targets dropped. Every state check goes through _calcAbilityState, which also redraws the
 * movement cells on the arena and lets the ability's checkTarget choose between Enable and
 * DisableNotTarget.
 */
using System;
using System.Collections.Generic;


namespace Battle
{
    /// <summary>
    /// Cooldown snapshot copied from the protocol data in _initData: remainStep comes from remain
    /// and allCooldownTime from total.
    /// </summary>
    public class CooldownData
    {
        public uint abilityId;
        public int remainStep;
        public int allCooldownTime;
    }

    public class AbilityProcessor
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(AbilityProcessor));

        // Constructors
        public AbilityProcessor(Arena arena)
        {
            _arena = arena;
            // _clear also unarms any ability and clears the spell flag; both lists are already
            // empty at this point.
            _clear();
        }
        
        // Inner classes
        public class CurrData
        {
            public RPG.AbilityBase ability;
            /// <summary>
            /// MAX_VAL marks a state not yet computed; _initData assigns a real state to every
            /// entry it adds.
            /// </summary>
            public AbilityBtnState state = AbilityBtnState.MAX_VAL;
            /// <summary>
            /// Set only when the ability is in cooldown with a non-negative remain; null otherwise.
            /// </summary>
            public CooldownData cooldownData;
        }
        
        // Properties
        public RPG.AbilityBase activeAbility {
            get {
                return _activeAbility;
            }
        }

        /// <summary>
        /// Units the armed ability can reach, held in the list that _calcAbilityState hands to
        /// checkTarget; resetActiveAbility and _clear empty it.
        /// </summary>
        public LinkedList<UnitStack> targets 
        {
            get {
                return _targets;
            }
        }

        /// <summary>
        /// Set when activateScroll or activateFriendScroll arms a scroll; resetActiveAbility clears
        /// both flags.
        /// </summary>
        public bool isActivateSpeel { get; private set; } 
        public bool isActivateFriendSpeel { get; private set; } 

        // Methods
        public void activateFriendScroll(RPG.AbilityBase ability)
        {
            // Drops any previously armed ability and its targets before the new check, so _targets
            // holds only this scroll's result.
            resetActiveAbility();
            
            _arena.arenaForm.updateStateAbilitySlots();
            
            // Passing false disables the movement cells, so no movement path is shown while the
            // scroll is checked; _data states are not changed here.
            if (_calcAbilityState(ability, _targets, false) == AbilityBtnState.Enable)
            {
                _activeAbility = ability;
                _visualHighlightCells(_targets, ability);
                
                isActivateFriendSpeel = true;  
            }
        }
        
        public void activateScroll(RPG.AbilityBase ability)
        {
            resetActiveAbility();
            
            _arena.arenaForm.updateStateAbilitySlots();
            
            // A null scroll leaves everything in the reset state, with no ability armed.
            if (ability != null)
            {
                if (_calcAbilityState(ability, _targets, false) == AbilityBtnState.Enable)
                {
                    _activeAbility = ability;
                    _visualHighlightCells(_targets, ability);
                    
                    isActivateSpeel = true;  
                }
            }
        }
        
        /// <summary>
        /// Arms one of the unit's own abilities. Returns true only when checkTarget accepts it and
        /// it has an entry in _data, whose state then becomes Active.
        /// </summary>
        public bool tryActivate(RPG.AbilityBase ability)
        {
            resetActiveAbility();
            
            if (ability == null)
                return false;
            
            // true keeps the selected unit's movement cells enabled alongside the target check.
            if (_calcAbilityState(ability, _targets, true) == AbilityBtnState.Enable)
            {
                _activeAbility = ability;
                
                foreach (CurrData cdata in _data)
                {
                    if (cdata.ability.id == ability.id)
                    {
                        cdata.state = AbilityBtnState.Active;
                        _visualHighlightCells(_targets, ability);
                        return true;
                    }
                }
                
                // An ability that passes the check but has no _data entry, such as an inactive
                // ability that _initData skipped, is unarmed again.
                _log.Error("Internal error. Unit not have abilities.");
                _activeAbility = null;
            }
            
            return false;
        }
        
        /// <summary>
        /// Returns MAX_VAL for a null ability or one without an entry, such as an inactive ability
        /// that _initData skipped.
        /// </summary>
        public AbilityBtnState getState(RPG.AbilityBase ability)
        {
            if (ability != null)
            {
                foreach (CurrData cdata in _data)
                {
                    if (cdata.ability.id == ability.id)
                        return cdata.state;
                }
            }
            
            return AbilityBtnState.MAX_VAL;
        }
        
        /// <summary>
        /// Linear search by id that returns the first match, or null when there is none.
        /// </summary>
        public CurrData getData(uint abilityId)
        {
            foreach (CurrData cdata in _data)
            {
                if (cdata.ability.id == abilityId)
                    return cdata;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds _data for the given stack, then passes the full ability list, inactive
        /// abilities included, to the form. The ability to pre-activate is dropped unless it is in
        /// that list.
        /// </summary>
        public void setAbilities(Units.UnitStackBase us, RPG.AbilityBase tryActivateAbil)
        {
            _initData(us);

            if (tryActivateAbil != null && us.unitBase.abilities.Contains(tryActivateAbil) == false)
                tryActivateAbil = null;
            
            List<RPG.AbilityBase> abils = us.unitBase.abilities;
            _arena.arenaForm.setAbilities(abils, tryActivateAbil);
        }

        /// <summary>
        /// Clears local state and resets the ability slots, the hot spell panel and the friend
        /// scroll buttons; _initData calls this before rebuilding.
        /// </summary>
        public void resetAbilities()
        {
            _clear();
            _arena.arenaForm.resetAbilitySlots();
            _arena.hotSpellPanelHelper.resetActiveScroll();
            _arena.friendSpellManager.resetScrollsState();
        }

        /// <summary>
        /// Both reset calls below refresh the scroll UI. Then the state of the previously armed
        /// ability is recomputed with no target list and the movement path enabled, so its button
        /// leaves Active.
        /// </summary>
        public void resetActiveAbility()
        {
            isActivateSpeel = false;
            isActivateFriendSpeel = false;

            _arena.hotSpellPanelHelper.resetActiveScroll();
            _arena.friendSpellManager.resetScrollsState();
            
            _targets.Clear();
            
            // When the armed ability has no matching _data entry, only _activeAbility is cleared.
            if(_activeAbility != null)
            {
                foreach (CurrData cdata in _data)
                {
                    if (cdata.ability.id == _activeAbility.id)
                        cdata.state = _calcAbilityState(_activeAbility, null, true);
                }
                
                _activeAbility = null;
            }
        }
        
        /// <summary>
        /// False for a null unit or an empty target list; otherwise a linear Contains.
        /// </summary>
        public bool targetIsPresent(UnitStack u)
        {
            return u != null && _targets != null && _targets.Count != 0 && _targets.Contains(u);
        }

        // private data
        private Arena _arena;
        
        // data
        private List<CurrData> _data = new List<CurrData>();
        private RPG.AbilityBase _activeAbility = null;
        private LinkedList<UnitStack> _targets = new LinkedList<UnitStack>();
        /// <summary>
        /// Captured from the current mover in _initData and passed to every checkTarget call until
        /// the next rebuild.
        /// </summary>
        private bool _casterAlreadyMoved = false;

        // Methods
        private AbilityBtnState _calcAbilityState(RPG.AbilityBase ability, LinkedList<UnitStack> targets, bool enableMovedPath)
        {
            // Only two results are possible: Enable when checkTarget accepts, DisableNotTarget
            // otherwise. The cell toggling below changes the arena on every call.
            AbilityBtnState state = AbilityBtnState.DisableNotTarget;

            if (enableMovedPath)
                _arena.arenaHelper.enableCells(_arena.selectedUnit.stack.cell, _arena.selectedUnit.maxDist);
            else
                _arena.arenaHelper.disableCells();
            
            if (ability.checkTarget(targets, _arena.selectedUnit.stack, _arena, _arena.selectedUnit.maxDist,
                                    _casterAlreadyMoved) == true)
            {
                state = AbilityBtnState.Enable;
            }
            return state;
        }

        private void _clear()
        {
            _data.Clear();
            _targets.Clear();
            _activeAbility = null;
            isActivateSpeel = false;
        }
        
        private void _initData(Units.UnitStackBase us)
        {
            // Only active abilities get an entry. Each state is chosen in this order: a frozen
            // cooldown gives DisableFreez; remain >= 0 gives Cooldown with its numbers (remain 2
            // and total 3 give remainStep 2 and allCooldownTime 3); anything else is computed by
            // _calcAbilityState.
            List<RPG.AbilityBase> abils = us.unitBase.abilities;
            
            // Read before resetAbilities runs; that reset does not touch this flag.
            _casterAlreadyMoved = _arena.bl.roundSystem.currMover.alreadyMoved;
            resetAbilities();
            
            for (int i = 0; i < abils.Count; ++i)
            {
                if (abils[i].isActive == false)
                    continue;

                CurrData cdata = new CurrData();
                cdata.ability = abils[i];
                
                BattleClientProtocol.AbilCooldownData cdDatFromProto = null;
                if (us.unitBase.cooldownsChecker.isInCooldown(cdata.ability.id, out cdDatFromProto))
                {
                    if (cdDatFromProto.freez)
                    {
                        cdata.state = AbilityBtnState.DisableFreez;
                    }
                    else if (cdDatFromProto.remain >= 0)
                    {
                        cdata.state = AbilityBtnState.Cooldown;
                        cdata.cooldownData = new CooldownData();

                        cdata.cooldownData.abilityId = cdDatFromProto.abilId; 
                        cdata.cooldownData.allCooldownTime = cdDatFromProto.total; 
                        cdata.cooldownData.remainStep = cdDatFromProto.remain; 

                        // Cooldown entries skip _calcAbilityState, so the movement cells are
                        // enabled here directly.
                        _arena.arenaHelper.enableCells(_arena.selectedUnit.stack.cell, _arena.selectedUnit.maxDist);
                    }
                    else
                    {
                        cdata.state = _calcAbilityState(cdata.ability, null, true);
                    }
                    _data.Add(cdata);
                }
                else
                {
                    cdata.state = _calcAbilityState(cdata.ability, null, true);
                    _data.Add(cdata);
                }
            }
        }

        /// <summary>
        /// Marks each target's cell as AvailableTarget. The cast-range viewer is shown only for
        /// abilities without movedAttack and with maxRange below 8: maxRange 5 shows a range of 5,
        /// while maxRange 8 hides the viewer.
        /// </summary>
        private void _visualHighlightCells(LinkedList<UnitStack> targets, RPG.AbilityBase ability)
        {
            for (var node = targets.First; node != null; node = node.Next)
            {
                node.Value.cell.highlight = CellHighlightType.AvailableTarget;
            }

            if (ability.movedAttack == false && ability.maxRange < 8)
            {
                _arena.maxCastRangeViewer.show(ability.maxRange);
            }
            else
            {
                _arena.maxCastRangeViewer.hide();
            }
        }
    }
}
