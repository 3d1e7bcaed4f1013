// The battle area's part of the hero's data: the scrolls on the hot spells panel (hero.xml, folder hot_spells; the
// client sets them with RAILocation.setScrollOnHotSpellsPanel), the end of each node army's cooldown after the hero
// beat it, the hero's rated wins and losses, and, from battle.xml beside hero.xml, the PvP rating tables and the rivals
// the asynchronous battles pair the hero with (copies of other players: name, level, rating, army).
using System;
using System.Collections.Generic;
using SharedTypes;
using Storage;

namespace GameServer
{
    public partial class Hero
    {
        public class Rival
        {
            public int clientId;
            public string name;
            public uint level;
            public long money;
            public double elo;
            public readonly List<Stack> army = new List<Stack>();
        }

        /// <summary>The scroll item on each slot of the hot spells panel (uint.MaxValue: an empty slot).</summary>
        public readonly List<uint> hotSpells = new List<uint>();
        /// <summary>A node army's session id to the end of its cooldown.</summary>
        public readonly Dictionary<uint, DateTime> armyCooldowns = new Dictionary<uint, DateTime>();
        public readonly List<Rival> rivals = new List<Rival>();
        /// <summary>The hero's victories toward each node's medal of valor (global node id), and the nodes whose medal he holds.</summary>
        public readonly Dictionary<uint, uint> valorWins = new Dictionary<uint, uint>();
        public readonly List<uint> valorMedals = new List<uint>();
        public readonly RatingsManagerData ratings = new RatingsManagerData { legionRatingNeed = new List<double>(), titleWinCounts = new List<uint>() };
        /// <summary>Each legion's K: the most a rated battle moves the rating of a hero of the legion.</summary>
        public readonly List<double> legionK = new List<double>();
        /// <summary>The hero's rated battles won and lost.</summary>
        public uint ratedWins, ratedLosses;

        partial void readBattle(CStorageFolder root)
        {
            foreach (CStorageFolder f in folders(root, "hot_spells"))
                hotSpells.Add(f.GetItemAsUInt("item"));
            CStorageFolder battle = new CStorageFolder();
            if (!CStorageSerializer.loadFromFile(dataFile("battle.xml"), battle))
                return;
            foreach (CStorageFolder f in folders(battle, "legions"))
            {
                ratings.legionRatingNeed.Add(f.GetItemAsDouble("rating"));
                legionK.Add(f.GetItemAsDouble("k"));
            }
            foreach (CStorageFolder f in folders(battle, "titles"))
                ratings.titleWinCounts.Add(f.GetItemAsUInt("wins"));
            foreach (CStorageFolder f in folders(battle, "rivals"))
            {
                Rival rival = new Rival { clientId = f.GetItemAsInt("client_id"), name = f.GetItemAsString("name"), level = f.GetItemAsUInt("level"), money = f.GetItemAsInt64("money"), elo = f.GetItemAsDouble("elo") };
                _readStacks(f, "army", rival.army);
                rivals.Add(rival);
            }
        }
    }
}
