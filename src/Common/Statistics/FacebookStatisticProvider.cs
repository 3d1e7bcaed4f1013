/*
 * Sends game analytics to Facebook App Events through the Facebook Unity SDK. The constructor
 * starts the SDK once, and each public Report method turns its arguments into a string-keyed
 * parameter dictionary and passes it to SendEvent. SendEvent is the single gate for ordinary
 * events: it drops events with an empty name, events sent before the SDK is initialized and events
 * with too many parameters, so nothing is queued for later. Purchases also go to FB.LogPurchase
 * through SendPurchase. ReportPlayerStats takes a separate path, posting player statistics as JSON
 * to a Graph API user_properties endpoint.
 */
using Facebook.Unity;
using System.Collections.Generic;
using System;

using Common.Logger;
using SharedTypes;
using System.Text;
using Common.Statistics.Helpers;

namespace Common.Statistics
{
	/// <summary>
	/// Implements IStatisticProvider, so callers reach Facebook only through that interface's
	/// Report methods and never touch the SDK directly.
	/// </summary>
	public class FacebookStatisticProvider: IStatisticProvider
	{
		/// <summary>
		/// One logger is shared by all instances; every dropped event is reported through it as a
		/// warning or error instead of an exception.
		/// </summary>
		private static Logger.Logger _log = Logger.Logger.get(typeof(FacebookStatisticProvider));

		/// <summary>
		/// SendEvent compares parameter dictionaries against this limit: 25 parameters are sent,
		/// but 26 cause the whole event to be dropped rather than trimmed.
		/// </summary>
		public const int MAX_PARAMS_COUNT = 25;
		public const int MAX_NAME_LENGTH = 40;
		public const int MAX_PARAM_LENGTH = 100;

		/// <summary>
		/// Initialization runs only when the SDK is not yet initialized, so creating a second
		/// provider does not start it again; the app id comes from the game config and the locale
		/// is fixed to en_US.
		/// </summary>
		public FacebookStatisticProvider()
		{
			if (!FB.IsInitialized)
			{
				FB.Init(
					GameCore.getInstance().GameConfig.fbAppID, 
					null,
					true,
					true,
					true,
					false,
					true,
					null,
					"en_US",
					null,
					() =>
					{
						// The completion callback checks the state again and activates the app
						// only if initialization actually succeeded.
						if (FB.IsInitialized) {
							FB.ActivateApp();
						}
					}
				);
			}
		}

		/// <summary>
		/// A null valueToSum means the event carries no numeric value; a null eventParams is
		/// allowed and skips the count check. The checks run in order, so an empty name is reported
		/// before the initialization state is looked at.
		/// </summary>
		private void SendEvent(string eventName, float? valueToSum = null, Dictionary<string, object> eventParams = null)
		{
			if (string.IsNullOrEmpty(eventName))
			{
				_log.Warn("[SendEvent] Empty event name. Event report canceled");
				return;
			}
			// Events raised before the asynchronous initialization finishes land here and are
			// lost, not buffered.
			if (!FB.IsInitialized)
			{
				_log.Warn("[SendEvent] FB was not initialized. {0} event report canceled", eventName);
				return;
			}
			if (eventParams != null && eventParams.Count > MAX_PARAMS_COUNT)
			{
				_log.Warn("[SendEvent] Trying to send {0} params, while limit is {1}. {2} event report canceled", eventParams.Count, MAX_PARAMS_COUNT, eventName);
				_log.Warn("TODO: Cut number of props here.");
				return;
			}

			FB.LogAppEvent(eventName, valueToSum, eventParams);
		}

		/// <summary>
		/// This path checks only the initialization state; it applies neither the empty-name check
		/// nor the parameter limit, and the log text names the purchase event explicitly because no
		/// event name is passed in.
		/// </summary>
		private void SendPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			if(!FB.IsInitialized)
			{
				_log.Warn("[SendEvent] FB was not initialized. {0} event report canceled", "fb_mobile_purchase");
				return;
			}
			FB.LogPurchase(logPurchase, currency, parameters);
		}

		public string SocialNetworkUserId { get; set; }

		// STANDARD FB SERVER EVENTS
		public void CompletedTutorial()
		{
			SendEvent("fb_mobile_tutorial_completion");
		}

		public void AchievedLevel(uint level)
		{
			// The level is stored as a boxed uint under the SDK's standard level key.
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["fb_level"] = level;
			SendEvent("fb_mobile_level_achieved", null, eventParams);
		}

