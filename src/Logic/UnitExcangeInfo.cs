/*
 * Describes one exchange entry read from a storage folder: a source unit id and count, a target
 * unit id and count, and a price. The ids are unsigned while the counts and price are signed, and
 * Serialize writes each with the matching storage type under the key Deserialize reads, so a saved
 * and reloaded entry keeps its values. Both methods are virtual, so a subclass may override them.
 */
using System;

namespace Logic
{
    using Storage;

    public class UnitExcangeInfo : IDeserialisable
    {
        private const string EXCH_FROM_UID   = "id1";
        private const string EXCH_FROM_COUNT = "count1";
        private const string EXCH_TO_UID     = "id2";
        private const string EXCH_TO_COUNT   = "count2";
        private const string EXCH_PRICE      = "price";

        public UInt32 fromUid   { get; private set; }
        public Int32  fromCount { get; private set; }
        public UInt32 toUid     { get; private set; }
        public Int32  toCount   { get; private set; }
        public Int32  price     { get; private set; }

        public UnitExcangeInfo() { }

        public UnitExcangeInfo(CStorageFolder from)
        {
            Deserialize(from);
        }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            fromUid   = from.GetItemAsUInt(EXCH_FROM_UID);
            fromCount = from.GetItemAsInt(EXCH_FROM_COUNT);
            toUid     = from.GetItemAsUInt(EXCH_TO_UID);
            toCount   = from.GetItemAsInt(EXCH_TO_COUNT);
            price     = from.GetItemAsInt(EXCH_PRICE);
        }

        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageUInt(EXCH_FROM_UID, fromUid));
            to.AddItem(new CStorageInt(EXCH_FROM_COUNT, fromCount));
            to.AddItem(new CStorageUInt(EXCH_TO_UID, toUid));
            to.AddItem(new CStorageInt(EXCH_TO_COUNT, toCount));
            to.AddItem(new CStorageInt(EXCH_PRICE, price));
        }
    }
}
