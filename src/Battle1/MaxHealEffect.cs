/*
 * Effect of type MaxHeal that passes its ability, battle logic, target, caster and friendliness to
 * BaseEffect and adds no behaviour of its own.
 */
using BattleLogic1;
using Common;
using RPG;
using Units;

namespace Battle1
{
    public class MaxHealEffect : BaseEffect
    {
        public MaxHealEffect(AbilityBase ability, BattleLogic bl, UnitStackBase stack, UnitStackBase attacker, bool isFriendSpell)
            : base(ability, bl, stack, attacker, EffectType.MaxHeal, isFriendSpell)
        {
        }
    }
}
