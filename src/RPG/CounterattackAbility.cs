/*
 * Counterattack ability loaded from a 'counterattack' folder: an activation chance clamped to 0
 * through 100, plus a once-per-round flag. Loading also marks the ability inactive, so
 * AbilityProcessor._initData skips it and getState reports MAX_VAL for it.
 */
namespace RPG
{
    public class CounterattackAbility : AbilityBase
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CounterattackAbility));
        
        // const values
        private const string FN_COUNTERATTACK_CHANCE = "counterattack_chance";

        // Properties
        public int chanceActivate { get; private set; }
        public bool oncePerRound { get; private set; }

        // Constructors
        public CounterattackAbility()
            : base()
        {
            // Set type of object in base class.
            classAbility = ClassAbility.CounterAttack;
        }

        // Methods
        public override bool getContextParam(string fieldName, ref object result)
        {
            // Base names are matched first; counterattack_chance is the only name added here.
            if (base.getContextParam(fieldName, ref result) == true)
                return true;
            
            if (string.IsNullOrEmpty(fieldName) == true)
                return false;
            
            switch (fieldName)
            {
                case FN_COUNTERATTACK_CHANCE:
                    result = chanceActivate;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool loadAbilityData(Storage.CStorageFolder entry)
        {
            Storage.CStorageItem item = entry.GetItem("counterattack");

            if (item == null)
            {
                _log.Error("Can't get item '{0}' from ability id={1}", "counterattack", this.id);
                return false;
            }
            
            Storage.CStorageFolder subItem = (Storage.CStorageFolder)item;
            chanceActivate = subItem.GetItemAsInt(STR_COUNTERATTACK_CHANCE, 0);
            // Read without a default argument, unlike the chance.
            oncePerRound = subItem.GetItemAsBool(STR_COUNTERATTACK_FREQUENCY);
            
            // Clamped with a logged warning: -10 becomes 0 and 150 becomes 100.
            if (chanceActivate < 0)
            {
                _showIncorrectVal(chanceActivate, STR_COUNTERATTACK_CHANCE);
                chanceActivate = 0;
            }
            if (chanceActivate > 100)
            {
                _showIncorrectVal(chanceActivate, STR_COUNTERATTACK_CHANCE);
                chanceActivate = 100;
            }
            
            // AbilityProcessor skips inactive abilities when it builds the button states.
            isActive = false;
            
            return true;
        }
        
        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            // Copies the chance and the frequency flag; the cast requires an CounterattackAbility
            // target.
            CounterattackAbility ca = (CounterattackAbility) ab;

            ca.chanceActivate = this.chanceActivate;
            ca.oncePerRound = this.oncePerRound;
        }
    }
}
