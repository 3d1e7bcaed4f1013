/*
 * Builds the tiles of a premium shop. ShopItemPremiumWidget is the clickable buy button, and
 * ShopItemPremiumContentWidget, its inner widget, shows the description, price, icon and accent
 * label of one offer. setItem on the outer widget looks up the item description, passes both
 * objects to the inner widget and sets the button background. The inner widget then invalidates
 * its data and rebuilds its children in OnUpdateData. Texts get their values through
 * resolveContextKey, which fills the sale and price keys itself and passes other keys to
 * ItemTooltipHelper. A click queues a trade task, and hovering shows a tooltip that uses the same
 * resolver.
 */
using System.Collections.Generic;
using Loot;
using SharedTypes;
using Common;
using ItemDesc = Loot.ItemDesc;

namespace Gui
{
	public class ShopItemPremiumContentWidget : CustomWidget
	{
		public const string TypeName = "ShopItemPremiumContentWidget";
		private const string _resShopInterfaceFolder = "textures/interface/shop/";

		[Widget.BindWidget("icon")]
		private ImageWidget _iconWidget;
		[Widget.BindWidget("iconPanel")]
		private Widget _iconPanel;
		[Widget.BindWidget("desc")]
		private RichTextWidget _descWidget;
		[Widget.BindWidget("textAccent")]
		private RichTextWidget _textAccentWidget;
		[Widget.BindWidget("accentImage")]
		private ImageWidget _accentImage;
		[Widget.BindWidget("accentLabel")]
		private RichTextWidget _accentLabel;
		[Widget.BindWidget("lock")]
		private ImageWidget _lockWidget;
		[Widget.BindWidget("empty")]
		private ImageWidget _emptyImageWidget;
		[Widget.BindWidget("price_panel")]
		private Widget _pricePanelWidget;
		[Widget.BindWidget("money_icon")]
		private ImageWidget _moneyIconWidget;
		[Widget.BindWidget("price_txt")]
		private RichTextWidget _priceTxtWidget;


		public ShopItemPremiumContentWidget()
		{
			if (this.GetType() == typeof(ShopItemPremiumContentWidget))
				Reset();
		}

		#region WidgetPath

		public override string GetTypeName()
		{
			return TypeName;
		}
		#endregion
		public	ItemDesc			itemDesc	{ get; private set; }
		public	ItemForCredits2		premiumShopItem { get; protected set; }

		/// <summary>
		/// Indexed by the ItemLabel value, so this order must match the enum's numbers;
		/// ITEM_LABEL_NONE is never used as an index because the image is hidden for it.
		/// </summary>
		private static readonly string[] _accentImg =
			{
				"new",
				"hot",
				"sale2",
				"best",
				"event"
			};

