/*
 * Offers a single rune item as a special offer in a popup. The static show() opens the form only
 * when _checkShow passes the level, army-power, battle-counter and already-held-rune tests.
 * OnUpdateData then loads the item description, its credit price and its rune, and fills the buy
 * button and description. A buy click either asks the server for a first free grant or starts a
 * paid trade task. Either way the stored callback gets the outcome and close() resets the shared
 * battle counter.
 */
using System;
using Common;
using Common.Logger;
using Gui;
using static Helper;
using Loot;
using Logic;
using RPG;
using Runes;

namespace Gui
{
    public class ActivateAuraStrengtheningForm : Form
    {
        private static readonly Logger _log = Logger.get(typeof(ActivateAuraStrengtheningForm));

        public const string TypeName = "ActivateAuraStrengthening";

        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [BindWidget("buyBtn")]
        protected ButtonWidget _buyBtn;

        [BindWidget("description")]
        protected RichTextWidget _description;

        /// <summary>
        /// Static, so one counter is shared by every instance and every call of _checkShow.
        /// </summary>
        private static uint? _iBattleCount = null;

        private LogicSession _session = GameCore.getSession();

        private ItemDesc _itemDesc;
        private SharedTypes.ItemForCredits2 _itemPrice;
        private Rune _itemRune;

        private Action<bool> _callback;

        public ActivateAuraStrengtheningForm()
        {
            // Reset runs only when the object is exactly this class, not a subclass.
            if (GetType() == typeof(ActivateAuraStrengtheningForm))
                Reset();
        }

        public static uint iBattleCount
        {
            get
            {
                // Lazily set to powerRune_freqOffer, so the frequency test in _checkShow passes
                // the first time. Once close() sets it to 0, the test fails until the setter
                // raises it to at least powerRune_freqOffer again.
                if (!_iBattleCount.HasValue)
                    _iBattleCount = GameCore.getSession().baseCoefficients.powerRune_freqOffer;

                return _iBattleCount.Value;
            }
            set { _iBattleCount = value; }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void close()
        {
            // Zeroing the counter blocks the next offer through _checkShow until the counter is
            // raised again.
            iBattleCount = 0;
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        /// <summary>
        /// Each test runs only while canShow is still true. For example, a player below
        /// powerRune_minUserLevel gets false whatever the army power.
        /// </summary>
        public static bool _checkShow(ArmyPower power)
        {
            bool canShow = true;
            LogicSession session = GameCore.getSession();
            if (session.playerData.description.level < session.baseCoefficients.powerRune_minUserLevel)
                canShow = false;

            if (canShow && (uint)power < session.baseCoefficients.powerRune_minArmyPower)
                canShow = false;

            if (canShow && iBattleCount < session.baseCoefficients.powerRune_freqOffer)
                canShow = false;
            
            // A non-null powerRuneItemId whose data is not uint.MaxValue counts as already holding
            // the rune. Both null and uint.MaxValue still allow the offer.
            if (canShow && session.playerData.description.runesData.powerRuneItemId != null && 
               session.playerData.description.runesData.powerRuneItemId.data != uint.MaxValue)
                canShow = false;

            return canShow;
        }

        public static ActivateAuraStrengtheningForm show(ArmyPower power, Action<bool> callback)
        {
            if (!_checkShow(power))
                return null;

            // If the cast yields null, the callback is not stored and null is returned.
            var form = Manager.Singleton.ActivateForm(TypeName, true) as ActivateAuraStrengtheningForm;
            if (form != null)
            {
                form._callback = callback;
                form._init();
            }
            return form;
        }

        protected void _init()
        {
            // A null powerRuneItemId marks the free path, matching the first-time grant in
            // OnButtonEvent. Any other value, including uint.MaxValue, reports the paid path.
            string script = "PaidShow";
            if (_session.playerData.description.runesData.powerRuneItemId == null)
                script = "FreeShow";
                
            _sendStatistic(script);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeBtn)
                    close();
                else if (theButton == _buyBtn && _itemDesc != null && _itemPrice != null)
                {
                    if (_session.playerData.description.runesData.powerRuneItemId == null)
                    {
                        _session.serverLocation.givePowerRuneFirstTime((result, status) => {
                            // Success needs both a zero status and a true result. The callback and
                            // close() run whether or not it succeeded.
                            result = (status == 0) && result;
                            if (result)
                                _sendStatistic("FreeGet");
                                
                            _callback(result);
                            close();
                        });
                    }
                    else
                    {
                        // Only the Completed state reacts. Any other state leaves the form open
                        // and does not invoke the callback.
                        var task = new AuraStrengtheningTradeTask();
                        GameCore.getSession().addTask(task);
                        task.itemDesc = _itemDesc;
                        task.shopItem = _itemPrice;
                        task.count = 1;
                        task.stateChanged += (TradeTask.State state) =>
                        {
                            if (state == TradeTask.State.Completed)
                            {
                                _sendStatistic("PaidGet");
                                _callback(true);
                                close();
                            }
                        };
                    }
                }
            }
        }

        void _sendStatistic(string eventName)
        {
            SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
            // The statistic is skipped when no social network API is available.
            if (null != socialNetworkApi)
                socialNetworkApi.SendCustomEventStatisticsJS(eventName, "SpecialOffer", "PveAura", null, null, null);
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            if (_session == null)
                return;

            // Cleared first so that an early return after a failed lookup leaves them null, which
            // makes the buy button inert.
            _itemDesc = null;
            _itemPrice = null;
            _itemRune = null;
            _buyBtn.Invalidate();

            _itemDesc = GameCore.getSession().itemsConstructor.getBaseItemDesc(_session.baseCoefficients.powerRune_itemId);
            if (_itemDesc == null)
            {
                _log.Error("item {0} not found!", _session.baseCoefficients.powerRune_itemId);
                return;
            }

            var session = GameCore.getSession();
            _itemPrice = session.playerData.itemsForCredits.getLotDataByItemId(_itemDesc.baseItemId);
            if (_itemPrice == null)
            {
                _log.Error("price {0} not found!", _itemDesc.baseItemId);
                return;
            }

            _itemRune = RuneManager.instance.getRuneInstance(_itemDesc.value);
            if (_itemRune == null)
            {
                _log.Error("rune {0} not found!", _itemDesc.value);
                return;
            }

            // A rune already held while the form is open closes it, but formatting below still
            // runs.
            if (_session.playerData.description.runesData.powerRuneItemId != null &&
                _session.playerData.description.runesData.powerRuneItemId.data != uint.MaxValue)
            {
                _log.Error("ActivateAuraStrengtheningForm.OnUpdateData(): emergency situation");
                close();
            }

            // The free path shows no price. The paid path shows the currency icon for the lot's
            // credits and its actual price.
            if (_session.playerData.description.runesData.powerRuneItemId == null)
                _buyBtn.Format(string.Empty, string.Empty);
            else
                _buyBtn.Format("<image=" + ShopHelper.getPriceIconId(_itemPrice.credits) + ">", _itemPrice.actualPrice);
                
            _buyBtn.Invalidate();

            _description.Format(_itemDesc.textDescription);
            // Placeholders in the description text are resolved through big.
            _description.Context = big;
        }

        /// <summary>
        /// Forwards each description placeholder to the tooltip helper with the loaded item and
        /// rune and no ability, so value and result are filled there.
        /// </summary>
        private void big(string key, ref string value, ref bool result)
        {
            ItemTooltipHelper.OnContextParam(_itemDesc, (AbilityBase)null, null, _itemRune, key, ref value, ref result);
        }
    }
}
