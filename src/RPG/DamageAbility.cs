/*
 * Damage ability read from a 'damage' folder. A base value and a delta give the damage range, and
 * spells also get a PvP attenuation coefficient. getContextParam exposes the range and the
 * inherited maxWithoutPenalty under public names, and clones receive every damage field, including
 * the internal _baseDamage pair.
 */
using System;

namespace RPG
{
    public class DamageAbility : AbilityBase
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(DamageAbility));

        // Const values;
        public const string FN_DAMAGE_MIN = "ability_damageMin";
        public const string FN_DAMAGE_MAX = "ability_damageMax";
        public const string FN_MAXWITHOUTPENALTY = "max_withoutPenalty";

        // Fields
        public float damageMin;
        public float damageMax;

        public float attenuateSpellForPvp;

        /// <summary>
        /// These start at float.Epsilon; loading does not set them, and only copying carries them
        /// over.
        /// </summary>
        internal float _baseDamageMin = float.Epsilon;
        internal float _baseDamageMax = float.Epsilon;

        // Constructors
        public DamageAbility()
            : base()
        {
            // Set type of object in base class.
            classAbility = ClassAbility.Damage;
        }
        
        // Methods
        public override bool getContextParam(string fieldName, ref object result)
        {
            if (base.getContextParam(fieldName, ref result) == true)
                return true;
            
            if (string.IsNullOrEmpty(fieldName) == true)
                return false;
            
            switch (fieldName)
            {
                case FN_DAMAGE_MIN:
                    result = damageMin;
                    break;
                case FN_DAMAGE_MAX:
                    result = damageMax;
                    break;
                case FN_MAXWITHOUTPENALTY:
                    result = maxWithoutPenalty;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool loadAbilityData(Storage.CStorageFolder entry)
        {
            Storage.CStorageItem item = entry.GetItem("damage");
            
            if (item == null)
            {
                _log.Error("Can't get item '{0}' from ability id={1}", "damage", this.id);
                return false;
            }

            Storage.CStorageFolder subItem = (Storage.CStorageFolder)item;
            
            // The NaN default makes a missing value fail: a missing, NaN or sub-epsilon minimum is
            // logged and loading stops.
            damageMin = subItem.GetItemAsFloat(STR_DAMAGE_VALUE, float.NaN);
            if (Single.IsNaN(damageMin) == true || damageMin < float.Epsilon)
            {
                _showIncorrectVal(damageMin, STR_DAMAGE_VALUE);
                return false;
            }

            float delta = subItem.GetItemAsFloat(STR_DAMAGE_DELTA, float.NaN);

            // A missing or non-positive delta becomes float.Epsilon, so damageMax stays just above
            // damageMin; a minimum of 10 with a delta of 5 gives a maximum of 15.
            if (Single.IsNaN(delta) == true || delta < float.Epsilon)
                delta = float.Epsilon;

            damageMax = damageMin + delta;

            if (isSpell == true)
            {
                // Accepted only in the range (epsilon, 1]; anything else, including a missing
                // value, falls back to 1. Non-spells always get 1.
                attenuateSpellForPvp = subItem.GetItemAsFloat(STR_DAMAGE_ATTENUATE_SPELL_FOR_PVP_COEFF, float.NaN);
                if (Single.IsNaN(attenuateSpellForPvp) || attenuateSpellForPvp < float.Epsilon || attenuateSpellForPvp > 1.0f)
                    attenuateSpellForPvp = 1.0f;
            }
            else
            {
                attenuateSpellForPvp = 1.0f;
            }

            return true;
        }

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            DamageAbility da = (DamageAbility)ab;
            
            da.damageMin = this.damageMin;
            da.damageMax = this.damageMax;
            da._baseDamageMin = this._baseDamageMin;
            da._baseDamageMax = this._baseDamageMax;
            da.attenuateSpellForPvp = this.attenuateSpellForPvp;
        }
    }
}
