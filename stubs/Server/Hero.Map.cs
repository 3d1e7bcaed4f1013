// The map area's part of the hero's data (hero.xml, folder "map"): the days since his last login (0: he has been in
// today, 1: yesterday...) and the days in a row he has had his daily reward; in memory, the quests he holds and has
// done, the move he is making and the nodes whose locks the client has been told.
using System.Collections.Generic;
using SharedTypes;
using Storage;

namespace GameServer
{
    public partial class Hero
    {
        /// <summary>The day of the last login, in days since the epoch (UTC).</summary>
        public long lastLoginDay;
        public uint dailyRewardLevel;
        public readonly List<ActiveQuestDescription> quests = new List<ActiveQuestDescription>();
        public readonly List<ArchiveQuest> questsDone = new List<ArchiveQuest>();
        /// <summary>The node the hero is walking to (uint.MaxValue: he stands on nodeId).</summary>
        public uint movingTo = uint.MaxValue;
        /// <summary>The global ids of the nodes the client has been told are locked for the hero.</summary>
        public readonly HashSet<uint> lockedNodes = new HashSet<uint>();

        public static long today
        {
            get { return (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalDays; }
        }

        partial void readMap(CStorageFolder root)
        {
            CStorageFolder map = root.GetFolder("map");
            lastLoginDay = today - (map != null ? map.GetItemAsInt("last_login_days_ago", 0) : 0);
            dailyRewardLevel = map != null ? map.GetItemAsUInt("daily_reward_level", 0) : 0;
        }

        /// <summary>How many of the item the hero holds in his inventory.</summary>
        public uint itemCount(uint itemId)
        {
            Item item = inventory.Find(i => i.item == itemId);
            return item != null ? item.count : 0;
        }
    }
}
