/*
 * Carries four numbers for an army record: an army id, a friends value, stamina and an index, read
 * from and written to a storage folder under fixed keys. The id and friends are unsigned while
 * stamina and index are signed, and Serialize writes each with the matching storage type, so a
 * save-and-load round trip keeps every value.
 */
using System;

namespace Logic
{
    using Storage;

    public class NodeDungeonArmyInfo : IDeserialisable
    {
        private const string NDAI_ID = "id";
        private const string NDAI_FRIENDS = "friends";
        private const string NDAI_STAMINA = "stamina";
        private const string NDAI_INDEX = "index";

        public NodeDungeonArmyInfo()
        {
        }

        public NodeDungeonArmyInfo(CStorageFolder from)
        {
            Deserialize(from);
        }

        public UInt32 armyId { get; private set; }
        public UInt32 friends { get; private set; }
        public Int32 stamina { get; private set; }
        public Int32 index { get; private set; }

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            armyId = from.GetItemAsUInt(NDAI_ID);
            friends = from.GetItemAsUInt(NDAI_FRIENDS);
            stamina = from.GetItemAsInt(NDAI_STAMINA);
            index = from.GetItemAsInt(NDAI_INDEX);
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageUInt(NDAI_ID, armyId));
            to.AddItem(new CStorageUInt(NDAI_FRIENDS, friends));
            to.AddItem(new CStorageInt(NDAI_STAMINA, stamina));
            to.AddItem(new CStorageInt(NDAI_INDEX, index));
        }
    }
}
