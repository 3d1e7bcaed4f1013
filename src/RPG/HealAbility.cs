/*
 * A healing ability that reads a heal amount and a resurrection flag from a "heal" subfolder of
 * the ability entry. getContextParam exposes only the heal amount, under "heal_heal", once the
 * base class has declined the name. Copying passes both values to another HealAbility.
 */
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class HealAbility : AbilityBase
    {
        private const string FN_HEAL = "heal_heal";

        private static readonly Logger _log = Logger.get(typeof(HealAbility));
        /// <summary>
        /// healVal is NaN when the heal folder has no single-value item.
        /// </summary>
        public float healVal;
        public bool isResurrection { get; private set; }

        public HealAbility()
            : base()
        {
            classAbility = ClassAbility.Healing;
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
                case FN_HEAL:
                    result = healVal;
                    break;
                default:
                    return false;
            }
            return true;
        }
#endregion

#region HealAbility
        public override bool loadAbilityData(CStorageFolder entry)
        {
            /************************** абилка исцелени€ **************************/
            CStorageItem baseItemHeal = entry.GetItem("heal");
            if (baseItemHeal == null)
            {
                // Without the "heal" folder the load fails before either field is touched.
                _log.Error("Can't get item 'heal' from ability id={0}", id);
                return false;
            }
            CStorageFolder baseFolderHeal = (CStorageFolder)baseItemHeal;

            // A missing amount loads as NaN and is not checked here.
            healVal      = baseFolderHeal.GetItemAsFloat(STR_HEAL_SINGLE_VALUE, float.NaN);
            isResurrection = baseFolderHeal.GetItemAsBool(STR_HEAL_RESURRECTION);
            return true;
        }
#endregion

#region AbilityBase
        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            // The cast throws if the target is not a HealAbility.
            HealAbility hAb = (HealAbility)ab;

            hAb.healVal        = healVal;
            hAb.isResurrection = isResurrection;
        }
#endregion
    }
}
