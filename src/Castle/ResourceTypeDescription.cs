/*
 * Gives one resource type's production weight within a production type, stored as two int items.
 * getUid returns resourceTypeId. StructureDescription.checkData rejects a negative weight but
 * allows zero, and expects each production type's resource keys to run 0, 1, 2 and so on.
 */
using Storage;
using Common.Logger;

namespace Castle
{
    public class ResourceTypeDescription : IDeserialisable, IUid
    {
        public ResourceTypeDescription()
        {
        }
        private static readonly Logger _log = Logger.get(typeof(ResourceTypeDescription));
        public int resourceTypeId { get; private set; }
        public int productionWeight { get; private set; }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            resourceTypeId = from.GetItemAsInt(RTD_RESOURCE_TYPE_ID);
            productionWeight = from.GetItemAsInt(RTD_PRODUCTION_WEIGHT);
        }
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(RTD_RESOURCE_TYPE_ID, resourceTypeId));
            to.AddItem(new CStorageInt(RTD_PRODUCTION_WEIGHT, productionWeight));
        }

        public uint getUid()
        {
            return (uint)resourceTypeId;
        }

        const string RTD_RESOURCE_TYPE_ID = "resourceTypeId";
        const string RTD_PRODUCTION_WEIGHT = "productionWeight";
    }
}
