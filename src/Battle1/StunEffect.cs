/*
 * Stun control effect that starts with its ability's duration. When it is deleted from a living
 * stack, it adds an entry to the control-immunity wait list and tells the player's root/stun/shock
 * manager to drop the ability.
 */
using BattleLogic1;
using RPG;
using Units;

namespace Battle1
{
    public class StunEffect : BaseEffect
    {
        public StunEffect(ControlStun ability, UnitStackBase stack, UnitStackBase attacker, bool isFriendSpell)
            : base(ability, stack.bl, stack, attacker, EffectType.Stun, isFriendSpell)
        {
            remain = ability.duration;
        }

        public override void del()
        {
            base.del();
            if (!stack.isDead) {
                stack.controlImmune.addToWaitList(8u);
                stack.unitModel.player.rootStunShockManager.removePermanentAffected(ability.id);
            }
        }
    }
}
