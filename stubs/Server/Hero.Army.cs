// The hero's army, items and spells beyond what Hero.cs reads: the units in reserve and in the graveyard, the worn
// equipment, the creature and spell upgrade levels, the runes in the runebook and on the quick panels (hero.xml's
// units_store, graveyard, equipment, creature_upgrades, spell_upgrades and runes).
using System.Collections.Generic;
using SharedTypes;
using Storage;

namespace GameServer
{
    public partial class Hero
    {
        /// <summary>The units in reserve: in neither the army nor the garrison.</summary>
        public readonly List<Stack> store = new List<Stack>();
        public readonly List<Stack> graveyard = new List<Stack>();
        /// <summary>The item worn in each equipment slot.</summary>
        public readonly Dictionary<uint, uint> equipment = new Dictionary<uint, uint>();
        public readonly Dictionary<uint, uint> creatureUpgrades = new Dictionary<uint, uint>();
        public readonly Dictionary<uint, uint> spellUpgrades = new Dictionary<uint, uint>();
        public readonly RunesData runes = new RunesData();

        partial void readArmy(CStorageFolder root)
        {
            _readStacks(root, "units_store", store);
            _readStacks(root, "graveyard", graveyard);
            foreach (CStorageFolder f in folders(root, "equipment"))
                equipment[f.GetItemAsUInt("slot")] = f.GetItemAsUInt("item");
            foreach (CStorageFolder f in folders(root, "creature_upgrades"))
                creatureUpgrades[f.GetItemAsUInt("creature")] = f.GetItemAsUInt("level");
            foreach (CStorageFolder f in folders(root, "spell_upgrades"))
                spellUpgrades[f.GetItemAsUInt("ability")] = f.GetItemAsUInt("level");
            CStorageFolder runeFolder = root.GetFolder("runes");
            if (runeFolder == null)
                return;
            foreach (CStorageFolder f in folders(runeFolder, "store"))
                runes.store.Add(new RunesData.Item(f.GetItemAsUInt("item"), f.GetItemAsInt("count")));
            _readRunePanel(runeFolder, "attack", runes.activePanels.attackPanel);
            _readRunePanel(runeFolder, "castle", runes.activePanels.castlePanel);
        }

        private static void _readRunePanel(CStorageFolder root, string name, List<RunesData.Item> panel)
        {
            foreach (CStorageFolder f in folders(root, name))
            {
                int slot = f.GetItemAsInt("slot");
                if (slot >= 0 && slot < panel.Count)
                    panel[slot] = new RunesData.Item(f.GetItemAsUInt("item"), f.GetItemAsInt("count"));
            }
        }

        /// <summary>How many of the item the hero has in the bag.</summary>
        public uint countItem(uint itemId)
        {
            Item item = inventory.Find(i => i.item == itemId);
            return item != null ? item.count : 0;
        }

        /// <summary>Adds count (or takes it, when negative) of the item in the bag; false when the bag has too few.</summary>
        public bool addItem(uint itemId, long count)
        {
            Item item = inventory.Find(i => i.item == itemId);
            long have = item != null ? item.count : 0;
            if (have + count < 0)
                return false;
            if (item == null)
                inventory.Add(item = new Item { item = itemId });
            item.count = (uint)(have + count);
            if (item.count == 0)
                inventory.Remove(item);
            return true;
        }
    }
}
