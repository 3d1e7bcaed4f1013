/*
 * Reduces four kinds of game objects to a name and category pair for statistics. Shop items and
 * item descriptors supply both fields, while army units and runes take a fixed category.
 */
using DataStructs;
using Loot;
using Runes;
using SharedTypes;

namespace Common.Statistics.Helpers
{
    public class StatisticsItem
    {
        public readonly string Name;
        public readonly string Category;

        public StatisticsItem(ItemForCredits2 premiumShopItem)
        {
            Name = premiumShopItem.st2;
            Category = premiumShopItem.st1;
        }

        public StatisticsItem(ItemDesc itemDesc)
        {
            Name = itemDesc.statName;
            Category = itemDesc.statCategory;
        }

        public StatisticsItem(ArmyUnit unit)
        {
            Name = unit.icon;
            Category = "Creature";
        }

        public StatisticsItem(Rune rune)
        {
            Name = rune.name;
            Category = "Runes";
        }
    }
}
