/*
 * Describes one castle upgrade level with its time and cost, stored as three int items keyed by
 * the property names. getUid exposes the level itself as the id, so level 3 gives uid 3, while a
 * negative level wraps when cast to uint.
 */
using Storage;
using Common.Logger;

namespace Castle
{
    public class CastleUpgradeDescription : IDeserialisable, IUid
    {
        public CastleUpgradeDescription()
        {
        }
        private static readonly Logger _log = Logger.get(typeof(CastleUpgradeDescription));

        public int upgradeLevel { get; private set; }
        public int upgradeTime { get; private set; }
        public int upgradeCost_WP { get; private set; }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            upgradeLevel = from.GetItemAsInt(CUD_UPGRADE_LEVEL);
            upgradeTime = from.GetItemAsInt(CUD_UPGRADE_TIME);
            upgradeCost_WP = from.GetItemAsInt(CUD_UPGRADE_COST_WP);
        }
        /// <summary>
        /// Writes the same three keys that Deserialize reads, so a saved description loads back
        /// with the same values.
        /// </summary>
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(CUD_UPGRADE_LEVEL, upgradeLevel));
            to.AddItem(new CStorageInt(CUD_UPGRADE_TIME, upgradeTime));
            to.AddItem(new CStorageInt(CUD_UPGRADE_COST_WP, upgradeCost_WP));
        }

        public uint getUid()
        {
            return (uint)upgradeLevel;
        }

        const string CUD_UPGRADE_LEVEL = "upgradeLevel";
        const string CUD_UPGRADE_TIME = "upgradeTime";
        const string CUD_UPGRADE_COST_WP = "upgradeCost_WP";
    }
}
