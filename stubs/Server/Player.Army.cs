// The hero's army, items and spells in the description the client reads: the reserve and the graveyard, an entry for
// every equipment slot of the game's data with what it wears, the upgrade levels and the runes.
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    public partial class Player
    {
        partial void describeArmy(HeroDescription d)
        {
            foreach (Hero.Stack stack in hero.store)
                d.unitsStore.reserve.Add(new ArmyStoreDescription(stack.creature, stack.count));
            d.unitsSklep = new ArmySetDescription();
            foreach (Hero.Stack stack in hero.graveyard)
                d.unitsSklep.reserve.Add(new ArmyStoreDescription(stack.creature, stack.count));

            foreach (KeyValuePair<uint, uint> worn in hero.equipment)
                d.equipment.items.Add(new EquipmentItemDescription { slotId = worn.Key, itemId = worn.Value });
            ArmyRules.instance.equipment.addNewEquipmentSlots(d.equipment.items);
            d.equipment.items.Sort((a, b) => a.slotId.CompareTo(b.slotId));

            foreach (KeyValuePair<uint, uint> upgrade in hero.creatureUpgrades)
                d.listUpgradeCreatures.listUpgrade.Add(new UpgradeUnitData { creatureId = upgrade.Key, upgradeLevel = upgrade.Value });
            foreach (KeyValuePair<uint, uint> upgrade in hero.spellUpgrades)
                d.listUpgradeSpells.listUpgrade.Add(new UpgradeSpellData { abilityId = upgrade.Key, level = upgrade.Value });
            d.runesData = (RunesData)hero.runes.getCopy();
        }
    }
}
