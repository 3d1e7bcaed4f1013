using RPG;

namespace Battle1
{
    /// <summary>
    /// Представляет наложенную пассивную постоянную абилку.
    /// </summary>
    public class PermanentPassiveEffect : PassiveEffectBase
    {
        /// <summary>
        /// Ability cast to its passive permanent type.
        /// </summary>
        public PassivePermanentAbility ability {
            get { return (PassivePermanentAbility) _abil; }
        }
    }
}
