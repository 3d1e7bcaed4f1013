/*
 * Declares shared contracts and string constants for the game client. The types are an effect
 * interface, a store API for price text and payment prompts, banner enums, and a delegate for a
 * JSON result string. Serialization is two-way: each IConvertible passes its named fields by ref
 * to an IConverter, so one convert method can serve both reading and writing. IStatisticProvider
 * is a sink of void report calls for analytics events. The static classes supply the exact event
 * and property key strings for those events; keys ending in {0} are composite format templates
 * that take an index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;

/// <summary>
/// Exposes three separate entry points; the interface itself imposes no order between starting,
/// playing and ending an effect.
/// </summary>
internal interface IFXEffect
{
    void PlayEffect();

    void StartEffect();
    void EndEffect();
}

public interface IItemsStoreApi
{
    string FormatPrice(int price);
    string FormatLocalPrice(int centPrice, uint itemId);
    /// <summary>
    /// The price here is a ulong while FormatPrice takes an int, so a caller formatting the same
    /// amount must convert and stay within int range.
    /// </summary>
    bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback);
    bool IsSupportedMobilePayments();
    string FormatMobilePrice(uint itemId);

}

/// <summary>
/// Members start at 1, so default(IronSourceBannerPosition), which is 0, matches no named member.
/// </summary>
public enum IronSourceBannerPosition
{
    TOP = 1,
    BOTTOM = 2
}

/// <summary>
/// The values run from 1 to 5, so the default value 0 again matches no member.
/// </summary>
public enum IronSourceBannerSize
{
    BANNER = 1,
    LARGE_BANNER = 2,
    RECTANGLE_BANNER = 3,
    /// <summary>
    /// TABLET_BANNER keeps the value 4 and is marked Obsolete, so any reference to it produces a
    /// compiler warning, while SMART_BANNER stays at 5.
    /// </summary>
    [Obsolete]
    TABLET_BANNER = 4,
    SMART_BANNER = 5,
}


/// <summary>
/// The handler receives the outcome as one raw string named json_result and does any parsing
/// itself.
/// </summary>
public delegate void publishOpenGraphActivityDelegate(string json_result);

namespace Common.Serialization
{
    /// <summary>
    /// Each add call names a field and passes it by ref, so an implementation can either read the
    /// current value to write it out or assign a new value read in. One overload exists per
    /// primitive type, plus a generic overload for nested objects.
    /// </summary>
    public interface IConverter
    {
        void add(string name, ref char v);
        void add(string name, ref int v);
        void add(string name, ref uint v);
        void add(string name, ref float v);
        void add(string name, ref double v);
        void add(string name, ref string v);
        void add(string name, ref bool v);

        void add(string name, ref short v);
        void add(string name, ref ushort v);
        void add(string name, ref byte v);

        void add(string name, ref sbyte v);
        void add(string name, ref long v);
        void add(string name, ref ulong v);

        /// <summary>
        /// Within this namespace, IConvertible resolves to Common.Serialization.IConvertible rather
        /// than System.IConvertible. The new() constraint lets an implementation construct an
        /// instance when the ref holds null before calling its convert.
        /// </summary>
        void add<T>(string name, ref T v) where T:class, IConvertible, new();
    }

    public interface IConvertible
    {
        /// <summary>
        /// An implementation calls converter.add once per field; the converter decides whether
        /// values flow in or out.
        /// </summary>
        void convert(IConverter converter);
    }
}


namespace Common.Statistics
{
    using Constants;
    using Helpers;
    using SharedTypes;

    /// <summary>
    /// Every member returns void, so callers get no success or failure signal from a report. Some
    /// events take primitive arguments, while battle, item and creature events take a single data
    /// object.
    /// </summary>
    public interface IStatisticProvider
    {
        /// <summary>
        /// Settable so the user id can be attached after the provider exists.
        /// </summary>
        string SocialNetworkUserId { get; set; }

        /// <summary>
        /// Send player stats by demand
        /// </summary>
        void ReportPlayerStats();

        void CompletedTutorial();

        /// <summary>
        /// Player achieves some level
        /// </summary>
        /// <param name="level"> Player new level </param>
        void AchievedLevel(UInt32 level);

        /// <summary>
        /// Player were rated in market app
        /// </summary>
        /// <param name="rating">Rate</param>
        /// <param name="maxRating">Max rate</param>
        void Rated(Single rating, UInt32 maxRating = 5);

        // Battle progress flow events

        /// <summary>
        /// Client battle started
        /// </summary>
        void ReportBattleStarted(BattleStartedEventData data);

        /// <summary>
        /// Action started
        /// </summary>
        void ReportActionStarted(BattleActionStartData data);

        /// <summary>
        /// Perform action in battle
        /// </summary>
        void ReportBattleAction(BattleActionData data);

        /// <summary>
        /// Client battle completed
        /// </summary>
        void ReportBattleCompleted(BattleEndEventData data);

        /// <summary>
        /// Player victory
        /// </summary>
        void ReportBattleVictory(BattleEndEventData data);

        /// <summary>
        /// Player defeat
        /// </summary>
        void ReportBattleDefeat(BattleEndEventData data);
        
        // Map events

        /// <summary>
        /// Player enter even, fortress, city location
        /// </summary>
        void ReportPlayerStatsInited();

        /// <summary>
        /// First client start or return to map screen
        /// </summary>
        /// <param name="levelName"> Type of location </param>
        void ReportMapShown(String levelName);

        /// <summary>
        /// Player clicks on map node
        /// </summary>
        /// <param name="nodeId">Node id in node ai</param>
        void ReportNodeSelected(UInt32 nodeId);

        /// <summary>
        /// Player starts movement to node using map form or map tools 
        /// </summary>
        /// <param name="startNodeId">Start node id</param>
        /// <param name="finishNodeId">Finish node id</param>
        void ReportTravelStarted(UInt32 startNodeId, UInt32 finishNodeId);

        /// <summary>
        /// Travel for player between nodes succesfully completed
        /// </summary>
        void ReportTravelFinished(UInt32 startNodeId, UInt32 finishNodeId, Int32 travelTime);

        /// <summary>
        /// Player starts battle. 
        /// </summary>
        void ReportBattleSelected(UInt32 nodeId, UInt32 battleId, String battleType = null);
        
        
        // WINDOW OPENED EVENTS

        void ReportArmyWindowOpened(String armyTabId, String windowtabId);

        /// <summary>
        /// Window-opened reports identify the opened tab by a string id rather than an enum.
        /// </summary>
        void ReportSpellbookWindowOpened(String spellbookTabId);

        void ReportJournalWindowOpened();

        void ReportInventoryWindowOpened(String inventoryTabId);

        void ReportCraftWindowOpened(String craftTabid);

        /// <summary>
        /// Both ids are unsigned, matching the node ids used by the travel and node-selection
        /// reports.
        /// </summary>
        void ReportQuestDialogOpened(UInt32 nodeId, UInt32 questId);

        void ReportDuelWindowOpened();

        void ReportRaidWindowOpened();

        void ReportPatrolWindowOpened();

        void ReportMailboxWindowOpened();

        void ReportClanWindowOpened(String clanTabId);

        void ReportMarketWindowOpened(String marketTabId);

        void ReportOfferWindowShown(String offerId);

        void ReportSettingsTabClicked();

        void ReportMessagesTabClicked(String messageTabId);

        void ReportFriendsTabClicked();

        /// <summary>
        /// Player progress state event
        /// </summary>
        void ReportCustomFormShown(String formName);

        // Currency and Item Event
        /// <summary>
        /// Initiate checkout.
        /// </summary>
        void ReportInitiatedCheckout(Int32 PaymentInfoAvailable,
                                            String ContentType,
                                            String ContentID,
                                            Int32 NumItems,
                                            String Currency,
                                            Single valueToSum);

        /// <summary>
        /// Avaliable to report as soon as bill has been validated.
        /// Avaliable reporting point for in-app purchase, check detail following this list. For store credit purchase or spent game currency within the game, once the player has confirmed the purchase, tag "Purchased event".
        /// </summary>
        void ReportPurchase(String ContentType,
                                    String ContentID,
                                    Int32 NumItems,
                                    String Currency,
                                    Single valueToSum);


        /// <summary>
        /// Unlike ReportPurchase it has no item count but adds a reason. Its parameters line up by
        /// name with the CONTENT_TYPE, CONTENT_ID, CURRENCY, VALUE_TO_SUM and REASON keys below.
        /// </summary>
        void ReportPurchaseCancelled(String ContentType,
                                            String ContentID,
                                            String Currency,
                                            Single valueToSum,
                                            String reason);
		

        /// <summary>
        /// valueToSum is an Int32 here, while the checkout and purchase reports take a Single.
        /// </summary>
        void ReportGainVirtualCurrency(String virtual_currency_name,
                                            Int32 valueToSum,
                                            String source);

        /// <summary>
        /// source pairs with the SOURCE key; CurrencyAndItemPropertyValues.SHOP is one value it can
        /// take.
        /// </summary>
        void ReportItemTaken(String ContentType,
                                    String ContentID,
                                    Int32 NumItems,
                                    String source);

        /// <summary>
        /// Evolve details travel in one data object, keyed by the EVOLVE_* property names.
        /// </summary>
        void ReportItemEvolved(ItemEvolveData data);

        /// <summary>
        /// Takes the same MailReward type that the mail reward widget displays.
        /// </summary>
        void ReportMailRewardTaken(MailReward data);

        // Creatures event
        void ReportNewUnitTaken(NewUnitTakenData data);

        /// <summary>
        /// Creature reports take data objects whose fields map to CreaturesPropertyNames keys.
        /// </summary>
        void ReportArmySlotFilled(ArmySlotFilledData data);

        void ReportUnitPromoted(UnitPromotedData data);
    }
}


namespace Common.Statistics.Constants
{
    /// <summary>
    /// Event name values are snake_case strings and are matched exactly by whatever consumes them.
    /// </summary>
    public static class BattleFlowEventNames
    {
        public const String BATTLE_STARTED = "battle_started";

        public const String ACTION_STARTED = "action_started";

        public const String BATTLE_ACTION = "battle_action";

        public const String ROUND_COMPLETED = "round_completed";

        public const String BATTLE_COMPLETED = "battle_completed";

        public const String BATTLE_VICTORY = "battle_victory";

        public const String BATTLE_DEFEAT = "battle_defeat";
    }

    /// <summary>
    /// Keys containing {0} are templates for string.Format. For example,
    /// string.Format(PLAYER_A_ITEM_NUM, 2) gives "playerA_item2", so one key exists per slot index.
    /// </summary>
    public static class BattleFlowPropertyNames
    {
        public const String LOAD_TIME_MS = "load_time_ms";

        public const String PLAYER_A_ITEM_NUM = "playerA_item{0}";
        
        public const String PLAYER_B_ITEM_NUM = "playerB_item{0}";
        
        public const String PLAYER_A_CREATURE_ID_NUM = "playerA_creature_id{0}";

        public const String PLAYER_B_CREATURE_ID_NUM = "playerB_creature_id{0}";

        public const String ROUND_N = "round_n";

        public const String CURRENT_CREATURE = "current_creature";

        public const String CURRENT_PLAYER_ID = "current_player";

        public const String CASTER_ID = "caster_id";

        public const String TARGET_ID = "target_id";

        public const String USED_ABILITY_ID = "used_ablity_id";

        public const String USED_SPELL_ID = "used_spell_id";

        public const String DAMAGE_DEALT = "damage_dealt";

        public const String HEAL_DEALT = "heal_dealt";

        public const String STATUS_APLIED = "status_applied";

        /// <summary>
        /// With index 1 this gives "trophies_dropped_id1".
        /// </summary>
        public const String TROPHIES_DROPPED_ID_NUM = "trophies_dropped_id{0}";

        /// <summary>
        /// This template has an N before the index, so index 1 gives "trophies_dropped_qtN1", not
        /// the same pattern as the matching id key; consumers must use these exact strings.
        /// </summary>
        public const String TROPHIES_DROPPED_QT_NUM = "trophies_dropped_qtN{0}";

        public const String AUTOBATTLE_TOGGLED = "autobattle_toggled";

        public const String RESULT = "result";

        public const String COMPLETION_TIME_MS = "completion_time_ms";

        public const String EXP_REWARD = "exp_reward";

        public const String GOLD_REWARD = "gold_reward";

        public const String RATING_REWARD = "rating_reward";

        /// <summary>
        /// Reward item keys use no N, so index 2 gives "item_reward_id2" and "item_reward_qt2".
        /// </summary>
        public const String ITEM_REWARD_ID_NUM = "item_reward_id{0}";

        public const String ITEM_REWARD_QT_NUM = "item_reward_qt{0}";

        public const String CREATURE_REWARD_ID = "creature_reward_id";

        public const String CREATURE_REWARD_QT = "creature_reward_qt";
    }

    /// <summary>
    /// Event names for creature acquisition and promotion, in snake_case.
    /// </summary>
    public static class CreaturesEventNames
    {
        public const String NEW_UNIT_TAKEN = "new_unit_taken";

        public const String ARMY_SLOT_FILLED = "army_slot_filled";

        public const String UNIT_PROMOTED = "unit_promoted";
    }

    public static class CreaturesPropertyNames
    {
        public const String UNIT_ID = "unit_id";

        public const String LEVEL = "level";

        public const String RARITY = "rarity";

        public const String SOURCE = "source";

        public const String SLOT_ID = "slot_id";

        /// <summary>
        /// Unlike the neighbouring keys this value is capitalised, and it stays "Success" exactly
        /// when sent.
        /// </summary>
        public const String SUCCESS = "Success";
    }

    /// <summary>
    /// Values mix PascalCase ("Purchased") and snake_case ("item_taken"). Each must be sent as
    /// written, since the strings differ by case and style.
    /// </summary>
    public static class CurrencyAndItemEventNames
    {
        public const String ADDED_PAYMENT_INFO = "AddedPaymentInfo";

        public const String SPENT_CREDITS = "SpentCredits";

        public const String INITIATED_CHECKOUT = "InitiatedCheckout";

        public const String PURCHASED = "Purchased";

        public const String PURCHASE_CANCELLED = "purchase_cancelled";

        public const String GAIN_VIRTUAL_CURRENCY = "gain_virtual_currency";

        public const String ITEM_TAKEN = "item_taken";

        public const String ITEM_EVOLVED = "item_evolved";

        public const String MAIL_REWARD_TAKEN = "mail_reward_taken";
    }

    /// <summary>
    /// Store keys are PascalCase, except virtual_currency_name, valueToSum, reason and source.
    /// </summary>
    public static class CurrencyAndItemPropertyNames
    {
        // Store
        public const String CONTENT_ID = "ContentID";

        public const String CONTENT_TYPE = "ContentType";

        public const String VIRTUAL_CURRENCY_NAME = "virtual_currency_name";

        public const String CURRENCY = "Currency";

        public const String NUM_ITEMS = "NumItems";

        public const String PAYMENT_INFO_AVAILABLE = "PaymentInfoAvailable";

        public const String VALUE_TO_SUM = "valueToSum";

        public const String REASON = "reason";

        public const String SOURCE = "source";

        // Item evolve
        public const String EVOLVE_COST_GOLD = "evolve_cost_gold";

        /// <summary>
        /// The crystal cost key is abbreviated to "crys" in the sent string.
        /// </summary>
        public const String EVOLVE_COST_CRYSTAL = "evolve_cost_crys";

        public const String EVOLVE_DIRECTION = "direction";

        /// <summary>
        /// Cost component keys include N, so index 0 gives "evolve_cost_idN0" and
        /// "evolve_cost_qtN0".
        /// </summary>
        public const String EVOLVE_COST_ID_NUM = "evolve_cost_idN{0}";

        public const String EVOLVE_COST_QT_NUM = "evolve_cost_qtN{0}";

        // Mail reward taken
        public const String REWARD_ID = "reward_id";
    }

    /// <summary>
    /// Unlike the classes above, these are values to put under a key, not keys: SHOP for a source,
    /// and MIN or MAX under the "direction" key.
    /// </summary>
    public static class CurrencyAndItemPropertyValues
    {
        public const String SHOP = "shop";

        public const String EVOLVE_DIRECTION_MIN = "min";

        public const String EVOLVE_DIRECTION_MAX = "max";
    }
}
