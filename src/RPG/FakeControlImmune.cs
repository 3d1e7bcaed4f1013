/*
 * Ability constructed in code that carries a control type for immunity checks, such as the one in
 * ListAffectedEffects.isImmune.
 */
using Common.Logger;
using Storage;

namespace RPG
{
    public class FakeControlImmune : AbilityBase
    {
        private static readonly Logger _log = Logger.get(typeof (FakeControlImmune));

        public ControlType immuneType { get; private set; }

        /// <summary>
        /// Marks it as a positive, non-active, battle-scope ability of class FakeControlImmune.
        /// </summary>
        public FakeControlImmune(uint id, ControlType immuneType, string iconPath)
        {
            this.id     = id;
            this.immuneType = immuneType;
            classAbility = ClassAbility.FakeControlImmune;
            isActive    = false;
            _abilityScope = AbilityScope.isBattle;
            this.iconPath = iconPath;
            isPositive = true;
        }

        /// <summary>
        /// Always logs and returns false, because this ability has no stored description.
        /// </summary>
        public override bool loadAbilityData(CStorageFolder entry)
        {
            _log.Error("Can't be description for 'FakeControlImmune' ability id={0}", id);
            return false;
        }

        /// <summary>
        /// Copies immuneType into the copy target, which must be a FakeControlImmune.
        /// </summary>
        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            var fci = (ab as FakeControlImmune);
            fci.immuneType = immuneType;
        }

    };
}
