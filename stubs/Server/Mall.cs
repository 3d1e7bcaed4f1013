// The server stand-in's item mall (shop.xml beside this file): the lots the client gets as its ItemForCreditList2 at login,
// the trade contexts it asks for before a purchase (RAILocation.getItemMallTradeContext, the castle's booster context) and
// the purchase itself (the BUY_ITEM_IN_ITEM_MALL message): the price is the lot's, paid in crystals or in game money from
// the hero's state, and the item goes to the hero's inventory (a rune to his runebook). Licences are not sold: a licence
// check of the game stays in force. Nothing here takes real money: the crystal packs are only listed (the web part's
// market answers unpaid).
using System;
using System.Collections.Generic;
using System.IO;
using Loot;
using SharedTypes;
using Storage;
using ZENRAVIA.Server.Times;

namespace GameServer
{
    public class Mall
    {
        /// <summary>A trade the client may complete with a purchase: its lot, its count, and what buying it does beside the item.</summary>
        private class Trade
        {
            public uint itemId;
            public int count;
            /// <summary>The feature key the trade is priced by (the lot's featurePrices), int.MinValue for the lot's price.</summary>
            public int feature;
            public Action bought;
        }

        /// <summary>What a purchase answered: 0 is bought (TradeSessionResultData.tradeSessionResult).</summary>
        public enum Result { Bought = 0, NoTrade = 1, NoLot = 2, WrongPrice = 3, NotEnoughMoney = 4, NotSold = 5 }

        private static CStorageFolder s_data;
        private readonly Dictionary<string, Trade> _trades = new Dictionary<string, Trade>();
        private int _nextTrade = 1;

        public static string DefaultPath
        {
            get { return Hero.dataFile("shop.xml"); }
        }

        private static CStorageFolder data
        {
            get
            {
                if (s_data == null)
                {
                    CStorageFolder root = new CStorageFolder();
                    if (!CStorageSerializer.loadFromFile(DefaultPath, root))
                        throw new IOException("Can't read the item mall from " + DefaultPath);
                    s_data = root;
                }
                return s_data;
            }
        }

        public static ItemDesc item(uint itemId)
        {
            return ArmyRules.instance.items.getItemDefaults(itemId);
        }

        /// <summary>
        /// The mall as the client reads it, each lot's price with its discount (the shared ItemForCredits2 rule); the mall
        /// has no end of any lot (its count is the largest); a special offer ends in its hours from the server's now.
        /// </summary>
        public ItemForCreditList2 list()
        {
            ItemForCreditList2 list = new ItemForCreditList2();
            foreach (CStorageFolder f in Hero.folders(data, "categories"))
            {
                list.categories.categories.Add(new ItemCategory
                {
                    category = f.GetItemAsUInt("category"), name = f.GetItemAsString("name"), order = f.GetItemAsUInt("order"),
                    minLevel = f.GetItemAsUInt("minLevel"), isHidden = f.GetItemAsInt("isHidden", 0) != 0,
                });
            }
            foreach (CStorageFolder f in Hero.folders(data, "lots"))
            {
                ItemForCredits2 lot = new ItemForCredits2
                {
                    itemId = f.GetItemAsUInt("item"), cat = f.GetItemAsUInt("category"), price = f.GetItemAsInt("price"),
                    discount = f.GetItemAsFloat("discount", 0), credits = f.GetItemAsInt("credits") != 0,
                    row = f.GetItemAsUInt("row"), col = f.GetItemAsUInt("col"), tag1 = string.Empty, icon = string.Empty,
                    discountItemsCount = uint.MaxValue,
                    st1 = string.Empty, st2 = string.Empty, st3 = string.Empty, featurePrices = new List<FeatureTablePriceItem>(),
                };
                foreach (CStorageFolder p in Hero.folders(f, "featurePrices"))
                    lot.featurePrices.Add(new FeatureTablePriceItem { key = p.GetItemAsInt("key"), price = p.GetItemAsInt("price") });
                lot.lotId = "lot" + lot.itemId;
                lot.actualizePrice();
                list.items.Add(lot);
            }
            list.crystalForReal.AddRange(_packs("crystalForReal"));
            int now = TimeManager.getUnixTime();
            foreach (CStorageFolder f in Hero.folders(data, "specialOffers"))
            {
                list.specialOffers.Add(new SpecialOffer
                {
                    primaryLotID = "lot" + f.GetItemAsUInt("item"), count = f.GetItemAsUInt("count"),
                    endTime = (uint)(now + f.GetItemAsInt("end_hours") * 3600), priority = f.GetItemAsUInt("priority"),
                    saleAbilities = new List<uint>(), secondaryLotId = new List<string>(),
                });
            }
            list.crystalForRedBrilliant.AddRange(_packs("crystalForRedBrilliant"));
            list.staminaMiniShopList.AddRange(_ids("staminaMiniShop"));
            list.gameMoneyMiniShopList.AddRange(_ids("gameMoneyMiniShop"));
            return list;
        }

