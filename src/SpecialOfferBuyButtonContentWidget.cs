/*
 * Fills a buy button for a special offer bundle of count units of one shop item. initShopItem
 * formats the title, the total original and discounted prices and the discount footer, then
 * centres the price row in the cost panel. With a discount above 0.01 both prices are shown, the
 * original one under a strike image; otherwise only the discounted price is shown.
 */
using SharedTypes;
using Gui;

public class SpecialOfferBuyButtonContentWidget : CustomWidget
{
    public new const string TypeName = "SpecialOfferBuyButtonContentWidget";

    public ItemForCredits2 shopItem;
    public uint count;

    [Widget.BindWidget("costPanel")]
    protected Widget _costPanel = null;

    [Widget.BindWidget("titleDesc")]
    protected RichTextWidget _titleDescWidget = null;
    [Widget.BindWidget("footerDesc")]
    protected RichTextWidget _footerDescWidget = null;

    [Widget.BindWidget("itemCost_orig")]
    protected RichTextWidget _itemCostWidget_orig = null;
    [Widget.BindWidget("itemCost_actual")]
    protected RichTextWidget _itemCostWidget_actual = null;
    [Widget.BindWidget("currencyImage_orig")]
    protected ImageWidget _currencyImageWidget_orig = null;
    [Widget.BindWidget("currencyImage_actual")]
    protected ImageWidget _currencyImageWidget_actual = null;

    [Widget.BindWidget("strike")]
    protected ImageWidget _strike = null;

    #region Construction

    public SpecialOfferBuyButtonContentWidget()
        : base()
    {
        if (GetType() == typeof(SpecialOfferBuyButtonContentWidget))
            Reset();
    }

    #endregion

    #region Overrides
    public override string GetTypeName()
    {
        return TypeName;
    }
    #endregion

    internal void initShopItem(ItemForCredits2 shopItem, uint count)
    {
        // A null item or a zero count leaves the widget unchanged.
        if (shopItem == null || count == 0)
            return;

        this.shopItem = shopItem;
        this.count = count;

        _titleDescWidget.Format(count);


        // Totals are the unit price times count; for example, count 3 at price 100 shows 300.
        _itemCostWidget_orig.Format(count * shopItem.price);
        _itemCostWidget_actual.Format(count * shopItem.actualPrice);
        string _currencyIcon = Logic.ShopHelper.getPriceIconId(shopItem.credits);
        _currencyImageWidget_orig.ImageId = _currencyIcon;
        _currencyImageWidget_actual.ImageId = _currencyIcon;

        // The footer's visibility doubles as the discount flag read below.
        _footerDescWidget.Visible = shopItem.discount > 0.01f;
        _footerDescWidget.Format(shopItem.discount);

        // Shrinks the cost texts to their measured widths so the centring below uses real widths.
        _itemCostWidget_orig.Width = _itemCostWidget_orig.GetActualSize().Width;
        _itemCostWidget_actual.Width = _itemCostWidget_actual.GetActualSize().Width;

        bool hasDiscount = _footerDescWidget.Visible;
        // Places iconGap between the two price groups and lets the strike overhang the original
        // group by strikeGap on each side. Example: panel 200, original icon 20 and text 30 (wOrig
        // 50), actual icon 20 and text 30 (wAct 60), so w 110 and x0 45. The original icon sits at
        // 45 and its text at 65, the strike at 42 with width 56, and the actual icon at 105 with
        // its text at 125.
        if (hasDiscount)
        {
            const int iconGap = 10;
            const int strikeGap = 3;
            int wOrig, wAct;
            wOrig = _currencyImageWidget_orig.Width + _itemCostWidget_orig.Width;
            wAct = iconGap + _currencyImageWidget_actual.Width + _itemCostWidget_actual.Width;
            int w = wOrig + wAct;

            int x0 = (_costPanel.Width - w) / 2;
            _currencyImageWidget_orig.X = x0;
            _itemCostWidget_orig.X = _currencyImageWidget_orig.X + _currencyImageWidget_orig.Width;

            _strike.X = x0 - strikeGap;
            _strike.Width = wOrig + 2 * strikeGap;

            _currencyImageWidget_actual.X = x0 + wOrig + iconGap;
            _itemCostWidget_actual.X = _currencyImageWidget_actual.X + _currencyImageWidget_actual.Width;
        }
        else
        {
            // Only the discounted group is shown, centred on its own.
            _currencyImageWidget_orig.Visible = false;
            _itemCostWidget_orig.Visible = false;
            _strike.Visible = false;

            int w = _currencyImageWidget_actual.Width + _itemCostWidget_actual.Width;

            int x0 = (_costPanel.Width - w) / 2;
            _currencyImageWidget_actual.X = x0;
            _itemCostWidget_actual.X = _currencyImageWidget_actual.X + _currencyImageWidget_actual.Width;
        }
    }
}
