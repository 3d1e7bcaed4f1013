/*
 * A workshop result slot for a collection item. update shows the item and optional special item
 * icons, the quantity, tooltips, and either a make or a buy button based on the player inventory.
 * A make click sends a create request while WorkshopForm.IsLocked is held; the callback handles
 * errors, an event-version mismatch, or success, and releases the lock in a finally block. A buy
 * click opens the premium shop for the item.
 */
using Common;
using Common.Logger;

using Logic;

using System.Linq;

using UnityEngine;

namespace Gui
{
	public class WorkshopCollectionJewelryResultWidget : WorkshopCollectionItemWidget
	{
		public const string TypeName = "WorkshopCollectionJewelryResultWidget";
		private static Logger _Log = Logger.get(typeof(WorkshopCollectionJewelryResultWidget));
		/// <summary>
		/// Set only by the item constructor; it allows the buy button to replace an unavailable
		/// make button.
		/// </summary>
		private bool _canBuy;

		[BindWidget("icon_image")]
		protected ImageWidget _iconImage;

		[BindWidget("icon_special")]
		protected ImageWidget _iconSpecial;

		[BindWidget("icon_artful_image")]
		protected ImageWidget _iconArtfulImage;

		[BindWidget("icon_artful_back")]
		protected FillWidget _iconArtfulBackImage;

		[BindWidget("icon_artful_border")]
		protected ImageWidget _iconArtfulBorderImage;

		[BindWidget("icon_chance_tooltip")]
		protected HintAreaWidget _iconSpecialHintArea;

		[BindWidget("icon_unavailable")]
		protected ImageWidget _iconUnavailable;

		[BindWidget("quantity_text")]
		protected RichTextWidget _quantityText;

		[BindWidget("quantity_fill")]
		protected FillWidget _quantityFill;

		[BindWidget("item_tooltip")]
		protected HintAreaWidget _tooltipArea;

		[BindWidget("item_artful_tooltip")]
		protected HintAreaWidget _tooltipArtfulArea;

		[BindWidget("make_button")]
		protected ButtonExWidget _makeButton;

		[BindWidget("buy_button")]
		protected ButtonExWidget _buyButton;

		[BindWidget("effect_final")]
		protected ParticleEmitterWidget _effectFinal;

		public WorkshopCollectionJewelryResultWidget()
		{
			if (GetType() == typeof(WorkshopCollectionJewelryResultWidget))
			{
				Reset();
			}
		}

		/// <summary>
		/// Chaining to this() runs Reset before the fields are assigned; the widget name becomes
		/// the item id as text.
		/// </summary>
		public WorkshopCollectionJewelryResultWidget(ItemsCollections.ItemCollectionTemplate collection, uint itemId, bool canBuy) : this()
		{
			this.collection = collection;
			this.itemId = itemId;
			Name = itemId.ToString();
			_canBuy = canBuy;
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_makeButton.Listener += (button, buttonEvent, param) =>
			{
				if (buttonEvent == ButtonEvent.Click)
				{
					_tryMakeItem();
				}
			};
			_buyButton.Listener += (widget, buttonEvent, param) =>
			{
				if (buttonEvent == ButtonEvent.Click)
				{
					PremiumShopForm.Show(itemId);
				}
			};
		}