		public	override	void	OnUpdateData()
		{
			base.OnUpdateData();

			// Contexts are rebuilt on each update; the accent, label and price widgets combine
			// resolveContextKey with the offer's context so sale_text and price_text resolve.
			Common.Context itemContext = new ItemContext(this.itemDesc);
			Common.Context premiumShopItemContext = new PremiumShopItemContext(premiumShopItem);

			if (this._descWidget != null)
			{
				this._descWidget.Context = itemContext;
			}

			if (this._textAccentWidget != null)
			{
				this._textAccentWidget.Context = new ContextKeyResolver(this.resolveContextKey) + premiumShopItemContext;
			}

			if (this._accentLabel != null)
			{
				this._accentLabel.Context = new ContextKeyResolver(this.resolveContextKey) + premiumShopItemContext;
			}

			if (this._priceTxtWidget != null)
			{
				this._priceTxtWidget.Context = new ContextKeyResolver(this.resolveContextKey) + premiumShopItemContext;
			}

			// Without both an offer and a description, only the empty image is shown and the rest
			// of the update is skipped.
			bool show = this.premiumShopItem != null && this.itemDesc != null;

			this._descWidget.Visible = show;
			this._moneyIconWidget.Visible = show;
			this._priceTxtWidget.Visible = show;
			this._emptyImageWidget.Visible = !show;

			if (!show) return;

			this._lockWidget.Visible = false;
			// The description is shown only when TextManager reports its comment as text.
			this._descWidget.Visible = TextManager.Singleton.IsText(this.itemDesc.comment);
			this._descWidget.Format(this.itemDesc.comment);
			this._moneyIconWidget.ImageId = Logic.ShopHelper.getPriceIconId(this.premiumShopItem.credits);
			this._priceTxtWidget.InvalidateText();

			ItemLabel itemLabel = ItemLabel.ITEM_LABEL_NONE;

			// A discount takes priority over the offer's own label and forces the sale image, the
			// sale label and the PS_Sale accent text; otherwise tag2 sets the label and tag1 sets
			// the accent text id.
			if (Logic.ShopHelper.haveDiscount(premiumShopItem))
			{
				itemLabel = ItemLabel.ITEM_LABEL_SALE;
			}
			else
			{
				itemLabel = (ItemLabel)this.premiumShopItem.tag2;
			}

			this._accentImage.Visible = (itemLabel != ItemLabel.ITEM_LABEL_NONE);

			if (this._accentImage.Visible)
			{
				this._accentImage.ImageId = _resShopInterfaceFolder + _accentImg[(int)itemLabel];
				// The image widget is sized to one frame of its texture.
				this._accentImage.Height = this._accentImage.Image.FrameHeight;
				this._accentImage.Width = this._accentImage.Image.FrameWidth;
			}

			this._accentLabel.Visible = (itemLabel == ItemLabel.ITEM_LABEL_SALE);

			if (this._accentLabel.Visible)
			{
				this._accentLabel.InvalidateText();
			}


			string txtAccentText;
			if (Logic.ShopHelper.haveDiscount(premiumShopItem))
			{
				txtAccentText = "PS_Sale";
			}
			else
			{
				txtAccentText = premiumShopItem.tag1;
			}

			this._textAccentWidget.Visible = !string.IsNullOrEmpty(txtAccentText);

			if (this._textAccentWidget.Visible)
			{
				this._textAccentWidget.TextId = txtAccentText;
			}

			string iconId;
			// The offer's own icon takes priority over the item's. An icon under units is remapped
			// to units_avatars and centred; for example, units/x becomes units_avatars/x.
			if (!string.IsNullOrEmpty(this.premiumShopItem.icon))
			{
				iconId = this.premiumShopItem.icon;
			}
			else
			{
				iconId = this.itemDesc.icon;
			}

			bool alignToCenter = false;
			if (iconId.StartsWith("units"))
			{
				if (!iconId.StartsWith("units_avatars"))
				{
					iconId = iconId.Replace("units", "units_avatars");
				}
				alignToCenter = true;
			}

			ShopItemPremiumWidget.setItemImage(this._iconWidget, this._iconPanel, iconId, alignToCenter);

			this._updatePriceRect();

		}

		public override void OnTick()
		{
			base.OnTick();

			// While visible, the accent text is re-read every tick, so its context values are
			// evaluated again.
			if (this._textAccentWidget != null && this._textAccentWidget.Visible)
			{
				this._textAccentWidget.InvalidateText();
			}
		}

		/// <summary>
		/// The view is rebuilt by the data update that InvalidateData requests.
		/// </summary>
		public void setItem(SharedTypes.ItemForCredits2 desc, ItemDesc item)
		{
			this.premiumShopItem = desc;
			this.itemDesc = item;

			this.InvalidateData();
		}

