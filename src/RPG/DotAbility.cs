/*
 * A damage-over-time ability whose numbers come from a "dot" subfolder of the ability entry. These
 * are a single hit drawn from a min–max range, stored as a minimum plus a delta, and a permanent
 * value with a duration and a timer type. getContextParam exposes the four numbers by field name
 * once the base class has declined a name, and _fillParamsForCopy copies all five values onto
 * another DotAbility.
 */
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class DotAbility : AbilityBase
    {
        private const string FN_DOT_SINGLE_MIN = "dot_single_min";
        private const string FN_DOT_SINGLE_MAX = "dot_single_max";
        private const string FN_DOT_PERMANENT  = "dot_permanent";
        private const string FN_DOT_DURATION   = "dot_duration";

        private static readonly Logger _log = Logger.get(typeof(DotAbility));
        public float           singleValMin{ get; set; }
        public float           singleValMax{ get; set; }
        public float           permanentVal{ get; set; }
        public uint            duration    { get; private set; }
        /// <summary>
        /// MAX_VAL here means the timer type string was missing or not recognized.
        /// </summary>
        public TimerType       timerType   { get; private set; }

        public DotAbility()
            : base()
        {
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
                case FN_DOT_SINGLE_MIN:
                    result = singleValMin;
                    break;
                case FN_DOT_SINGLE_MAX:
                    result = singleValMax;
                    break;
                case FN_DOT_PERMANENT:
                    result = permanentVal;
                    break;
                case FN_DOT_DURATION:
                    result = duration;
                    break;
                default:
                    return false;
            }
            return true;
        }
#endregion

#region DotAbility

        public override bool loadAbilityData(CStorageFolder entry)
        {
            /************************** абилка дота **************************/
            CStorageItem baseItemDot = entry.GetItem("dot");
            if (baseItemDot == null)
            {
                // The placeholders are swapped in the argument list, so the message prints the
                // item name for {1} and the id for {0}.
                _log.Error("Can't get item '{1}' from ability id={0}", id, "dot");
                return false;
            }
            CStorageFolder baseFolderDot = (CStorageFolder)baseItemDot;

            // A missing minimum loads as NaN and is not checked, so singleValMax is NaN as well.
            singleValMin = baseFolderDot.GetItemAsFloat(STR_DOT_SINGLE_VALUE_MIN, float.NaN);
            float delta = baseFolderDot.GetItemAsFloat(STR_DOT_SINGLE_VALUE_DELTA, float.NaN);
            // A missing, NaN, zero or negative delta becomes float.Epsilon. For example, min 5
            // with delta 2 gives max 7. Min 5 with no delta gives max 5, because the epsilon is
            // lost when added at that magnitude.
            if ( float.IsNaN(delta) || delta < float.Epsilon )
            {
                delta = float.Epsilon;
            }

            singleValMax = singleValMin + delta;
            // A missing permanent value stays NaN, with no check.
            permanentVal = baseFolderDot.GetItemAsFloat(STR_DOT_PERMANENT_VALUE, float.NaN);
            duration     = baseFolderDot.GetItemAsUInt(STR_DOT_PERMANENT_DURATION, 0u);
            // A missing or zero duration is logged and raised to 1.
            if (duration < 1u)
            {
                _showIncorrectVal(duration, STR_DOT_PERMANENT_DURATION);
                duration = 1u;
            }
            timerType    = strToTimerType( baseFolderDot.GetItemAsString(STR_DOT_PERMANENT_TIMER_TYPE) );
            // The load fails here, after the earlier fields are already assigned.
            if (timerType == TimerType.MAX_VAL)
            {
                _log.Error("Can't get item '{1}' from ability id={0}", id, STR_DOT_PERMANENT_TIMER_TYPE);
                return false;
            }
            return true;
        }
#endregion

#region AbilityBase

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            DotAbility dAb = (DotAbility)ab;

            dAb.singleValMin   = singleValMin;
            dAb.singleValMax   = singleValMax;
            dAb.permanentVal   = permanentVal;
            dAb.duration       = duration;
            dAb.timerType      = timerType;
        }
#endregion
    }
}
