/*
 * Turns stored player events, delivered as PlayerRuntimeEventsData, into client-side reactions:
 * chat lines, queued UI tasks, statistics calls to the social network API, and updates to player
 * data. processStoredEvent switches on the event's message type and casts messageData to the
 * payload type that case expects. It then writes localized text through AddChatItem, queues tasks
 * on the logic session, or hands the data to managers such as the dungeon manager or the clan
 * invite manager. Chat output only appears after setActiveChatWidget has supplied a widget.
 * Several cases resolve a sender's name through an asynchronous friends bar cache lookup, and
 * purchases and inventory changes end by queuing a deferred check that may offer to activate or
 * use the new item.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Network.Core.BinSaver;
using Loot;
using Gui;
using DataStructs;
using Protocol;
using Clans;
using Logic;
using Common;


/// <summary>
/// Holds the session and chat widget used while dispatching events and keeps no other per-event
/// state. Some cases read and then reset static flags on forms such as SpecialOfferForm,
/// RedBrilliantForm and PremiumLicenseShopFormBase, so a purchase is attributed to the form it came
/// from exactly once.
/// </summary>
public class StoredEventProcessor
{
    // ---------------------------------
    // Members
    // ---------------------------------
    private LogicSession _session;
    /// <summary>
    /// Target for every chat line written by AddChatItem. It stays null until setActiveChatWidget
    /// is called, and while it is null, chat output is skipped without error; dialogs, tasks and
    /// statistics are unaffected.
    /// </summary>
    private ChatWidget _chatWidget;
    /// <summary>
    /// Class-wide logger used for failed lookups and unexpected payloads; the purchase path also
    /// reports some problems through UnityEngine.Debug.LogError instead.
    /// </summary>
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(StoredEventProcessor));

    // ---------------------------------
    // Construct/Destruct
    // ---------------------------------
    public StoredEventProcessor(LogicSession session)
    {
        // Keeps the session used by most cases for item lookups, player data and task queuing.
        // Other cases fetch GameCore.getSession() at call time, so both sources are used side by
        // side in this class.
        _session = session;
    }

    // ---------------------------------
    // Public methods
    // ---------------------------------
    public void setActiveChatWidget(ChatWidget chatWidget)
    {
        // Replaces the widget outright; passing null turns chat output off again without affecting
        // dialogs, tasks or statistics.
        _chatWidget = chatWidget;
    }

    // Handle incoming world event for show world event string events
    public void processStoredEvent(PlayerRuntimeEventsData evt)
    {
        // A null event is ignored. Message types with no case below also leave the switch with no
        // effect.
        if (evt == null)
            return;
        // Each case assumes messageData holds the payload type for its message type. Direct casts
        // throw InvalidCastException on a mismatch, while cases that use 'as' get null and then
        // skip or log instead.
        switch (evt.msgType)
        {
            // Three phases run in order: statistics for crystal purchases or for one specific
            // money purchase, then a chat and informer notice unless the item was marked silent,
            // and finally a deferred attempt to activate the bought item.
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY:
                {
                    // Set true right before its only check, so the Royal_Shop_Purchase goal is
                    // sent once per crystal purchase event whose item has a premium shop entry.
                    bool isFirstMsgInChain = true;
                    // Player level is sent as a string with every custom statistics event in this
                    // case; it falls back to 0 without a session.
                    uint level = _session == null ? 0 : _session.playerData.description.level;
                    SharedTypes.TryPurchaseItem purchaseInfo = (SharedTypes.TryPurchaseItem)evt.messageData;

                    // Null when the item is not in the premium shop. That null gates the whole
                    // crystal statistics block, and the same entry supplies the price later when
                    // fromPremiumShop is set.
                    SharedTypes.ItemForCredits2 itemFromShop = ShopHelper.getPremiumShopItem(purchaseInfo.itemId);
                    // stat event
                    SocialNetworkApi sna = GameCore.getSocialNetworkApi();
                    if (sna != null)
                    {
                        // Crystal purchases send statistics only when a premium shop entry exists;
                        // money purchases send statistics only for the single item id tested
                        // further down.
                        if (purchaseInfo.moneyType == SharedTypes.MoneyType.Crystal)
                        {
                            if (itemFromShop != null)
                            {
                                if (isFirstMsgInChain)
                                {
                                    sna.SendStatisticsInfo("Goal", "Royal_Shop_Purchase", null, null);
                                    isFirstMsgInChain = false;
                                }

                                string itemAsString = purchaseInfo.itemId.ToString();
                                string statSubcategory = string.Empty;
                                string statAction = string.Empty;

                                // This lookup is only used for the item's statName and for its
                                // display name in log text; a null result is logged here.
                                Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(purchaseInfo.itemId);
                                if (itemDesc == null)
                                {
                                    UnityEngine.Debug.LogError("processStoredEvent: server-side purchase with illegal item [" + purchaseInfo.itemId.ToString() + "].");
                                }

                                // this is a stat tracking string; shouldn't be localised
                                if (!string.IsNullOrEmpty(itemFromShop.st1))
                                {
                                    // The stat label prefers the shop entry's st1, then the item's
                                    // statName, and otherwise keeps the numeric id string and logs
                                    // it. E.g. with st1 empty and statName set, the statName
                                    // becomes the label.
                                    itemAsString = itemFromShop.st1;
                                }
                                else if (!string.IsNullOrEmpty(itemDesc.statName))
                                {
                                    itemAsString = itemDesc.statName;
                                }
                                else
                                {
                                    // this should never happen!
                                    UnityEngine.Debug.LogError("processStoredEvent: StatName is not set for item[" + itemAsString + "," + itemDesc.name + "].");
                                }

                                // st2 and st3 from the shop entry become the subcategory and the
                                // action; statAction is the event name used by the premium license
                                // statistics below.
                                statSubcategory = itemFromShop.st2;
                                statAction = itemFromShop.st3;

                                // check if we need to collect license stat
                                if (_session.baseCoefficients.premiumLicenseShopContent.Contains(purchaseInfo.itemId) && Gui.PremiumLicenseShopFormBase.PurchaseFormType != PremiumLicenseShopFormBase.PremiumLicenseFormType.None)
                                {
                                    // check if statAction string is not empty
                                    if (string.IsNullOrEmpty(statAction))
                                    {
                                        // this should never happen, abd we will use item id instead
                                        statAction = purchaseInfo.itemId.ToString();
                                        UnityEngine.Debug.LogError("processStoredEvent: [PremiumLicense] StatSubcategory is not set for item[" + statAction + "," + itemDesc.name + "].");
                                    }

                                    // send real pack purchase
                                    if (purchaseInfo.crystalCount > 0)
                                    {
                                        // License statistics run only when the item is in the
                                        // premium license shop content and a license form has
                                        // recorded itself as the purchase source; that form type
                                        // selects the source description passed in. The
                                        // real-crystal portion is sent here only when it is above
                                        // zero, with the count and player level as strings.
                                        sna.SendCustomEventStatisticsJS(statAction, PremiumLicenseShop.SourceFormDescriptions[Gui.PremiumLicenseShopFormBase.PurchaseFormType], "Price", "Real", purchaseInfo.crystalCount.ToString(), level.ToString());
                                    }

                                    // send bonus pack purchase
                                    if (purchaseInfo.freeCrystalCount > 0)
                                    {
                                        // The bonus portion is sent as a separate event with the
                                        // same action and source. A purchase paid with both kinds
                                        // therefore produces two license events.
                                        sna.SendCustomEventStatisticsJS(statAction, PremiumLicenseShop.SourceFormDescriptions[Gui.PremiumLicenseShopFormBase.PurchaseFormType], "Price", "Bonus", purchaseInfo.freeCrystalCount.ToString(), level.ToString());
                                    }

                                    // Clears the source marker so a later purchase that did not
                                    // come from a license form is not attributed to one.
                                    Gui.PremiumLicenseShopFormBase.PurchaseFormType = Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType.None;
                                }

                                // Bonus crystals are reported first: a payment record tagged
                                // Bonus, plus a MoneyFlow event with the amount negated. E.g.
                                // freeCrystalCount 15 sends the value string "-15"; multiplying by
                                // -1L widens to long before the sign flips.
                                if (purchaseInfo.freeCrystalCount > 0)
                                {
                                    sna.SendPaymentStatistics(purchaseInfo.itemId, (ulong)purchaseInfo.freeCrystalCount, (int)purchaseInfo.count, "Bonus");
                                    // user spend crystals
                                    sna.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", "Bonus", null, (-1L * purchaseInfo.freeCrystalCount).ToString(), level.ToString());
                                }

                                // Real crystals repeat the pattern without a tag and with the Real
                                // flow label. A purchase that mixes both currencies yields two
                                // payment records and two MoneyFlow events.
                                if (purchaseInfo.crystalCount > 0)
                                {
                                    sna.SendPaymentStatistics(purchaseInfo.itemId, (ulong)purchaseInfo.crystalCount, (int)purchaseInfo.count);
                                    // user spend crystals
                                    sna.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", "Real", null, (-1L * purchaseInfo.crystalCount).ToString(), level.ToString());
                                }

                                // The special offer flag is consumed here, and one extra payment
                                // record is sent with the sum of both portions. E.g. 10 free plus
                                // 20 real crystals sends 30 tagged SpecialOffer.
                                if (SpecialOfferForm.PurchaseMadeFromThisForm)
                                {
                                    SpecialOfferForm.PurchaseMadeFromThisForm = false;
                                    sna.SendPaymentStatistics(purchaseInfo.itemId, (ulong)(purchaseInfo.freeCrystalCount + purchaseInfo.crystalCount), (int)purchaseInfo.count, "SpecialOffer");
                                }
                            }
                        }
                        else if (purchaseInfo.moneyType == SharedTypes.MoneyType.Money && purchaseInfo.itemId == 1179340541u)
                        {
                            // Money purchases send statistics only for this one item id, using
                            // visiblePrice as the value; any other money purchase sends none.
                            sna.SendCustomEventStatisticsJS("Repick", "Fight", "aPvP", null, purchaseInfo.visiblePrice.ToString(), level.ToString());
                        }
                    }

                    // show inventory change info
                    {
                        // Looked up again here because the statistics block above may have been
                        // skipped entirely.
                        Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(purchaseInfo.itemId);

                        if (itemDesc != null)
                        {

                            // If the item is in the silent purchase list don't show the purchase info
                            if (ShopHelper.SilentPurchasesList.Contains(itemDesc.uid))
                            {
                                // Each silent entry suppresses exactly one notification: the
                                // matching uid is removed, so the next purchase of the same item
                                // is shown normally.
                                ShopHelper.SilentPurchasesList.Remove(itemDesc.uid);
                            }
                            else
                            {
                                // Price stays 0 when neither the premium shop nor the current
                                // node's shop supplies one, and the informer then shows a total of
                                // 0.
                                int price = 0;
                                bool isCrystals = false;

                                // Premium shop purchases take the shop entry's actualPrice and
                                // count as crystals for any money type other than Money. Node shop
                                // purchases always show a non-crystal price.
                                if (purchaseInfo.fromPremiumShop)
                                {
                                    price = itemFromShop.actualPrice;
                                    isCrystals = !(purchaseInfo.moneyType == SharedTypes.MoneyType.Money);
                                }
                                else if (Location.instance != null && Location.instance.currentNode != null)
                                {
                                    // Node shop contents are keyed by a global id built from the
                                    // location uid and the current node uid; the bought item is
                                    // found in that list by item id.
                                    uint gloabalId = PlayerPersistentData.getGlobalNodeId(Location.instance.uid, Location.instance.currentNode.uid);
                                    List<SharedTypes.NodeShopItemDescription> items = _session.playerData.getNodeShop(gloabalId);
                                    if (items != null)
                                    {
                                        SharedTypes.NodeShopItemDescription nsInfo = items.Find(fs => fs.itemId == purchaseInfo.itemId);
                                        if (nsInfo != null)
                                        {
                                            price = (int)nsInfo.actualPrice.moneyPrice;
                                        }
                                    }
                                }

                                // The helper multiplies this count by the unit price for the
                                // informer text.
                                _showPurchaseInfo(itemDesc, (int)purchaseInfo.count, price, isCrystals);
                            }
                        }
                        else
                        {
                            _log.Error("Can't get item by id '{0}'.", purchaseInfo.itemId);
                        }
                    }

                    // Runs even when the item lookup failed or the notice was silenced; the
                    // deferred task looks the item up again when it fires.
                    _processInventoryChangesTryActivateItem(purchaseInfo.itemId);
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY:
                {
                    // Real-money purchases write the chat line before any lookup, so it appears
                    // even for an unknown item; statistics need the item to resolve.
                    SharedTypes.PurchaseForCreditsData purchaseData = (SharedTypes.PurchaseForCreditsData)evt.messageData;

                    // show message about buying
                    string itemName = TextManager.Singleton.GetText(string.Format("item_system_{0}_name", purchaseData.itemId));

                    // The item name comes from a key built from the item id, e.g. item id 42 gives
                    // item_system_42_name, and is formatted with the purchased count.
                    string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PURCHASE_IN_FB_SHOP", itemName, purchaseData.count);
                    AddChatItem(0, msgText);

                    Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(purchaseData.itemId);
                    SharedTypes.ItemForCredits2 itemFromShop = ShopHelper.getPremiumShopItem(purchaseData.itemId);

                    if (itemDesc != null)
                    {
                        // stat event
                        SocialNetworkApi sna = GameCore.getSocialNetworkApi();
                        if (sna != null)
                        {
                            // The goal statistic is sent for every resolved real-money purchase;
                            // the remaining events are limited to items in the Crystal category.
                            sna.SendStatisticsInfo("Goal", "Royal_Shop_Purchase", null, null);
                            if (itemDesc.category == ItemDecl.ItemCategories.Crystal)
                            {
                                uint level = 0;
                                if (_session != null)
                                    level = _session.playerData.description.level;

                                if (purchaseData != null)
                                {
                                    // Passes the purchased item id to the tablet's
                                    // transaction-completed handler before the statistics events
                                    // below.
                                    Tablet.OnTransactionCompletteEvent(purchaseData.itemId);
                                }

                                // user buys crystal with money
                                sna.SendCustomEventStatisticsJS(itemDesc.value.ToString(), "BuyPrice", "Crystals", null, (itemFromShop != null) ? itemFromShop.actualPrice.ToString() : itemDesc.itemPrice.ToString(), level.ToString());
                                // user buy item
                                sna.SendCustomEventStatisticsJS(itemDesc.value.ToString(), "BuyCount", "Crystals", null, "1", level.ToString());

                                // The flag set by the red brilliant form is consumed once, so its
                                // offer event is sent only for the purchase that followed it. The
                                // price prefers the shop's actualPrice and falls back to
                                // itemPrice.
                                if (RedBrilliantForm.PurchaseMadeFromThisForm)
                                {
                                    RedBrilliantForm.PurchaseMadeFromThisForm = false;
                                    // user buy item
                                    sna.SendCustomEventStatisticsJS(itemDesc.statName, "RedBrilliantOffer", "Buy", itemDesc.statCategory, (itemFromShop != null) ? itemFromShop.actualPrice.ToString() : itemDesc.itemPrice.ToString(), level.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        _log.Error("Can't get item by id '{0}'.", purchaseData.itemId);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXP_CHANGED:
                {
                    // The counter cases share one pattern: a zero change is silent, the sign picks
                    // the INC or DEC key, and the absolute value is formatted. E.g. -25 uses the
                    // DEC key with "25". Math.Abs throws OverflowException for long.MinValue, and
                    // the int cast keeps only the low 32 bits.
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    if (ds.data != 0)
                    {
                            string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_EXP_CHANGED_INC" : "MESSAGE_TYPE_EXP_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_STAMINA_CHANGED:
                {
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    if (ds.data != 0)
                    {
                            string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_STAMINA_CHANGED_INC" : "MESSAGE_TYPE_STAMINA_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                    // Called even when the change is zero, passing the signed change narrowed to
                    // int.
                    Tablet.StartDelayedPush(DelayedPushType.DPT_STAMINA, (int) ds.data);
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_WARPOINTS_CHANGED:
                {
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    if (ds.data != 0)
                    {
                            string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_WARPOINTS_CHANGED_INC" : "MESSAGE_TYPE_WARPOINTS_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LEADERSHIP_CHANGED:
                {
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    if (ds.data != 0)
                    {
                            string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_LEADERSHIP_CHANGED_INC" : "MESSAGE_TYPE_LEADERSHIP_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_MONEY_CHANGED:
                {
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    if (ds.data != 0)
                    {
                        string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_MONEY_CHANGED_INC" : "MESSAGE_TYPE_MONEY_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CRYSTAL_CHANGED:
                {
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    if (ds.data != 0)
                    {
                        // if positive
                        if (ds.data > 0)
                        {
                            // Positive crystal changes are also reported as Real MoneyFlow with a
                            // positive amount, the opposite sign of the purchase case; decreases
                            // only produce the chat line.
                            SocialNetworkApi sna = GameCore.getSocialNetworkApi();
                            if (sna != null)
                            {
                                // user buy for real money
                                uint level = _session.playerData.description.level;
                                sna.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", "Real", null, ds.data.ToString(), level.ToString());
                            }
                        }
                        string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_CRYSTAL_CHANGED_INC" : "MESSAGE_TYPE_CRYSTAL_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FREE_CRYSTAL_CHANGED:
                {
                    // Mirrors the crystal case but labels the flow Bonus. It reuses the
                    // CRYSTAL_CHANGED chat keys, so the chat text is the same for free and real
                    // crystals.
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    if (ds.data != 0)
                    {
                        // if positive
                        if (ds.data > 0)
                        {
                            SocialNetworkApi sna = GameCore.getSocialNetworkApi();
                            if (sna != null)
                            {
                                // user buy for real money
                                uint level = _session.playerData.description.level;
                                sna.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", "Bonus", null, ds.data.ToString(), level.ToString());
                            }
                        }

                        string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_CRYSTAL_CHANGED_INC" : "MESSAGE_TYPE_CRYSTAL_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REPUTATION_CHANGED:
                {
                    SharedTypes.FractionInfo ds = (SharedTypes.FractionInfo)evt.messageData;
                    // Only gains produce a chat line; zero or negative reputation changes write
                    // nothing. The faction name key appends the faction id to player_param_7_.
                    if (ds.reputation > 0)
                    {
                        {
                            string fractionText = TextManager.Singleton.GetText("player_param_7_" + ds.fractionId.ToString());
                            string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_REPUTATION_CHANGED", fractionText, ds.reputation);
                            AddChatItem(0, msgText);
                        }
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CURRENCY_CHANGED:
                {
                    SharedTypes.FractionInfo ds = (SharedTypes.FractionInfo)evt.messageData;
                    // Same as the reputation case, but reads the currency field and uses its own
                    // message key.
                    if (ds.currency > 0)
                    {
                        {
                            string fractionText = TextManager.Singleton.GetText("player_param_7_" + ds.fractionId.ToString());
                            string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_CURRENCY_CHANGED", fractionText, ds.currency);
                            AddChatItem(0, msgText);
                        }
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESURRECT_CREATURES:
                {
                    SharedTypes.ArmyStoreDescriptionList ds = (SharedTypes.ArmyStoreDescriptionList)evt.messageData;

                    uint level = _session == null ? 0 : _session.playerData.description.level;

                    // Each resurrected stack gets one chat line. A stack also produces a Resurrect
                    // statistic when a premium shop item maps to that creature, using the shop
                    // entry's st1 to st3 labels and the resurrected count.
                    foreach (SharedTypes.ArmyStoreDescription arInfo in ds.armyStore)
                    {
                        string armyName = TextManager.Singleton.GetText("army_unit_" + arInfo.creature_id.ToString() + "_name");
                        string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_RESURRECT_CREATURES", armyName, arInfo.count);
                        AddChatItem(0, msgText);

                        // Send resurrect to stat
                        SharedTypes.ItemForCredits2 itemFromShop = ShopHelper.getPremiumShopItemFromUnit(arInfo.creature_id);
                        SocialNetworkApi sna = GameCore.getSocialNetworkApi();
                        if (sna != null && itemFromShop != null)
                        {
                            sna.SendCustomEventStatisticsJS(itemFromShop.st1, "Resurrect", itemFromShop.st2, itemFromShop.st3, arInfo.count.ToString(), level.ToString());
                        }
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVENTORY_CHANGED:
                {
                    // _processInventoryChanged writes the chat line and then queues the deferred
                    // activation attempt.
                    _processInventoryChanged(evt);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ARMY_CHANGED_BY_CHANGING_LEADERSHIP:
                {
                    string msgText = TextManager.Singleton.GetText("MESSAGE_TYPE_ARMY_CHANGED_BY_CHANGING_LEADERSHIP");
                    AddChatItem(0, msgText);
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GARRISON_CHANGED_BY_CHANGING_LEADERSHIP:
                {
                    string msgText = TextManager.Singleton.GetText("MESSAGE_TYPE_GARRISON_CHANGED_BY_CHANGING_LEADERSHIP");
                    AddChatItem(0, msgText);
                }
                break;
            // Three message types share one block. The runtime payload type, not the message type,
            // picks the branch: a booster result, a lottery box result, or a plain Int32 carrying
            // only the item id.
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ITEM_USED:    // Booster
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BOOSTER_OPENED:   // Booster
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LOTTERY_BOX_OPENED:   // LotteryBox
                {
                    SocialNetworkApi socApi = GameCore.getSocialNetworkApi();
                    // uint.MaxValue marks that no item id was found; only a recognised payload
                    // replaces it, and the check after the branches relies on it.
                    uint boosterUid = uint.MaxValue;

                    // Booster
                    SharedTypes.BoosterOpenedResult boosterResult = evt.messageData as SharedTypes.BoosterOpenedResult;

                    // Lottery Box
                    SharedTypes.LotteryBoxOpenedResult lotteryBoxResult = evt.messageData as SharedTypes.LotteryBoxOpenedResult;

                    if (boosterResult != null)
                    {
                        boosterUid = boosterResult.boosterItemId;
                        // Fixed three-slot result: every booster contributes three creature and
                        // count pairs, and all three are passed on.
                        List<BoosterForm.BoosterCreature> creatures = new List<BoosterForm.BoosterCreature>(3);
                        creatures.Add(new BoosterForm.BoosterCreature(boosterResult.creature1, boosterResult.count1));
                        creatures.Add(new BoosterForm.BoosterCreature(boosterResult.creature2, boosterResult.count2));
                        creatures.Add(new BoosterForm.BoosterCreature(boosterResult.creature3, boosterResult.count3));

                        if (socApi != null)
                        {
                            // Statistics tag the source with isFromInventory as a bool string.
                            socApi.SendLotteryBoxStatistics(boosterUid, creatures, new List<PostParamPair>() { new PostParamPair("isFromInventory", boosterResult.activatedFromInventary.ToString()) });
                        }

                        // Queues the booster reveal form with the inventory, silent and
                        // fullBoosterRest flags from the payload.
                        _session.addTask(new ShowBoosterFormTask(creatures, boosterUid, boosterResult.activatedFromInventary, boosterResult.isSilent, boosterResult.fullBoosterRest));
                    }
                    else if (lotteryBoxResult != null)
                    {
                        boosterUid = lotteryBoxResult.usedItemId;
                        List<LotteryBoxForm.LotteryBoxItem> items = new List<LotteryBoxForm.LotteryBoxItem>(3);
                        items.Add(new LotteryBoxForm.LotteryBoxItem(lotteryBoxResult.item1, lotteryBoxResult.count1));
                        items.Add(new LotteryBoxForm.LotteryBoxItem(lotteryBoxResult.item2, lotteryBoxResult.count2));
                        items.Add(new LotteryBoxForm.LotteryBoxItem(lotteryBoxResult.item3, lotteryBoxResult.count3));

                        if (socApi != null)
                        {
                            // Lottery boxes follow the booster path, tagging statistics with
                            // isGift instead.
                            socApi.SendLotteryBoxStatistics(boosterUid, items, new List<PostParamPair>() { new PostParamPair("isGift", lotteryBoxResult.isGift.ToString()) });
                        }

                        _session.addTask(new ShowLotteryBoxFormTask(items, boosterUid, lotteryBoxResult.isGift, lotteryBoxResult.isSilent));
                    }
                    else
                    {
                        SharedTypes.Int32DataStruct intDataStruct = evt.messageData as SharedTypes.Int32DataStruct;
                        if (intDataStruct != null)
                        {
                            boosterUid = (uint)intDataStruct.data;
                        }
                    }


                    // With an item id known, the item decides between the pack opening task and a
                    // chat line. A pack opens only when the item resolves, has type Any, and none
                    // of its contents matches the full-booster item id from base coefficients;
                    // otherwise, including an unknown item, the used-item chat line is written.
                    if (boosterUid != uint.MaxValue)
                    {
                        Loot.ItemDesc item = _session.itemsCollection.getItemDefaults(boosterUid);
                        if (item != null && item.type == ItemDecl.ItemTypes.Any
                                         && item.itemContents.Find(itemContent => { return itemContent.uid == _session.baseCoefficients.fullBoosterItemId; } ) == null)
                        {
                            _session.addTask(new ShowPackOpenTask(boosterUid));
                        }
                        else
                        {
                            string boosterName = TextManager.Singleton.GetText("item_system_" + boosterUid + "_name");

                            // Add info box about used booster item
                            string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_ITEM_USED", boosterName);
                            AddChatItem(0, msgText);
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PROMO_CODE_ACTIVATED:
                {
                    // Show info message about promo code activation result
                    InfoMessageTask infoTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    // The dialog task is built before the switch. Each branch sets title and text
                    // and queues it, except the Tegra3 success path, which uses the informer and
                    // leaves the task unused.
                    SharedTypes.PromoCodeActivationData data = (SharedTypes.PromoCodeActivationData)evt.messageData;

                    switch (data.result)
                    {
                        case SharedTypes.PromoCodeActivationData.ActivationResult.WrongPlatform:
                            infoTask.setTitle("MT_Error");
                            infoTask.setText("MESSAGE_TYPE_PROMO_CODE_WRONG_PLATFORM");
                            _session.addTask(infoTask);
                            break;
                        case SharedTypes.PromoCodeActivationData.ActivationResult.AlreadyUsed:
                            infoTask.setTitle("MT_Error");
                            infoTask.setText("MESSAGE_TYPE_PROMO_CODE_ALREADY_USED");
                            _session.addTask(infoTask);
                            break;
                        case SharedTypes.PromoCodeActivationData.ActivationResult.Succses:
                            {
                                string itemName = TextManager.Singleton.GetText("item_system_" + data.itemId.ToString() + "_name");

                                // On this chip, the success notice goes to the session informer as
                                // a popup message instead of a dialog.
                                if (VideoChip.isTegra3)
                                {
                                    string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PROMO_CODE_ACTIVATED_POPUP", itemName, data.count);
                                    GameCore.getSession()._informer.addMessage(msgText);
                                }
                                else
                                {
                                    infoTask.setTitle("MT_Info");
                                    infoTask.setText("MESSAGE_TYPE_PROMO_CODE_ACTIVATED", itemName, data.count);
                                    _session.addTask(infoTask);
                                }
                            }
                            break;
                        default:
                            infoTask.setTitle("MT_Error");
                            infoTask.setText("MESSAGE_TYPE_PROMO_CODE_ACTIVATION_ERROR");
                            _session.addTask(infoTask);
                            break;
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_AUTOESCAPED_FROM_BATTLE:
                // Warning dialog with fixed title and text; the payload is not read.
                InfoMessageTask warningInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                _session.addTask(warningInfo);
                warningInfo.setTitle("MT_Warning");
                warningInfo.setText("MESSAGE_TYPE_AUTOESCAPED_FROM_BATTLE");
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_START:
                {
                    var info = (SharedTypes.GlobalImpacts.GlobalImpactDescription)evt.messageData;
                    var impactDescr = GameCore.getSession().globalImpacts.getGlobalImpact(info.impactId);
                    // An impact unknown to the session registry is treated as time-limited. A
                    // known impact that is not shown in the buffs bar ends processing with no chat
                    // line or task.
                    bool isLimited = true;
                    if (impactDescr != null)
                    {
                        if (!impactDescr.showInBuffsBar) return;
                        isLimited = impactDescr.isTimeLimited;
                    }
                    // Time-limited impacts also queue the license form for the current location
                    // form; the last argument is false here and true in the prolongation case.
                    if (isLimited)
                        _session.addTask(new ShowLicenseTask(info.impactId, _session.location.form, false));
                    // The expiry arrives as Unix time and is converted to local time before being
                    // formatted into the message.
                    DateTime time = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(info.expDateTime);
                    // Unlimited impacts use a separate key, although the formatted date is still
                    // passed as an argument; the impact name is passed as a key built from the
                    // impact id.
                    string msgText = TextManager.Singleton.ParseAndFormat(isLimited ? "MESSAGE_TYPE_IMPACT_START" : "MESSAGE_TYPE_IMPACT_START_UNLIMITED", "impact_name_" + info.impactId.ToString(), ZENRAVIA.Server.Times.TimeManager.getDateTimeString(time));
                    AddChatItem(0, msgText);
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_END:
                {
                    var info = (SharedTypes.GlobalImpacts.GlobalImpactDescription)evt.messageData;
                    var impactDescr = GameCore.getSession().globalImpacts.getGlobalImpact(info.impactId);
                    // Same lookup rules as the start case, but an ending impact only writes chat
                    // text and queues no form.
                    bool isLimited = true;
                    if (impactDescr != null)
                    {
                        if (!impactDescr.showInBuffsBar) return;
                        isLimited = impactDescr.isTimeLimited;
                    }
                    DateTime time = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(info.expDateTime);
                    string msgText = TextManager.Singleton.ParseAndFormat(isLimited ? "MESSAGE_TYPE_IMPACT_END" : "MESSAGE_TYPE_IMPACT_END_UNLIMITED", "impact_name_" + info.impactId.ToString(), ZENRAVIA.Server.Times.TimeManager.getDateTimeString(time));
                    AddChatItem(0, msgText);
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_PROLONGATE:
                {
                    var info = (SharedTypes.GlobalImpacts.GlobalImpactDescription)evt.messageData;
                    var impactDescr = GameCore.getSession().globalImpacts.getGlobalImpact(info.impactId);
                    bool isLimited = true;
                    if (impactDescr != null)
                    {
                        if (!impactDescr.showInBuffsBar) return;
                        isLimited = impactDescr.isTimeLimited;
                    }
                    if (isLimited)
                        _session.addTask(new ShowLicenseTask(info.impactId, _session.location.form, true));
                    DateTime time = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(info.expDateTime);
                    // Unlike start and end, prolongation uses one chat key whether or not the
                    // impact is time-limited.
                    string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_IMPACT_PROLONGATE", "impact_name_" + info.impactId.ToString(), ZENRAVIA.Server.Times.TimeManager.getDateTimeString(time));
                    AddChatItem(0, msgText);
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_STARTED:
                {
                    SharedTypes.Int32DataStruct ds = (SharedTypes.Int32DataStruct)evt.messageData;
                    // The same value is given to a DigitsFormat that serves as the context key
                    // resolver and as the plain message argument, and is then handed to the
                    // tablet's delayed patrol push.
                    string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PATROL_STARTED", new Common.ContextKeyResolver(new Common.DigitsFormat(ds.data).OnContextParam), ds.data);
                    AddChatItem(0, msgText);
                    Tablet.StartDelayedPush(DelayedPushType.DPT_PATROL, ds.data);
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_FINISHED:
                {
                    SharedTypes.Int32DataStruct ds = (SharedTypes.Int32DataStruct)evt.messageData;
                    // Convert.ToBoolean turns any nonzero value into true, which selects the
                    // aborted text; 0 selects the finished text.
                    bool isCanceled = System.Convert.ToBoolean(ds.data);
                    string msgText = TextManager.Singleton.ParseAndFormat(isCanceled ? "MESSAGE_TYPE_PATROL_ABORTED" : "MESSAGE_TYPE_PATROL_FINISHED");
                    AddChatItem(0, msgText);
                    // The delayed patrol push gets 0 for both finished and aborted patrols.
                    Tablet.StartDelayedPush(DelayedPushType.DPT_PATROL, 0);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_ADDED:
                {
                    SharedTypes.ArmyStoreDescription arInfo = (SharedTypes.ArmyStoreDescription)evt.messageData;
                    // A positive count uses the added key and a zero or negative count the removed
                    // key, always with the absolute count; e.g. -3 gives the removed text with 3.
                    string msgText = TextManager.Singleton.ParseAndFormat(arInfo.count > 0 ? "MESSAGE_TYPE_CREATURE_ADDED" : "MESSAGE_TYPE_CREATURE_REMOVED", "army_unit_" + arInfo.creature_id.ToString() + "_name", Math.Abs(arInfo.count));
                    AddChatItem(0, msgText);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_RESURRECT:
                {
                    SharedTypes.ArmyStoreDescription arInfo = (SharedTypes.ArmyStoreDescription)evt.messageData;
                    string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_CREATURE_RESURRECT", "army_unit_" + arInfo.creature_id.ToString() + "_name", Math.Abs(arInfo.count));
                    AddChatItem(0, msgText);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_STARTUP_NOTIFICATION:
                {
                    SharedTypes.StartupNotification ds = (SharedTypes.StartupNotification)evt.messageData;
                    if (ds != null)
                    {
                        InfoMessageTask startupTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                        GameCore.getSession().addTask(startupTask);
                        startupTask.setTitle("MT_Info");
                        // The notification's message is shown as literal text rather than looked
                        // up as a text key.
                        startupTask.setSimpleText(ds.message);
                    }
                    else
                        _log.Error("StartupNotification data is null.");
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_HERO_LEVELUP:
                {
                    SharedTypes.LevelUpData ds = (SharedTypes.LevelUpData)evt.messageData;
                    if (ds != null)
                    {
                        // show level reached message
                        string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_HERO_LEVELUP", ds.level);
                        AddChatItem(0, msgText);

                        // Share with social networks
                        SocialNetworkApi socApi = GameCore.getSocialNetworkApi();
                        if (socApi != null)
                        {
                            // Publishes the level, then sends a LevelUp event with the level
                            // string as both the label and the level argument.
                            socApi.PublishLevel(ds.level);
                            string lvlStr = ds.level.ToString();
                            socApi.SendCustomEventStatisticsJS("LevelUp", "Level", lvlStr, null, null, lvlStr);
                        }

                        // The rate prompt is tried only when the reached level is exactly 5.
                        if (ds.level == 5)
                        {
                            RateusMessageForm.tryShow();
                        }
                    }
                    // Shows pop up with Level Reached
                    _session.addTask(new ShowLeveUpTask(ds));
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BAN_SET:
                {
                    SharedTypes.Restrict msg = (SharedTypes.Restrict)evt.messageData;
                    if (msg != null)
                    {
                        var expiry = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(msg.time);
                        var reasonString = TextManager.Singleton.ParseAndFormat("MESSAGE_SUBTYPE_BAN_" + msg.reason);
                        // Three outcomes: reason above 0 with time above 0 gives a timed ban
                        // showing the expiry, reason above 0 with time 0 gives a permanent ban,
                        // and reason 0 or below gives the disconnected text. The reason subtype
                        // key is built from the reason number in every case.
                        string chatMsgText = msg.reason > 0 ? 
                            (msg.time > 0 ? TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_BAN_SET", ZENRAVIA.Server.Times.TimeManager.getDateTimeString(expiry), reasonString)
                                          : TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PERMANENT_BAN_SET", reasonString))
                            : TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DISCONNECTED", reasonString);
                        AddChatItem(0, chatMsgText);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BAN_UNSET:
                {
                    // Lifting a ban produces both a chat line and an info dialog.
                    var chatMsgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_BAN_UNSET_TO_CHAT");
                    AddChatItem(0, chatMsgText);

                    InfoMessageTask banInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    banInfo.setTitle("MT_Info");
                    banInfo.setText("MESSAGE_TYPE_BAN_UNSET");
                    GameCore.getSession().addTask(banInfo);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GAG_SET:
                {
                    SharedTypes.Restrict msg = (SharedTypes.Restrict)evt.messageData;
                    if (msg != null)
                    {
                        var expiry = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(msg.time);
                        var reasonString = TextManager.Singleton.ParseAndFormat("MESSAGE_SUBTYPE_GAG_" + msg.reason);
                        // A time of 0 or below selects the permanent gag texts for both the chat
                        // line and the dialog; a positive time shows the local expiry in each.
                        string chatMsgText = msg.time > 0 ? TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_GAG_SET_TO_CHAT", ZENRAVIA.Server.Times.TimeManager.getDateTimeString(expiry), reasonString)
                                                          : TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PERMANENT_GAG_SET_TO_CHAT", reasonString);
                        AddChatItem(0, chatMsgText);

                        InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                        gagInfo.setTitle("MT_Warning");
                        if (msg.time > 0)
                        {
                            gagInfo.setText("MESSAGE_TYPE_GAG_SET", ZENRAVIA.Server.Times.TimeManager.getDateTimeString(expiry), reasonString);
                        }
                        else
                        {
                            gagInfo.setText("MESSAGE_TYPE_PERMANENT_GAG_SET", reasonString);
                        }
                        GameCore.getSession().addTask(gagInfo);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GAG_UNSET:
                {
                    var chatMsgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_GAG_UNSET_TO_CHAT");
                    AddChatItem(0, chatMsgText);

                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    gagInfo.setTitle("MT_Info");
                    gagInfo.setText("MESSAGE_TYPE_GAG_UNSET");
                    GameCore.getSession().addTask(gagInfo);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REINFORCEMENT:
                {
                    // The header chat line is written before the payload is checked, so it appears
                    // even without a unit list.
                    string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_REINFORCEMENT");
                    AddChatItem(0, msgText);

                    SharedTypes.ArmyStoreDescriptionList ds = (SharedTypes.ArmyStoreDescriptionList)evt.messageData;
                    if (ds != null)
                    {
                        foreach (SharedTypes.ArmyStoreDescription arInfo in ds.armyStore)
                        {
                            // Unit names are passed as keys to ParseAndFormat here; the resurrect
                            // case resolves them with GetText first.
                            string armyName = "army_unit_" + arInfo.creature_id.ToString() + "_name";
                            AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_REINFORCEMENT_UNIT", armyName, arInfo.count));
                        }

                        // The royal support form receives the whole list after every unit line has
                        // been written.
                        GameCore.getSession().addTask(new ShowRoyalSupportTask(ds));
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_QUEST_END:
                {
                    SharedTypes.QuestEndMessage questEndMsg = (SharedTypes.QuestEndMessage)evt.messageData;
                    if (questEndMsg != null)
                    {
                        // An unknown quest id is logged and ends processing with no chat line.
                        CQuest quest = _session.questTemplates.Find(questEndMsg.questUid);
                        if (quest == null)
                        {
                            _log.ErrorA("Quest id {0} not found", questEndMsg.questUid);
                            return;
                        }

                        Logic.eQuestState endState = (Logic.eQuestState)questEndMsg.state;

                        // An end message still saying RUNNING ends processing with an error and no
                        // chat line.
                        if (endState == Logic.eQuestState.QUEST_RUNNING)
                        {
                            _log.ErrorA("Quest '{0}' alredy running", TextManager.Singleton.GetText(quest.NameLabel));
                            return;
                        }

                        // The COMPLETE key is the default, covering QUEST_SUCCEED and any state
                        // not tested below.
                        string state = "MESSAGE_TYPE_QUEST_END_COMPLETE";
                        if (endState == Logic.eQuestState.QUEST_FAILED)
                        {
                            state = "MESSAGE_TYPE_QUEST_END_FAILED";
                        }
                        else if (endState == Logic.eQuestState.QUEST_REJECTED)
                        {
                            state = "MESSAGE_TYPE_QUEST_END_REJECTED";
                        }
                        else if (endState == Logic.eQuestState.QUEST_SUCCEED && quest.IsPrimary() && _session.playerData.description.level > 5)
                        {
                            // The rate prompt is tried on a successful primary quest only once the
                            // player is above level 5.
                            RateusMessageForm.tryShow();
                        }

                        // The quest's label key and the chosen state key are both passed as
                        // arguments to the outer message.
                        string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_QUEST_END", quest.NameLabel, state);
                        AddChatItem(0, msgText);
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_UPGRADED:
                {
                    SharedTypes.UpgradeUnitData ds = (SharedTypes.UpgradeUnitData)evt.messageData;
                    if (ds != null)
                    {
                        string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_CREATURE_UPGRADED", "army_unit_" + ds.creatureId.ToString() + "_name", ds.upgradeLevel);
                        AddChatItem(0, msgText);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_KING_REWARD:
                {
                    SharedTypes.KingReward kingReward = (SharedTypes.KingReward)evt.messageData;
                    // Every reward queues the daily reward popup; only reward level 5 also sends
                    // the 5th_day_ingame goal.
                    if (kingReward != null)
                    {
                        // Show KingLongReaward pop up
                        _session.addTask(new ShowDailyRewardTask(kingReward));

                        // Send statistics
                        if (kingReward.rewardLevel == 5)
                        {
                            SocialNetworkApi sna = GameCore.getSocialNetworkApi();
                            if (sna != null)
                                sna.SendStatisticsInfo("Goal", "5th_day_ingame", null, null);
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ABILITY_UPGRADED:
                {
                    SharedTypes.UpgradeSpellData ds = (SharedTypes.UpgradeSpellData)evt.messageData;
                    if (ds != null)
                    {
                        // The ability name key is built by appending abilityId to abilityName_,
                        // with the new level as the second argument.
                        string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_ABILITY_UPGRADED", "abilityName_" + ds.abilityId, ds.level);
                        AddChatItem(0, msgText);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GIFT_RECEIVED:
                {
                    SharedTypes.GiftFromPlayer ds = (SharedTypes.GiftFromPlayer)evt.messageData;
                    if (ds != null)
                    {
                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        if (null != friendsBarCache)
                        {
                            // The sender's name comes from an asynchronous hero lookup. The chat
                            // line and mail notice appear only if the callback reports success,
                            // possibly after this method has returned; nothing happens when the
                            // cache is missing.
                            friendsBarCache.getSimpleHeroDesc(new ObjectId(ds.giftFrom)
                                , new requestHeroDescription((bool bResult, SimpleHeroDescription desc) =>
                            {
                                if (bResult)
                                {
                                    _showIncomingMailInfo(desc, MailMessageType.Gift);
                                }
                            }
                            ));
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_REQUEST:
                {
                    SharedTypes.DungeonRequestInfo ds = (SharedTypes.DungeonRequestInfo)evt.messageData;
                    if (ds != null)
                    {
                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        if (null != friendsBarCache)
                        {
                            friendsBarCache.getSimpleHeroDesc(new ObjectId(ds.fromPlayer)
                                , new requestHeroDescription((bool bResult, SimpleHeroDescription desc) =>
                            {
                                if (bResult)
                                {
                                    _showIncomingMailInfo(desc, MailMessageType.DungeonRequest);
                                }
                            }
                            ));
                        }
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PVP_TITLE_CHANGED:
                // This type only writes an error log entry carrying the message type.
                _log.Error("StoredEventProcessor.processStoredEvent(): Unknown message type = '{0}'", evt.msgType);
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PVP_LEGION_CHANGED:
                {
                    var session = GameCore.getSession();
                    // Nothing is shown unless session, player data, description and PvP hero info
                    // are all present; the payload cast happens only after those checks pass.
                    if (session != null && 
                        session.playerData != null && 
                        session.playerData.description != null && 
                        session.playerData.description.pvpHeroInfo != null
                        )
                    {
                        int legionId = ((SharedTypes.Int32DataStruct)evt.messageData).data;
                        InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                        task.setTitle("MT_NewPvPLegionCaption");
                        // The legion id is appended to AS_PvP_Legion_ to form the key argument of
                        // the dialog text.
                        task.setText("MT_NewPvPLegionText", "AS_PvP_Legion_" + legionId);
                        session.addTask(task);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ACHIEVEMENT:
                {
                    SharedTypes.AchievementData data = (SharedTypes.AchievementData)evt.messageData;

                    // One specific achievement id shows a fixed popup, ids of 100 or more go
                    // through the award path, and any smaller id is ignored.
                    if (data.id == 1001)
                    {
                        InfoMessageTask infoTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                        infoTask.setTitle(ShowAwardTask._checkText("achievement_apvp.popup.caption"));
                        infoTask.setText(ShowAwardTask._checkText("achievement_apvp.popup.text"));
                        _session.addTask(infoTask);
                    }
                    else if (data.id >= 100)
                    {
                        // >= 100 for only global achievments
                        SharedTypes.AchievementInfo achievementInfo = _session.achievements.GetAchievementInfoByID(data.achievementId);
                        SocialNetworkApi sna = GameCore.getSocialNetworkApi();
                        // Publishing needs a non-empty facebookId on the achievement info; the
                        // award popup is queued either way.
                        if (sna != null && string.IsNullOrEmpty(achievementInfo.facebookId) == false)
                        {
                            sna.PublishAchievement(achievementInfo.facebookId);
                        }

                        // Show message about achievement
                        _session.addTask(new ShowAwardTask(data, achievementInfo));

                        // Send achievement to statistic server
                        if (achievementInfo.st2 == "Location")
                        {
                            // Location-category achievements with id 1 or id 4 each send their own
                            // distinct goal statistic.
                            if (sna != null && (achievementInfo.id == 4 || achievementInfo.id == 1))
                            {
                                sna.SendStatisticsInfo("Goal", achievementInfo.id == 1 ? "2nd_node" : "Karakol_Visit", null, null);
                            }
                        }

                        // Custom Level-Up + Achievement statistics event
                        // Sent only once.
                        if (data.id == 800 && sna != null)
                        {
                            // Uses the same LevelUp event shape as a hero level-up, with "1" as
                            // both label and level.
                            sna.SendCustomEventStatisticsJS("LevelUp", "Level", "1", null, null, "1");
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SUBSCRIPTION_COMPLETED:
                {
                    SharedTypes.SubscriptionComplete ds = (SharedTypes.SubscriptionComplete)evt.messageData;
                    // SubscriptionCompleted is called only when both a payload and a social
                    // network API are present.
                    if (ds != null && GameCore.getSocialNetworkApi() != null)
                    {
                        GameCore.getSocialNetworkApi().SubscriptionCompleted();
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_TO_GAME:
                {
                    SharedTypes.InviteToGame ds = (SharedTypes.InviteToGame)evt.messageData;
                    if (ds != null)
                    {
                        // Clears the session's waitForFriends flag, then adds the invited friends'
                        // social network ids to the friends bar cache.
                        GameCore.getSession().waitForFriends = false;
                        GameCore.getFriendsBarCache().addInvitedFriends(ds.socNetworkIds);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CHARISMA_CHANGED:
                {
                    SharedTypes.Int64DataStruct ds = (SharedTypes.Int64DataStruct)evt.messageData;
                    // Only increases are shown; a zero or negative charisma change writes nothing.
                    if (ds.data > 0)
                    {
                            string msgText = TextManager.Singleton.ParseAndFormat(ds.data > 0 ? "MESSAGE_TYPE_CHARISMA_CHANGED_INC" : "MESSAGE_TYPE_CHARISMA_CHANGED_DEC", ((int)System.Math.Abs(ds.data)).ToString());
                        AddChatItem(0, msgText);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_ACCEPT:
                {
                    SharedTypes.HeroDungeonRequest newDungeonRequestInfo = (SharedTypes.HeroDungeonRequest)evt.messageData;
                    if (newDungeonRequestInfo != null)
                    {
                        // process new request 
                        _session.playerData.dungeonManager.acceptDungeonRequest(newDungeonRequestInfo);

                        // The request has already reached the dungeon manager at this point, so a
                        // non-positive acceptedClient still updates dungeon state but produces no
                        // mail notice.
                        if (newDungeonRequestInfo.acceptedClient <= 0)
                            return;

                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        if (null != friendsBarCache)
                        {
                            friendsBarCache.getSimpleHeroDesc(new ObjectId((uint)newDungeonRequestInfo.acceptedClient)
                                , new requestHeroDescription((bool bResult, SimpleHeroDescription desc) =>
                            {
                                if (bResult)
                                {
                                    _showIncomingMailInfo(desc, MailMessageType.DungeonAccept);
                                }
                            }
                            ));
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_COMPLETE:
                {
                    SharedTypes.HeroDungeonSimpleInfo heroDungeonInfo = (SharedTypes.HeroDungeonSimpleInfo)evt.messageData;
                    if (heroDungeonInfo != null)
                    {
                        // Completion data goes straight to the dungeon manager with no chat
                        // output.
                        _session.playerData.dungeonManager.completeDungeonData(heroDungeonInfo);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_INVITE_COOLDOWN:
                {
                    SharedTypes.HeroDungeonsCooldown info = (SharedTypes.HeroDungeonsCooldown)evt.messageData;
                    if (info != null)
                    {
                        // The dungeon invite cooldown update is handed to the dungeon manager with
                        // no visible output.
                        _session.playerData.dungeonManager.updateDungeonInviteCooldown(info);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXTERNAL_LINK_GIFT:
                {
                    SharedTypes.ExternalLinkGiftData giftData = (SharedTypes.ExternalLinkGiftData)evt.messageData;
                    if (giftData != null)
                    {
                        // if gift auto-request, we need nothing;
                        if (giftData.isSilent)
                            return;

                        // FirstClick opens the gift form for the item, the other listed types show
                        // error dialogs, and unlisted types show nothing.
                        switch (giftData.eventType)
                        {
                            case SharedTypes.ExternalLinkEventType.FirstClick:
                                {
                                    _session.addTask(new ShowExternalLinkGiftTask(giftData.itemId, ShowExternalLinkGiftTask.TaskType.Gift));
                                }
                                break;
                            case SharedTypes.ExternalLinkEventType.OwnLink:
                                {
                                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Money);
                                    gagInfo.setTitle("MT_Error");
                                    gagInfo.setText("MESSAGE_TYPE_EXTERNAL_OWN_LINK_GIFT");
                                    GameCore.getSession().addTask(gagInfo);
                                }
                                break;
                            case SharedTypes.ExternalLinkEventType.SecondClick:
                                {
                                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Money);
                                    gagInfo.setTitle("MT_Error");
                                    gagInfo.setText("MESSAGE_TYPE_EXTERNAL_SECOND_CLICK_LINK_GIFT");
                                    GameCore.getSession().addTask(gagInfo);
                                }
                                break;
                            case SharedTypes.ExternalLinkEventType.NotValid:
                                {
                                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Money);
                                    gagInfo.setTitle("MT_Error");
                                    gagInfo.setText("MESSAGE_TYPE_EXTERNAL_NOT_VALID_LINK_GIFT");
                                    GameCore.getSession().addTask(gagInfo);
                                }
                                break;
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_GIFT:
                {
                    SharedTypes.ExternalLinkGiftData giftData = (SharedTypes.ExternalLinkGiftData)evt.messageData;
                    // Silent dungeon gifts end processing before any display.
                    if (giftData.isSilent)
                        return;

                    if (giftData != null)
                    {
                        // Same mapping as the external link gift, but FirstClick uses the Dungeon
                        // task type and the error keys are dungeon-specific.
                        switch (giftData.eventType)
                        {
                            case SharedTypes.ExternalLinkEventType.FirstClick:
                                {
                                    _session.addTask(new ShowExternalLinkGiftTask(giftData.itemId, ShowExternalLinkGiftTask.TaskType.Dungeon));
                                }
                                break;
                            case SharedTypes.ExternalLinkEventType.OwnLink:
                                {
                                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                                    gagInfo.setTitle("MT_Error");
                                    gagInfo.setText("MESSAGE_TYPE_DANGEON_OWN_LINK");
                                    GameCore.getSession().addTask(gagInfo);
                                }
                                break;
                            case SharedTypes.ExternalLinkEventType.SecondClick:
                                {
                                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Money);
                                    gagInfo.setTitle("MT_Error");
                                    gagInfo.setText("MESSAGE_TYPE_DANGEON_SECOND_CLICK");
                                    GameCore.getSession().addTask(gagInfo);
                                }
                                break;
                            case SharedTypes.ExternalLinkEventType.NotValid:
                                {
                                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Money);
                                    gagInfo.setTitle("MT_Error");
                                    gagInfo.setText("MESSAGE_TYPE_DANGEON_NOT_VALID_LINK");
                                    GameCore.getSession().addTask(gagInfo);
                                }
                                break;
                        }
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXTERNAL_LINK_ASK_FRIEND_STAMINA:
                {
                    SharedTypes.ExternalLinkAskFriendStaminaData data = (SharedTypes.ExternalLinkAskFriendStaminaData)evt.messageData;
                    if (data != null)
                    {
                        // Stays empty for unlisted event types, which then show no dialog.
                        string text = string.Empty;

                        switch (data.eventType)
                        {
                            case SharedTypes.ExternalLinkAskFriendStaminaData.EventType.GiveAward:
                                text = "MSG_askFriend_GiveAward_text";
                                break;
                            case SharedTypes.ExternalLinkAskFriendStaminaData.EventType.GiveStamina:
                                text = "MSG_askFriend_GiveStamina_text";
                                break;
                            case SharedTypes.ExternalLinkAskFriendStaminaData.EventType.UseOwner:
                                text = "MSG_askFriend_UseOwner_text";
                                break;
                            case SharedTypes.ExternalLinkAskFriendStaminaData.EventType.UseRepeat:
                                text = "MSG_askFriend_UseRepeat_text";
                                break;
                            case SharedTypes.ExternalLinkAskFriendStaminaData.EventType.NotValid:
                                text = "MSG_askFriend_NotValid_text";
                                break;
                        }

                        if (!string.IsNullOrEmpty(text))
                        {
                            InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                            gagInfo.setTitle("MT_Info");
                            gagInfo.setText(text);
                            GameCore.getSession().addTask(gagInfo);
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP:
                {
                    // The helper logs the event type and returns null when the payload is not the
                    // accept type, which skips the rest of the case.
                    SharedTypes.AcceptCollectionItemData data = _getAcceptCollectionItemData(evt.messageData, SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP);
                    if (data != null)
                    {
                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        if (null != friendsBarCache)
                        {
                            // The helper's name for the result message comes from the ask data's
                            // clientId through the asynchronous hero lookup.
                            friendsBarCache.getSimpleHeroDesc(new ObjectId((uint)data.askData.clientId)
                                , new requestHeroDescription((bool bResult, SimpleHeroDescription desc) =>
                            {
                                if (bResult)
                                {
                                    _showAceptCollectionResultMessage(data, desc.name);
                                }
                            }
                            ));
                        }
                    }
                }
                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM:
                {
                    SharedTypes.AskCollectionItemData data = _getAskCollectionItemData(evt.messageData, SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM);
                    if (data == null)
                    {
                        return;
                    }

                    // The request is accepted in the inventory helper before the hero lookup, so
                    // acceptance does not depend on the player's name being found.
                    _session.playerData.inventoryHelper.acceptCollectionRequest(data);

                    FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                    if (null != friendsBarCache)
                    {
                        friendsBarCache.getSimpleHeroDesc(new ObjectId((uint)data.clientId)
                            , new requestHeroDescription((bool bResult, SimpleHeroDescription desc) =>
                        {
                            if (bResult)
                            {
                                _showIncomingMailInfo(desc, MailMessageType.CollectionAccept);
                            }
                        }
                        ));
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP:
                {
                    var session = GameCore.getSession();
                    if (session != null)
                    {
                        // The dialog only appears while time remains before rated async PvP is
                        // accessible; the remaining duration is rounded for display.
                        var timeRemainToMMPvpInAsync = Helper.getTimeRemainToAccessRaitingAsyncPvp(session, false);
                        if (timeRemainToMMPvpInAsync > TimeSpan.Zero)
                        {
                            var task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                            task.setTitle("MT_Warning");
                            task.setText("MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP", Common.TimeFormat.round(timeRemainToMMPvpInAsync));
                            GameCore.getSession().addTask(task);
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EQUIPMENT_ITEM_SOLD:
                {
                    SharedTypes.EquipmentItemSoldData data = evt.messageData as SharedTypes.EquipmentItemSoldData;
                    // uint.MaxValue marks a missing or mistyped payload; in that case nothing is
                    // written.
                    uint itemUid = uint.MaxValue;
                    uint count = 0;

                    if (data != null)
                    {
                        itemUid = data.itemId;
                        count = data.count;
                    }

                    if (itemUid != uint.MaxValue)
                    {
                        string itemName = TextManager.Singleton.GetText("item_system_" + itemUid + "_name");

                        // Add info box about sold equipment item
                        string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_ITEM_SOLD", itemName, count);
                        AddChatItem(0, msgText);
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_NEW_UNIT:
                {
                    var unitIDData = (SharedTypes.Int32DataStruct)evt.messageData;
                    if (unitIDData == null)
                    {
                        _log.Error("Data is null");
                        return;
                    }

                    // The int payload is reinterpreted as a uint unit id.
                    var unitID = (uint)unitIDData.data;

                    // The unit is recorded on the army manager form at once, while its display
                    // waits for the task below.
                    ArmyManagerForm.setNewUnit(unitID);

                    // The task runs once AdventureTask.canHandle_AdventureTask returns true. It
                    // needs a location form, and the informer popup appears only if the army
                    // manager still reports a new unit at that moment.
                    GameCore.getSession().addTask(new CustomTask(()=>{return AdventureTask.canHandle_AdventureTask();}, ()=>{
                        if (Location.instance != null && Location.instance.form != null)
                        {
                            Location.instance.form.showNewUnitInfo();
                                
                            var unit = ArmyManagerForm.getNewUnit();
                            if (unit != null)
                            {
                                string msg = TextManager.Singleton.ParseAndFormat("PopUp_NewCreature", "army_unit_" + unitID + "_name");
                                _session._informer.addMessage(msg);
                            }
                        }
                    }));
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SHOW_ADVERTISEMENT_PURCHASE_DIALOG:
                {
                    // Skipped while a special offer or premium license offer task is already
                    // queued, so offers do not stack.
                    if (!GameCore.getSession().hasTaskOfType<ShowSpecialOfferTask>() &&
                        !GameCore.getSession().hasTaskOfType<ShowPremiumLicenseOfferTask>()
                        )
                    {
                        LogicTask offerTask = null;

                        var description = _session.playerData.description;
                        // True when the player's licenses contain no premium account license; only
                        // then can the premium license offer be chosen.
                        var isLicensePremiumAccount = !description.licenses.Exists(license => license.impactType == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount);

                        // random offer type: usual special offer or premium license form
                        var randomTest = new Random();
                        // Random.Next(0, 2) yields 0 or 1. A 0 always gives the special offer; a 1
                        // gives the gold premium license offer when the flag above is true and the
                        // special offer otherwise, so an eligible player gets the license offer
                        // about half the time.
                        switch (randomTest.Next(0, 2))
                        {
                            case 0:
                                offerTask = new ShowSpecialOfferTask();
                                break;
                            case 1:
                                if (isLicensePremiumAccount)
                                {
                                    offerTask = new ShowPremiumLicenseOfferTask(PremiumLicenseShop.Item.Grade.Gold);
                                }
                                else
                                {
                                    offerTask = new ShowSpecialOfferTask();
                                }
                                break;
                        }

                        if (offerTask != null)
                        {
                            GameCore.getSession().addTask(offerTask);
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ARMY_COOLDOWN_RESET:
                {
                    if (_session != null)
                    {
                        // The payload carries the node id in data1 and the army id in data2, both
                        // reinterpreted as uint.
                        SharedTypes.Int32PairDataStruct nodeIdArmyIdPair = (SharedTypes.Int32PairDataStruct)evt.messageData;
                        UInt32 nodeId = (UInt32)nodeIdArmyIdPair.data1;
                        UInt32 armyId = (UInt32)nodeIdArmyIdPair.data2;

                        var nodeArmy = _session.playerData.getNodeArmy(nodeId, armyId);
                        if (nodeArmy != null)
                        {
                            // Stores DateTime.MinValue in its binary form as the cooldown time,
                            // then raises the armies-changed event so listeners see the change.
                            nodeArmy.cooldownTime = DateTime.MinValue.ToBinary();
                            _session.raiseArmiesChangedEvent();
                        }
                        else
                        {
                            _log.Error(String.Format("Failed to reset armyId {0} cooldown in nodeId {1}. Army not found.", armyId, nodeId));
                        }
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SHOW_ONE_TIME_OFFER:
                {
                    if (_session != null)
                    {
                        // This type only writes a log entry while a session exists.
                        _log.Error("SHOW_ONE_TIME_OFFER");
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_UPDATE_DATA:
                {
                    // Castle data and attack log replacements go straight to player data with no
                    // chat output.
                    _session.playerData.updateCastleData((SharedTypes.CastleData)evt.messageData);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_UPDATE_DATA:
                {
                    _session.playerData.updateCastleAttackLogData((SharedTypes.HeroCastleAttackLog)evt.messageData);
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE:
                {
                    SharedTypes.HeroCastleAttackLogItem item = (SharedTypes.HeroCastleAttackLogItem)evt.messageData;
                    if (item != null)
                    {
                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        if (null != friendsBarCache)
                        {
                            // The chat line names the aggressor once their hero description loads;
                            // isWin selects the win or fail key.
                            friendsBarCache.getSimpleHeroDesc(new ObjectId(item.aggressorHeroId)
                                , new requestHeroDescription((bool bResult, SimpleHeroDescription desc) =>
                            {
                                if (bResult)
                                {
                                    string msgText = item.isWin ? "MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE_WIN" : "MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE_FAIL";
                                    AddChatItem(0, TextManager.Singleton.ParseAndFormat(msgText, new object[] { desc.name }));                                    
                                }
                            }
                            ));
                        }                        
                    }
                }
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESET_APVP_OPPONENT:
                // Discards the cached async PvP opponent data; the payload is not read.
                _session.aPvpCache.Discard();
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_CLAN:
                // These three clan types pass the payload through 'as', so a mismatched payload
                // reaches the clan invite manager as null.
                ClanInviteManager.instance().clanInviteEvent(evt.messageData as SharedTypes.InviteClanData);
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_MEMBER_KICK:
                ClanInviteManager.instance().onClanMemberKick(evt.messageData as SharedTypes.StringDataStruct);
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_DISSOLVE:
                ClanInviteManager.instance().onClanDissolve(evt.messageData as SharedTypes.StringDataStruct);
                break;
        }
    }

    /// <summary>
    /// Writes a purchase chat line and an informer message whose key depends on the item category;
    /// chests and stamina consumables also queue a loot info task. E.g. buying 3 scrolls at 50 each
    /// gives PopUp_ScollBought with a total of 150.
    /// </summary>
    private void _showPurchaseInfo(Loot.ItemDesc item, int count, int price, bool isCrystals)
    {
        string itemName = TextManager.Singleton.GetText(string.Format("item_system_{0}_name", item.uid));
        AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PURCHASE_IN_NODE_SHOP", itemName, count));

        // Starts with the generic bought key; Money items keep it and also get the chest loot info
        // key.
        string itemTypeText = "PopUp_ItemBought";
        string lootInfoText = null;
        if (item.category == Loot.ItemDecl.ItemCategories.Money)
        {
            lootInfoText = "MESSAGE_TYPE_PURCHASE_IN_NODE_SHOP_CHEST";
        }
        else if (item.category == Loot.ItemDecl.ItemCategories.Collection)
        {
            itemTypeText = "PopUp_ResourceBought";
        }
        else if (item.category == Loot.ItemDecl.ItemCategories.Consumable)
        {
            // A consumable can match both tests, so a stamina scroll would get the scroll key and
            // the stamina loot info.
            if (item.type == ItemDecl.ItemTypes.Scroll)
                itemTypeText = "PopUp_ScollBought";
            if (item.subtype == ItemDecl.ItemSubtypes.Stamina)
                lootInfoText = "MESSAGE_TYPE_PURCHASE_IN_NODE_SHOP_STAMINA";
        }
        else if (item.category == Loot.ItemDecl.ItemCategories.Creature)
        {
            itemTypeText = "PopUp_CreatureBought";
        }

        // Every path leaves a non-empty key here, so the informer message is added for each
        // purchase shown.
        if (!string.IsNullOrEmpty(itemTypeText))
        {
            // The icon depends on isCrystals, and the total is price times count, e.g. 50 × 3 =
            // 150.
            string priceIconId = ShopHelper.getPriceIconId(isCrystals, true);
            string message = TextManager.Singleton.ParseAndFormat(itemTypeText, itemName, count, priceIconId, price * count);
            _session._informer.addMessage(message);
        }

        if (!string.IsNullOrEmpty(lootInfoText))
        {
            // Only chests (Money category) and stamina consumables queue the purchased-message
            // task, which receives the item description.
            GameCore.getSession().addTask(new ItemPurchasedMessageTask(
                itemName, 
                lootInfoText, 
                item
                ));
        }
    }

    /// <summary>
    /// Shows the result of a collection help request. FirstClick builds a reward dialog naming the
    /// helper, the requested item and the reward item; the other listed types show error dialogs,
    /// two of them with the player name; unlisted types show nothing.
    /// </summary>
    private void _showAceptCollectionResultMessage(SharedTypes.AcceptCollectionItemData data, string playerName)
    {
        switch (data.eventType)
        {
            case SharedTypes.ExternalLinkEventType.FirstClick:
                {
                    Loot.ItemDesc askItem = _session.itemsCollection.getItemDefaults(data.askData.itemId);
                    Loot.ItemDesc rewardItem = _session.itemsCollection.getItemDefaults(_session.baseCoefficients.giveCollectionItem_RewardItemId);
                    // The dialog appears only when the requested item resolves; the reward item
                    // from base coefficients is looked up separately.
                    if (askItem != null)
                    {
                        ShowExternalLinkGiftTask task = new ShowExternalLinkGiftTask(_session.baseCoefficients.giveCollectionItem_RewardItemId, ShowExternalLinkGiftTask.TaskType.Custom);

                        var askItemName = TextManager.Singleton.GetText(askItem.name);
                        // Line breaks in the localized item name become spaces so the name reads
                        // inline inside the reward sentence.
                        askItemName = askItemName.Replace("\n", " ");

                        task.text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_EXTERNAL_LINK_COMPONENT_REWARD", playerName, askItemName, rewardItem.name);
                        task.title = TextManager.Singleton.GetText("WS_FormCaption");

                        _session.addTask(task);
                    }
                }
                break;
            case SharedTypes.ExternalLinkEventType.OwnLink:
                {
                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.MetalAnvil);
                    gagInfo.setTitle("MT_Error");
                    gagInfo.setText("MESSAGE_TYPE_EXTERNAL_OWN_LINK_COMPONENT_REWARD");
                    GameCore.getSession().addTask(gagInfo);
                }
                break;
            case SharedTypes.ExternalLinkEventType.SecondClick:
                {
                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.MetalAnvil);
                    gagInfo.setTitle("MT_Error");
                    gagInfo.setText("MESSAGE_TYPE_EXTERNAL_SECOND_CLICK_LINK_COMPONENT_REWARD", playerName);
                    GameCore.getSession().addTask(gagInfo);
                }
                break;
            case SharedTypes.ExternalLinkEventType.NotValid:
                {
                    InfoMessageTask gagInfo = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.MetalAnvil);
                    gagInfo.setTitle("MT_Error");
                    gagInfo.setText("MESSAGE_TYPE_EXTERNAL_NOT_VALID_LINK_COMPONENT_REWARD", playerName);
                    GameCore.getSession().addTask(gagInfo);
                }
                break;
        }
    }

    /// <summary>
    /// Selects which chat key and which mail notifier title _showIncomingMailInfo uses.
    /// </summary>
    public enum MailMessageType
    {
        Gift,
        DungeonRequest,
        DungeonAccept,
        CollectionAccept
    }
    /// <summary>
    /// Writes a chat line with the sender's name and asks _notifyAboutMail for a notifier. It is
    /// called from asynchronous hero lookup callbacks, so it can run after processStoredEvent has
    /// returned.
    /// </summary>
    private void _showIncomingMailInfo(SimpleHeroDescription desc, MailMessageType msgType)
    {
        switch (msgType)
        {
            case MailMessageType.Gift:
                {
                    AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_GIFT_RECEIVED", desc.name));
                    _notifyAboutMail("MT_GiftReceived", desc.name);
                }
                break;

            case MailMessageType.DungeonRequest:
                {
                    AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DUNGEON_REQUEST", desc.name));
                    _notifyAboutMail("MT_DungeonRequestReceived", desc.name);
                }
                break;

            case MailMessageType.DungeonAccept:
                {
                    AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DUNGEON_ACCEPT", desc.name));
                    _notifyAboutMail("MT_DungeonRequestAccepted", desc.name);
                }
                break;

            case MailMessageType.CollectionAccept:
                {
                    AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_COLLECTION_ACCEPT", desc.name));
                    _notifyAboutMail("MT_CollectionRequestAccepted", desc.name);
                }
                break;
        }
    }

    /// <summary>
    /// Checked cast via 'as': logs the event type on failure and returns null, leaving the caller
    /// to stop.
    /// </summary>
    private SharedTypes.AskCollectionItemData _getAskCollectionItemData(IDataStruct data, SharedTypes.EVENT_MESSAGE_TYPES type)
    {
        var resultData = data as SharedTypes.AskCollectionItemData;

        if (resultData == null)
        {
            _log.Error("Can't cast data to 'SharedTypes.AskCollectionItemData', 'event message type'={0}", type);
        }

        return resultData;
    }

    /// <summary>
    /// Same as the ask variant, for accept payloads.
    /// </summary>
    private SharedTypes.AcceptCollectionItemData _getAcceptCollectionItemData(IDataStruct data, SharedTypes.EVENT_MESSAGE_TYPES type)
    {
        var resultData = data as SharedTypes.AcceptCollectionItemData;

        if (resultData == null)
        {
            _log.Error("Can't cast data to 'SharedTypes.AcceptCollectionItemData', 'event message type'={0}", type);
        }

        return resultData;
    }

    /// <summary>
    /// Queues at most one notifier: none is added while the mail form is active or a
    /// MailNotifierTask is already known to the session. The arguments become the notifier's text
    /// parameters, title key first and the sender name second.
    /// </summary>
    private void _notifyAboutMail(params object[] infoTextParamst)
    {
        if (!MailForm.Active() && !_session.hasTaskOfType<MailNotifierTask>(false))
        {
            _session.addTask(new MailNotifierTask(infoTextParamst));
        }
    }

    // -----------------------------------
    // Helpers
    // -----------------------------------
    private void _processInventoryChangesTryActivateItem(uint itemId)
    {
        // Defers the activation check to a callback task limited to adventure state. Its handle
        // condition holds only while the session reports no ShowPackOpenTask, so the check waits
        // until any pack-opening task is gone.
        UpdateCallbackTask updateTask = new UpdateCallbackTask(UpdateCallbackTask.CheckState.AdventureOnly, 
            new UpdateCallbackTask.canHandleCallback(()=>{
                return !_session.hasTaskOfType<ShowPackOpenTask>(false);
            })
            , new UpdateCallbackTask.updateCallback(() => { 
            _processInventoryChangesTryActivateItem_internal(itemId);
        }));
        GameCore.getSession().addTask(updateTask);
    }
    /// <summary>
    /// Runs when the deferred task fires and looks up the item and hero data through the session
    /// current at that time.
    /// </summary>
    private void _processInventoryChangesTryActivateItem_internal(uint itemId)
    {
        LogicSession session = GameCore.getSession();
        // Unknown items and Money-category items are skipped entirely.
        ItemDesc baseItem = session.itemsCollection.getItemDefaults(itemId);
        if(baseItem != null && baseItem.category != Loot.ItemDecl.ItemCategories.Money)
        {
            // Scrolls set the static spellbook blinking flag whether or not a location form
            // exists; with a form, blinking starts on it and the spellbook items refresh.
            if(baseItem.type == Loot.ItemDecl.ItemTypes.Scroll)
            {
                LogicSession.spellbookButtonBlinking = true;
                if(null != session.location && session.location.form != null)
                {
                    session.location.form.spellbookBlinking(true);
                    SpellbookForm.updateItems();
                }
            }
            if(baseItem.type == ItemDecl.ItemTypes.License )
            {
                // Asks to activate a license only when the hero owns exactly one of that item and
                // the matching global impact license is not yet present, returning true when the
                // prompt was created. Exceptions are logged and yield false.
                Func<SharedTypes.HeroDescription, bool> tryAskLicenseActivation = new Func<SharedTypes.HeroDescription, bool>((heroDescription) => 
                {
                    bool retVal = false;
                    try
                    {
                        if (heroDescription.inventory.countItems(itemId) == 1)
                        {
                            // The item's value is used as the global impact id for the registry
                            // lookup.
                            Shared.GlobalImpacts.GlobalImpactBase impact = session.globalImpacts.getGlobalImpact(baseItem.value);
                            SharedTypes.GlobalImpacts.GlobalImpactDescription licenseInfo = null;
                            bool has = SharedTypes.GlobalImpacts.licenseIsPresent(heroDescription.licenses,
                                                        (Shared.GlobalImpacts.GlobalImpactsIds)impact.globalImpactId,
                                                        out licenseInfo);
                            if (!has)
                            {
                                new InventoryUseItemConfirm(itemId, "InventoryForm_GotNewLicense");
                                retVal = true;
                            }
                        }
                        return retVal;
                    }
                    catch (Exception e)
                    {
                        _log.Error("Error occured: {0}.\n{1}", e.Message, e.StackTrace);
                        return retVal;
                    }
                });
                // Declared null first because C# does not let a lambda read the variable being
                // initialized in its own declaration; this lets the handler remove itself.
                Action lateTryAskLicenseActivation = null;
                lateTryAskLicenseActivation = new Action(() =>
                {
                    // Runs on the next heroDescUpdated, retries once, and unsubscribes whatever
                    // the result, so there is at most one retry per call.
                    tryAskLicenseActivation(_session.playerData.description);
                    if (session != null)
                    {
                        session.heroDescUpdated -= lateTryAskLicenseActivation;
                    }
                });
                
                // When the first attempt does not prompt, e.g. because the inventory count is not
                // yet exactly 1, the retry waits for the next hero description update.
                if (!tryAskLicenseActivation(session.playerData.description))
                {
                    if (session != null)
                    {
                        session.heroDescUpdated += lateTryAskLicenseActivation;
                    }
                }
            }

            // Items of type Any get a use confirmation with no custom text key.
            if (baseItem.type == ItemDecl.ItemTypes.Any)
            {
                new InventoryUseItemConfirm(itemId, null);
            }
        }
    }

    /// <summary>
    /// Handles inventory change events: writes a signed chat line for non-money items, then queues
    /// the same deferred activation attempt used after purchases.
    /// </summary>
    private void _processInventoryChanged(PlayerRuntimeEventsData evt)
    {
        if (evt == null)
            return;

        SharedTypes.InvetoryChangeItemDescription info = (SharedTypes.InvetoryChangeItemDescription)evt.messageData;
        LogicSession session = GameCore.getSession();

        Loot.ItemDesc item = session.itemsCollection.getItemDefaults(info.itemId);
        // Money-category items get no chat line; the activation attempt still runs for them, and
        // the deferred helper then skips them.
        if (item != null && item.category != Loot.ItemDecl.ItemCategories.Money)
        {
            string itemName = TextManager.Singleton.GetText("item_system_" + info.itemId.ToString() + "_name");
            // A positive count gives the INC key, and zero or negative gives the DEC key with the
            // absolute count, e.g. -2 gives DEC with 2.
            string msgText = TextManager.Singleton.ParseAndFormat(info.count > 0 ? "MESSAGE_TYPE_INVENTORY_CHANGED_INC" : "MESSAGE_TYPE_INVENTORY_CHANGED_DEC", itemName, Math.Abs(info.count).ToString());
            AddChatItem(0, msgText);
        }

        _processInventoryChangesTryActivateItem(info.itemId);
    }

    /// <summary>
    /// Every caller in this class uses channel 0; without a widget the text is dropped.
    /// </summary>
    public void AddChatItem(uint theChannelId, string theText)
    {
        if (_chatWidget != null)
        {
            _chatWidget.AddItem(theChannelId, theText);
        }
    }
}
