/*
 * Shows one purchase option for crystals bought with real currency. `updateData` looks up the
 * item's description by its id and fills the icon, the amount, the price and the bonus text, then
 * resets and redraws the text formatter. The price is formatted through the social network API
 * when one is available; otherwise the raw price is used.
 */
using System;
using SharedTypes;
using Loot;
using Common;
using Logic;

namespace Gui
{
    public class RedBrilliantFormBtn : CustomWidget
    {
        public const string TypeName = "RedBrilliantFormBtn";
        private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof (RunebookWidget));
        [BindWidget("priceImage")]
        protected ImageWidget _priceImage = null;
        [BindWidget("priceNum")]
        protected RichTextWidget _priceNum = null;
        [BindWidget("productPrice")]
        protected RichTextWidget _productPrice = null;
        [BindWidget("productBonus")]
        protected RichTextWidget _productBonus = null;
        [BindWidget("textFormater")]
        protected TextFormaterWidget _textFormater = null;
        /// <summary>
        /// The offer last shown; set only when its item description is found.
        /// </summary>
        public CrystalForReal currentCrystalForReal { get; protected set; }

        public RedBrilliantFormBtn()
        {
            if (this.GetType() == typeof(RedBrilliantFormBtn))
                Reset();
        }

        public override string GetTypeName()
        {
            return RedBrilliantFormBtn.TypeName;
        }

        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
        {
            if(theEvent == ButtonEvent.Click)
            {
            }
        }

        /// <summary>
        /// Replaces the price text with a caller-supplied string.
        /// </summary>
        public void SetPrice(string newValue)
        {
            _productPrice.Format(newValue);
        }

        public void updateData(CrystalForReal crystalForReal)
        {
            ItemDesc desc = null;
            // When the item id has no description, nothing changes, including
            // `currentCrystalForReal`.
            if (GameCore.getSession().itemsCollection.dictItemDefaults.TryGetValue(crystalForReal.itemId, out desc))
            {
                currentCrystalForReal = crystalForReal;
                _priceImage.ImageId = ShopHelper.getPriceIconId(true);
                _priceNum.Format(desc.value);

                SocialNetworkApi api = GameCore.getSocialNetworkApi();

                // Without a social network API, the raw `socCurrencyPrice` is shown unformatted.
                if(api != null)
                    _productPrice.Format(api.FormatPrice((int)crystalForReal.socCurrencyPrice));
                else
                    _productPrice.Format(crystalForReal.socCurrencyPrice);

                // Both bonus arguments are half the item's value, e.g. a value of 100 gives 50 and
                // 50.
                _productBonus.Format(desc.value / 2,desc.value / 2);
                // Restores the formatter's defaults and marks it for redraw after the texts
                // change.
                _textFormater.revertDefaults();
                _textFormater.Invalidate();
            }
        }
    }
}
