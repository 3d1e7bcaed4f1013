/*
 * A bindable widget with an end price image and text; its button handler ignores every event
 * except clicks.
 */
using Common;

namespace Gui
{
    public class BuyingByCrystalFormBtn : CustomWidget
    {
        public const string TypeName = "BuyingByCrystalFormBtn";
        /// <summary>
        /// Logger shared by all instances.
        /// </summary>
        private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(RunebookWidget));

        #region BindWidget

        [Widget.BindWidget("endPriceImage")]
        protected ImageWidget _endPriceImage;

        [Widget.BindWidget("endPrice")]
        protected RichTextWidget _endPrice;

        #endregion BindWidget

        public BuyingByCrystalFormBtn()
        {
            if (GetType() == typeof(BuyingByCrystalFormBtn))
                Reset();
        }

        #region implement CustomWidget methods


        public override string GetTypeName()
        {
            return TypeName;
        }


        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            
            if (theEvent != ButtonEvent.Click)
                return;
        }

        

            #endregion
    }
}
