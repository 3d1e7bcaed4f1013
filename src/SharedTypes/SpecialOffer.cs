/*
 * A timed special offer: an end time, a primary lot, a count, lists of sale abilities and
 * secondary lots, and a priority, written in that order.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class SpecialOffer : IDataStruct
    {
        public SpecialOffer()
        { }

        public void serialize( ISaver saver )
        {
            saver.Add( ref endTime );
            saver.Add( ref primaryLotID );
            saver.Add( ref count );
            saver.Add( ref saleAbilities );
            saver.Add( ref secondaryLotId );
            saver.Add( ref priority );
        }

        /// <summary>
        /// This is a shallow copy: the saleAbilities and secondaryLotId lists are shared with the
        /// original.
        /// </summary>
        public SpecialOffer Clone()
        {
            return ( SpecialOffer ) MemberwiseClone();
        }

        public UInt32 endTime;

        public string primaryLotID;

        public UInt32 count;

        public List<UInt32> saleAbilities;

        public List<string> secondaryLotId;

        public UInt32 priority;
    }
}
