/*
 * Absorb ability that exposes its duration and shield value to named lookups through
 * getContextParam, and copies its three properties into clones.
 */
namespace RPG
{
    public class AbsorbAbility : AbilityBase
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(AbsorbAbility));
        
        // Const values;
        private const string FN_ABSORB_DURATION = "absorb_duration";
        private const string FN_ABSORB_SHIELD = "absorb_shield";

        // properties
        private static Common.Logger.Logger _logger
        {
            get { return _log; }
        }

        public uint duration { get; private set; }
        public bool universal { get; private set; }
        public uint shieldValue { get; private set; }

        // Constructors
        public AbsorbAbility()
            : base()
        {
            // Set type of object in base class.
            classAbility = ClassAbility.Absorb;
        }
        
        // Methods
        public override bool getContextParam(string fieldName, ref object result)
        {
            // Base names are matched first; only names the base does not recognize fall through to
            // the absorb fields.
            if (base.getContextParam(fieldName, ref result) == true)
                return true;
            
            if (string.IsNullOrEmpty(fieldName) == true)
                return false;
            
            switch (fieldName)
            {
                case FN_ABSORB_DURATION:
                    result = duration;
                    break;
                case FN_ABSORB_SHIELD:
                    result = shieldValue;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool loadAbilityData(Storage.CStorageFolder entry)
        {
            // No entry data is read: loading always reports false, and the properties keep their
            // defaults (0 and false) unless a copy sets them.
            return false;
        }

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            // The cast requires the clone target to be an AbsorbAbility; any other type throws
            // InvalidCastException.
            AbsorbAbility ba = (AbsorbAbility)ab;
            
            ba.duration = duration;
            ba.universal = universal;
            ba.shieldValue = shieldValue; 
        }

    }
}
