/*
 * Queued task that reports revenue for a purchased item. AddTask puts a new instance on the
 * session's task queue, and the task can run only once player data with its credit offers is
 * loaded. Handling looks up the item id first among the real-money crystal offers and then among
 * the red-brilliant offers. If an offer is found, its price in cents is reported as a string.
 */
using Common.Statistics.Standalone;

namespace Logic
{
    class SendMicrosoftRevenueStatistics : AdventureTask
    {
        public override bool isExecuting { get; set; }

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SetItemsForCreditsTask));

        private uint _itemId;

        private SendMicrosoftRevenueStatistics(uint itemId)
        {
            _itemId = itemId;
        }

        public static void AddTask(uint itemId)
        {
            GameCore.getSession().addTask(new SendMicrosoftRevenueStatistics(itemId));
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
                return false;

            return GameCore.getSession().playerData != null && GameCore.getSession().playerData.itemsForCredits != null;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
                return true;

            LogicSession session = GameCore.getSession();
            SharedTypes.CrystalForReal offer = session.playerData.itemsForCredits.crystalForReal.Find(x => x.itemId == _itemId)
                ?? session.playerData.itemsForCredits.crystalForRedBrilliant.Find(x => x.itemId == _itemId);

            if (offer != null)
                Kontagent.Singleton.TrackRevenue(offer.centPrice.ToString());

            // Returns true whether or not an offer matched.
            return true;
        }
    }
}
