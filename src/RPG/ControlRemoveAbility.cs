/*
 * Ability with no fields of its own. Lookups resolve only through the base class, loading reads
 * nothing and reports false, and copying adds nothing.
 */
namespace RPG
{
    public class ControlRemoveAbility : AbilityBase
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ControlRemoveAbility));

        private static Common.Logger.Logger _logger
        {
            get { return _log; }
        }

        public ControlRemoveAbility()
            : base()
        {}

        // Methods
        public override bool getContextParam(string fieldName, ref object result)
        {
            if (base.getContextParam(fieldName, ref result) == true)
                return true;
            
            if (string.IsNullOrEmpty(fieldName) == true)
                return false;
            
            // Every name the base does not handle reaches the default branch and returns false.
            switch (fieldName)
            {
                default:
                    return false;
            }
        }

        // Methods
        public override bool loadAbilityData(Storage.CStorageFolder entry)
        {
            return false;
        }

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
        }
    }
}
