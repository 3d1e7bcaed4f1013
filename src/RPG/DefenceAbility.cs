/*
 * Defence ability with four signed deltas read from a 'defence' folder: defence, plus physical,
 * magic and alchemic resistance. Loading also forces the shared targeting fields to zero range,
 * zero cooldown and a Point area, whatever the data holds. getContextParam reports each delta as a
 * magnitude.
 */
using System;

namespace RPG
{
    public class DefenceAbility : AbilityBase
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(DefenceAbility));

        // Const values;
        private const string FN_DEFENCE_DELTA = "defence_delta";
        private const string FN_DEFENCE_RES_P = "defence_resist_physic";
        private const string FN_DEFENCE_RES_M = "defence_resist_magic";
        private const string FN_DEFENCE_RES_A = "defence_resist_alchevic";

        // Properties
        public int defenceDelta { get; private set;}
        public int resistPhysicDelta { get; private set;}
        public int resistMagicDelta { get; private set;}
        public int resistAlchemicDelta { get; private set;}

        // Constructors
        public DefenceAbility()
            : base()
        {
            // Set type of object in base class.
            classAbility = ClassAbility.Defence;
        }
        
        // Methods
        public override bool getContextParam(string fieldName, ref object result)
        {
            // Base names are matched first; the four delta names below are the only ones added.
            if (base.getContextParam(fieldName, ref result) == true)
                return true;
            
            if (string.IsNullOrEmpty(fieldName) == true)
                return false;
            
            switch (fieldName)
            {
                case FN_DEFENCE_DELTA:
                    // Absolute values, so a delta of -3 is reported as 3.
                    result = Math.Abs(defenceDelta);
                    break;
                case FN_DEFENCE_RES_P:
                    result = Math.Abs(resistPhysicDelta);
                    break;
                case FN_DEFENCE_RES_M:
                    result = Math.Abs(resistMagicDelta);
                    break;
                case FN_DEFENCE_RES_A:
                    result = Math.Abs(resistAlchemicDelta);
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool loadAbilityData(Storage.CStorageFolder entry)
        {
            Storage.CStorageItem item = entry.GetItem("defence");

            if (item == null)
            {
                _log.Error("Can't get item '{0}' from ability id={1}", "defence", this.id);
                return false;
            }

            Storage.CStorageFolder subItem = (Storage.CStorageFolder)item;
            // Each missing value defaults to 0.
            defenceDelta = subItem.GetItemAsInt(STR_DEFENCE_VALUE, 0);
            resistPhysicDelta = subItem.GetItemAsInt(STR_DEFENCE_RESIST_PHYSIC, 0);
            resistMagicDelta = subItem.GetItemAsInt(STR_DEFENCE_RESIST_MAGIC, 0);
            resistAlchemicDelta = subItem.GetItemAsInt(STR_DEFENCE_RESIST_ALCHEMIC, 0);
            
            // Set after the deltas and independent of the folder contents; any earlier values in
            // these inherited fields are replaced.
            maxRange = 0;
            minRange = 0;
            cooldown = 0;
            areaType = DistribTargetType.Point;
            
            return true;
        }
        
        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            DefenceAbility da = (DefenceAbility) ab;
            
            // Only the four deltas are copied here; the forced targeting fields are inherited and
            // not declared in this class.
            da.defenceDelta = this.defenceDelta; 
            da.resistAlchemicDelta = this.resistAlchemicDelta; 
            da.resistMagicDelta = this.resistMagicDelta; 
            da.resistPhysicDelta = this.resistPhysicDelta; 
        }
    }
}
