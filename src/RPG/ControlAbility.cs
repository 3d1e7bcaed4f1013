/*
 * Control ability read from the STR_CONTROL folder, holding only a duration that is forced to at
 * least 1. The control type starts as MAX_VAL; in this class only the constructor and the copy set
 * it, and the protected setter lets subclasses change it.
 */
namespace RPG
{
    public class ControlAbility : AbilityBase
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ControlAbility));

        // const values
        private const string FN_CONTROL_DURATION = "control_duration";

        // Fields
        public int duration;

        // Properties
        public ControlType type { get; protected set; }


        // Constructors
        public ControlAbility()
            : base()
        {
            // Set type of object in base class.
            classAbility = ClassAbility.Control;
            // Stays MAX_VAL until a subclass or a copy assigns a type.
            type = ControlType.MAX_VAL;
        }
        
        // Methods
        public override bool getContextParam(string fieldName, ref object result)
        {
            // Base names take priority; control_duration is the only name added here.
            if (base.getContextParam(fieldName, ref result) == true)
                return true;
            
            if (string.IsNullOrEmpty(fieldName) == true)
                return false;
            
            switch (fieldName)
            {
                case FN_CONTROL_DURATION:
                    result = duration;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool loadAbilityData(Storage.CStorageFolder entry)
        {
            // A null folder is the failure case: it is logged, and loading reports false.
            Storage.CStorageFolder folder = entry.GetFolder(STR_CONTROL);
            
            if (folder != null)
            {
                this.duration = folder.GetItemAsInt(STR_CONTROL_SPEEL_DURATION, 0);
                // A missing, zero or negative duration is logged and replaced with 1.
                if (this.duration < 1)
                {
                    _showIncorrectVal(this.duration, STR_CONTROL_SPEEL_DURATION);
                    this.duration = 1;
                }
                return true;
            }
            else
            {
                _log.Error("Can't get folder '{0}' for Control ability, from ability id={1}", STR_CONTROL, this.id);
                return false;
            }
        }

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            ControlAbility ca = (ControlAbility) ab;

            // Copies both the type and the duration into the clone.
            ca.type = this.type;
            ca.duration = this.duration;
        }
    }
}
