/*
 * One stock entry of a node shop: an item id, a count, a price and an infinite flag. Clone builds
 * a new PriceDescription through PriceDescription.Clone, so editing the copy's price leaves the
 * original untouched.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class NodeShopItemDescription : IDataStruct
    {
        public NodeShopItemDescription()
		{
		}
        internal NodeShopItemDescription Clone()
        {
            NodeShopItemDescription descr = new NodeShopItemDescription();
            descr.itemId = itemId;
            descr.actualCount = actualCount;
            descr.isInfinite = isInfinite;
            descr.actualPrice = actualPrice.Clone();
            return descr;
        }
        public void serialize( ISaver saver )
        {
            saver.Add( ref itemId );
            saver.Add( ref actualCount );
            saver.Add( ref actualPrice );
            saver.Add( ref isInfinite );
        }

        /// <summary>
        /// UInt32.MaxValue is the default when no item is set.
        /// </summary>
        public UInt32 itemId = UInt32.MaxValue;

        public UInt64 actualCount;

        public PriceDescription actualPrice = new PriceDescription();

        /// <summary>
        /// Starts true, so a new entry counts as unlimited until set otherwise.
        /// </summary>
        public bool isInfinite = true;
    }
}
