/*
 * Sends game analytics to Firebase. Each public Report method packs its arguments into Firebase
 * parameters, either directly or through a string-keyed dictionary that is converted by the
 * runtime type of each value, and then funnels into SendUpToDateEvent. Before each event reaches
 * Firebase, that method rebuilds PlayerStatistics from the live session and writes it out as
 * Firebase user properties. Events with more than MAX_PARAMS_COUNT parameters are dropped with a
 * warning, and an empty event name stops the dictionary path. The player snapshot lives in the
 * session and the Firebase SDK rather than in this class.
 */
using Common.Logger;
using Common.Statistics.Helpers;
using System;
using System.Collections.Generic;
using Firebase.Analytics;

namespace Common.Statistics
{
    public class FirebaseStatisticProvider : IStatisticProvider
    {
        /// <summary>
        /// SendUpToDateEvent compares the parameter array length with this value and discards the
        /// whole event when it is larger, so 26 parameters send nothing at all.
        /// </summary>
        public const int MAX_PARAMS_COUNT = 25;
        public const int MAX_NAME_LENGTH = 40;
        public const int MAX_PARAM_LENGTH = 40;
        public const int MAX_USER_ID_LENGTH = 36;
        public const int MAX_USER_PROPS_COUNT = 25;
        public const int MAX_USER_PROP_NAME_LENGTH = 24;
        public const int MAX_USER_PROP_PARAM_LENGTH = 36;
        private static readonly Common.Logger.Logger Log = Common.Logger.Logger.get(typeof(FirebaseStatisticProvider));

        public string SocialNetworkUserId { get; set; }

        #region Common
        /// <summary>
        /// Sends no event of its own; it only pushes the current player snapshot to Firebase user
        /// properties, the same refresh that every event send performs.
        /// </summary>
        public void ReportPlayerStats()
        {
            UpdateUserProperties();
        }

        public void Rated(float rating, uint maxRating)
        {
        }

        public void CompletedTutorial()
        {
        }

        public void AchievedLevel(uint level)
        {
        }
        #endregion

        #region Battle
        public void ReportBattleStarted(BattleStartedEventData data)
        {
            LogEventWihtMultipleParameters("battle_started", data.ToDictionary());
        }

        public void ReportActionStarted(BattleActionStartData data)
        {
            LogEventWihtMultipleParameters("action_started", data.ToDictionary());
        }

        public void ReportBattleAction(BattleActionData data)
        {
            LogEventWihtMultipleParameters("action_started", data.ToDictionary());
        }

        public void ReportBattleCompleted(BattleEndEventData data)
        {
            LogEventWihtMultipleParameters("action_started", data.ToBattleCompleteDictionary());
        }

        public void ReportBattleVictory(BattleEndEventData data)
        {
            LogEventWihtMultipleParameters("battle_completed", data.ToBattleVictoryDictionary());
        }

        public void ReportBattleDefeat(BattleEndEventData data)
        {
            LogEventWihtMultipleParameters("battle_completed", data.ToBattleDefeatDictionary());
        }
        #endregion

        #region Map
        public void ReportPlayerStatsInited()
        {
            // Builds a fresh snapshot from the session; IsInited stays false when the session or
            // player data is missing, and then nothing is sent.
            var playerStats = new PlayerStatistics();
            if (!playerStats.IsInited)
            {
                Log.Error("[Statistic] player stats were not inited.");
                return;
            }

            // All 14 snapshot entries, user_id included, go out as event parameters, under the 25
            // limit; sending then builds a second snapshot for the user properties.
            var eventParams = playerStats.ToDict();
            LogEventWihtMultipleParameters("user_props_inited", eventParams);
        }

        public void ReportMapShown(string levelName)
        {
            // Built as a Parameter directly, so the dictionary conversion does not run and a null
            // levelName is not replaced by an empty string here.
            var eventParameter = new Parameter("level_id", levelName);
            SendUpToDateEvent("map_shown", eventParameter);
        }

        public void ReportNodeSelected(uint nodeId)
        {
            var eventParameter = new Parameter("node_id", nodeId);
            SendUpToDateEvent("node_selected", eventParameter);
        }
        #endregion

