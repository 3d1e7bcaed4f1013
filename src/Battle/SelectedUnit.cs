/*
 * Tracks which unit stack is selected on the arena and shows the selection to the player through a
 * cell marker under the unit, an outline, the hot spell panel and the ability set. select rebuilds
 * this state for a new stack and unselect clears it. init creates the marker and must run before
 * either of them, since both use it.
 */
using Battle1;
using UnityEngine;

namespace Battle
{
    public class SelectedUnit
    {
        /// <summary>
        /// True only while the selected stack was chosen on the player's own step.
        /// </summary>
        public bool canInteraction;

        private UnitStack _stack = null;
        public UnitStack stack
        {
            get
            {
                return _stack;
            }
        }

        private Arena _arena = null;

        private CellSelect _cellGo = null;
        public CellSelect cellGo
        {
            get
            {
                return _cellGo;
            }
        }

        /// <summary>
        /// Movement range for the selected stack. It is zero when the stack may not move or it is
        /// not the player's step.
        /// </summary>
        private uint _maxDist = 0;
        private Cell _cell = null;
        public Cell cell
        {
            get
            {
                return _cell;
            }
        }
        public uint maxDist
        {
            get
            {
                return _maxDist;
            }
        }

        public SelectedUnit(Arena arena)
        {
            _arena = arena;
        }

        public void init()
        {
            _createCellSelect();
        }

        /// <summary>
        /// The previous stack's outline is cleared before the new stack is stored, so the old stack
        /// does not keep the selection outline. If the stack has no unit model, everything is reset
        /// through unselect.
        /// </summary>
        public void select(Units.UnitStackBase us, bool myStep, bool notMove)
        {
            if (notMove)
            {
                _maxDist = 0;
            }
            else
            {
                _maxDist = (uint)us.unitBase.distance;
            }

            _arena.hotSpellPanelHelper.disablePanel();
            if (myStep && _arena.currPlayer.player.hotSpells.canUseSpells())
            {
                _arena.hotSpellPanelHelper.enablePanel(us.armyOwner.hotSpells);
            }

            _arena.arenaHelper.disableCells();

            var unit = us.unitModel;
            if (null == unit)
            {
                unselect();
            }
            else
            {
                if (_stack != null)
                {
                    _stack.unitOutlineHelper.setOutlineType(OutLineStackType.None);
                }

                _cell = unit.cell;
                cellGo.show(_cell, myStep);
                _stack = unit;

                canInteraction = myStep;

                if (myStep)
                {
                    RPG.AbilityBase abTemp = null;

                    // The ability that was active before the last move is restored only for the
                    // same stack id.
                    if (_arena.arenaHelper.lastActiveAbilityBeforeMove.ability != null &&
                        unit.id == _arena.arenaHelper.lastActiveAbilityBeforeMove.stackId)
                    {
                        abTemp = _arena.arenaHelper.lastActiveAbilityBeforeMove.ability;
                    }
                    _arena.abilityProcessor.setAbilities(us, abTemp);

                    _stack.unitOutlineHelper.setOutlineType(OutLineStackType.Self);
                }
                else
                {
                    _arena.abilityProcessor.resetAbilities();

                    _maxDist = 0;
                    _arena.cursor.setCursor("busy");

                    // Enemy stacks get an outline only in rated or friend PvP.
                    if (_arena.bl.isRatedPvp || _arena.bl.isFriendPvp)
                    {
                        _stack.unitOutlineHelper.setOutlineType(OutLineStackType.Enemy);
                    }
                }
            }
        }

        /// <summary>
        /// Also works with nothing selected; only the outline reset depends on a stored stack. It
        /// leaves the cursor busy and the range at zero.
        /// </summary>
        public void unselect()
        {
            if (_stack != null)
            {
                _stack.unitOutlineHelper.setOutlineType(OutLineStackType.None);
            }

            _arena.resetForMouseLeave();

            cellGo.hide();
            _stack = null;
            _cell = null;

            _arena.abilityProcessor.resetAbilities();

            _maxDist = 0;
            _arena.cursor.setCursor("busy");
        }

        private void _createCellSelect()
        {
            GameObject obj = GameObject.Instantiate(_arena.cellSelectPrefab, Vector3.zero, _arena.transform.rotation) as GameObject;
            _cellGo = obj.GetComponent<CellSelect>();
        }

        private void OnDestroy()
        {
            _stack = null;
            _cell = null;
            _arena = null;
            _cellGo = null;
        }
    }
}
