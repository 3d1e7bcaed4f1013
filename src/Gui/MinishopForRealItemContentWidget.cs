/*
 * Fills the inner panel of a shop slot from an IShopItemDesc: item name, effect text, count, icon,
 * and a price row made of a currency icon and an amount centred across the panel. updateShopSlot
 * stores the description and chooses which elements show from the owned and locked flags, then
 * refreshes the texts. Its caller in MinishopForRealItemWidget passes the button's state here.
 * Bound children may be missing, so visibility and text writes go through null-checking helpers.
 * The name, icon and description getters read _shopItemDesc directly, so they need a description
 * to be set.
 */
using Common;
using Logic;
using Loot;
using UnityEngine;

namespace Gui
{
    public sealed class MinishopForRealItemContentWidget : CustomWidget
    {
        public new const string TypeName = "minishopForRealItemContent";

        #region Widget Bindings

        [Widget.BindWidget("imgItemIcon")]
        private ImageWidget _imgItemIcon = null;

        [Widget.BindWidget("txtItemName")]
        private RichTextWidget _txtItemName = null;

        [Widget.BindWidget("txtItemEffectDesc")]
        private RichTextWidget _txtItemEffectDesc = null;

        [Widget.BindWidget("txtItemsCount")]
        private RichTextWidget _txtItemsCount = null;

        [Widget.BindWidget("txtUseItem")]
        private RichTextWidget _txtUseItem = null;

        [Widget.BindWidget("imgBuyItem")]
        private ImageWidget _imgBuyItem = null;

        [Widget.BindWidget("txtBuyItem")]
        private RichTextWidget _txtBuyItem = null;

        [Widget.BindWidget("lock")]
        private ButtonWidget _lockBtn = null;


        #endregion

        #region Private members

        /// <summary>
        /// Set only by updateShopSlot. While null, the panel shows blank texts and a hidden icon.
        /// </summary>
        private MinishopForRealItemWidget.IShopItemDesc _shopItemDesc = null;

        #endregion

        public MinishopForRealItemContentWidget()
        {
            // Reset runs here only when the object is exactly this type.
            if (GetType() == typeof(MinishopForRealItemContentWidget))
                Reset();
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
        }

        public override void OnRelease()
        {
            base.OnRelease();
        }

        private void _updateItemDescTexts()
        {
            // With a description, the texts and icon are filled and the price row is laid out
            // again. Without one, the texts are cleared and the icon hidden, but the price row
            // keeps whatever it last showed.
            if (_shopItemDesc != null)
            {
                _setRichText(_txtItemsCount, _shopItemDesc.itemCountText);
                _setRichText(_txtItemName, getItemName());
                _setRichText(_txtItemEffectDesc, _shopItemDesc.itemEffectDescText);
                _setVisible(_imgItemIcon, true);
                _updatePriceRect();
                ShopItemPremiumWidget.setItemImage(_imgItemIcon, _imgItemIcon, getItemIcon(), false);
            }
            else
            {
                _setRichText(_txtItemName, string.Empty);
                _setRichText(_txtItemEffectDesc, string.Empty);
                _setRichText(_txtItemsCount, string.Empty);
                _setVisible(_imgItemIcon, false);
            }
        }

        private void _updatePriceRect()
        {
            // Without price info, the price icon and amount keep their previous image, text and
            // position.
            if (_shopItemDesc.creditsInfo == null)
                return;
            
            _imgBuyItem.ImageId = ShopHelper.getPriceIconId(_shopItemDesc.creditsInfo.credits);
            _txtBuyItem.Format(_shopItemDesc.creditsInfo.actualPrice);
            
            Geom2d.Vector iconPos = _imgBuyItem.Position;
            Geom2d.Size iconRect = _imgBuyItem.Size;
            Geom2d.Vector priceTextPos = _txtBuyItem.Position;
            // Layout uses the measured text size, obtained with an argument of 999, instead of the
            // text widget's current box.
            Geom2d.Size priceTextRect = _txtBuyItem.GetActualSize(999);

            // The icon-to-text gap from the template is kept, and the icon, gap and text are
            // centred as one block. Example: width 200, icon 30, gap 5, text 45 gives total 80,
            // shift 60, icon at X 60 and text at X 95.
            int pureSpacing = priceTextPos.X - (iconPos.X + iconRect.Width);
            int totalWidth = iconRect.Width + pureSpacing + priceTextRect.Width;
            int shift = (Width - totalWidth) / 2;
            iconPos = new Geom2d.Vector(shift, iconPos.Y);
            // The text is centred vertically against the icon. For example, a 30-high icon and
            // 20-high text put the text 5 pixels below the icon's top.
            priceTextPos = new Geom2d.Vector(iconPos.X + iconRect.Width + pureSpacing,
                iconPos.Y + (iconRect.Height - priceTextRect.Height) / 2);
            _imgBuyItem.Position = iconPos;
            _txtBuyItem.Position = priceTextPos;
            // Resizing the text widget to its measured size keeps its box matching the layout just
            // computed.
            _txtBuyItem.Size = priceTextRect;
        }

        public string getItemName()
        {
            // The name text id is looked up first, then wrapped by the MS_ItemNameText template.
            string itemName = TextManager.Singleton.GetText(_shopItemDesc.itemNameText);

            return TextManager.Singleton.ParseAndFormat("MS_ItemNameText", itemName);
        }

        public string getItemIcon()
        {
            return _shopItemDesc.itemDescIcon;
        }

        public string getItemDescription()
        {
            // Uses the item description's own text id, wrapped by the MS_TooltipText template.
            string text = Common.TextManager.Singleton.GetText(_shopItemDesc.itemDesc.textDescription);
            return Common.TextManager.Singleton.ParseAndFormat("MS_TooltipText", text);
        }

        public void updateShopSlot(MinishopForRealItemWidget.IShopItemDesc shopItemDesc, bool isHaveItem, bool mItemLocked)
        {
            _shopItemDesc = shopItemDesc;
            
            // Locked and not owned shows the lock. Owned shows the count and use label. Not owned
            // shows the price icon and amount.
            _setVisible(_lockBtn, !isHaveItem && mItemLocked);
            _setVisible(_txtItemsCount, isHaveItem);
            _setVisible(_imgBuyItem, !isHaveItem);
            _setVisible(_txtBuyItem, !isHaveItem);
            _setVisible(_txtUseItem, isHaveItem);
            _updateItemDescTexts();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        private static void _setRichText(RichTextWidget widget, string text)
        {
            if (widget != null)
                widget.Text = text;
        }

        private static void _setVisible(Widget widget, bool value)
        {
            if (widget != null)
                widget.Visible = value;
        }

        private static void _setMouseVisible(Widget widget, bool value)
        {
            if (widget != null)
                widget.MouseVisible = value;
        }

        private static void _setEnabled(Widget widget, bool value)
        {
            if (widget != null)
                widget.Enabled = value;
        }

        /// <summary>
        /// Resolves tooltip parameters from the item and its price info. With no description it
        /// leaves theValue and theResult untouched.
        /// </summary>
        private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            if (_shopItemDesc != null)
            {
                ItemTooltipHelper.OnContextParam(_shopItemDesc.itemDesc, null,
                    _shopItemDesc.creditsInfo, null, theName, ref theValue, ref theResult);
            }
        }
    }
}