		public override void update()
		{
			// The flag is cleared before any early return or exception, so a failed update does
			// not leave it set.
			_needUpdate = false;
			// uint.MaxValue marks an unset item, and the widget stays untouched until it has a
			// collection and a parent.
			if (itemId == uint.MaxValue || collection == null || Parent == null) 
			{
				return;
			}

			try
			{
				LogicSession session = GameCore.getSession();
				_iconUnavailable.Visible = !isAvailable;

				Loot.ItemDesc item = session.itemsCollection.getItemDefaults(itemId);
				if (item == null)
				{
					_Log.Error("Item description not found, itemId = {0}", itemId);
					return;
				}
				if (!string.IsNullOrEmpty(item.icon))
				{
					// "w/ring.png" becomes "textures/w/ring". Without a dot, IndexOf returns -1,
					// Max clamps it to 0, and the id becomes "textures/".
					_iconImage.ImageId = string.Format("textures/{0}", item.icon.Substring(0, Mathf.Max(item.icon.IndexOf("."), 0)));
				}

				Loot.ItemDesc specialItem = collection.specialCollectionItemId != uint.MaxValue ? session.itemsCollection.getItemDefaults(collection.specialCollectionItemId) : null;
				if (specialItem == null)
				{
					// Visibility changes only when it differs from the current state, so the three
					// artful parts switch together.
					if (_iconArtfulImage.Visible)
					{
						_iconArtfulImage.Visible = false;
						_iconArtfulBackImage.Visible = false;
						_iconArtfulBorderImage.Visible = false;
					}
				}
				else
				{
					if (!_iconArtfulImage.Visible)
					{
						_iconArtfulImage.Visible = true;
						_iconArtfulBackImage.Visible = true;
						_iconArtfulBorderImage.Visible = true;
					}

					if (!string.IsNullOrEmpty(specialItem.icon))
					{
						_iconArtfulImage.ImageId = string.Format("textures/{0}", specialItem.icon.Substring(0, Mathf.Max(specialItem.icon.IndexOf("."), 0)));
					}

					string chance = GetChanceText(collection.specialCollectionItemChance);
					_iconSpecialHintArea.ToolTip.Text = TextManager.Singleton.ParseAndFormat("WS_SpecialJewelryIconTooltip", chance,
						TextManager.Singleton.ParseAndFormat(string.Format("item_system_{0}_name", collection.specialCollectionItemId)));
				}

				_iconSpecial.Visible = specialItem != null;

				// The count badge appears only for counts above 1.
				_quantityFill.Visible = collection.collectionItemCount > 1;
				_quantityText.Visible = collection.collectionItemCount > 1;
				_quantityText.Format(collection.collectionItemCount);


				// All returns true for an empty component list, so a collection with no components
				// can always be made.
				bool canMake = collection.listItems.All(component =>
							   session.playerData.inventoryHelper.countItems(component.itemId) >= component.countItems);
				_makeButton.Enabled = !WorkshopForm.IsLocked && canMake && isAvailable;
				// The buy button replaces the make button only when the form is unlocked,
				// components are missing and buying is allowed. While locked, the make button
				// stays visible but disabled.
				if (WorkshopForm.IsLocked == false && canMake == false && _canBuy)
				{
					_makeButton.Visible = false;
					_buyButton.Visible = true;

				}
				else
				{
					_makeButton.Visible = true;
					_buyButton.Visible = false;
				}

				string tooltip = "WS_ResultTooltip";
				RPG.AbilityBase ability = null;
				// Scrolls use the ability upgraded for the current player, falling back to the
				// base ability.
				if (item.type == Loot.ItemDecl.ItemTypes.Scroll)
				{
					tooltip = "WS_ResultTooltipScroll";
					ability = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast) ?? RPG.AbilityBase.getAbilityById(item.abilityToCast);
				}
				Runes.Rune rune = null;
				if (item.type == Loot.ItemDecl.ItemTypes.Rune)
				{
					rune = Runes.RuneManager.instance.getRuneInstance(item.value);
				}
				_tooltipArea.ToolTip.Text = TextManager.Singleton.ParseAndFormat(tooltip, TextManager.Singleton.GetText(item.name));
				// The lambda captures item, ability and rune, so the tooltip resolves keys from
				// the values computed in this update.
				_tooltipArea.ToolTip.Context = new ContextKeyResolver((string name, ref string value, ref bool result) =>
				{
					ItemTooltipHelper.OnContextParam(item, ability, null, rune, name, ref value, ref result);
				});
				// The artful tooltip reuses the ability and rune derived from the main item, not
				// from the special item.
				if (specialItem != null)
				{
					_tooltipArtfulArea.ToolTip.Text = TextManager.Singleton.ParseAndFormat(tooltip, TextManager.Singleton.GetText(specialItem.name));
					_tooltipArtfulArea.ToolTip.Context = new ContextKeyResolver((string name, ref string value, ref bool result) =>
					{
						ItemTooltipHelper.OnContextParam(specialItem, ability, null, rune, name, ref value, ref result);
					});
				}

				// An enabled button picks the enabled text. Otherwise an available collection gets
				// the disabled text, because it is locked or short of components, and an
				// unavailable one gets the unavailable text; minPlayerLevel is passed to the text
				// as an argument.
				_makeButton.ToolTip.Text = TextManager.Singleton.ParseAndFormat(_makeButton.Enabled ? "WS_MakeButtonEnabledTooltip" : isAvailable ? "WS_MakeButtonDisabledTooltip" : "WS_MakeButtonUnavailableTooltip", collection.minPlayerLevel);
			}
			catch (System.Exception e)
			{
				_Log.Error("Error occured while updating widget. {0}\n", e.ToString());
			}
		}

