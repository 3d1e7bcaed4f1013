// The castle and shops area's RAILocation answers: the item mall's trade context (getItemMallTradeContext) and the
// purchase that uses it (the BUY_ITEM_IN_ITEM_MALL message, "item;context;lot;price;feature" and the count, for every
// trade context the areas open through Player.mall), and the use of
// the shops' goods from the inventory: a lottery box gives three of its contents, a stamina potion its stamina, a bag of
// gold its gold, a pack of tactic books its books; and the raid's calls (LocationService.Siege.cs).
using System;
using System.Collections.Generic;
using Loot;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public partial class LocationService
    {
        private const int BuyItemInItemMall = 22;
        private static readonly Random s_lottery = new Random();

        partial void registerShops()
        {
            on(35, "getItemMallTradeContext", args =>
            {
                uint itemId = (uint)(int)args[1];
                string context = player.mall.openTrade(hero, itemId, (int)args[3], null);
                ServerHost.Log("item mall: trade of " + args[3] + " x " + itemId + (context.Length > 0 ? ": " + context : ": refused"));
                return context;
            });
            message(BuyItemInItemMall, "BUY_ITEM_IN_ITEM_MALL", (objectTo, strData, count) => _buy(strData, count));
            itemUser(_useShopGoods);
            registerSiege();
        }

        private void _buy(string strData, int count)
        {
            string[] parts = (strData ?? string.Empty).Split(';');
            uint itemId, price;
            int feature;
            TryPurchaseItem purchase = null;
            Mall.Result result = parts.Length < 5 || !uint.TryParse(parts[0], out itemId) || !uint.TryParse(parts[3], out price)
                || !int.TryParse(parts[4], out feature)
                ? Mall.Result.NoTrade
                : player.mall.buy(hero, itemId, parts[1], count, price, feature, out purchase);
            ServerHost.Log("item mall: " + strData + " x " + count + ": " + result + ", money " + hero.money + ", crystals " + hero.crystal);
            if (purchase != null)
            {
                player.heroChanged();
                player.storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY, purchase);
            }
            player.client.onPurchaseResult(new TradeSessionResultData { tradeSessionResult = (int)result, lotId = parts.Length > 2 ? parts[2] : string.Empty });
        }

        /// <summary>The shops' goods used from the hero's inventory; false for other items.</summary>
        private bool _useShopGoods(uint itemId)
        {
            ItemDesc item = Mall.item(itemId);
            bool lottery = item != null && item.type == ItemDecl.ItemTypes.LotteryBox;
            bool stamina = item != null && item.subtype == ItemDecl.ItemSubtypes.Stamina;
            bool gold = item != null && item.category == ItemDecl.ItemCategories.Money;
            bool books = item != null && item.type == ItemDecl.ItemTypes.TacticPack;
            if (!lottery && !stamina && !gold && !books)
                return false;
            if (!Mall.take(hero, itemId))
            {
                ServerHost.Log("use of item " + itemId + ": the hero has none");
                return true;
            }
            if (lottery)
                player.storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LOTTERY_BOX_OPENED, _openLotteryBox(item));
            else
            {
                if (stamina)
                    hero.stamina += item.value;
                else if (books)
                    item.itemContents.ForEach(c => Mall.give(hero, c.uid, c.count));
                else
                    hero.money += item.value;
                player.storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ITEM_USED, new Int32DataStruct((int)itemId));
            }
            ServerHost.Log("used item " + itemId + ": money " + hero.money + ", stamina " + hero.stamina);
            player.heroChanged();
            return true;
        }

        /// <summary>Three of the box's contents, drawn at random, go to the hero.</summary>
        private LotteryBoxOpenedResult _openLotteryBox(ItemDesc box)
        {
            List<ItemDesc.ItemContent> contents = new List<ItemDesc.ItemContent>(box.itemContents ?? new List<ItemDesc.ItemContent>());
            ItemDesc.ItemContent[] drawn = new ItemDesc.ItemContent[3];
            for (int i = 0; i < drawn.Length && contents.Count > 0; i++)
            {
                int index = s_lottery.Next(contents.Count);
                drawn[i] = contents[index];
                contents.RemoveAt(index);
                Mall.give(hero, drawn[i].uid, drawn[i].count);
                ServerHost.Log("lottery box " + box.uid + ": " + drawn[i].count + " x " + drawn[i].uid);
            }
            LotteryBoxOpenedResult result = new LotteryBoxOpenedResult { usedItemId = box.uid };
            if (drawn[0] != null) { result.item1 = drawn[0].uid; result.count1 = (int)drawn[0].count; }
            if (drawn[1] != null) { result.item2 = drawn[1].uid; result.count2 = (int)drawn[1].count; }
            if (drawn[2] != null) { result.item3 = drawn[2].uid; result.count3 = (int)drawn[2].count; }
            return result;
        }
    }
}
