/*
 * Fills a shop item button for a special offer with an image, a price with its currency icon and a
 * tooltip. initShopItem stores the owning button and item, looks up the item description and, for
 * scrolls, the spell ability. _updateWidget draws once the widget is added to a parent and the
 * item data are set. Mouse events caught by the hint area are forwarded to the owning button.
 */
using SharedTypes;
using Gui;

public class SpecialOfferShopItemButtonContentWidget : CustomWidget
{
    public new const string TypeName = "SpecialOfferShopItemButtonContentWidget";

    //init in xml
    [Widget.BindWidget("itemImage")]
    protected ImageWidget _itemImageWidget = null;
    [Widget.BindWidget("itemHint")]
    protected HintAreaWidget _itemHintWidget = null;
    [Widget.BindWidget("itemCost")]
    protected RichTextWidget _itemCostWidget = null;
    [Widget.BindWidget("currencyImage")]
    protected ImageWidget _currencyImageWidget = null;

    /// <summary>
    /// Receives the forwarded mouse events; set by initShopItem.
    /// </summary>
    protected ButtonComplexWidget _owner;


    public ItemForCredits2 shopItem;
    public Loot.ItemDesc itemDesc;

    /// <summary>
    /// Set only for scrolls and read by the tooltip context callback.
    /// </summary>
    private RPG.AbilityBase _ability;

    private bool bAdded = false;

    #region Construction

    public SpecialOfferShopItemButtonContentWidget()
        : base()
    {
        if (GetType() == typeof(SpecialOfferShopItemButtonContentWidget))
            Reset();
    }

    #endregion

    #region Overrides

    private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SpecialOfferShopItemButtonContentWidget));

    public override string GetTypeName()
    {
        return TypeName;
    }
    public override void OnAddedToParent()
    {
        base.OnAddedToParent();

        // Hint area mouse events go to OnHintAreaEvent, which passes them on to _owner.
        _itemHintWidget.Listener += new HintAreaListener(OnHintAreaEvent);

        bAdded = true;
        _updateWidget();
    }

    private void _updateWidget()
    {
        if (!bAdded || shopItem == null || itemDesc == null)
        {   //нет в окне или данные еще не установлены
            return;
        }

        // The shop item's own icon wins over the description's. A path starting with units is
        // treated as a unit, so unitBig is set. Unless the path is already under units_avatars,
        // every occurrence of units in it is replaced; for example, units/x becomes
        // units_avatars/x.
        bool unitBig = false;
        string itemIcon = shopItem.icon;
        if (string.IsNullOrEmpty(itemIcon))
            itemIcon = itemDesc.icon;
        if (itemIcon.StartsWith("units"))
        {
            if (!itemIcon.StartsWith("units_avatars"))
            { //юнит... в магазине могут быть только неиспользуняющиеся иконки
                itemIcon = itemIcon.Replace("units", "units_avatars");
            }
            unitBig = true;
        }

        ShopItemPremiumWidget.setItemImage(_itemImageWidget, _itemImageWidget, itemIcon, unitBig);

        // Scrolls use the scroll tooltip template; all other items use the item template.
        string _template = _template_ItemTooltip;

        if (itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
        {   //бонусное заклинание
            _template = _template_ScrollTooltip;
        }

        _itemHintWidget.ToolTip.TextId = _template;

        _itemHintWidget.ToolTip.Context = _OnContextParam;

        _currencyImageWidget.ImageId = Logic.ShopHelper.getPriceIconId(shopItem.credits);
        _itemCostWidget.Format(shopItem.actualPrice);

        // The price text shrinks to its measured width, then the icon and text are centred in this
        // widget's width. Example: Width 120, icon 20 and text 40 give the icon X 30 and the text
        // X 50.
        _itemCostWidget.Width = _itemCostWidget.GetActualSize().Width;

        int w = _currencyImageWidget.Width + _itemCostWidget.Width;

        int x0 = (Width - w) / 2;
        _currencyImageWidget.X = x0;
        _itemCostWidget.X = _currencyImageWidget.X + _currencyImageWidget.Width;
    }

    public const string _resItemsFolder = "textures/";
    private const string _template_ItemTooltip = "PS_ItemTooltip";
    private const string _template_ScrollTooltip = "SH_ScrollTooltip";

    /// <summary>
    /// Tooltip parameters come from the description, the scroll ability (null for other items) and
    /// the shop item.
    /// </summary>
    private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
        Common.ItemTooltipHelper.OnContextParam(itemDesc, _ability, shopItem, null, theName, ref theValue, ref theResult);
    }

    #endregion

    /// <summary>
    /// A null owner or item leaves everything unchanged. If the description lookup fails, nothing
    /// is drawn. If only an ability lookup fails, shopItem and itemDesc are still set, so a later
    /// OnAddedToParent still draws.
    /// </summary>
    internal void initShopItem(ButtonComplexWidget owner, ItemForCredits2 shopItem)
    {
        if (owner == null || shopItem == null)
            return;

        _owner = owner;
        this.shopItem = shopItem;

        itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(shopItem.itemId);
        if (itemDesc == null)
        {
            _log.Error("Description for item not found, itemId = {0}", shopItem.itemId);
            return;
        }
        if (itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
        {   //бонусное заклинание
            // Starts from the ability template. The player's instance of the spell replaces it
            // when found; otherwise the template is kept.
            _ability = RPG.AbilityBase.getAbilityById(itemDesc.abilityToCast);
            if (_ability == null)
            {
                _log.Error("Can't get ability template by id={0}.", itemDesc.abilityToCast);
                return;
            }
            RPG.AbilityBase a = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(itemDesc.abilityToCast);
            if (a != null)
                _ability = a;
            else
                _log.Error("Can't get instance spell by ability id={0}.", itemDesc.abilityToCast);
        }

        _updateWidget();
    }

	/// <summary>
	/// Casts the parameters in the form the hint area passes them: theParam1 as an int key code,
	/// theParam2 as the position and, for a click, theParam3 as an int. Other events are ignored.
	/// </summary>
	public void OnHintAreaEvent( HintAreaWidget theHintArea, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
	{
		switch (theEvent)
		{
		case HintAreaEvent.MouseEnter:
			{
				_owner.MouseEnter();
			}
			break;
		case HintAreaEvent.MouseLeave:
			{
				_owner.MouseLeave();
			}
			break;
		case HintAreaEvent.MouseDown:
			{
				_owner.MouseButtonDown((UnityEngine.KeyCode)(int)theParam1, (Geom2d.Vector)theParam2);
			}
			break;
		case HintAreaEvent.MouseUp:
			{
				_owner.MouseButtonUp((UnityEngine.KeyCode)(int)theParam1, (Geom2d.Vector)theParam2);
			}
			break;
		case HintAreaEvent.MouseClick:
			{
				_owner.MouseButtonClick((UnityEngine.KeyCode)(int)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
			}
			break;
		}
	}
}
