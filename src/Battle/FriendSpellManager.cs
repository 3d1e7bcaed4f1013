/*
 * Drives the friend-spell buttons held by a FriendsWidget and links them to the arena's
 * AbilityProcessor. Clicking an Enable button asks the current player's friendSpells whether the
 * spell can be used; if it can, the spell is armed as a friend scroll and the button is marked
 * Active. Clicking an Active button refreshes the buttons and falls back to the selected unit's
 * default ability. setFriendWidget must run before any method that reads _friends; only
 * resetScrollsState checks it for null.
 */
using Gui;
using UnityEngine;

namespace Battle
{
    public class FriendSpellManager
    {
        static readonly Common.Logger.Logger _log = 
            Common.Logger.Logger.get(typeof(FriendSpellManager));
        
        
        public enum ButtonState
        {
            Disable,
            Enable,
            Active
        }
        
        public Arena arena { get; private set; }
        
        private FriendsWidget _friends;

        public FriendSpellManager(Arena arena)
        {
            this.arena = arena;
        }

        public void setFriendWidget(FriendsWidget friends)
        {
            _friends = friends;
        }

        /// <summary>
        /// Hands the turn flag, the player's friend spells and the enemy hero id to the widget,
        /// which refreshes the button states.
        /// </summary>
        public void update(bool isMyTurn, BattleLogic1.ArmyOwnerPlayer player, Protocol.ObjectId enemyHeroId)
        {
            _friends.updateSpellsState(isMyTurn, player.friendSpells, enemyHeroId);
        }

        public void OnMouseClick(Protocol.ObjectId heroId)
        {
            var ourState = _friends.getState(heroId);
            switch (ourState)
            {
                case ButtonState.Active:
                    // Clicking an active button refreshes the buttons, using whether the selected
                    // unit can act as the turn flag.
                    update(arena.selectedUnit.canInteraction, arena.currPlayer.player, arena.currPlayer.opponentObjectId);
                    
                    if (arena.selectedUnit.stack != null && arena.selectedUnit.canInteraction)
                    {
                        // If the unit can act, its default ability is armed instead and the first
                        // slot is selected; otherwise nothing stays armed.
                        if (arena.abilityProcessor.tryActivate(arena.selectedUnit.stack.unitStackBase.unitBase.defaultAbility))
                        {
                            arena.arenaForm.selectFirstAbilityslot();
                        }
                    }
                    else
                    {
                        arena.abilityProcessor.resetActiveAbility();
                    }
                    break;

                case ButtonState.Disable:
                    return;
                    
                case ButtonState.Enable:
                    RPG.AbilityBase spell = null;
                    if (arena.currPlayer.player.friendSpells.isCanUse(heroId.value, out spell))
                    {
                        // activateFriendScroll starts with resetActiveAbility, which reaches
                        // resetScrollsState and update; setting Active afterwards makes it the
                        // last state written for this button.
                        arena.abilityProcessor.activateFriendScroll(spell);
                        setState(ButtonState.Active, heroId);
                    }
                    else
                    {
                        // A spell that cannot be used turns its button off.
                        setState(ButtonState.Disable, heroId);
                        return;
                    }
                    break;
                    
                default:
                    _log.Error("FriendSpellManager.OnMouseClick() : Unknown value='{0}' in enum '{1}'", ourState, ourState.GetType().Name);
                    return;
            }
        }

        public void setState(ButtonState state, Protocol.ObjectId heroId)
        {
            _friends.setState(state, heroId);
        }

        public bool isSelected(Protocol.ObjectId heroId)
        {
            return _friends.getState(heroId) == ButtonState.Active;
        }

        /// <summary>
        /// Called by AbilityProcessor's resets; when no widget has been set, nothing happens.
        /// </summary>
        public void resetScrollsState()
        {
            if (_friends != null)
                update(arena.selectedUnit.canInteraction, arena.currPlayer.player, arena.currPlayer.opponentObjectId);
        }

        /// <summary>
        /// Hero whose button is currently Active, as reported by the widget.
        /// </summary>
        public Protocol.ObjectId getSelectHeroId()
        {
            return _friends.findActiveStateHeroId();
        }
    }
}