		public void Rated(float rating, uint maxRating)
		{
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["fb_max_rating_value"] = maxRating;
			// The rating itself travels as the event's valueToSum, while the maximum rating goes
			// as a parameter.
			SendEvent("fb_mobile_rate", rating, eventParams);
		}

		 // USER
		public void ReportPlayerStats()
		{
			_log.Warn("ReportPlayerStats TODO: Method is stub. Update it.");

			// A fresh statistics object is created on each call; the report proceeds only if it
			// reports itself initialized.
			var stats = new PlayerStatistics();

			if (!stats.IsInited) {
				_log.Error("[ReportPlayerStats] player stats were not inited.");
				return;
			}

			string apiVersion = "v2.9";
			string appId = GameCore.getInstance().GameConfig.fbAppID;
			string entityName = "user_properties";

			// The endpoint path is built from the API version, the app id and the entity name, in
			// that order.
			string requestPath = string.Format("https://graph.facebook.com/{0}/{1}/{2}", apiVersion, appId, entityName);

			StringBuilder sb = new StringBuilder();
			// The body is a JSON array holding one object; UserId and Stringify are appended
			// verbatim, so Stringify must already return a JSON value. For example, UserId 42
			// gives [{"user_unique_id":"42","custom_data":{...}}].
			sb.Append ("[{\"user_unique_id\":\"");
			sb.Append(stats.UserId);
			sb.Append ("\",\"custom_data\":");
			sb.Append(stats.Stringify());
			sb.Append ("}]");

			Dictionary<string, string> formData = new Dictionary<string, string> { { "data", sb.ToString() } };

			// This check comes after the body is built, so an uninitialized SDK still costs the
			// string work but sends nothing.
			if(!FB.IsInitialized)
			{
				_log.Error("ReportPlayerStats. FB was not inited");
				return;
			}

			FacebookDelegate<IGraphResult> callback = result => {
				if (result.Error == null)
				{
					// A response counts as successful only when it has a success key whose value
					// is true; a missing key is treated as failure and logged with the raw
					// response.
					bool success = result.ResultDictionary.ContainsKey("success") && (bool)result.ResultDictionary["success"];
					if (!success)
					{
						_log.Warn(string.Format("ReportPlayerStats. No success. {0}", result.RawResult));
					}
				}
				else
				{
					_log.Error(string.Format("ReportPlayerStats. {0}", result.Error));
				}
			};

			// The request is posted with a single form field named data that holds the whole JSON
			// array; the outcome is known only later, in the callback.
			FB.API(requestPath, HttpMethod.POST, callback, formData);
		}
	
