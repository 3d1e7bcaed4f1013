// The castle and shops area's part of the hero's data (hero.xml): his war points (what the castle's works cost) and his
// castle: its name, its level, the time its upgrade ends (unix seconds, 0: none) and its structures (uid, type of
// SharedTypes.CastleStructureType, built, level, locked, the production running in a slot and the times the works end);
// the hours since he looted his last ruby (none: never), whose offer of crystal packs lasts base_coefficients' rubyLifeTime.
using SharedTypes;
using Storage;

namespace GameServer
{
    public partial class Hero
    {
        public long warPoints;
        public readonly CastleData castle = new CastleData();
        /// <summary>When the hero looted his last ruby (UTC; DateTime.MinValue: never).</summary>
        public System.DateTime rubyLootTime = System.DateTime.MinValue;

        partial void readShops(CStorageFolder root)
        {
            warPoints = root.GetItemAsInt64("war_points");
            if (root.GetItem("ruby_looted_hours_ago") != null)
                rubyLootTime = System.DateTime.UtcNow.AddHours(-root.GetItemAsDouble("ruby_looted_hours_ago"));
            CStorageFolder c = root.GetFolder("castle");
            if (c == null)
                return;
            castle.name = c.GetItemAsString("name");
            castle.upgradeLevel = c.GetItemAsInt("level");
            castle.upgradeCompleteTime = c.GetItemAsInt("upgrade_end", 0);
            foreach (CStorageFolder f in folders(c, "structures"))
            {
                CastleStructure s = new CastleStructure((CastleStructureType)f.GetItemAsInt("type"));
                s.uid = f.GetItemAsInt("uid");
                s.isBuild = f.GetItemAsInt("built", 0) != 0;
                s.upgradeLevel = f.GetItemAsInt("level", 0);
                s.isLocked = f.GetItemAsInt("locked", 0) != 0;
                s.productionTypeId = f.GetItemAsInt("production_type", -1);
                s.activeSlotId = f.GetItemAsInt("slot", -1);
                s.isResourcesReady = f.GetItemAsInt("ready", 0) != 0;
                s.upgradeCompleteTime = f.GetItemAsInt("upgrade_end", 0);
                s.unlockCompleteTime = f.GetItemAsInt("unlock_end", 0);
                s.productionCompleteTime = f.GetItemAsInt("production_end", 0);
                castle.structures.Add(s);
            }
        }
    }
}
