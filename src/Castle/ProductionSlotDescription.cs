/*
 * Describes one production slot: its id plus the time, starting cost and output value of a
 * production run, stored as four int items. Only slotId is read-only. The other three have public
 * setters so that StructureDescription.getProductionData can scale them on copies made by Clone,
 * leaving the shared descriptions untouched. getUid returns slotId.
 */
using Storage;
using Common.Logger;

namespace Castle
{
    public class ProductionSlotDescription : IDeserialisable, IUid
    {
        public ProductionSlotDescription()
        {
        }
        private static readonly Logger _log = Logger.get(typeof(ProductionSlotDescription));
        public int slotId { get; private set; }
        public int productionTime { get; set; }
        public int startProductionCost_WP { get; set; }
        public int productionValue { get; set; }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            slotId = from.GetItemAsInt(PSD_SLOT_ID);
            productionTime = from.GetItemAsInt(PSD_PRODUCTION_TIME);
            startProductionCost_WP = from.GetItemAsInt(PSD_START_PRODUCTION_COST_WP);
            productionValue = from.GetItemAsInt(PSD_PRODUCTION_VALUE);
        }
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(PSD_SLOT_ID, slotId));
            to.AddItem(new CStorageInt(PSD_PRODUCTION_TIME, productionTime));
            to.AddItem(new CStorageInt(PSD_START_PRODUCTION_COST_WP, startProductionCost_WP));
            to.AddItem(new CStorageInt(PSD_PRODUCTION_VALUE, productionValue));
        }

        public uint getUid()
        {
            return (uint)slotId;
        }

        const string PSD_SLOT_ID = "slotId";
        const string PSD_PRODUCTION_TIME = "productionTime";
        const string PSD_START_PRODUCTION_COST_WP = "startProductionCost_WP";
        const string PSD_PRODUCTION_VALUE = "productionValue";

        /// <summary>
        /// MemberwiseClone copies every field, and all instance state here is int, so the copy
        /// shares nothing with the source.
        /// </summary>
        internal ProductionSlotDescription Clone()
        {
            var res = (ProductionSlotDescription)MemberwiseClone();
            return res;
        }
    }
}
