/*
 * Shows one special offer in a single open form held in the static _form. Show picks the offer
 * with _findOffer, activates the form and fills it through _init. After that, OnUpdate refreshes
 * the countdown every frame and closes the form once the offer has run out. Closing by any route
 * goes through OnDeactivate, which clears _form so that canShowForm and Show can open the form
 * again.
 */
using System;

using Loot;
using Logic;
using SharedTypes;
using ZENRAVIA.Server.Times;

namespace Gui
{
    /// <summary>
    /// The running special offer of the shop (the first of ItemForCreditList2.specialOffers whose
    /// end time is still ahead): its lot at a discount with the time left, and a buy button. The
    /// form closes itself when the offer ends. A purchase made here is marked for the payment
    /// statistics (PurchaseMadeFromThisForm).
    /// </summary>
    public class SpecialOfferForm : Form
    {
        public new const string TypeName = "SpecialOfferForm";

        /// <summary>
        /// The open form, or null. Show sets it and OnDeactivate clears it, so Show and canShowForm
        /// both read it to keep to one form at a time.
        /// </summary>
        private static SpecialOfferForm _form = null;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("buyBtn")]
        protected ButtonWidget _buyBtn;

        [Widget.BindWidget("buyBtnContent")]
        protected SpecialOfferBuyButtonContentWidget _buyBtnContent;

        [Widget.BindWidget("title")]
        protected RichTextWidget _title;

        [Widget.BindWidget("timeLeft")]
        protected RichTextWidget _timeLeft;

        /// <summary>
        /// Stays null until _init runs, and _updateTime does nothing while it is null.
        /// </summary>
        private SpecialOffer _offer;
        private ItemForCredits2 _shopItem;

        /// <summary>
        /// Set when the player buys from this form; the payment statistics read and clear it.
        /// </summary>
        public static bool PurchaseMadeFromThisForm { get; set; }

        public SpecialOfferForm()
        {
            // Reset runs here only for this exact type, so a derived form's own constructor
            // decides its reset.
            if (GetType() == typeof(SpecialOfferForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// True when the form is closed and the shop has a running special offer whose lot it
        /// knows.
        /// </summary>
        public static bool canShowForm()
        {
            return _form == null && _findOffer() != null;
        }

        public static SpecialOfferForm Show()
        {
            // An open form is returned as it is and is not filled again, even if another offer
            // would now be found.
            if (_form != null)
                return _form;
            SpecialOffer offer = _findOffer();
            if (offer == null)
                return null;
            // If the activated form is not a SpecialOfferForm, the cast gives null, _init is
            // skipped and null is returned.
            _form = Manager.Singleton.ActivateForm(TypeName, true) as SpecialOfferForm;
            if (_form != null)
                _form._init(offer);
            return _form;
        }

        private static SpecialOffer _findOffer()
        {
            LogicSession session = GameCore.getSession();
            if (session == null || session.playerData == null || session.playerData.itemsForCredits == null)
                return null;
            ItemForCreditList2 shop = session.playerData.itemsForCredits;
            // Server time in Unix seconds, cast to uint so it can be compared with endTime.
            uint now = (uint)TimeManager.convertDateTimeToUnixTime(session.serverTime);
            foreach (SpecialOffer offer in shop.specialOffers)
            {
                // The first match in list order wins, and offers whose lot the shop lacks are
                // skipped. Example: endTimes 900 and 1200 at now 1000 skip the first offer and
                // pick the second if its lot is known.
                if (offer.endTime > now && shop.getLotData(offer.primaryLotID) != null)
                    return offer;
            }
            return null;
        }

        private void _init(SpecialOffer offer)
        {
            _offer = offer;
            // Relies on _findOffer having just checked the session and found this lot.
            _shopItem = GameCore.getSession().playerData.itemsForCredits.getLotData(offer.primaryLotID);
            ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(_shopItem.itemId);
            if (itemDesc != null)
                _title.Format(itemDesc.name);
            if (_buyBtnContent != null)
                _buyBtnContent.initShopItem(_shopItem, Math.Max(1u, offer.count));
            // Fills the countdown before the first frame, and closes the form at once if the offer
            // has already ended.
            _updateTime();
        }

        public override void OnDeactivate()
        {
            _form = null;
            base.OnDeactivate();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            _updateTime();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent != ButtonEvent.Click)
                return;

            if (theButton == _closeBtn)
            {
                Manager.Singleton.DeactivateForm(this);
            }
            else if (theButton == _buyBtn)
            {
                SimpleItemMallTradeTask task = new SimpleItemMallTradeTask();
                task.itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(_shopItem.itemId);
                task.shopItem = _shopItem;
                // Same count rule as _init, so the player buys what the button showed.
                task.count = Math.Max(1u, _offer.count);
                GameCore.getSession().addTask(task);
                // The flag is set before the form closes, and stays set after the form is gone.
                PurchaseMadeFromThisForm = true;
                Manager.Singleton.DeactivateForm(this);
            }
        }

        private void _updateTime()
        {
            if (_offer == null)
                return;
            // Seconds left, from endTime cast to int minus the current server time. Example:
            // endTime 1000 at time 940 gives 60.
            int left = (int)_offer.endTime - TimeManager.convertDateTimeToUnixTime(GameCore.getSession().serverTime);
            if (left <= 0)
            {
                // Deactivating also runs OnDeactivate, which clears _form.
                Manager.Singleton.DeactivateForm(this);
                return;
            }
            _timeLeft.Text = Common.TimeFormat.round(TimeSpan.FromSeconds(left));
        }
    }
}
