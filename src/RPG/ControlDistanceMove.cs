/*
 * A control ability that adds one integer distance delta to what the base control ability loads.
 * Loading runs the base loader first and then reads the delta from the control folder; it fails if
 * the base load fails or that folder is missing. getContextParam exposes the delta under its own
 * field name as an absolute value, and copying carries it over after the base copy.
 */
using System;
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class ControlDistanceMove : ControlAbility
    {
        private const string FN_CONTROLDISTANCE_DELTA = "controldist_delta";

        private static readonly Logger _log = Logger.get(typeof(ControlDistanceMove));
        public int    deltaDistMove;

        public ControlDistanceMove()
            : base()
        {
            type = ControlType.DistanceStackMove;
        }
#region AbilityBase
        public override bool getContextParam(string fieldName, ref object result)
        {
            // The base class is asked first, so a name it already answers never reaches the switch
            // below.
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
                case FN_CONTROLDISTANCE_DELTA:
                    // Only the magnitude is returned, so stored values of -3 and 3 both read as 3.
                    // The sign survives only in deltaDistMove itself.
                    result = Math.Abs(deltaDistMove);
                    break;
                default: return false;
            }
            return true;
        }
#endregion

#region AbilityBase

        public override bool loadAbilityData(CStorageFolder entry)
        {
            if (!base.loadAbilityData(entry))
            {
                return false;
            }
            CStorageFolder controlFolder = entry.GetFolder(STR_CONTROL);
            if (controlFolder != null)
            {
                // A missing delta item loads as 0.
                deltaDistMove = controlFolder.GetItemAsInt(STR_CONTROL_DELTA_VALUE, 0);
                return true;
            }
            _log.Error("Can't get folder '{0}' for ControlDistanceMove ability, from ability id={1}", STR_CONTROL, id);
            return false;
        }

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            base._fillParamsForCopy(ab);
            // The cast throws if the target is not a ControlDistanceMove, so copies must be made
            // onto the same type.
            ControlDistanceMove cDMAb = (ControlDistanceMove)ab;

            cDMAb.deltaDistMove   = deltaDistMove;
        }
#endregion
    }
}
