/*
 * A heal-over-time ability read from a "hot" subfolder. It holds a one-off value, a permanent
 * value, a duration, a timer type and a resurrection flag. Loading clamps the duration to at least
 * 1 and fails on an unrecognized timer type. getContextParam exposes the single value, the
 * permanent value and the duration by name, but not the timer type or the flag. Copying passes all
 * five values to another HotAbility.
 */
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class HotAbility : AbilityBase
    {
        private const string FN_HOT_SINGLE    = "hot_single";
        private const string FN_HOT_PERMANENT = "hot_permanent";
        private const string FN_HOT_DURATION  = "hot_duration";

        private static readonly Logger _log = Logger.get(typeof(HotAbility));
        public float singleVal;
        public float permanentVal;
        /// <summary>
        /// Always at least 1 after a successful load.
        /// </summary>
        public uint duration { get; private set; }
        /// <summary>
        /// MAX_VAL here means the timer type string was missing or not recognized, and the load
        /// fails in that case.
        /// </summary>
        public TimerType timerType { get; private set; }

        /// <summary>
        /// Not exposed through getContextParam, only copied.
        /// </summary>
        public bool isResurrection { get; private set; }
        public HotAbility()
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
                case FN_HOT_SINGLE:
                    result = singleVal;
                    break;
                case FN_HOT_PERMANENT:
                    result = permanentVal;
                    break;
                case FN_HOT_DURATION:
                    result = duration;
                    break;
                default:
                    return false;
            }
            return true;
        }
#endregion

#region HotAbility
        public override bool loadAbilityData(CStorageFolder entry)
        {
            /************************** абилка хота **************************/
            CStorageItem baseItemHot = entry.GetItem("hot");
            if (baseItemHot == null)
            {
                // The item name fills {1} and the id fills {0}, so the message reads in that order
                // despite the argument order.
                _log.Error("Can't get item '{1}' from ability id={0}", id, "hot");
                return false;
            }
            CStorageFolder baseFolderHot = (CStorageFolder)baseItemHot;

            // Missing values load as NaN and are not checked.
            singleVal    = baseFolderHot.GetItemAsFloat(STR_HOT_SINGLE_VALUE, float.NaN);
            permanentVal = baseFolderHot.GetItemAsFloat(STR_HOT_PERMANENT_VALUE, float.NaN);
            // A missing duration loads as 0, and the check below then raises it to 1.
            duration     = baseFolderHot.GetItemAsUInt(STR_HOT_PERMANENT_DURATION, 0);
            if (duration < 1u)
            {
                _showIncorrectVal(duration, STR_HOT_PERMANENT_DURATION); 
                duration = 1u;
            }
            timerType    = strToTimerType(baseFolderHot.GetItemAsString(STR_HOT_PERMANENT_TIMER_TYPE) );
            // The load fails before the resurrection flag is read, so a failed load leaves
            // isResurrection unchanged.
            if (timerType == TimerType.MAX_VAL)
            {
                _log.Error("Can't get item '{1}' from ability id={0}", id, STR_HOT_PERMANENT_TIMER_TYPE);
                return false;
            }
            isResurrection = baseFolderHot.GetItemAsBool(STR_HOT_RESURRECTION);
            return true;
        }
#endregion

#region AbilityBase
        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            // The cast throws if the target is not a HotAbility.
            HotAbility hAb = (HotAbility)ab;

            hAb.singleVal      = singleVal;
            hAb.permanentVal   = permanentVal;
            hAb.duration       = duration;
            hAb.timerType      = timerType;
            hAb.isResurrection = isResurrection;
        }
#endregion
    }
}
