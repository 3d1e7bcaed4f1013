/*
 * Holds one activity's settings loaded from a storage folder: begin and end values, each with a
 * companion Min value, a description label, a friends count, an unlock item id and a condition
 * sub-folder kept as it was read. Deserialize and Serialize use the same short keys for the same
 * fields, so values written by Serialize read back unchanged.
 */
namespace Logic
{
    using Storage;
    using UnityEngine;

    public class ActivityInfo : IDeserialisable
    {
        private const string PSER_ACTIVITY_B      = "actb";
        private const string PSER_ACTIVITY_BM     = "actbm";
        private const string PSER_ACTIVITY_E      = "acte";
        private const string PSER_ACTIVITY_EM     = "actem";
        private const string PSER_ACTIVITY_C      = "actc";
        private const string PSER_ACTIVITY_DESC   = "actd";
        private const string PSER_ACTIVITY_FRIENDS_COUNT = "actf";
        private const string PSER_ACTIVITY_UNLOCK_ITEM = "actk";

        public int begin { get; private set; }
        public int beginMin { get; private set; }
        public int end { get; private set; }
        public int endMin { get; private set; }

        public string descLabel { get; private set; }
        /// <summary>
        /// Nothing here reads inside the condition folder; it is only held so Serialize can write
        /// it back, and it may be null, which Serialize checks.
        /// </summary>
        private CStorageFolder _condData { get; set; }
        public uint friendsCount { get; private set; }
        public uint unlockItemId { get; private set; }

        public ActivityInfo() {}

        public ActivityInfo(CStorageFolder from)
        {
            Deserialize(from);
        }

        /// <summary>
        /// Reads each field from its own key in from; the parameters array is not used.
        /// </summary>
        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            begin     = from.GetItemAsInt(PSER_ACTIVITY_B);
            beginMin  = from.GetItemAsInt(PSER_ACTIVITY_BM);
            end       = from.GetItemAsInt(PSER_ACTIVITY_E);
            endMin    = from.GetItemAsInt(PSER_ACTIVITY_EM);
            descLabel = from.GetItemAsString(PSER_ACTIVITY_DESC);
            _condData = from.GetFolder(PSER_ACTIVITY_C);
            friendsCount = from.GetItemAsUInt(PSER_ACTIVITY_FRIENDS_COUNT);
            unlockItemId = from.GetItemAsUInt(PSER_ACTIVITY_UNLOCK_ITEM);
        }

        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(PSER_ACTIVITY_B,  begin));
            to.AddItem(new CStorageInt(PSER_ACTIVITY_BM, beginMin));
            to.AddItem(new CStorageInt(PSER_ACTIVITY_E,  end));
            to.AddItem(new CStorageInt(PSER_ACTIVITY_EM, endMin));
            to.AddItem(new CStorageString(PSER_ACTIVITY_DESC, descLabel));
            // The condition folder is written as a new CStorageFolder built from the stored one,
            // and only when one was loaded, so an activity without conditions writes no condition
            // entry.
            if (_condData != null) to.AddItem(new CStorageFolder(_condData));
            to.AddItem(new CStorageUInt(PSER_ACTIVITY_FRIENDS_COUNT, friendsCount));
            to.AddItem(new CStorageUInt(PSER_ACTIVITY_UNLOCK_ITEM, unlockItemId));
        }
    }
}
