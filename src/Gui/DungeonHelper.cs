/*
 * Supports buying missing dungeon friends through the premium shop. getBuyFriendShopItem maps the
 * session's BuyDungeonFriend feature item to a premium shop item. tryBuyDungeonFriend checks the
 * dungeon info, the item and the count, then adds a DungeonFriendTradeTask to the session.
 */
using Common.Statistics;
using Gui;
using Loot;
using SharedTypes;
using Common;
using UnityEngine;
using Common.Logger;
using Logic;


namespace Gui
{
	public static class DungeonHelper
	{
        private static Logger _log = Logger.@get(typeof(DungeonHelper));

        public static ItemForCredits2 getBuyFriendShopItem()
        {
			if (GameCore.getSession() == null)
			{
				return null;
			}

            ItemForCredits2 resultItem = null;
            // A feature item id of zero means there is no shop item, so the result is null.
            uint itemId = GameCore.getSession().getFeatureItem(FeatureBuyType.BuyDungeonFriend);

            if (itemId != 0)
            {
                resultItem = ShopHelper.getPremiumShopItem(itemId);
            }

            return resultItem;
        }


        public static bool tryBuyDungeonFriend(HeroDungeonInfo info, bool bAll)
        {

			if (GameCore.getSession() == null)
			{
				return false;
			}

            // Nothing is bought when no info is given or the battle can already start.
            if (info == null || info.canStartBattle())
            {
                return false;
            }

            ItemForCredits2 premiumItem = getBuyFriendShopItem();

            if (premiumItem == null)
            {
                return false;
            }

            ItemDesc itemDesc =	GameCore.getSession().itemsCollection.getItemDefaults(premiumItem.itemId);

            if (itemDesc == null)
            {
                return false;
            }

            // bAll asks for every missing friend, so getNeededFriends returning 3 gives a count of
            // 3. A negative count is logged and rejected.
            int neededFriends = 1; // by default  only one

            if (bAll)
            {
                neededFriends = info.getNeededFriends();
            }

            if (neededFriends < 0)
            {
                _log.Error("Impossible! Count = {0}", neededFriends);
                return false;
            }

            DungeonFriendTradeTask task = new DungeonFriendTradeTask();
			// The task is registered with the session before its fields are filled in below.
			GameCore.getSession().addTask(task);

            task.itemDesc = itemDesc;
            task.shopItem = premiumItem;
            task.armyId = info.armyId;
            task.count = (uint)neededFriends;

            return true;
        }
	}
}
