/*
 * A request to buy a count of an item for credits, with a context string; getPurchaseItem turns it
 * into a TryPurchaseItem.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class PurchaseForCreditsData : IDataStruct
    {
        public PurchaseForCreditsData()
        {
        }
        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
            saver.Add(ref context);
        }
        /// <summary>
        /// Only itemId, count and context are carried over; every other TryPurchaseItem field keeps
        /// its default, including a raw money type of -1.
        /// </summary>
        internal TryPurchaseItem getPurchaseItem()
        {
            return new TryPurchaseItem { itemId = itemId, count = count, context = context };
        }

        public UInt32 itemId;
        public UInt32 count;
        public string context;
    }
}
