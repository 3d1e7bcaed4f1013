/*
 * Describes premium-license offers and starts their purchase. Item.Create ties a grade to a
 * license item id by looking up the player's credit purchase entry, the item description and the
 * global impact named by the item's value, and returns null if any step fails. tryBuy queues a
 * single-unit trade task that closes both shop forms on completion. For offers listed in the
 * session's shop content, it also sends a statistics event labeled by the form the purchase came
 * from.
 */
using Gui;
using SharedTypes;
using Loot;
using Shared.GlobalImpacts.GlobalBuffs;
using Logic;
using UnityEngine;
using System.Collections.Generic;

namespace Logic {

public sealed class PremiumLicenseShop
{
	public sealed class Item
	{
		public enum Grade
		{
			None = -1,
			Bronze,
			Silver,
			Gold,
		}

		public Grade grade { get; private set; }
		public ItemDesc item { get; private set; }
		public LicensePremiumAccount license { get; private set; }
		public ItemForCredits2 purchaseInfo { get; private set; }

		private Item() { }

		public static Item Create(Grade grade, uint licenseItemId)
		{
			var session = GameCore.getSession();
			if(session == null || session.playerData == null || session.playerData.itemsForCredits == null) {
				return null;
			}
			var purchaseInfo = session.playerData.itemsForCredits.items.Find(i => i != null && i.itemId == licenseItemId);
			if(purchaseInfo == null) {
				return null;
			}
			var item = session.itemsCollection.getItemDefaults(licenseItemId);
			if(item == null) {
				return null;
			}
			// The item's value field is used as the global impact id, which must resolve to a
			// LicensePremiumAccount.
			var license = session.globalImpacts.getGlobalImpact(item.value) as LicensePremiumAccount;
			if(license == null) {
				return null;
			}
			return new Item { grade = grade, item = item, license = license, purchaseInfo = purchaseInfo };
		}

		public void tryBuy()
		{
			var saveSourceForm = PremiumLicenseShopFormBase.PurchaseFormType;
			var task = new SimpleItemMallTradeTask();
			GameCore.getSession().addTask(task);
			task.itemDesc = item;
			task.shopItem = purchaseInfo;
			task.count = 1;
			// On completion, whichever license shop forms are open are closed; other states are
			// ignored.
			task.stateChanged += newState => {
				if(newState == TradeTask.State.Completed) {
					if(PremiumLicenseShopForm.Form != null) {
						PremiumLicenseShopForm.Form.close();
					}
					if(PremiumLicenseShopSpecialForm.Form != null) {
						PremiumLicenseShopSpecialForm.Form.close();
					}
				}
			};
			var source = saveSourceForm;
			PremiumLicenseShopFormBase.PurchaseFormType = saveSourceForm;
			// An unset source form logs a warning and skips statistics, while the trade task added
			// above stays queued.
			switch(source) {
				case PremiumLicenseShopFormBase.PremiumLicenseFormType.None: {
					Debug.LogWarning("PremiumLicenseShop.Item.tryBuy: [PremiumLicense] Attempt to buy license fron unknown source.");
					return;
				}
			}
			var api = GameCore.getSocialNetworkApi();
			var session = GameCore.getSession();
			if(api != null && item != null && purchaseInfo != null && session.baseCoefficients.premiumLicenseShopContent.Contains(purchaseInfo.itemId)) {
				var statSubCategory = item.statSubCategory;
				var level = session != null ? session.playerData.description.level : 0;
				// Without a statistics subcategory, the item id is used instead and an error is
				// logged.
				if(string.IsNullOrEmpty(statSubCategory)) {
					statSubCategory = purchaseInfo.itemId.ToString();
					Debug.LogError("PremiumLicenseShop.Item.tryBuy: [PremiumLicense] StatSubcategory is not set for item[" + statSubCategory + "," + item.name + "].");
				}
				api.SendCustomEventStatisticsJS(statSubCategory, SourceFormDescriptions[source], "TryBuy", null, purchaseInfo.actualPrice.ToString(), level.ToString());
			}
		}
	}

	/// <summary>
	/// Maps each source form to the label sent in the statistics event; None maps to "Error", but
	/// tryBuy returns before using it.
	/// </summary>
	public static Dictionary<PremiumLicenseShopFormBase.PremiumLicenseFormType, string> SourceFormDescriptions = new Dictionary
		<PremiumLicenseShopFormBase.PremiumLicenseFormType, string>{
			{ PremiumLicenseShopFormBase.PremiumLicenseFormType.None, "Error" },
			{ PremiumLicenseShopFormBase.PremiumLicenseFormType.SpecialOption, "SubscriptionWithoutOptions" },
			{ PremiumLicenseShopFormBase.PremiumLicenseFormType.ThreeOptions, "SubscriptionWithOptions" },
		};


	public PremiumLicenseShop()
	{
		items = new List<Item>();
	}

	public List<Item> items { get; set; }
}
}
