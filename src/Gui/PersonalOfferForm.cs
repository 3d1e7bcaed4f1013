/*
 * Show finds the offer and its shop lot in the session's player data before any form is activated,
 * so a missing offer never opens an empty form. The one shared instance in _form is then filled by
 * _init. Each frame OnUpdate refreshes the countdown through _updateTime, which also deactivates
 * the form once no time is left. Whether the form is closed, a buy is made or the offer runs out,
 * deactivation clears _form, so the next Show activates a fresh form.
 */
using System;
using System.Linq;

using Loot;
using Logic;
using SharedTypes;

namespace Gui
{
    /// <summary>
    /// One personal offer of the hero (OffersDescription): the shop lot it names, the time left
    /// and a buy button that buys the lot at the offer's price (OneTimeOfferTradeTask). The form
    /// closes itself when the offer ends. Only one instance is open at a time.
    /// </summary>
    public class PersonalOfferForm : Form
    {
        public new const string TypeName = "PersonalOfferForm";

        private static PersonalOfferForm _form = null;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("buyBtn")]
        protected ButtonWidget _buyBtn;

        [Widget.BindWidget("title")]
        protected RichTextWidget _title;

        [Widget.BindWidget("description")]
        protected RichTextWidget _description;

        [Widget.BindWidget("timeLeft")]
        protected RichTextWidget _timeLeft;

        private OfferInfo _offer;
        private ItemForCredits2 _shopItem;

        public PersonalOfferForm()
        {
            if (GetType() == typeof(PersonalOfferForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Opens the running offer with this uid; null when there is none or its lot is unknown.
        /// </summary>
        public static PersonalOfferForm Show(uint offerUid)
        {
            LogicSession session = GameCore.getSession();
            // Any missing piece of player data makes Show return null without touching a form that
            // is already open.
            if (session == null || session.playerData == null || session.playerData.description == null
                || session.playerData.description.offers == null || session.playerData.itemsForCredits == null)
                return null;
            // Only an offer that isPresent at the current server time matches, so an ended offer
            // with the right uid gives null.
            OfferInfo offer = session.playerData.description.offers.items.FirstOrDefault(o => o.uid == offerUid && o.isPresent(session.serverTime));
            if (offer == null)
                return null;
            ItemForCredits2 shopItem = session.playerData.itemsForCredits.getLotData(offer.offerMallId);
            if (shopItem == null)
                return null;

            // A form that is already open is reused and refilled, so a second Show replaces the
            // offer the first one showed.
            if (_form == null)
                _form = Manager.Singleton.ActivateForm(TypeName, true) as PersonalOfferForm;
            if (_form != null)
                _form._init(offer, shopItem);
            return _form;
        }

        private void _init(OfferInfo offer, ItemForCredits2 shopItem)
        {
            _offer = offer;
            _shopItem = shopItem;
            // Without item defaults for the lot, the title and description keep their previous
            // text; the price and time are still set.
            ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(shopItem.itemId);
            if (itemDesc != null)
            {
                _title.Format(itemDesc.name);
                _description.Format(itemDesc.textDescription);
            }
            _buyBtn.Format(shopItem.actualPrice);
            // Run once here so the time left is shown before the first frame update, or an offer
            // that has just ended closes at once.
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
                OneTimeOfferTradeTask task = new OneTimeOfferTradeTask();
                // The task carries the lot at its offer price and a count of one. The form closes
                // right after the task is queued and does not wait for the trade's result.
                task.itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(_shopItem.itemId);
                task.shopItem = _shopItem;
                task.count = 1;
                GameCore.getSession().addTask(task);
                Manager.Singleton.DeactivateForm(this);
            }
        }

        private void _updateTime()
        {
            // _offer stays null until _init has run, so frames before that do nothing.
            if (_offer == null)
                return;
            TimeSpan left = _offer.getRemainLifeTime(GameCore.getSession().serverTime);
            // Zero counts as ended: the form deactivates itself, and OnDeactivate clears _form.
            if (left <= TimeSpan.Zero)
            {
                Manager.Singleton.DeactivateForm(this);
                return;
            }
            _timeLeft.Text = Common.TimeFormat.round(left);
        }
    }
}
