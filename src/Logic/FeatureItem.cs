/*
 * Stores a feature record as a numeric type and an item id, read from and written to a storage
 * folder under "type" and "itemId". Its uid is the type cast to uint, so a negative type such as
 * -1 wraps to 4294967295.
 */
using Storage;

namespace Logic
{
    public class FeatureItem : IDeserialisable, IUid
    {
        public FeatureItem()
        {
        }

        const string FI_TYPE = "type";
        public int      type { get; private set; }
        const string FI_ITEM_ID = "itemId";
        public uint     itemId { get; private set;}

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            type = from.GetItemAsInt(FI_TYPE);
            itemId = from.GetItemAsUInt(FI_ITEM_ID);
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(FI_TYPE, type));
            to.AddItem(new CStorageUInt(FI_ITEM_ID, itemId));
        }

        public uint getUid()
        {
            return (uint)type;
        }
    }
}