        #region HeroMovement
        public void ReportTravelStarted(uint startNodeId, uint finishNodeId)
        {
            var eventParameter1 = new Parameter("start_node_id", startNodeId);
            var eventParameter2 = new Parameter("finish_node_id", finishNodeId);
            SendUpToDateEvent("travel_started", eventParameter1, eventParameter2);
        }

        public void ReportTravelFinished(uint startNodeId, uint finishNodeId, int travelTime)
        {
            // PairToParameter turns the two uint node ids and the int travel time into 64-bit
            // integer parameters.
            var eventParams = new Dictionary<string, object>
            {
                { "start_node_id", startNodeId },
                { "finish_node_id", finishNodeId },
                { "travel_time", travelTime }
            };

            LogEventWihtMultipleParameters("travel_finished", eventParams);
        }
        #endregion

        #region Selection + windows
        public void ReportBattleSelected(uint nodeId, uint battleId, string battleType = null)
        {
            // A null battleType, the default, is still sent, as an empty-string parameter, rather
            // than being left out.
            var eventParams = new Dictionary<string, object>
            {
                { "node_id", nodeId },
                { "battle_id", battleId },
                { "battle_type", battleType },
            };

            LogEventWihtMultipleParameters("battle_selected", eventParams);
        }

        public void ReportArmyWindowOpened(string armyTabId, string windowTabId)
        {
            var eventParams = new Dictionary<string, object>
            {
                { "army_tab_id", armyTabId },
                { "window_tab_id", windowTabId },
            };

            LogEventWihtMultipleParameters("army_window_opened", eventParams);
        }

        public void ReportSpellbookWindowOpened(string spellbookTabId)
        {
            var eventParam = new Parameter("spellbook_tab_id", spellbookTabId);
            SendUpToDateEvent("spellbook_window_opened", eventParam);
        }

        public void ReportJournalWindowOpened()
        {
            SendUpToDateEvent("journal_window_opened", null);
        }

        public void ReportInventoryWindowOpened(string inventoryTabId)
        {
            var eventParam = new Parameter("inventory_tab_id", inventoryTabId);
            SendUpToDateEvent("inventory_window_opened", eventParam);
        }

        public void ReportCraftWindowOpened(string craftTabid)
        {
            var eventParam = new Parameter("craft_tab_id", craftTabid);
            SendUpToDateEvent("craft_window_opened", eventParam);
        }

        public void ReportQuestDialogOpened(uint nodeId, uint questId)
        {
            var eventParams = new Dictionary<string, object>
            {
                { "node_id", nodeId },
                { "quest_id", questId }
            };

            LogEventWihtMultipleParameters("quest_dialog_opened", eventParams);
        }

        public void ReportDuelWindowOpened()
        {
            // With no extra arguments the params array is empty rather than null, so the event is
            // logged with zero parameters after the user-property refresh.
            SendUpToDateEvent("duel_window_opened");
        }

        public void ReportRaidWindowOpened()
        {
            SendUpToDateEvent("raid_window_opened");
        }

        public void ReportPatrolWindowOpened()
        {
            SendUpToDateEvent("patrol_window_opened");
        }

        public void ReportMailboxWindowOpened()
        {
            SendUpToDateEvent("mailbox_window_opened");
        }

        public void ReportClanWindowOpened(string clanTabId)
        {
            var eventParams = new Parameter("clan_tab_id", clanTabId);
            SendUpToDateEvent("clan_window_opened", eventParams);
        }

        public void ReportMarketWindowOpened(string marketTabId)
        {
            var eventParams = new Parameter("market_tab_id", marketTabId);
            SendUpToDateEvent("market_window_opened", eventParams);
        }

        public void ReportOfferWindowShown(string offerId)
        {
            var eventParam = new Parameter("offer_id", offerId);
            SendUpToDateEvent("offer_window_shown", eventParam);
        }

        public void ReportSettingsTabClicked()
        {
            SendUpToDateEvent("settings_tab_clicked");
        }

        public void ReportMessagesTabClicked(string messageTabId)
        {
            var eventParam = new Parameter("message_tab_id", messageTabId);
            SendUpToDateEvent("messages_tab_clicked", eventParam);
        }

        public void ReportFriendsTabClicked()
        {
            SendUpToDateEvent("friends_tab_clicked");
        }

