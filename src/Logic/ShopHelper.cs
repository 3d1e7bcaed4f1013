/*
 * Static helpers for the node shops and the crystal-priced premium shop. They open a purchase
 * count dialog, check discounts, and decide whether an item can be bought. They also find premium
 * offers by item id, lot id or contained unit, refresh minishop items from the inventory, and pick
 * the money type and price icon. canBuy takes exactly one of a node-shop item or a premium item; a
 * node-shop item is tied to the node the player stands on. Money checks go through getMoneyType
 * and the player's balance. Most helpers read the current session and return false, null or an
 * empty offer when the session data is missing.
 */
using System.Collections.Generic;

using SharedTypes;

using Loot;

namespace Logic
{
    public static class ShopHelper
    {
        /// <summary>
        /// Each currency has a 30x30 icon path and a 22x22 "_small" variant; getPriceIconId picks
        /// one by its needSmall argument.
        /// </summary>
        private const string _realMoney = "textures/interface/common/icons/real_30x30";
        
        private const string _gameMoney = "textures/interface/common/icons/money_30x30";

        private const string _crystalMoney = "textures/interface/common/icons/crystal_30x30";
        
        private const string _realMoney_small = "textures/interface/common/icons/real_22x22";
    
        private const string _gameMoney_small = "textures/interface/common/icons/money_22x22";
    
