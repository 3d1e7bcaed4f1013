using System;
using Common.Statistics.Standalone;

namespace Common.Statistics
{
    /// <summary>
    /// Statistics hub for the game's own events: each one goes to Kontagent as a custom event,
    /// with its details as the three subtypes.
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// The player's social network user id, sent with every Kontagent event and with payment
        /// requests. Empty until it is set.
        /// </summary>
        public static string SocialNetworkUserId = string.Empty;

        /// <summary>
        /// A dialog closed by a button: the dialog's type name, an optional detail and the button.
        /// </summary>
        public static void OnDialogEvent(string dialogName, string param, string buttonName)
        {
            Kontagent.Singleton.CustomEvent("dialog", dialogName, param, buttonName, null);
        }

        public static void OnQuestEvent(UInt32 questUID, Gui.ActorDialogForm.ChatFormState state)
        {
            Kontagent.Singleton.CustomEvent("quest", questUID.ToString(), state.ToString(), null, null);
        }

        public static void OnGameSettingsEvent(GameSettings.Options option, object newValue)
        {
            Kontagent.Singleton.CustomEvent("settings", option.ToString(), newValue == null ? null : newValue.ToString(), null, null);
        }

        public static void OnSpellUsedEvent(Arena arena, UInt32 scrollId)
        {
            Kontagent.Singleton.CustomEvent("spell_used", scrollId.ToString(), null, null, null);
        }

        public static void OnItemCraftedEvent(UInt32 itemId)
        {
            Kontagent.Singleton.CustomEvent("item_crafted", itemId.ToString(), null, null, null);
        }
    }
}
