/*
 * Holds one shop entry read from a storage folder: an item name, a count, an infinite flag, an add
 * count and an add time. Serialize writes the same keys back in the order Deserialize reads them.
 */
namespace Logic
{
    using Storage;

    public class ShopInfo : IDeserialisable
    {
        private const string SI_ITEM     = "item";
        private const string SI_COUNT    = "count";
        private const string SI_INFINITE = "infinite";
        private const string SI_AD_COUNT = "addCount";
        private const string SI_ADD_TIME = "addTime";
        private const string SI_MIN_LEVEL = "minLevel";

        public string item { get; private set; }
        public int count { get; private set; }
        public int addCount { get; private set; }
        public int addTime { get; private set; }
        public bool isInfinite { get; private set; }
        public int minLevel { get; private set; }

        public ShopInfo() {}

        public ShopInfo(CStorageFolder from)
        {
            Deserialize(from);
        }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            item = from.GetItemAsString (SI_ITEM);
            count = from.GetItemAsInt (SI_COUNT);
            // Any non-zero stored value means infinite; Serialize writes it back as 1 or 0, so a
            // stored 5 comes back as 1 after a round trip.
            isInfinite = from.GetItemAsInt (SI_INFINITE) != 0;
            addCount = from.GetItemAsInt(SI_AD_COUNT);
            addTime  = from.GetItemAsInt(SI_ADD_TIME);
        }

        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem (new CStorageString (SI_ITEM, item));
            to.AddItem (new CStorageInt (SI_COUNT, count));
            to.AddItem (new CStorageInt (SI_INFINITE, isInfinite ? 1 : 0));
            to.AddItem (new CStorageInt (SI_AD_COUNT, addCount));
            to.AddItem (new CStorageInt (SI_ADD_TIME, addTime));
        }
    }
    
}
