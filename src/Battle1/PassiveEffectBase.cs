/*
 * Base for passive effects. It keeps the ability and an activation flag that subclasses set and
 * deactivate clears.
 */
using RPG;

namespace Battle1
{
    public class PassiveEffectBase
    {
        public ClassAbility classAbility {
            get { return _abil.classAbility; }
        }

        public bool isActivate {
            get { return _isActivate; }
        }

        protected AbilityBase _abil;
        protected bool _isActivate = false;

        public virtual float getDeltaRgpParam(RpgParams prm)
        {
            return float.Epsilon;
        }

        public void deactivate()
        {
            _isActivate = false;
        }

        /// <summary>
        /// Creates the attack wrapper with its ability already stored; its activation flag starts
        /// false.
        /// </summary>
        public static AttackPassiveEffect createAttack(PassiveAttackAbility abil)
        {
            return new AttackPassiveEffect() { _abil = abil };
        }
    }
}
