/*
 * Holds a PvE challenge record and its per-wave loot tables, and copies it to and from a
 * Storage.CStorageFolder under fixed item keys. Deserialize and Serialize share the same key
 * constants, so changing one constant changes both the read and the written layout. The wave list
 * goes through Storage.InfoListLoader under its own key.
 */
namespace Logic
{
    using System.Collections.Generic;

    public class PveChallengeInfo : Storage.IDeserialisable
    {
        public PveChallengeInfo()
        {
        }
        /// <summary>
        /// Fills every property directly from the folder.
        /// </summary>
        public PveChallengeInfo(Storage.CStorageFolder from)
        {
            Deserialize(from);
        }

        public uint id { get; private set; }
        public uint armyId { get; set; }
        public string name { get; private set; }
        public uint oldLoot { get; set; }
        public List<PveChallengeWaveLoot> waveslootTables { get; private set; }

        #region Serialization
        /// <summary>
        /// Item keys inside the folder; stored data is found only under these exact strings.
        /// </summary>
        private const string PCI_ID = "uid";
        private const string PCI_ARMY = "army_uid";
        private const string PCI_NAME = "name";
        private const string PCI_OLDLOOT = "old_loot";
        private const string PCI_WAVESLOOT = "wawes_loot";

        public void Deserialize(Storage.CStorageFolder from, params object[] parameters)
        {
            id = from.GetItemAsUInt(PCI_ID);
            armyId = from.GetItemAsUInt(PCI_ARMY);
            name = from.GetItemAsString(PCI_NAME);
            oldLoot = from.GetItemAsUInt(PCI_OLDLOOT);
            // Replaces the wave list with whatever the loader builds from the sub-folder.
            waveslootTables = Storage.InfoListLoader<PveChallengeWaveLoot>.Load(from.GetFolder(PCI_WAVESLOOT));
        }

        public void Serialize(Storage.CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new Storage.CStorageUInt(PCI_ID, id));
            to.AddItem(new Storage.CStorageUInt(PCI_ARMY, armyId));
            to.AddItem(new Storage.CStorageString(PCI_NAME, name));
            to.AddItem(new Storage.CStorageUInt(PCI_OLDLOOT, oldLoot));
            Storage.InfoListLoader<PveChallengeWaveLoot>.Save(waveslootTables, PCI_WAVESLOOT, string.Empty, to);
        }
        #endregion
    }

    /// <summary>
    /// Links one wave to a loot table id; it is read and written with the two keys below, in the
    /// same pattern as PveChallengeInfo.
    /// </summary>
    public class PveChallengeWaveLoot : Storage.IDeserialisable
    {
        public PveChallengeWaveLoot()
        {
        }

        public PveChallengeWaveLoot(Storage.CStorageFolder from)
        {
            Deserialize(from);
        }

        public uint wave { get; private set; }
        public uint loot_table { get; set; }

        #region Serialization
        private const string PCI_WAVE = "wave_id";
        private const string PCI_LOOTTABLE = "loot_table_id";

        public void Deserialize(Storage.CStorageFolder from, params object[] parameters)
        {
            wave = from.GetItemAsUInt(PCI_WAVE);
            loot_table = from.GetItemAsUInt(PCI_LOOTTABLE);
        }

        public void Serialize(Storage.CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new Storage.CStorageUInt(PCI_WAVE, wave));
            to.AddItem(new Storage.CStorageUInt(PCI_LOOTTABLE, loot_table));
        }
        #endregion
    }
}
