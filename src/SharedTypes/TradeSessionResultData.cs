/*
 * The result of a trade session for a lot: an int result code, the lot id and the items left,
 * written in that order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class TradeSessionResultData : IDataStruct
    {
        public TradeSessionResultData()
        {
        }
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref tradeSessionResult);
            saver.Add(ref lotId);
            saver.Add(ref itemsRest);
        }
        
        public int tradeSessionResult;
        public string lotId;
        public uint itemsRest;
    }
}
