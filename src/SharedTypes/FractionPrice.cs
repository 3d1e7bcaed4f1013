/*
 * A cost in one fraction's currency, keyed by fractionId and summed by
 * PriceDescription.combinePriceDescription.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class FractionPrice : IDataStruct
    {
        public FractionPrice()
        {
        }

		public void serialize( ISaver saver )
		{
			saver.Add( ref fractionId );
			saver.Add( ref fractionCost );
		}
		
        /// <summary>
        /// Both fields are value types, so the copy shares nothing with the original.
        /// </summary>
        internal FractionPrice Clone()
        {
            return new FractionPrice{ fractionId = fractionId, fractionCost = fractionCost };
        }

		public uint fractionId;
		public ulong fractionCost;
    }
}