		private void _updatePriceRect()
		{
			if (this._pricePanelWidget == null || this._moneyIconWidget == null || this._priceTxtWidget == null) return;

			Geom2d.Vector moneyIconPos = this._moneyIconWidget.Position;
			Geom2d.Size moneyIconSize = this._moneyIconWidget.Size;
			Geom2d.Vector priceTxtPos = this._priceTxtWidget.Position;
			Geom2d.Size priceTxtSize = this._priceTxtWidget.GetActualSize();

			// Centres icon and text as one block inside the price panel and keeps their original
			// gap. Example: a panel 100 wide, an icon 20 wide, a gap of 4 and text 36 wide give a
			// block of 60 starting at 20; the text goes at 44, centred vertically on the icon.
			int padding = priceTxtPos.X - (moneyIconPos.X + moneyIconSize.Width);
			int priceRectWidth = moneyIconSize.Width + padding + priceTxtSize.Width;
			int pos = (this._pricePanelWidget.Width - priceRectWidth) / 2;

			moneyIconPos = new Geom2d.Vector(pos, moneyIconPos.Y);
			priceTxtPos = new Geom2d.Vector(pos + moneyIconSize.Width + padding, moneyIconPos.Y + (moneyIconSize.Height - priceTxtSize.Height) / 2);

			this._moneyIconWidget.Position = moneyIconPos;
			this._priceTxtWidget.Position = priceTxtPos;
			this._priceTxtWidget.Size = priceTxtSize;
		}

		public	void	resolveContextKey(string key, ref string value, ref bool result)
		{
			// A value already produced by an earlier resolver is not overridden.
			if (result) return;
			
			switch (key)
			{
				case "sale_text":
					// The sale text is chosen in this order: a limited item count, then a discount
					// end date still later than the server's unix time, then the plain sale text.
					if ((int)this.premiumShopItem.discountItemsCount > 0)
					{
						value = TextManager.Singleton["PS_Sale.EndCount"];
					}
					else if ((int)this.premiumShopItem.discountEndDate > ZENRAVIA.Server.Times.TimeManager.getUnixTime())
					{
						value = TextManager.Singleton["PS_Sale.EndDate"];
					}
					else
					{
						value = TextManager.Singleton["PS_Sale.Simple"];
					}

					result = true;
					break;
				case "price_text":
					if (Logic.ShopHelper.haveDiscount(this.premiumShopItem))
					{
						value = TextManager.Singleton["NSH_Price.Discount"];
					}
					else
					{
						value = TextManager.Singleton["NSH_Price.Normal"];
					}

					result = true;
					break;
				default:
					// Any other key is resolved from the item and the offer by the tooltip helper.
					ItemTooltipHelper.OnContextParam(this.itemDesc, null, this.premiumShopItem, null, key, ref value, ref result);
					break;
			}
		}
    }

	public class ShopItemPremiumWidget : CustomWidget,  IToolTipOwner
	{
		public const string TypeName = "ShopItemPremiumWidget";
		public const string _resItemsFolder = "textures/";
		private const string _resShopInterfaceFolder = "textures/interface/shop/";
		private const string _template_Tooltip = "PS_ItemTooltip";
		private const string _template_LockedTooltip = "PS_ItemUnavaliableTooltip";
		private static Common.Logger.Logger _log;
		/// <summary>
		/// Maps each background type to a button texture; filled once in the static constructor.
		/// </summary>
		private static Dictionary<SharedTypes.ItemForCredits.ItemBackgroundType, string> _resBackgroundImages;

		public ShopItemPremiumWidget()
		{
			if (this.GetType() == typeof(ShopItemPremiumWidget))
				Reset();
		}
		#region WidgetPath

		public override string GetTypeName()
		{
			return TypeName;
		}
		#endregion
		[Widget.BindWidget("buyButton")]
		private ButtonComplexWidget _buyBtn;
		[Widget.BindWidget("name")]
		private RichTextWidget _nameWidget;

		static ShopItemPremiumWidget()
		{
			_log = Common.Logger.Logger.get(typeof(ShopItemPremiumWidget));

			Dictionary<SharedTypes.ItemForCredits.ItemBackgroundType, string> bkgs = new Dictionary<SharedTypes.ItemForCredits.ItemBackgroundType, string>()
			{
				{SharedTypes.ItemForCredits.ItemBackgroundType.Empty, "textures/interface/shop/btn_empty_back"},
				{SharedTypes.ItemForCredits.ItemBackgroundType.Blessings, "textures/interface/shop/btn_blessings_back"},
				{SharedTypes.ItemForCredits.ItemBackgroundType.Chaos, "textures/interface/shop/btn_chaos_back"},
				{SharedTypes.ItemForCredits.ItemBackgroundType.Contracts, "textures/interface/shop/btn_contracts_back"},
				{SharedTypes.ItemForCredits.ItemBackgroundType.Kingdom, "textures/interface/shop/btn_kingdom_back"},
				{SharedTypes.ItemForCredits.ItemBackgroundType.Trade, "textures/interface/shop/btn_trade_back"}
			};

			_resBackgroundImages = bkgs;
		}