        public ItemForCredits2 lot(uint itemId)
        {
            return list().getLotDataByItemId(itemId);
        }

        /// <summary>
        /// A trade context for buying count of the item (empty: no trade), at the price of the lot's feature key when one is
        /// given. Only lots of the mall are traded, and no licence: the game's licence checks stay in force.
        /// </summary>
        public string openTrade(Hero hero, uint itemId, int count, Action bought, int feature = int.MinValue)
        {
            ItemForCredits2 lot = this.lot(itemId);
            ItemDesc desc = item(itemId);
            if (lot == null || desc == null || count <= 0 || isLicence(desc) || _minLevel(lot) > hero.level
                || (feature != int.MinValue && lot.getFeaturePriceItem(feature) == null))
                return string.Empty;
            string context = "trade" + _nextTrade++;
            _trades[context] = new Trade { itemId = itemId, count = count, feature = feature, bought = bought };
            return context;
        }

        public static bool isLicence(ItemDesc desc)
        {
            return desc.type == ItemDecl.ItemTypes.License || desc.type == ItemDecl.ItemTypes.Licensepack;
        }

        /// <summary>
        /// The purchase of an open trade at the price the client saw (the lot's price, or its feature key's, times the
        /// count): the hero pays in the lot's currency and gets the items; the trade is closed whatever the answer.
        /// </summary>
        public Result buy(Hero hero, uint itemId, string context, int count, uint price, int feature, out TryPurchaseItem purchase)
        {
            purchase = null;
            Trade trade;
            if (!_trades.TryGetValue(context, out trade) || trade.itemId != itemId || trade.count != count || trade.feature != feature)
                return Result.NoTrade;
            _trades.Remove(context);
            ItemForCredits2 lot = this.lot(itemId);
            if (lot == null)
                return Result.NoLot;
            long total = (long)(feature != int.MinValue ? lot.getFeaturePriceItem(feature).actualPrice : lot.actualPrice) * count;
            if (total != price)
                return Result.WrongPrice;
            if ((lot.credits ? hero.crystal : hero.money) < total)
                return Result.NotEnoughMoney;
            if (lot.credits)
                hero.crystal -= total;
            else
                hero.money -= total;
            give(hero, itemId, (uint)count);
            if (trade.bought != null)
                trade.bought();
            purchase = new TryPurchaseItem
            {
                itemId = itemId, moneyType = lot.credits ? MoneyType.Crystal : MoneyType.Money, count = (uint)count, context = context,
                crystalCount = lot.credits ? total : 0, fromPremiumShop = true, lotID = lot.lotId, visiblePrice = (uint)total,
                featurePrices = new List<FeatureTablePriceItem>(), featureKey = feature,
            };
            return Result.Bought;
        }

        public static void give(Hero hero, uint itemId, uint count)
        {
            // A rune goes to the runebook (the hero's runes), where the client's runebook counts it.
            RunesData.Item rune;
            ItemDesc desc = item(itemId);
            if (desc != null && desc.type == ItemDecl.ItemTypes.Rune && hero.runes.addRemoveRuneFromStore(itemId, count, out rune))
                return;
            Hero.Item stack = hero.inventory.Find(i => i.item == itemId);
            if (stack == null)
                hero.inventory.Add(new Hero.Item { item = itemId, count = count });
            else
                stack.count += count;
        }

        /// <summary>Takes one of the item from the hero's inventory; false when he has none.</summary>
        public static bool take(Hero hero, uint itemId)
        {
            Hero.Item stack = hero.inventory.Find(i => i.item == itemId && i.count > 0);
            if (stack == null)
                return false;
            if (--stack.count == 0)
                hero.inventory.Remove(stack);
            return true;
        }

        private uint _minLevel(ItemForCredits2 lot)
        {
            ItemCategory category = list().categories.categories.Find(c => c.category == lot.cat);
            return category != null ? category.minLevel : 0;
        }

        // The crystal packs of the list (price in cents), sold for real money.
        private static IEnumerable<CrystalForReal> _packs(string name)
        {
            foreach (CStorageFolder f in Hero.folders(data, name))
                yield return new CrystalForReal { itemId = f.GetItemAsUInt("item"), centPrice = f.GetItemAsUInt("centPrice"), socCurrencyPrice = f.GetItemAsUInt("socCurrencyPrice") };
        }

        private static IEnumerable<uint> _ids(string name)
        {
            CStorageFolder list = data.GetFolder(name);
            for (int i = 0; list != null && i < list.Count; i++)
                yield return list.GetItem(i).asUInt();
        }
    }
}
