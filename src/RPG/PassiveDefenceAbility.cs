/*
 * A passive defence ability with no settings of its own. Loading only checks that the defence
 * folder is present, getContextParam only forwards to the base class, and copying adds nothing.
 */
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class PassiveDefenceAbility : AbilityBase
    {
        private static readonly Logger _log = Logger.get(typeof(PassiveDefenceAbility));
        

        public PassiveDefenceAbility()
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
                // Any name the base class does not answer returns false.
                default: return false;
            }
        }
#endregion

#region PassiveDefenceAbility
        public override bool loadAbilityData(CStorageFolder entry)
        {
            // Presence of this folder is the only requirement for a successful load.
            CStorageItem baseItemPD = entry.GetItem(STR_PASSIVE_DEFENCE);
            if (baseItemPD == null)
            {
                _log.Error("Can't get item '{1}' from ability id={0}", id, STR_PASSIVE_DEFENCE);
                return false;
            }

            // The folder exists and there are no settings of its own to read.
            return true;
        }
#endregion

#region AbilityBase
        /// <summary>
        /// No fields of its own, so there is nothing to copy here.
        /// </summary>
        protected override void _fillParamsForCopy(AbilityBase ab)
        {
        }
#endregion
    }
}