		public	Loot.ItemDesc				itemDesc	{ get; private set; }
		public	SharedTypes.ItemForCredits2		premiumShopItem { get; protected set; }
		/// <summary>
		/// Hover counts only while the buy button is both under the mouse and enabled.
		/// </summary>
		bool	IToolTipOwner.IsMouseOver
		{
			get
			{
				return this._buyBtn.IsMouseOver && this._buyBtn.Enabled;
			}
		}

		private	Logic.LogicSession	_session	= GameCore.getSession();
		protected	ToolTipData				mToolTip	= new ToolTipData();
		private	ShopItemPremiumContentWidget _internalWidget;
		/// <summary>
		/// These attributes let layout data set the tooltip text, form name and delay; ToolTipName
		/// and ToolTipDelay expose the same fields.
		/// </summary>
		[Widget.BindAttribute("tooltip")]		protected	string	mToolTipText		{ get { return this.mToolTip.TextId; } set { this.mToolTip.TextId = value; } }
		[Widget.BindAttribute("tooltip_form")]	protected	string	mToolTipName		= string.Empty;
		[Widget.BindAttribute("tooltip_delay")]	protected	float	mToolTipDelay		= 0.3f;
		public					string	ToolTipName{get { return this.mToolTipName; } set { this.mToolTipName = value; }}
		public					float	ToolTipDelay{get { return this.mToolTipDelay; } set { this.mToolTipDelay = value; }}
		public					ToolTipData ToolTip			{ get { return this.mToolTip; } }

		public	override	void	OnAddedToParent()
		{
			base.OnAddedToParent();
			// _internalWidget stays null if the inner widget is of another type; setItem and the
			// tooltip use it, so this method must run before them.
			_internalWidget = this._buyBtn.internalWidget as ShopItemPremiumContentWidget;
			this._buyBtn.Listener += this.OnButtonEvent;
		}

		/// <summary>
		/// When true, it selects the unavailable tooltip template and disables the buy button.
		/// </summary>
		protected	bool		mItemLocked;

		internal	void	setItem(SharedTypes.ItemForCredits2 desc)
		{
			this.premiumShopItem = desc;
			this.itemDesc = this._getItemDesc();
			this._internalWidget.setItem(desc, this.itemDesc);
			this._updateWidget();
		}
		
		private	Loot.ItemDesc	_getItemDesc()
		{
			// A missing description is logged and returned as null, and both widgets then skip
			// their item-specific setup.
			if (this.premiumShopItem == null) return null;

			uint		itemId	= this.premiumShopItem.itemId;
			Loot.ItemDesc	desc	= this._session.itemsCollection.getItemDefaults(itemId);

			if (desc == null)
			{
				_log.ErrorA("Item description {0} not found", itemId);
			}

			return desc;
		}

		public static void setItemImage(ImageWidget imageWidget, Widget owner, string itemDescIcon, bool bAlignToCenter)
		{
			if (!string.IsNullOrEmpty(itemDescIcon))
			{
				// Everything from the first dot is cut and leading slashes are removed; for
				// example, /items/sword.png becomes textures/items/sword.
				int extPos		= itemDescIcon.IndexOf(".");
				if (extPos >= 0)
					itemDescIcon	= itemDescIcon.Substring(0, extPos);
				itemDescIcon	= itemDescIcon.TrimStart('/');
				imageWidget.ImageId = ShopItemPremiumWidget._resItemsFolder + itemDescIcon;

				if(bAlignToCenter)
				{				
					// OnUpdateState is called before Image is read; the image is then centred in
					// owner at its own width and height.
					imageWidget.OnUpdateState();
	
					int width	= imageWidget.Image.Width;
					int height	= imageWidget.Image.Height;
	
					int frameW	= owner.Width;
					int frameH	= owner.Height;
	
					int left	= (frameW - width) / 2;
					int top		= (frameH - height) / 2;
	
					imageWidget.Position	= new Geom2d.Vector(left, top);
					imageWidget.Size	= new Geom2d.Size(width, height);
				}
			}
		}

