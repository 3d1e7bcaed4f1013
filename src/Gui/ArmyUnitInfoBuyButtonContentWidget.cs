/*
 * Shows the label and price on the army unit buy button. initShopItem stores the shop item, an
 * optional resurrect item, a count and the mode flags, then _updateWidgets picks the label text,
 * works out the total price and centres the currency icon and price text across the widget.
 * setEnable changes the enabled state but redraws only after initShopItem has accepted an item.
 */
namespace Gui
{
    public class ArmyUnitInfoBuyButtonContentWidget : CustomWidget
    {
        public new const string TypeName = "ArmyUnitInfoBuyButtonContentWidget";

        public SharedTypes.ItemForCredits2 shopItem;
        public SharedTypes.ItemForCredits2 resurrectItem;
        public uint count;
        [BindWidget("titleDesc")]
        protected RichTextWidget _titleDescWidget;
        [BindWidget("itemCost_actual")]
        protected RichTextWidget _itemCostWidget_actual;
        [BindWidget("currencyImage_actual")]
        protected ImageWidget _currencyImageWidget_actual;

        bool _isLocked;
        bool _ressurectionMode;
      

        public ArmyUnitInfoBuyButtonContentWidget()
        {
            if (base.GetType() == typeof(ArmyUnitInfoBuyButtonContentWidget)) 
            {
                Reset();
            }
        }
        
        public override string GetTypeName() { return TypeName; }

        internal void initShopItem(SharedTypes.ItemForCredits2 shopItem, SharedTypes.ItemForCredits2 resurrectItem, uint count, bool isLocked, bool ressurectionMode)
        {
            // A null item or a zero count returns before any field changes, so the previous item
            // and flags stay in place.
            if(shopItem == null
               || count == 0)
            {
                return;
            }
            this.resurrectItem = resurrectItem;
            _isLocked = isLocked;
            _ressurectionMode = ressurectionMode;
            this.shopItem = shopItem;
            this.count = count;
            _updateWidgets();
        }

        void _updateWidgets()
        {
            _titleDescWidget.TextId = _isLocked ? "AM_ButtonUnitUnlock" : _ressurectionMode ? "AM_ButtonResurrectBuy" : "AM_ButtonUnitBuy";

            _itemCostWidget_actual.Width = Width;
            // The normal price is count times the unit price, for example 3 × 50 = 150. In
            // resurrection mode it becomes the resurrect item's single price, or 0 with the widget
            // disabled when there is no resurrect item.
            ulong totalPrice = count * (ulong)shopItem.actualPrice;
            if(_ressurectionMode)
            {
                if(resurrectItem != null)
                {
                    totalPrice = (ulong)resurrectItem.actualPrice;
                }
                else
                {
                    totalPrice = 0;
                    this.Enabled = false;
                }
            }
            _titleDescWidget.Format(Enabled ? "AM_ButtonBuyEnableColor" : "AM_ButtonBuyDisableColor", count);
            _itemCostWidget_actual.Format(Enabled ? "AM_ButtonBuyEnableColor" : "AM_ButtonBuyDisableColor", totalPrice);
            var currencyImageId = Logic.ShopHelper.getPriceIconId(shopItem.credits);
            _currencyImageWidget_actual.ImageId = currencyImageId;
            // The price text is shrunk to its measured width, then icon and text are centred as
            // one block: with Width 200, icon 30 and text 70, deltaX is 50, so the icon sits at 50
            // and the text at 80.
            _itemCostWidget_actual.Width = _itemCostWidget_actual.GetActualSize().Width;
            int actualSize = _currencyImageWidget_actual.Width + _itemCostWidget_actual.Width;
            int deltaX = (Width - actualSize) / 2;
            _currencyImageWidget_actual.X = deltaX;
            _itemCostWidget_actual.X = _currencyImageWidget_actual.X + _currencyImageWidget_actual.Width;
        }

        internal void setEnable(bool enable)
        {
            this.Enabled = enable;
            // Enabled is stored even when no item is set; the redraw waits until initShopItem has
            // accepted an item.
            if (shopItem == null
                || count == 0)
            {
                return;
            }
            _updateWidgets();
        }
    }
}
