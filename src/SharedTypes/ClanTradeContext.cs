using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The server's answer to a clan purchase request (create, rename, buy clan points): the trade
    /// context to buy with, valid only when errorCode is Ok. The enum travels as an int; field
    /// order is the wire format.
    /// </summary>
    public class ClanTradeContext : IDataStruct
    {
        private int _errorCode = (int)ClanActionErrorCode.UnknownError;
        public string tradeContext;

        public ClanActionErrorCode errorCode
        {
            get { return (ClanActionErrorCode)_errorCode; }
            set { _errorCode = (int)value; }
        }

        public ClanTradeContext()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref _errorCode);
            saver.Add(ref tradeContext);
        }
    }
}
