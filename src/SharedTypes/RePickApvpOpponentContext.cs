using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The server's answer to a request to pick another async PvP opponent: the trade context to
    /// buy with and the legion that sets the price (the shop item's feature key). Field order is
    /// the wire format.
    /// </summary>
    public class RePickApvpOpponentContext : IDataStruct
    {
        public string tradeContextId;
        public int legion;

        public RePickApvpOpponentContext()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref tradeContextId);
            saver.Add(ref legion);
        }
    }
}
