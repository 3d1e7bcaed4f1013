/*
 * A vampiric ability that drains a chosen RPG parameter. It reads single and permanent amounts, a
 * duration, a timer type, the drained parameter, a percentage coefficient and, for health only, a
 * resurrection flag from a "vampiric" subfolder. Loading fails on a missing folder, an
 * unrecognized timer type or parameter, or self-targeting settings. Otherwise checkCorrectValues
 * normalizes the numbers, and which rules apply depends on whether the drained parameter is
 * MaxHealth. getContextParam exposes four numbers by name, and copying passes all seven values to
 * another VampiricAbility.
 */
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class VampiricAbility : AbilityBase
    {
        private const string FN_VAMP_SINGLE     = "vamp_single";
        private const string FN_VAMP_PERMANENT  = "vamp_permanent";
        private const string FN_VAMP_DUTATION   = "vamp_duration";
        private const string FN_VAMP_COEFF      = "vamp_coeff";

        private static readonly Logger _log = Logger.get(typeof(VampiricAbility));
        public int    singleVal     { get; set; }
        public int    permanentVal  { get; set; }
        public uint   duration      { get; private set; }
        /// <summary>
        /// Set from the parsed parameter name, or MaxHealth when the current-health name is given.
        /// </summary>
        public RpgParams vampiredParam { get; private set; }
        /// <summary>
        /// Stored as a fraction after load, for example 0.25 for a stored 25, and never below
        /// float.Epsilon.
        /// </summary>
        public float  vampiricCoeff { get; set; }
        /// <summary>
        /// Read only when the drained parameter is MaxHealth, and false otherwise.
        /// </summary>
        public bool   isResurrection { get; private set; }
        public TimerType timerType  { get; private set; }

        public VampiricAbility()
            : base()
        {
            classAbility = ClassAbility.Vampiric;
            isResurrection = false;
        }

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
                case FN_VAMP_SINGLE:
                    result = singleVal;
                    break;
                case FN_VAMP_PERMANENT:
                    result = permanentVal;
                    break;
                case FN_VAMP_DUTATION:
                    result = duration;
                    break;
                case FN_VAMP_COEFF:
                    result = vampiricCoeff;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool loadAbilityData(CStorageFolder entry)
        {
            /************************** абилка вампиризма *************************/
            CStorageItem baseItemVamp = entry.GetItem("vampiric");
            if (baseItemVamp == null)
            {
                _log.Error("Can't get item '{0}' from ability id={1}", "vampiric", id);
                return false;
            }
            CStorageFolder baseFolderVamp = (CStorageFolder)baseItemVamp;
            // Missing amounts load as 0. For MaxHealth, checkCorrectValues later raises them.
            singleVal      = baseFolderVamp.GetItemAsInt(STR_VAMPIRIC_SINGLE_VALUE, 0);
            permanentVal   = baseFolderVamp.GetItemAsInt(STR_VAMPIRIC_PERMANENT_VALUE, 0);
            // A missing or zero duration is logged and raised to 1.
            duration       = baseFolderVamp.GetItemAsUInt(STR_VAMPIRIC_PERMANENT_DURATION, 0);
            if (duration < 1u)
            {
                _showIncorrectVal(duration, STR_VAMPIRIC_PERMANENT_DURATION);
                duration = 1u;
            }
            timerType      = strToTimerType(baseFolderVamp.GetItemAsString(STR_VAMPIRIC_PERMANENT_TIMER_TYPE, string.Empty) );
            if ( timerType == TimerType.MAX_VAL)
            {
                _log.Error("Can't get item '{0}.{1}' from ability id={2}", "vampiric", STR_VAMPIRIC_PERMANENT_TIMER_TYPE, id);
                return false;
            }
            string vampParamStr = baseFolderVamp.GetItemAsString(STR_VAMPIRIC_VAMPIRED_PARAM, string.Empty);
            // An unrecognized name gives MAX_VAL. The current-health name is then checked
            // separately and mapped to MaxHealth.
            vampiredParam  = AbilityBase.strToRpgParams(vampParamStr, false);
            if (vampiredParam == RpgParams.MAX_VAL)
            {
                if (STR_VAMPIRIC_CURRHEALTH == vampParamStr)
                {
                    vampiredParam = RpgParams.MaxHealth;
                }
                else
                {
                    _log.Error("Can't get item '{0}.{1}' from ability id={2}", "vampiric", STR_VAMPIRIC_VAMPIRED_PARAM, id);
                    return false;
                }
            }
            vampiricCoeff = baseFolderVamp.GetItemAsFloat(STR_VAMPIRIC_COEFF, 0f);
            // Converts the stored percentage to a fraction, so 25 becomes 0.25.
            vampiricCoeff /= 100f; // т.к. хранится в проценте, а это не допустимо
            // The ability must not be able to affect its caster. Both settings are logged, and the
            // load fails after the other fields are already assigned.
            if ( canSelfAffected || availableAffectedTarget == AvailableTarget.SelfOnly )
            {
                _showIncorrectVal(canSelfAffected, STR_CAN_SELF_AFFECTED);
                _showIncorrectVal(availableAffectedTarget, "availableAffectedTarget");
                return false;
            }

            if (vampiredParam == RpgParams.MaxHealth)
            {
                isResurrection = baseFolderVamp.GetItemAsBool(STR_VAMPIRIC_RESURRECTION);
            }

            // Runs only when every check above has passed.
            checkCorrectValues();
            return true;
        }

        /// <summary>
        /// Normalizes values in place. It is internal and can run again after the public setters
        /// change singleVal, permanentVal or vampiricCoeff.
        /// </summary>
        internal void checkCorrectValues()
        {
            if (vampiredParam == RpgParams.MaxHealth)
            {
                if (singleVal < 1)
                {
                    _showIncorrectVal(singleVal, STR_VAMPIRIC_SINGLE_VALUE);
                    singleVal = 1;
                }
                // The permanent amount is raised only when there is more than one tick. Duration 3
                // with permanent 0 gives 1, while duration 1 with permanent 0 stays 0.
                if (duration > 1 && permanentVal < 1)
                {
                    _showIncorrectVal(permanentVal, STR_VAMPIRIC_PERMANENT_VALUE);
                    _showIncorrectVal(duration, STR_VAMPIRIC_PERMANENT_DURATION);
                    permanentVal = 1;
                }
            }
            else
            {
                // For any other parameter, only the single amount applies. The timer type is
                // forced to Standard and the permanent amount is zeroed, so a loaded permanent
                // value of 5 becomes 0.
                timerType = TimerType.Standard;
                permanentVal = 0;
            }

            // A coefficient of zero or below, including a missing one, becomes float.Epsilon.
            if (vampiricCoeff < float.Epsilon)
            {
                vampiricCoeff = float.Epsilon;
            }
        }

#region AbilityBase

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            // The cast throws if the target is not a VampiricAbility.
            VampiricAbility vAb = (VampiricAbility)ab;

            vAb.singleVal      = singleVal;
            vAb.permanentVal   = permanentVal;
            vAb.duration       = duration;
            vAb.vampiredParam  = vampiredParam;
            vAb.vampiricCoeff  = vampiricCoeff;
            vAb.isResurrection = isResurrection;
            vAb.timerType      = timerType;
        }
#endregion
    }
}
