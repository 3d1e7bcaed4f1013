// The game's data that the server stand-in's army, item and spell answers read (Resources/data, through the game's own
// loaders, the same files the client reads): the balance values with the creature upgrade cost table, the units with
// their upgrades, the items and equipment slots, the item collection templates, the spells with their upgrades. The
// game keeps most of these in process-wide tables that load once.
using DataStructs;
using DataStructs.UpgradeUnit;
using Logic;
using Loot;
using RPG;

namespace GameServer
{
    public class ArmyRules
    {
        private static ArmyRules s_instance;

        public readonly BaseCoefficients coefficients = new BaseCoefficients();
        public readonly ItemsCollection items = new ItemsCollection();

        private ArmyRules()
        {
            coefficients.Load(LogicSession.DATA_PATH);
            ArmyUnit.init(ResourceLoader.getArmyUnitData());
            items.loadItemsFromData(LogicSession.DATA_PATH);
            ItemsCollections.Manager.loadDataForClientCode();
            AbilityBase.loadData();
        }

        public static ArmyRules instance
        {
            get { return s_instance ?? (s_instance = new ArmyRules()); }
        }

        public EquipmentDescription equipment
        {
            get { return items.getEquipmentDescription(); }
        }

        public ArmyUnit unit(uint creatureId)
        {
            return ArmyUnit.getDescByCreatureId(creatureId);
        }

        /// <summary>The next level's upgrade of the creature (gold in cost) and the tactic books and chance in percent it takes; null at the last level.</summary>
        public UpgradeDescOneLevel nextUpgrade(uint creatureId, uint level, out int books, out int chance)
        {
            books = 0;
            chance = 0;
            ArmyUnit unit = this.unit(creatureId);
            UpgradeDescOneLevel next = unit != null ? UpgradeUnitManager.getLevelUpgrDesc(creatureId, (int)level + 1) : null;
            if (next != null)
                books = UpgradeUnitManager.getUpgradeCostChance((int)level + 1, unit.tier, out chance);
            return next;
        }
    }
}
