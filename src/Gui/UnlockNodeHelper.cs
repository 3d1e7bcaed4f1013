/*
 * Supports buying the premium shop item that unlocks a node: one helper looks up the shop item
 * named by an activity's unlock item id, and the other starts an unlock trade task for it and
 * reports back through a callback. tryBuyUnlockNode returns false without starting anything when
 * the session, activity info, shop item or item defaults are missing.
 */
using Loot;
using SharedTypes;

namespace Gui
{
	public static class UnlockNodeHelper
	{
		public delegate void startBuyDelegate(bool startBuyRes);
		
		public static ItemForCredits2 getUnlockNodeShopItem(Logic.ActivityInfo info)
		{
			if(GameCore.getSession() == null || info == null)
				return null;

			ItemForCredits2 res = null;
			uint unlockItemId = info.unlockItemId;
			// An id of 0 means the activity has no unlock item, so the result is null.
			if(unlockItemId != 0)
				res = Logic.ShopHelper.getPremiumShopItem(unlockItemId);

			return res;
		}

		public static bool tryBuyUnlockNode(uint globalNodeId, Logic.ActivityInfo info, startBuyDelegate callback)
		{
			if(GameCore.getSession() == null)
				return false;

			if(info == null)
				return false;

			ItemForCredits2 itemShopDesc = getUnlockNodeShopItem(info);
			if(itemShopDesc == null)
				return false;

			ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(itemShopDesc.itemId);
			if(itemDesc == null)
				return false;

			// The task is queued before its fields and handler are set. The callback receives true
			// when the task reaches Pending and false on Canceled or Failed; other states are
			// ignored.
			Logic.UnlockNodeTradeTask task = new Logic.UnlockNodeTradeTask();
			GameCore.getSession().addTask(task);
			task.itemDesc = itemDesc;
			task.shopItem = itemShopDesc;
			task.stateChanged += (Logic.TradeTask.State newState) => 
			{
				switch(newState)
				{
				case Logic.TradeTask.State.Pending:
					if(callback != null)
						callback(true);
					break;
					
				case Logic.TradeTask.State.Canceled:
				case Logic.TradeTask.State.Failed:
					if(callback != null)
						callback(false);
					break;
				}
			};

			// True means only that the task was queued; the purchase outcome arrives through the
			// callback.
			return true;
		}
	}
}
