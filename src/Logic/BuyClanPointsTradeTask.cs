/*
 * Item-mall trade task that buys clan points in an amount the player picks. Preparation shows a
 * buying form; only a Yes result stores the chosen value in count and continues into the base
 * preparation, and any other result reports false. Execution requests a trade context sized by
 * count.
 */
using System;
using Common.Monetization;

namespace Logic
{
    public sealed class BuyClanPointsTradeTask : ItemMallTradeTask
    {
        public BuyClanPointsTradeTask()
        {
        }

        protected override void _execute(Action<bool> callback)
        {
            LogicSession session = GameCore.getSession();

            session.serverLocation.getBuyClanPointsTradeContext((int)count, (context, status) =>
            {
                // The reply wraps the trade context, so its inner tradeContext is what goes into
                // the buy request.
                _sendBuyRequest(context.tradeContext, status, callback);
            });
        }

        protected override void _prepare(Action<bool> callback)
        {
            Gui.BuyingClanPoints.show(shopItem, (buyingForm) =>
            {
                if (buyingForm.Result == Gui.BuyingByCrystalFormResult.Yes)
                {
                    count = buyingForm.iCurrentValue;
                    isSilent = true;
                    _customPrepare(callback);
                }
                else
                {
                    callback(false);
                }
            });
        }

        /// <summary>
        /// Runs the base class preparation with the same callback after the form has been accepted.
        /// </summary>
        private void _customPrepare(Action<bool> callback)
        {
            base._prepare(callback);
        }
    }
}
