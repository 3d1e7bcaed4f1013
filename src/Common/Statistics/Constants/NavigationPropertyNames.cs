/*
 * Holds the string keys for properties attached to navigation events, kept as consts beside the
 * event names in the same namespace.
 */
namespace Common.Statistics.Constants
{
    public static class NavigationPropertyNames
    {
        public const string LEVEL_ID = "level_id";
        /// <summary>
        /// Same string as UserPropertyNames.NODE_ID, so a user property and an event property with
        /// this key share one name.
        /// </summary>
        public const string NODE_ID = "node_id";
        public const string FINISH_NODE_ID = "finish_node_id";
        public const string START_NODE_ID = "start_node_id";
        public const string TRAVEL_TIME = "travel_time";
        public const string BATTLE_ID = "battle_id";
        public const string BATTLE_TYPE = "battle_type";
        /// <summary>
        /// ARMY_TAB_ID and WINDOW_TAB_ID are distinct keys, so values filed under one are not found
        /// under the other.
        /// </summary>
        public const string ARMY_TAB_ID = "army_tab_id";
        public const string WINDOW_TAB_ID = "window_tab_id";
        public const string SPELLBOOK_TAB_ID = "spellbook_tab_id";
        public const string INVENTORY_TAB_ID = "inventory_tab_id";
        public const string CRAFT_TAB_ID = "craft_tab_id";
        public const string QUEST_ID = "quest_id";
        public const string CALN_TAB_ID = "clan_tab_id";
        public const string MARKET_TAB_ID = "market_tab_id";
        public const string OFFER_ID = "offer_id";
        public const string MESSAGE_TAB_ID = "message_tab_id";
        public const string FORM_ID = "form_id";
    }
}