		private	void	_updateWidget()
		{
			mItemLocked		= false;
			// The name is shown whenever an offer is set, even if its description is missing.
			this._nameWidget.Visible = !ReferenceEquals(this.premiumShopItem, null);

			if (this.premiumShopItem == null || this.itemDesc == null) return;

			this.mItemLocked		= false;

			this._nameWidget.Format(this.itemDesc.name);
			SharedTypes.ItemForCredits.ItemBackgroundType bkgType = SharedTypes.ItemForCredits.ItemBackgroundType.Empty;

			// An undefined back value falls back to the Empty background.
			if (System.Enum.IsDefined(typeof(SharedTypes.ItemForCredits.ItemBackgroundType), this.premiumShopItem.back))
			{
				bkgType = (SharedTypes.ItemForCredits.ItemBackgroundType)this.premiumShopItem.back;
			}

			this._buyBtn.ImageId	= _resBackgroundImages[bkgType];
			// The button texture is treated as four frames side by side.
			this._buyBtn.Image.Cols	= 4;
			this._buyBtn.Image.Rows	= 1;
		}

		public	void	OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theButton == this._buyBtn)
			{
				if (theEvent == ButtonEvent.Click)
				{
					// A click starts a SimpleItemMallTradeTask for this offer; whether the button
					// is enabled is decided in updateGuiState.
					Logic.SimpleItemMallTradeTask task	= new Logic.SimpleItemMallTradeTask();
					GameCore.getSession().addTask(task);
					task.itemDesc				= this.itemDesc;
					task.shopItem				= this.premiumShopItem;
				}
				else if (theEvent == ButtonEvent.MouseEnter)
				{
					this._showTooltip();
				}
				else if (theEvent == ButtonEvent.MouseLeave)
				{
					this._hideTooltip();
				}
			}
			
		}

		private	void	_hideTooltip()
		{
			Gui.ToolTip.Hide(this.ToolTipName);
		}

		private	void	_showTooltip()
		{
			if (this.mItemLocked)
			{
				this._showTooltip(_template_LockedTooltip);
			}
			else
			{
				this._showTooltip(_template_Tooltip);
			}
		}

		private	void	_showTooltip(string _template)
		{
			Loot.ItemDesc itemDesc	= this.itemDesc;

			if (itemDesc == null) return;
			
			// The tooltip resolves keys through the inner widget's resolver, so it shows the same
			// sale and price texts; it is anchored at the top centre of this tile.
			this.ToolTip.Context	= new ContextKeyResolver(this._internalWidget.resolveContextKey);
			this.ToolTip.TextId	= _template;
			ToolTipForm tooltip	= Gui.ToolTip.Show(this, 
				                                       new Geom2d.Vector(this.WorldPosition.X + this.Width / 2, this.WorldPosition.Y), 
				                                       this.mToolTipName, 
				                                       this.mToolTipDelay);
			tooltip.HorzAlign	= Graphics.HorzAlign.center;
			tooltip.Invalidate();
		}

		public	void	updateGuiState()
		{
			if (this._buyBtn != null)
			{
				// Buying requires that no battle start or trade result is pending, that the item
				// is not locked, and that ShopHelper.canBuy agrees.
				this._buyBtn.Enabled =
				!_session.waitingForStartBattle &&
				!_session.waitingForTradeOperationResult &&
				!this.mItemLocked &&
				Logic.ShopHelper.canBuy(uint.MaxValue, this.itemDesc, null, this.premiumShopItem, false);
			}
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			// Tooltips are hidden while the user scrolls by touch.
			if (Manager.Singleton.TouchScrolling)
			{
				_hideTooltip();
			}
		}
	}

}
