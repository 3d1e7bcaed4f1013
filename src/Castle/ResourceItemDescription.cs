/*
 * Links a resource type id to an item id, stored as an int and a uint item. getUid returns the
 * resource type id. StructureDescription.checkData rejects an itemID of 0 and expects the resource
 * item keys to run 0, 1, 2 and so on.
 */
using Storage;
using Common.Logger;

namespace Castle
{
    public class ResourceItemDescription : IDeserialisable, IUid
    {
        public ResourceItemDescription()
        {
        }
        private static readonly Logger _log = Logger.get(typeof(ResourceItemDescription));
        public int resourceTypeId { get; private set; }
        public uint itemID { get; private set; }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            resourceTypeId = from.GetItemAsInt(RID_RESOURCE_TYPE_ID);
            itemID = from.GetItemAsUInt(RID_ITEM_ID);
        }
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(RID_RESOURCE_TYPE_ID, resourceTypeId));
            to.AddItem(new CStorageUInt(RID_ITEM_ID, itemID));
        }

        public uint getUid()
        {
            return (uint)resourceTypeId;
        }

        const string RID_RESOURCE_TYPE_ID = "resourceTypeId";
        const string RID_ITEM_ID = "itemID";
    }
}