        private const string _crystalMoney_small = "textures/interface/common/icons/crystal_22x22";
        
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShopHelper));
        
        /// <summary>
        /// Created once and given out by reference through SilentPurchasesList, so every caller
        /// shares and changes the same set.
        /// </summary>
        private static HashSet<uint> _SilentPurchaseList = new HashSet<uint>(); 

        public static HashSet<uint> SilentPurchasesList
        {
            get {
                return _SilentPurchaseList;
            }
        }

        /// <summary>
        /// Opens the count form for a purchase paid with money; the callback receives whether the
        /// form was confirmed and the chosen count.
        /// </summary>
        public static void SelectCountDialog(ItemDesc item, uint price, uint limit, System.Action<bool, uint> callback)
        {
            // Anything that is not a Creature is shown as an Item.
            Gui.UnitCountForm.ObjectType type =
                item.category == ItemDecl.ItemCategories.Creature ? Gui.UnitCountForm.ObjectType.Unit : Gui.UnitCountForm.ObjectType.Item;
            Gui.UnitCountForm form = Gui.UnitCountForm.Show();
            form.setBuyData(item.uid, type, limit, 1, price, 0, Gui.UnitCountForm.BuyType.Money);
            // The result is reported only when the form deactivates; all other form events are
            // ignored.
            form.Listener = (Gui.Form _, Gui.FormEvent formEvent, object eventParam) => {
                if (formEvent == Gui.FormEvent.Deactivate)
                    callback(form.isOk, form.count1);
            };
        }

        //--------------------------------- PremiumShop (за кристалы) ----------------------------------
        public static bool haveDiscount(ItemForCredits2 premiumShopItem)
        {
            // A discount needs a positive rate and either discounted items left or an end date
            // later than the server's unix time. For example, a rate of 0.2 with a count of 0 and
            // an end one hour ahead gives true; a rate of 0 gives false whatever the rest is.
            return (premiumShopItem.discount > 0.0f) && 
                (premiumShopItem.discountItemsCount > 0 || premiumShopItem.discountEndDate > ZENRAVIA.Server.Times.TimeManager.getUnixTime());
        }

        /// <summary>
        /// The result is true only if the item is still available and active, and, when checkMoney
        /// is set, only if the player can also pay the price in the matching currency.
        /// </summary>
        public static bool canBuy(uint globalNodeId, Loot.ItemDesc itemDesc, 
            NodeShopItemDescription nodeShopItem, ItemForCredits2 premiumShopItem, bool checkMoney)
        {
            bool ret = false;

            if (itemDesc == null)
                return ret;
            // Exactly one source must be given; both missing or both present returns false.
            if ((nodeShopItem == null && premiumShopItem == null) || (nodeShopItem != null && premiumShopItem != null))
                return ret;

            LogicSession logicSession = GameCore.getSession();
            if (logicSession == null)
                return ret;

            bool isActive = true;
            bool isInfinite = true;
            bool isGold = true;

            if (nodeShopItem != null)
            {                
                // uint.MaxValue marks "no node", so a node-shop item needs a real node id plus a
                // loaded location and current node.
                if (globalNodeId == uint.MaxValue || Location.instance == null || Location.instance.currentNode == null)
                    return false;
                // The player's global node id, built from the location uid and the current node
                // uid, must equal the id the item was offered for.
                uint playerGlobalNodeId = PlayerPersistentData.getGlobalNodeId(Location.instance.uid, Location.instance.currentNode.uid);
                if (playerGlobalNodeId != globalNodeId)
                    return false;

                // For node items isInfinite is true when the item is endless or still has a
                // non-zero count.
                isInfinite = nodeShopItem.isInfinite || (nodeShopItem.actualCount != 0);
                isGold = nodeShopItem.actualPrice.isGold;
            }
            else if (premiumShopItem != null)
            {
                if (globalNodeId != uint.MaxValue) // если нод не =-1, то вещь из магазина в локации, а не премиум
                    return false;

                // A premium item counts as available only while discountItemsCount is non-zero.
                isInfinite = premiumShopItem.discountItemsCount != 0;
                isGold = premiumShopItem.credits;
                // An end date of zero or below never expires; a later date is compared with the
                // server's unix time.
                isActive = (premiumShopItem.discountEndDate <= 0) || // 0 - бесконечно доступно
                    (premiumShopItem.discountEndDate > ZENRAVIA.Server.Times.TimeManager.getUnixTime());
            }

            ret = isInfinite && isActive;

            if (checkMoney)
            {
                // Node items use the money price of actualPrice; premium items cast their
                // actualPrice to ulong.
                ulong price = 0;
                if (nodeShopItem != null)
                    price = nodeShopItem.actualPrice.moneyPrice;
                else if (premiumShopItem != null)
                    price = (ulong)premiumShopItem.actualPrice;

                ret = ret && _hasEnoughMoney(price, isGold);
            }

            return ret;
        }

        /// <summary>
        /// Returns the first offer with this item id, or null when the list has none. When the
        /// session data is missing it returns a new empty ItemForCredits2 instead, so callers can
        /// get either form for "not found".
        /// </summary>
        public static ItemForCredits2 getPremiumShopItem(uint itemId)
        {
            LogicSession logicSession = GameCore.getSession();
            if (logicSession != null && logicSession.playerData != null && logicSession.playerData.itemsForCredits != null)
            {
                ItemForCredits2 ifc = logicSession.playerData.itemsForCredits.items.Find(delegate(ItemForCredits2 _ifc) {
                    return _ifc.itemId == itemId;
                });
                return ifc;
            }
            return new ItemForCredits2();
        }

        /// <summary>
        /// Same lookup as getPremiumShopItem, matched by lot id, with the same null versus
        /// empty-object results.
        /// </summary>
        public static ItemForCredits2 getPremiumShopItemForLotId(string lotId)
        {
            LogicSession logicSession = GameCore.getSession();
            if (logicSession != null && logicSession.playerData != null && logicSession.playerData.itemsForCredits != null)
            {
                ItemForCredits2 ifc = logicSession.playerData.itemsForCredits.items.Find(delegate(ItemForCredits2 _ifc) {
                    return _ifc.lotId == lotId;
                });
                return ifc;
            }
            return new ItemForCredits2();
        }

        /// <summary>
        /// Finds the first default item whose contents hold a Unit with this uid and returns that
        /// item's premium offer. Returns null if no such item exists or the session has no item
        /// collection.
        /// </summary>
        public static ItemForCredits2 getPremiumShopItemFromUnit(uint unitId)
        {
            LogicSession logicSession = GameCore.getSession();
            if (logicSession != null && logicSession.itemsCollection != null)
            {
                ItemDesc itemDesc = logicSession.itemsCollection.itemDefaults.Find(delegate(ItemDesc x) {
                    if (x.itemContents != null && x.itemContents.Count > 0) {
                        foreach (ItemDesc.ItemContent content in x.itemContents)
                        {
                            if (content.type == ItemDecl.ContentType.Unit && content.uid == unitId)
                                return true;
                        }
                    }
                    return false;
                });
                if (itemDesc != null)
                    return ShopHelper.getPremiumShopItem(itemDesc.uid);
            }
            return null;
        }

        /// <summary>
        /// Requires a positive balance, so a zero balance fails even for a zero price: balance 0
        /// and price 0 gives false, while balance 100 and price 100 gives true.
        /// </summary>
        private static bool _hasEnoughMoney(ulong price, bool isGold)
        {
            LogicSession logicSession = GameCore.getSession();
            if (logicSession == null)
                return false;

            long money = logicSession.playerData.description.GetMoney(getMoneyType(isGold));
            return (money > 0 && ((ulong)money >= price));
        }
        //-----------------------------------------------------------------------------------------
        public static void tryUseItem(Gui.MinishopForRealItemWidget.IShopItemDesc item)
        {
            // Null items are ignored; the item is used by its base item id.
            if (item == null)
                return;
            LogicSession logicSession = GameCore.getSession();
            if (logicSession != null && logicSession.serverLocation != null)
                logicSession.serverLocation.useInventoryItem(item.itemDesc.baseItemId);
        }

        /// <summary>
        /// For each minishop item, sums the counts of all inventory stacks with the same base item
        /// id and a positive count. For example, stacks of 2 and 3 give itemsCount 5 and isHaveItem
        /// true. It then attaches the matching credits offer and asks the widget, if present, to
        /// redraw.
        /// </summary>
        public static void onItemsForCreditsUpdated<T>(Gui.MinishopForRealWidget.IMinishopForRealFormGeneric<T> minishopForm) where T : Gui.MinishopForRealItemWidget.IShopItemDesc
        {
            LogicSession logicSession = GameCore.getSession();
            if (logicSession != null && logicSession.playerData != null && logicSession.playerData.description != null &&
                logicSession.playerData.description.inventory != null)
            {
                SharedTypes.InventoryDescription invDesc = logicSession.playerData.description.inventory;
                foreach (Gui.MinishopForRealItemWidget.IShopItemDesc shopItem in minishopForm.minishopItems)
                {
                    List<InventoryItemDescription> foundItemsInInventory = invDesc.items.FindAll(delegate(InventoryItemDescription iid) { 
                        return iid.itemId == shopItem.itemDesc.baseItemId && iid.count > 0; 
                    });

                    shopItem.isHaveItem = foundItemsInInventory != null && foundItemsInInventory.Count > 0;
                    shopItem.itemsCount = 0;
                    if (shopItem.isHaveItem)
                    {
                        foreach (InventoryItemDescription iid in foundItemsInInventory)
                        {
                            shopItem.itemsCount += iid.count;
                        }
                    }
                    // creditsInfo becomes null when the credits list is missing, and also when no
                    // offer matches.
                    if (logicSession.playerData.itemsForCredits != null && logicSession.playerData.itemsForCredits.items != null)
                        shopItem.creditsInfo = logicSession.playerData.itemsForCredits.items.Find(delegate(ItemForCredits2 _ifc) {
                        return _ifc.itemId == shopItem.itemDesc.baseItemId;
                    });
                    else
                        shopItem.creditsInfo = null;

                    if (shopItem.shopItemWidget != null)
                        shopItem.shopItemWidget.updateShopSlot();
                }
            }
        }

        /// <summary>
        /// Returns the higher of the item's own minimum level and its category's minimum level;
        /// only the first matching category is used. For example, an item at level 5 in a category
        /// at level 10 gives 10. A null item gives 0.
        /// </summary>
        public static uint getMaxLevelLimit(ItemForCredits shopItem)
        {
            if (shopItem == null)
                return 0;

            uint maxLevelLimit = (uint)shopItem.minLevel;
            foreach (ItemCategory cat in GameCore.getSession().playerData.itemsForCredits.categories.categories)
            {
                if (cat.category == shopItem.category)
                {
                    maxLevelLimit = System.Math.Max(maxLevelLimit, cat.minLevel);
                    break;
                }
            }

            return maxLevelLimit;
        }

        /// <summary>
        /// Same as the two-argument overload with the 30x30 icons.
        /// </summary>
        public static string getPriceIconId(bool isReal) 
        {
            return getPriceIconId(isReal, false);
        }
        
        /// <summary>
        /// Only a real price under the Crystal money type gets crystal icons; every other case,
        /// including a real price without a session, gets the game money icon.
        /// </summary>
        public static string getPriceIconId(bool isReal, bool needSmall)
        {
            if (isReal)
            {
                LogicSession logicSession = GameCore.getSession();
                if (logicSession != null)
                {
                    switch (logicSession.moneyType)
                    {
                        case MoneyType.Crystal:
                            return needSmall ? _crystalMoney_small : _crystalMoney;
                    }                    
                }
            }
            return needSmall ? _gameMoney_small : _gameMoney;
        }
        
        /// <summary>
        /// Gold prices use the session's money type; non-gold prices, or gold prices without a
        /// session, use Money.
        /// </summary>
        public static MoneyType getMoneyType(bool isGold) {
            if (isGold) {
                LogicSession logicSession = GameCore.getSession();
                if (logicSession != null)
                    return logicSession.moneyType;
            }
            
            return MoneyType.Money;
        }
    };
}
