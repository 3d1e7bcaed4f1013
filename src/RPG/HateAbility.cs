/*
 * A hate ability that holds one signed integer delta. getContextParam exposes it under
 * "hate_delta" once the base class has declined the name, and copying passes it to another
 * HateAbility.
 */
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class HateAbility : AbilityBase
    {
        private const string FN_HATE_DELTA = "hate_delta";

        private static readonly Logger _log = Logger.get(typeof(HateAbility));
        /// <summary>
        /// The private setter means delta is set only inside this class, and the copy method is the
        /// only place that does so.
        /// </summary>
        public int delta { get; private set; }
        

        public HateAbility()
            : base()
        {
            classAbility = ClassAbility.Hate;
        }

#region AbilityBase

        public override bool getContextParam(string fieldName, ref object result)
        {
            if (base.getContextParam(fieldName, ref result))
            {
                return true;
            }
            if (string.IsNullOrEmpty(fieldName))
            {
                return false;
            }
            switch (fieldName)
            {
                case FN_HATE_DELTA:
                    // The delta is returned as is, keeping its sign.
                    result = delta;
                    break;
                default:
                    return false;
            }
            return true;
        }
#endregion

#region HateAbility
        private static Logger _logger
        {
            get { return _log; }
        }

        public override bool loadAbilityData(CStorageFolder entry)
        {
            return false;
        }
#endregion

#region AbilityBase
        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            // The cast throws if the target is not a HateAbility.
            HateAbility hAb = (HateAbility)ab;

            hAb.delta = delta;
        }
#endregion
    }
}
