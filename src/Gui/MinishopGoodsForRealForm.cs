/*
 * Builds a small shop panel of at most three real-money offers and keeps it in step with the
 * session. While the form is active, each session GUI, item-mall or hero update runs _updateForm.
 * That call rebuilds the list in _reinitMinishop: offers are filtered through _findItems and the
 * optional onFindItems hook, duplicates are dropped, the rest is sorted by item value and the
 * widget is filled. Then _correctFirstSlot may swap the first slot for another item. Subclasses
 * set onFindItems, and _createShopItem picks the shop item type from the concrete form class. Buy
 * and use clicks arrive through onBuyItemClick and onUseItemClick.
 */
using System;
using System.Collections.Generic;

using Common.Logger;
using Common;
using SharedTypes;

using Gui;

using Logic;
using Loot;

using IShopItemDesc = Gui.MinishopForRealItemWidget.IShopItemDesc;

namespace Gui
{
	public class MinishopGoodsForRealForm : Form,
											MinishopForRealWidget.IMinishopForRealFormGeneric<IShopItemDesc>,
											MinishopForRealWidget.IMinishopForRealForm 
	{
		public const string TypeName = "MinishopGoodsForRealForm";
		
		private static Logger _log = Logger.@get(typeof(MinishopGoodsForRealForm));

		[BindWidget("minishopForReal")]
		protected MinishopForRealWidget _minishopForReal = null;

		[BindWidget("txtCurrentPlayerGold")]
		internal RichTextWidget _txtCurrentPlayerGold = null;

		protected LogicSession _session = GameCore.getSession();

		public IMinishopAction actionOnExit;

		protected delegate bool _onFindItemsFunc(ItemDesc desc, bool filterItem);
		/// <summary>
		/// Filter hook set by subclasses; when it is null, every offer with a known item
		/// description passes and _findItems skips its category and price checks.
		/// </summary>
		protected _onFindItemsFunc onFindItems;

		/// <summary>
		/// Defaults to ascending item value, so after the cut to _maxItemShow the cheapest offers
		/// are the ones kept.
		/// </summary>
		protected Comparison<ItemForCredits2> onSortItems;
		/// <summary>
		/// Saved by _reinitMinishop from the first slot after a rebuild; it holds null unless that
		/// slot is a StaminaShopItem, and a null value makes _replaceFirstItem do nothing.
		/// </summary>
		private StaminaMinishopForm.StaminaShopItem _firstSlotItem = null;
		/// <summary>
		/// Id of the inventory item to force into the first slot, or 0 for none; recomputed on
		/// every rebuild.
		/// </summary>
		private uint _forceShowFirstItemId;

		/// <summary>
		/// Upper bound on filled slots; extra offers are cut after sorting.
		/// </summary>
		private int _maxItemShow = 3;

		public MinishopGoodsForRealForm()
		{
			minishopItems = new List<IShopItemDesc>(3);
			onSortItems = new Comparison<ItemForCredits2>(_sortShopItems);
		}

		public List<IShopItemDesc> minishopItems { get; set; }

		protected virtual void _update()
		{

		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			_update();
		}

		/// <summary>
		/// Order matters: the first-slot correction reads the list and the forced id that the
		/// rebuild has just produced.
		/// </summary>
		protected virtual void _updateForm()
		{
			_reinitMinishop();
			_correctFirstSlot();
			ShopHelper.onItemsForCreditsUpdated(this);			
			
			LogicSession session = GameCore.getSession();
			HeroDescription heroDesc = null;
			if (session != null && session.playerData != null)
			{ 
				heroDesc = session.playerData.description;
			}	

			if ( _txtCurrentPlayerGold != null && 
				heroDesc != null) 
			{
				_txtCurrentPlayerGold.Text = TextManager.Singleton.ParseAndFormat("MS_CurrentPlayerCrystal", "UCF_MoneyImageName", Helper.GetFormattedMoneyString((uint)heroDesc.GetMoney(MoneyType.Money)), "UCF_CrystalImageName", Helper.GetFormattedMoneyString((uint)heroDesc.GetMoney(MoneyType.Crystal)));
			}
		}

		private void _correctFirstSlot()
		{
			if (minishopItems == null || minishopItems.Count == 0)
				return;

			IShopItemDesc firstItem = minishopItems[0];
			// An owned first item, or one already matching the forced id, is left in place.
			if (firstItem.isHaveItem || firstItem.itemDesc.baseItemId == _forceShowFirstItemId) 
				return;
			//если не установленно принудительное отображение
			if (_forceShowFirstItemId == 0)
			{
				//если этот предмет не выгодный, отобразить изначальный
				if (firstItem != _firstSlotItem)
				{
					_replaceFirstItem(_firstSlotItem);
				}
			}
			//если включен режим принудительного отображения предмета
			else
			{
				// With a forced id a fresh shop item is built for it; on a form type that
				// _createShopItem does not handle this yields null and the slot stays unchanged.
				ItemDesc forceDesc = _session.itemsCollection.getItemDefaults(_forceShowFirstItemId);
				IShopItemDesc item = _createShopItem(forceDesc);

				_replaceFirstItem(item);
			}
		}

		/// <summary>
		/// Keeps the list and the widget's first slot in step; a null item or an empty list leaves
		/// both untouched.
		/// </summary>
		private void _replaceFirstItem(IShopItemDesc item)
		{
			if (item != null && minishopItems.Count > 0)
			{
				minishopItems[0] = item;
				_minishopForReal.replaceFirstItemShopSlot(item);
			}

		}

		/// <summary>
		/// Linear match on uid, used by the rebuild to skip an offer whose item is already listed.
		/// </summary>
		protected bool hasShopItem(UInt32 uid)
		{
			foreach (IShopItemDesc shopItemDesc in minishopItems)
			{
				if (shopItemDesc.itemDesc != null && shopItemDesc.itemDesc.uid == uid)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Comparison for offers: looks up both descriptions and orders by value; if either is
		/// unknown the two count as equal.
		/// </summary>
		private int _sortShopItems(ItemForCredits2 itm1, ItemForCredits2 itm2)
		{
			ItemDesc desc1 = _session.itemsCollection.getItemDefaults(itm1.itemId);
			ItemDesc desc2 = _session.itemsCollection.getItemDefaults(itm2.itemId);

			if (desc1 == null || desc2 == null) 
			{
				return 0;
			}

			return _sortItems(desc1, desc2);
		}

		private int _sortInventoryItems(InventoryItemDescription itm1, InventoryItemDescription itm2)
		{
			ItemDesc desc1 = _session.itemsCollection.getItemDefaults(itm1.itemId);
			ItemDesc desc2 = _session.itemsCollection.getItemDefaults(itm2.itemId);

			if (desc1 == null || desc2 == null)
			{
				return 0;
			}

			return desc1.value.CompareTo(desc2.value);
		}

		private int _sortItems(ItemDesc desc1, ItemDesc desc2)
		{
			return desc1.value.CompareTo(desc2.value);
		}

		public override void OnActivate()
		{
			base.OnActivate();
			LogicSession session = GameCore.getSession();

			// The owner is set before subscribing and before _init so the widget can call back
			// into this form; all three session events trigger a full rebuild.
			_minishopForReal.setOwner(this);

			if (session != null)
			{
				session.updatingGuiState += _updateForm;
				session.itemMallUpdated += _updateForm;
				session.heroDescUpdated += _updateForm;
			}		
	
			_init();
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			LogicSession session = GameCore.getSession();

			if (session != null)
			{
				// Removes exactly the handlers OnActivate added, so a deactivated form stops
				// rebuilding on session events.
				session.updatingGuiState -= _updateForm;
				session.itemMallUpdated -= _updateForm;
				session.heroDescUpdated -= _updateForm;
			}
		}

		#region minishop stuff

		/// <summary>
		/// Decides whether a shop offer may be listed. An unknown item fails with a log entry, and
		/// with no filter hook the offer passes at once. Otherwise its category must exist unless
		/// cat is UInt32.MaxValue, and a hidden category fails. Finally the hook must accept it and
		/// the price must be above zero.
		/// </summary>
		private bool _findItems(ItemForCredits2 ifc, bool findOnlyAvaliableItems)
		{
			ItemDesc desc = _session.itemsCollection.getItemDefaults(ifc.itemId);
			if (desc == null)
			{
				_log.ErrorA("Item description {0} not found", ifc.itemId);
				return false;
			}

			if (onFindItems == null)
			{
				return true;
			}

			ItemCategory category = _session.playerData.itemsForCredits.categories.categories.Find((ItemCategory c) => { return c.category == ifc.cat; });
			if (ifc.cat != UInt32.MaxValue && category == null)
			{
				_log.Error("Shop item category {0} not found", ifc.cat);
				return false;
			}

			if(category != null && category.isHidden) 
				return false;

			return onFindItems(desc, findOnlyAvaliableItems) && ifc.price > 0;
		}

		/// <summary>
		/// Inventory counterpart: unknown items and stacks with count 0 fail, then the hook alone
		/// decides; no category or price checks apply.
		/// </summary>
		private bool _findItems(InventoryItemDescription itm, bool findOnlyAvaliableItems)
		{
			ItemDesc desc = _session.itemsCollection.getItemDefaults(itm.itemId);
			if (desc == null)
			{
				_log.ErrorA("Item description {0} not found", itm.itemId);
				return false;
			}

			if (itm.count == 0UL)
			{
				return false;
			}

			if (onFindItems == null)
			{
				return true;
			}

			return onFindItems(desc, findOnlyAvaliableItems);
		}
		#endregion

		public virtual void _init()
		{
			if (_minishopForReal == null)
				return;

			_updateForm();
		}

		/// <summary>
		/// Rebuilds minishopItems and the widget slots from the session's offers, and sets
		/// _forceShowFirstItemId and _firstSlotItem for _correctFirstSlot.
		/// </summary>
		protected void _reinitMinishop()
		{
			minishopItems.Clear();

			if (_session.playerData.itemsForCredits != null && _session.playerData.itemsForCredits.items != null)
			{
				List<ItemForCredits2> items = _session.playerData.itemsForCredits.items.FindAll((ItemForCredits2 if2) => { return _findItems(if2, true); });

				if (items == null)
				{
					_log.Error("Awailable items for minishop not found");
					return;
				}

				// Keeps the first offer for each itemId and removes later ones with the same id;
				// the lambda reads items[i] on each call, so it always compares against the
				// current entry.
				for (int i = 0; i < items.Count; i++)
				{
					if (items[i] != null)
						items.RemoveAll(item => items[i] != item && items[i].itemId == item.itemId);
				}

				// Sorting comes before the cut, so offer values 50, 10, 30, 20 with three slots
				// end as 10, 20, 30.
				if(onSortItems != null)
					items.Sort(onSortItems);
				
				//Если строк больше чем можно отобразить, удаляем лишние элементы
				if (items.Count > _maxItemShow)
				{
					items.RemoveRange(_maxItemShow, items.Count-_maxItemShow);
				}

				// Stays empty when there is no filter hook, which leaves _forceShowFirstItemId at
				// 0.
				List<InventoryItemDescription> unGemedItemsList = new List<InventoryItemDescription>();
				//если нужно отфильтровать предметы
				if (onFindItems != null)
				{
					unGemedItemsList = _session.playerData.description.inventory.items.FindAll((InventoryItemDescription if2) => { return _findItems(if2, false); });
					// Ascending by value, so the last entry is the most valuable matching
					// inventory item.
					unGemedItemsList.Sort(_sortInventoryItems);
				}

				//во все слоты записать предметы не из неигравших предметов, т.е. самые дорогие из непокупаемых игроком для того чтобы нижняя строчка не была пустой 
				for (int i = 1; i < items.Count; i++)
				{
					// The loop starts at 1: only items shown after the first slot are excluded, so
					// the first slot's item can still become the forced one.
					unGemedItemsList.RemoveAll( itm => itm.itemId == items[i].itemId);

				}

				// Example: inventory values 5, 40, 90 with the 90 item already in slot 2 leaves 5
				// and 40, so the 40 item's id is forced.
				_forceShowFirstItemId = 0;
				if (unGemedItemsList.Count > 0)
					_forceShowFirstItemId = unGemedItemsList[unGemedItemsList.Count-1].itemId;
				
				for (int i = 0; i < items.Count; i++)
				{
					ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(items[i].itemId);

					// Guards against two offers resolving to the same item uid.
					if (hasShopItem(itemDesc.uid))
					{
						continue;
					}

					IShopItemDesc shopItemDesc = _createShopItem(itemDesc);
					if (shopItemDesc != null)
						minishopItems.Add(shopItemDesc);
				}
			}

			// The widget is cleared and refilled from the list, in list order, on every rebuild.
			_minishopForReal.ClearItems();

			foreach (IShopItemDesc shopItemDesc in minishopItems)
			{
				_minishopForReal.assignItemToShopSlot(shopItemDesc);
			}

			//сохранить первый итем
			if (minishopItems.Count > 0)
			{
				_firstSlotItem = minishopItems[0] as StaminaMinishopForm.StaminaShopItem;
			}
		}

		/// <summary>
		/// Picks the shop item type from the concrete form class; any other subclass gets null,
		/// which callers skip.
		/// </summary>
		private IShopItemDesc _createShopItem(ItemDesc desc)
		{
			IShopItemDesc item = null;

			if (this is GameMoneyMinishopForm)
			{
				item = new GameMoneyMinishopForm.GameMoneyShopItem(desc);
			}
			else if (this is LicenseMinishopForm)
			{
				item = new LicenseMinishopForm.LicenseShopItem(desc);
			}
			else if (this is StaminaMinishopForm)
			{
				item = new StaminaMinishopForm.StaminaShopItem(desc);
			}
            else if (this is TacticBookMinishopForm)
            {
                item = new TacticBookMinishopForm.TacticBookShopItem(desc);
            }

			return item;
		}

		#region actions

		protected void close()
		{
			// Runs the optional exit action before the form is deactivated.
			if (actionOnExit != null)
			{
				actionOnExit.run();
			}
			Manager.Singleton.DeactivateForm(this);
		}
		#endregion actions

		#region IMinishopForRealForm implementation

		public void closeForm()
		{
			close();
		}

		/// <summary>
		/// Buys a item in minishop.
		/// </summary>
		/// <param name="sender">Minishop item widget sender.</param>
		public void onBuyItemClick(MinishopForRealItemWidget sender)
		{
			IShopItemDesc itemDesc = sender.shopItemDesc;
			if (itemDesc != null)
			{
				SimpleItemMallTradeTask task = new SimpleItemMallTradeTask();

				// The task is added to the session before its item and offer are set; both come
				// from the clicked widget's shop item.
				GameCore.getSession().addTask(task);

				task.itemDesc = itemDesc.itemDesc;
				task.shopItem = itemDesc.creditsInfo;

			}
		}

		public void onUseItemClick(MinishopForRealItemWidget sender)
		{
			if (sender.shopItemDesc != null)
			{
				// Use is handed to ShopHelper only when the widget holds a shop item.
				ShopHelper.tryUseItem(sender.shopItemDesc);
			}

		}
		#endregion
	}
}
