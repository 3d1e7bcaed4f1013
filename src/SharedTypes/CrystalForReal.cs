/*
 * A real-money crystal offer: item id with a cent price and a second price, written in that order.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class CrystalForReal : IDataStruct
    {
        public CrystalForReal()
        { }

        public void serialize( ISaver saver )
        {
            saver.Add( ref itemId );
            saver.Add( ref centPrice );
            saver.Add( ref socCurrencyPrice );
        }
		
        /// <summary>
        /// Every field is a UInt32, so this memberwise copy is fully independent of the original.
        /// </summary>
        public CrystalForReal Clone()
        {
            return ( CrystalForReal ) MemberwiseClone();
        }
		
        public UInt32 itemId;
		public UInt32 centPrice;
		public UInt32 socCurrencyPrice;
    }
}