        public void ReportCustomFormShown(string formName)
        {
            var eventParam = new Parameter("form_id", formName);
            SendUpToDateEvent("custom_form_shown", eventParam);
        }
        #endregion

        #region Purchases
        public void ReportInitiatedCheckout(int paymentInfoAvailable, string contentType, string contentId,
            int numItems, string currency, float valueToSum)
        {
            // Keys keep the mixed casing given here; the int values become 64-bit integers and the
            // float becomes a double in PairToParameter.
            var eventParams = new Dictionary<string, object>
            {
                { "PaymentInfoAvailable", paymentInfoAvailable },
                { "ContentType", contentType },
                { "ContentID", contentId },
                { "NumItems", numItems },
                { "Currency", currency },
                { "valueToSum", valueToSum }
            };

            LogEventWihtMultipleParameters("InitiatedCheckout", eventParams);
        }

        public void ReportPurchase(string contentType, string contentId, int numItems, string currency, float valueToSum)
        {
            var eventParams = new Dictionary<string, object>
            {
                { "ContentType", contentType },
                { "ContentID", contentId },
                { "NumItems", numItems },
                { "Currency", currency},
                { "valueToSum", valueToSum }
            };

            LogEventWihtMultipleParameters("Purchased", eventParams);
        }

        public void ReportPurchaseCancelled(string contentType, string contentId, string currency, float valueToSum, string reason)
        {
            var eventParams = new Dictionary<string, object>
            {
                { "ContentType", contentType },
                { "ContentID", contentId },
                { "Currency", currency},
                { "valueToSum", valueToSum },
                { "reason", reason }
            };

            LogEventWihtMultipleParameters("purchase_cancelled", eventParams);
        }

        public void ReportGainVirtualCurrency(string virtualCurrencyName, int valueToSum, string source)
        {
            var eventParams = new Dictionary<string, object>
            {
                { "virtual_currency_name", virtualCurrencyName },
                { "valueToSum", valueToSum },
                { "source", source }
            };

            LogEventWihtMultipleParameters("gain_virtual_currency", eventParams);
        }

        public void ReportItemTaken(string contentType, string contentId, int numItems, string source)
        {
            var eventParams = new Dictionary<string, object>
            {
                { "ContentType", contentType },
                { "ContentID", contentId },
                { "NumItems", numItems },
                { "source", source }
            };

            LogEventWihtMultipleParameters("item_taken", eventParams);
        }

        public void ReportMailRewardTaken(SharedTypes.MailReward data)
        {
            // Each field's runtime type decides its Firebase type in PairToParameter; a type
            // outside the checked integer and floating sets is sent as its ToString text.
            var eventParams = new Dictionary<string, object>()
            {
                { "reward_id", data._id },
                { "ContentID", data.itemId },
                { "NumItems", data.itemCount },
            };

            LogEventWihtMultipleParameters("mail_reward_taken", eventParams);
        }

        public void ReportItemEvolved(ItemEvolveData data)
        {
            LogEventWihtMultipleParameters("item_evolved", data.ToDictionary());
        }
        #endregion

        public void ReportNewUnitTaken(NewUnitTakenData data)
        {
            var eventParams = new Dictionary<string, object>()
            {
                { "unit_id", data.StatisticName }, 
                { "rarity", data.Rarity }, 
                { "source", data.Source },
            };

            LogEventWihtMultipleParameters("new_unit_taken", eventParams);
        }

        public void ReportArmySlotFilled(ArmySlotFilledData data)
        {
            var eventParams = new Dictionary<string, object>()
            {
                { "unit_id", data.StatisticName }, 
                { "rarity", data.Rarity }, 
                { "slot_id", data.SlotId },
            };

            LogEventWihtMultipleParameters("army_slot_filled", eventParams);
        }

        public void ReportUnitPromoted(UnitPromotedData data)
        {
            var eventParams = new Dictionary<string, object>()
            {
                { "unit_id", data.StatisticName}, 
                { "Success", data.Success}, 
                { "level", data.ToLevel},
            };

            LogEventWihtMultipleParameters("unit_promoted", eventParams);
        }

