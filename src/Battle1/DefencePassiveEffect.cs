/*
 * Passive effect wrapper that exposes its stored ability as a PassiveDefenceAbility.
 */
using RPG;

namespace Battle1
{
    public class DefencePassiveEffect : PassiveEffectBase
    {
        public PassiveDefenceAbility ability {
            get { return (PassiveDefenceAbility) _abil; }
        }
    }
}