		private void _tryMakeItem()
		{
			// The shared lock also blocks a second request while one is pending.
			if (WorkshopForm.IsLocked || collection == null || itemId == uint.MaxValue)
			{
				return;
			}
			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return;
			}
			// The lock is taken before the request and released only in the callback's finally
			// block.
			WorkshopForm.IsLocked = true;

			SharedTypes.SocialNetworkOrPlatformIDs platform = GameCore.getItemMallType();
			// Non-event collections send uint.MaxValue as the event version.
			bool isEventCollection = collection.group == "event";
			uint eventVersion = uint.MaxValue;
			if(isEventCollection)
			{
				eventVersion = ItemsCollections.Manager.getEventVersion(platform, ItemsCollections.Manager.getCurrentLanguage(), collection.textEventId);
			}

			session.serverLocation.createCollectionItemRequest(collection.templateId, isEventCollection, eventVersion, (int)platform, delegate(SharedTypes.CreateCollectionItem result, int status)
			{

				try
				{
					if (status != 0)
					{
						_Log.Error(string.Format("Collection item {0} make request completed with error status {1}.", itemId, status));
						return;
					}

					if (result == null)
					{
						_Log.Error(string.Format("Failed to create item {0}.", itemId));
						return;
					}
					// The server answers with uint.MaxValue as the item id when the client and
					// server event versions differ. The player then sees a warning, and pressing
					// OK reopens the workshop if it is shown.
					if (result.itemId == UInt32.MaxValue && isEventCollection)
					{
						_Log.Debug("Can't create item {0} because client event version {1} differs from server event version.", itemId, eventVersion);
						InfoMessageTask iMTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, (button) =>
							{
							if (WorkshopForm.isShown)
							{ 
								WorkshopForm.Close();
								WorkshopForm.Show(ItemsCollections.Manager.isWorkshopEventTabEnabled(platform, ItemsCollections.Manager.getCurrentLanguage()));
							}
						});
						iMTask.setTitle("MT_Warning");
						iMTask.setText( "MT_GameDataUpdatingText");
						session.addTask(iMTask);
						return;
					}

					// On success the form shows a notification, an implicit craft share is
					// published if a social API exists, and the final effect plays.
					WorkshopForm.Form.showMakeItemNotify(result.itemId);
					SocialNetworkApi apiSocNetwork = GameCore.getSocialNetworkApi();
					if (apiSocNetwork != null)
					{
						apiSocNetwork.Publish(new SharingInfo
						{
							OpenGraphType = "craft?item",
							OpenGraphEventUID = result.itemId.ToString(),
							OpenGraphCallback = delegate(string json_result)
							{
								Debug.Log(json_result);
							},
							SharingType = SharingInfo.Type.Implicit
						});
					}
					_effectFinal.StartEffectEx();
				}
				finally
				{
					// Runs on every return path, including errors and the version mismatch, so the
					// form unlocks.
					WorkshopForm.IsLocked = false;
				}
			});
		}

	}
}