        /// <summary>
        /// Only these four integer types count; byte, ushort, ulong and enum values fall through to
        /// the string branch of PairToParameter.
        /// </summary>
        private static bool IsLong(object obj)
        {
            return obj is uint || obj is int
                || obj is long || obj is short;
        }

        /// <summary>
        /// Both float and double widen to a double parameter.
        /// </summary>
        private static bool IsDouble(object obj)
        {
            return obj is float || obj is double;
        }

        /// <summary>
        /// Picks the Firebase parameter type from the value: null becomes an empty string, the
        /// integer types a long, the floating types a double, and anything else its ToString text.
        /// Example: ("node_id", 42u) gives the long 42, while ("valueToSum", 4.99f) gives a double
        /// holding the float's binary value, close to but not exactly 4.99.
        /// </summary>
        private static Parameter PairToParameter(KeyValuePair<string, object> pair)
        {
            if (pair.Value == null) {
				return new Parameter(pair.Key, string.Empty);
			}

			if (IsLong(pair.Value)) {
				return new Parameter(pair.Key, System.Convert.ToInt64(pair.Value));
            }

            if (IsDouble(pair.Value)) {
				return new Parameter(pair.Key, System.Convert.ToDouble(pair.Value));
            }

			return new Parameter(pair.Key, pair.Value.ToString());
        } 

        /// <summary>
        /// A null dictionary yields null, which SendUpToDateEvent passes straight through;
        /// otherwise one parameter per entry, in the dictionary's enumeration order.
        /// </summary>
        private static Parameter[] DictionaryToParameters(Dictionary<string, object> dic)
        {
            if (dic == null) {
                return null;
            }

            var parms = new Parameter[dic.Count];
            int i = 0;
            foreach (var pair in dic) {
                parms[i] = PairToParameter(pair);
                ++i;
            }
            return parms;
        }

        /// <summary>
        /// Common path for dictionary-shaped events: it checks the name and converts the values,
        /// leaving the count limit and the user-property refresh to SendUpToDateEvent. Omitting
        /// eventParams sends the event with a null parameter array.
        /// </summary>
        private static void LogEventWihtMultipleParameters(string eventName, 
            Dictionary<string, object> eventParams = null)
        {
            if (string.IsNullOrEmpty(eventName)) {
                Log.Warn("[SendEvent] Empty event name. Event report canceled");
                return;
            }

            SendUpToDateEvent(eventName, DictionaryToParameters(eventParams));
        }

        /// <summary>
        /// Reads a fresh PlayerStatistics on every call; if it is not ready, the properties keep
        /// their previous values and the caller still goes on to log its event.
        /// </summary>
        private static void UpdateUserProperties()
        {
            var playerStats = new PlayerStatistics();
            if (!playerStats.IsInited)
            {
				Log.Error("[Statistic] player stats were not inited.");
                return;
            }

			// The id is written under its own property name, and user_id is removed below so the
			// same value is not written again under the dictionary key.
			FirebaseAnalytics.SetUserProperty("user_unique_id", playerStats.UserId);

			var userProps = playerStats.ToDict();
			userProps.Remove("user_id");
			foreach (var pair in userProps)
			{
				// Values are written as ToString text in the current culture, so a t_rating of
				// 1500.5 becomes "1500.5", or "1500,5" under a culture that uses a comma.
				FirebaseAnalytics.SetUserProperty(pair.Key, pair.Value.ToString());
			}
        }

		/// <summary>
		/// Final gate for every event: it checks the parameter count, refreshes the user properties
		/// from the session, then logs. The refresh comes first, so the properties are already
		/// updated when the event is logged.
		/// </summary>
		private static void SendUpToDateEvent(string eventName, params Parameter[] eventParams)
		{
			// A null array, from a null dictionary or an explicit null argument, skips the count
			// check and is passed on to LogEvent as it is.
			if (eventParams != null && eventParams.Length > MAX_PARAMS_COUNT)
			{
				Log.Warn("[SendEvent] Trying to send {0} params, while limit is {1}. {2} event report canceled", eventParams.Length, MAX_PARAMS_COUNT, eventName);
				Log.Warn("TODO: Cut number of props here.");
				return;
			}

			UpdateUserProperties();
			FirebaseAnalytics.LogEvent (eventName, eventParams);
        }
    }
}