		 public void ReportMapShown(string levelName)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["level_id"] = levelName;
			SendEvent("map_shown", null, eventParams);
		 }
	
		 public void ReportNodeSelected(uint nodeId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["node_id"] = nodeId;
			SendEvent("node_selected", null, eventParams);
		 }
	
		 public void ReportTravelStarted(uint startNodeId, uint finishNodeId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["start_node_id"] = startNodeId;
			eventParams["finish_node_id"] = finishNodeId;
			SendEvent("travel_started", null, eventParams);
		 }
	
		 public void ReportTravelFinished(uint startNodeId, uint finishNodeId, int travelTime) 
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["start_node_id"] = startNodeId;
			eventParams["finish_node_id"] = finishNodeId;
			eventParams["travel_time"] = travelTime;
			SendEvent("travel_finished", null, eventParams);
		 }
	
		 /// <summary>
		 /// battletype defaults to null, and the key is still added with a null value instead of
		 /// being left out.
		 /// </summary>
		 public void ReportBattleSelected(uint nodeId, uint battleId, string battletype = null) 
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["node_id"] = nodeId;
			eventParams["battle_id"] = battleId;
			eventParams["battle_type"] = battletype;
			SendEvent("battle_selected", null, eventParams);
		 }
	
		 public void ReportArmyWindowOpened(string armyTabId, string windowTabId) 
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["army_tab_id"] = armyTabId;
			eventParams["window_tab_id"] = windowTabId;
			SendEvent("army_window_opened", null, eventParams);
		 }
	
		 public void ReportSpellbookWindowOpened(string spellbookTabId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["spellbook_tab_id"] = spellbookTabId;
			SendEvent("spellbook_window_opened", null, eventParams);
		 }
	
		 /// <summary>
		 /// Events without parameters pass null, which SendEvent accepts without a count check.
		 /// </summary>
		 public void ReportJournalWindowOpened()
		 {
			SendEvent("journal_window_opened", null, null);
		 }
	
		 public void ReportInventoryWindowOpened(string inventoryTabId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["inventory_tab_id"] = inventoryTabId;
			SendEvent("inventory_window_opened", null, eventParams);
		 }
	
		 public void ReportCraftWindowOpened(string craftTabid)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["craft_tab_id"] = craftTabid;
			SendEvent("craft_window_opened", null, eventParams);
		 }
	
		 public void ReportQuestDialogOpened(uint nodeId, uint questId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["node_id"] = nodeId;
			eventParams["quest_id"] = questId;
			SendEvent("quest_dialog_opened", null, eventParams);
		 }
	
		 public void ReportDuelWindowOpened()
		 {
			SendEvent("duel_window_opened", null, null);
		 }
	
		 public void ReportRaidWindowOpened()
		 {
			SendEvent("raid_window_opened", null, null);
		 }
	
		 public void ReportPatrolWindowOpened()
		 {
			SendEvent("patrol_window_opened", null, null);
		 }
	
		 public void ReportMailboxWindowOpened()
		 {
			SendEvent("mailbox_window_opened", null, null);
		 }
	
		 public void ReportClanWindowOpened(string clanTabId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["clan_tab_id"] = clanTabId;
			SendEvent("clan_window_opened", null, eventParams);
		 }
	
		 public void ReportMarketWindowOpened(string marketTabId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["market_tab_id"] = marketTabId;
			SendEvent("market_window_opened", null, eventParams);
		 }
	
		 public void ReportOfferWindowOpened(string offerId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["offer_id"] = offerId;
			SendEvent("offer_window_opened", null, eventParams);
		 }
	
		 public void ReportOfferWindowShown(string offerId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["offer_id"] = offerId;
			SendEvent("offer_window_shown", null, eventParams);
		 }
	
		 public void ReportSettingsTabClicked()
		 {
			SendEvent("settings_tab_clicked", null, null);
		 }
	
		 public void ReportMessagesTabClicked(string messageTabId)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["message_tab_id"] = messageTabId;
			SendEvent("messages_tab_clicked", null, eventParams);
		 }
	
		 public void ReportFriendsTabClicked()
		 {
			SendEvent("friends_tab_clicked", null, null);
		 }
	
		 public void ReportCustomFormShown(string formName)
		 {
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams["form_id"] = formName;
			SendEvent("custom_form_shown", null, eventParams);
		 }
	
		 /// <summary>
		 /// The whole statistics dictionary becomes the event parameters, so it is subject to the
		 /// 25-parameter limit and is dropped entirely if it grows past it.
		 /// </summary>
		 public void ReportPlayerStatsInited()
		 {
			PlayerStatistics playerStats = new PlayerStatistics();
			if (!playerStats.IsInited) {
				_log.Error("[ReportPlayerStats] player stats were not inited.");
				return;
			}
			var eventParams = playerStats.ToDict();
			SendEvent("user_props_inited", null, eventParams);
		 }
	
		 /// <summary>
		 /// The parameters come straight from the event data object, so their count and keys are
		 /// decided there and are also checked against the limit.
		 /// </summary>
		 public void ReportBattleStarted(BattleStartedEventData data) 
		 {
			SendEvent("battle_started", null, data.ToDictionary());
		 }
	
		 public void ReportActionStarted(BattleActionStartData data)
		 {
			SendEvent("action_started", null, data.ToDictionary());
		 }
	
		 public void ReportBattleAction(BattleActionData data)
		 {
			SendEvent("battle_action", null, data.ToDictionary());
		 }
	
		 /// <summary>
		 /// The completed, victory and defeat reports read the same BattleEndEventData type but
		 /// each uses its own conversion method, so each event can carry a different set of keys.
		 /// </summary>
		 public void ReportBattleCompleted(BattleEndEventData data)
		 {
			SendEvent("battle_completed", null, data.ToBattleCompleteDictionary());
		 }
	
		 public void ReportBattleVictory(BattleEndEventData data)
		 {
			SendEvent("battle_victory", null, data.ToBattleVictoryDictionary());
		 }
	
		 public void ReportBattleDefeat(BattleEndEventData data)
		 {
			SendEvent("battle_defeat", null, data.ToBattleDefeatDictionary());
		 }
	
		 /// <summary>
		 /// The amount is sent as a parameter named valueToSum, while the event's own valueToSum
		 /// argument stays null.
		 /// </summary>
		 public void ReportInitiatedCheckout(int paymentInfoAvailable, string contentType, 
			 string contentID, int numItems, string currency, float valueToSum)
		 {
			var custom = new Dictionary<string, object>();
			custom["PaymentInfoAvailable"] = paymentInfoAvailable;
			custom["ContentType"] = contentType;
			custom["ContentID"] = contentID;
			custom["NumItems"] = numItems;
			custom["Currency"] = currency;
			custom["valueToSum"] = valueToSum;
			SendEvent("InitiatedCheckout", null, custom);
		 }
	
		 public void ReportPurchase(string contentType, string contentID, int numItems, string currency, float valueToSum)
		 {
			var custom = new Dictionary<string, object>();
			custom["ContentType"] = contentType;
			custom["ContentID"]   = contentID;
			custom["NumItems"]    = numItems;
			custom["Currency"]    = currency;
			custom["valueToSum"]  = valueToSum;
			// The first report is an ordinary custom event that carries currency and amount as
			// parameters.
			SendEvent("Purchased", null, custom);

			// A new dictionary is built instead of removing keys from the first one, which has
			// already been handed to SendEvent; amount and currency move to LogPurchase's own
			// arguments, leaving three parameters.
			custom = new Dictionary<string, object>();
			custom["ContentType"] = contentType;
			custom["ContentID"]   = contentID;
			custom["NumItems"]    = numItems;
			SendPurchase(valueToSum, currency, custom);
		 }
	
		 public void ReportPurchaseCancelled(string contentType, string contentID, 
			 string currency, float valueToSum, string reason)
		 {
			var custom = new Dictionary<string, object>();
			custom["ContentType"] = contentType;
			custom["ContentID"] = contentID;
			custom["Currency"] = currency;
			custom["valueToSum"] = valueToSum;
			custom["reason"] = reason;
			SendEvent("purchase_cancelled", null, custom);
		 }
	
		 /// <summary>
		 /// Here the currency amount is an int and is sent only as a parameter, not as the event's
		 /// value.
		 /// </summary>
		 public void ReportGainVirtualCurrency(string virtual_currency_name, int valueToSum, string source)
		 {
			var custom = new Dictionary<string, object>();
			custom["virtual_currency_name"] = virtual_currency_name;
			custom["valueToSum"] = valueToSum;
			custom["source"] = source;
			SendEvent("gain_virtual_currency", null, custom);
		 }
	

		 public void ReportItemTaken(string contentType, string contentID, int numItems, string source)
		 {
			var custom = new Dictionary<string, object>();
			custom["ContentType"] = contentType;
			custom["ContentID"] = contentID;
			custom["NumItems"] = numItems;
			custom["source"] = source;
			SendEvent("item_taken", null, custom);
		 }
	
		 public void ReportItemEvolved(ItemEvolveData data)
		 {
			SendEvent ("item_evolved", null, data.ToDictionary ());
		 }

		public void ReportMailRewardTaken(MailReward data)
		{
			var custom = new Dictionary<string, object>();
			// The mail reward's id, item id and item count map onto reward_id, ContentID and
			// NumItems, matching the key names used by the item and purchase events.
			custom["reward_id"] = data._id;
			custom["ContentID"] = data.itemId;
			custom["NumItems"] = data.itemCount;
			SendEvent("mail_reward_taken", null, custom);
		}

		 public void ReportNewUnitTaken(NewUnitTakenData data)
		 {
			var custom = new Dictionary<string, object>();
			// The unit is identified by its statistic name rather than by a numeric id.
			custom["unit_id"] = data.StatisticName;
			custom["rarity"] = data.Rarity;
			custom["source"] = data.Source;
			SendEvent("new_unit_taken", null, custom);
		 }
	
		 public void ReportArmySlotFilled(ArmySlotFilledData data)
		 {
			var custom = new Dictionary<string, object>();
			custom["unit_id"] = data.StatisticName;
			custom["rarity"] = data.Rarity;
			custom["slot_id"] = data.SlotId;
			SendEvent("army_slot_filled", null, custom);
		 }
	
		 public void ReportUnitPromoted(UnitPromotedData data)
		 {
			var custom = new Dictionary<string, object>();
			custom["unit_id"] = data.StatisticName;
			// The promotion result flag and the target level are both sent, so failed promotions
			// are reported as well.
			custom["Success"] = data.Success;
			custom["level"] = data.ToLevel;
			SendEvent("unit_promoted", null, custom);
		 }
	}
}
