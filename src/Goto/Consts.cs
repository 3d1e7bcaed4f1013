/*
 * Fixed ids and counter names that the Goto guide scripts compare against; CreatureUpgrade matches
 * creatureUpgradeId against the selected widget and the upgraded creature.
 */
namespace Goto
{
    public class Consts
    {
        public const uint dungeonTutorialQuestId = 807060333u;
        public const uint spellBuyId = 1999024094u;
        public const uint creatureBuyId = 2010644088u;
        public const uint upgradeQuestId = 1447033091u;
        /// <summary>
        /// Same value as spellBuyId.
        /// </summary>
        public const uint spellUpgradeItemId = 1999024094u;
        public const uint spellUpgradeAbilityId = 1156955815u;
        public const string spellUpgradeCounterName = "param_13_0_6";
        public const string creatureUpgradeCounterName = "param_13_0_5";
        public const uint creatureUpgradeId = 1343820848u;
        public const int creatureUpgradeTabId = 0;
    }
}
