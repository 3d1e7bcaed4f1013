/*
 * Item-mall trade task for a power-rune purchase: execution fetches a trade context from the
 * server location, then hands the context, its status and the completion callback to the base
 * class's buy request.
 */
using System;
using Common.Monetization;

namespace Logic
{
    public sealed class AuraStrengtheningTradeTask : ItemMallTradeTask
    {
        public AuraStrengtheningTradeTask()
        {

            LogicSession session = GameCore.getSession();

        }

        protected override void _execute(Action<bool> callback)
        {
            LogicSession session = GameCore.getSession();
            // Запрос контекста для получения всех необходимых параметров для покупки предмета
            session.serverLocation.getBuyPowerRuneTradeContext((context, status) =>
            {
                _sendBuyRequest(context, status, callback);
            });
        }



    }
}
