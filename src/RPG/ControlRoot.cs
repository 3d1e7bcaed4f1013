/*
 * A root-type control ability that adds one string, read from the control folder after the base
 * loader succeeds, and copies it onto the target after the base copy. It adds no field names of
 * its own to getContextParam.
 */
using System;
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class ControlRoot : ControlAbility
    {
        private static readonly Logger _log = Logger.get(typeof(ControlRoot));
        /// <summary>
        /// Stays empty when the control folder has no permanent-effect item, because that is the
        /// default passed at load.
        /// </summary>
        public string permanentEffect = String.Empty;

        public ControlRoot()
            : base()
        {
            type = ControlType.Root;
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
            // This switch has only a default, so any name the base class does not answer returns
            // false.
            switch (fieldName)
            {
                default:   return false;
            }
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
                permanentEffect = controlFolder.GetItemAsString(STR_CONTROL_PERMANENT_EFFECT, String.Empty);
                return true;
            }
            _log.Error("Can't get folder '{0}' for ControlRoot ability, from ability id={1}", STR_CONTROL, id);
            return false;
        }

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            base._fillParamsForCopy(ab);
            // The cast throws if the target is not a ControlRoot.
            ControlRoot cRAb = (ControlRoot)ab;

            cRAb.permanentEffect = permanentEffect;
        }

#endregion
    }
}
