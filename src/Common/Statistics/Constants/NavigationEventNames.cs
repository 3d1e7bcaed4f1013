/*
 * Holds the snake_case string names of navigation and window events in the statistics constants.
 * Each field is a const, so its value is copied into callers at compile time, and changing a value
 * means rebuilding those callers.
 */
namespace Common.Statistics.Constants
{
    public static class NavigationEventNames
    {
        public const string MAP_SHOWN = "map_shown";
        public const string NODE_SELECTED = "node_selected";
        public const string TRAVEL_STARTED = "travel_started";
        public const string TRAVEL_FINISHED = "travel_finished";
        public const string BATTLE_SELECTED = "battle_selected";
        public const string ARMY_WINDOW_OPENED = "army_window_opened";
        public const string SPELLBOOK_WINDOW_OPENED = "spellbook_window_opened";
        public const string JOURNAL_WINDOW_OPENED = "journal_window_opened";
        public const string INVENTORY_WINDOW_OPENED = "inventory_window_opened";
        public const string CRAFT_WINDOW_OPENED = "craft_window_opened";
        public const string QUEST_DIALOG_OPENED = "quest_dialog_opened";
        public const string DUEL_WINDOW_OPENED = "duel_window_opened";
        public const string RAID_WINDOW_OPENED = "raid_window_opened";
        public const string PATROL_WINDOW_OPENED = "patrol_window_opened";
        public const string MAILBOX_WINDOW_OPENED = "mailbox_window_opened";
        public const string CLAN_WINDOW_OPENED = "clan_window_opened";
        public const string MARKET_WINDOW_OPENED = "market_window_opened";
        public const string OFFER_WINDOW_OPENED = "offer_window_opened";
        /// <summary>
        /// OFFER_WINDOW_SHOWN and OFFER_WINDOW_OPENED are separate keys with different strings, so
        /// code that counts one does not see the other.
        /// </summary>
        public const string OFFER_WINDOW_SHOWN = "offer_window_shown";
        /// <summary>
        /// The three tab names end in _clicked rather than _opened. Recorded data is matched on the
        /// stored string, not on the identifier.
        /// </summary>
        public const string SETTINGS_TAB_CLICKED = "settings_tab_clicked";
        public const string MESSAGES_TAB_CLICKED = "messages_tab_clicked";
        public const string FRIENDS_TAB_CLICKED = "friends_tab_clicked";
        public const string CUSTOM_FORM_SHOWN = "custom_form_shown";
    }
}
