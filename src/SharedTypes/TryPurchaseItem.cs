/*
 * A purchase attempt: the item, count, money type, crystal amounts, lot and shown price, plus an
 * optional per-feature price table. The money type is stored as a raw int for the binary saver.
 * The order of the Add calls in serialize fixes the wire layout.
 */
using System;
using Network.Core.BinSaver;
using System.Collections.Generic;

namespace SharedTypes
{
    public class TryPurchaseItem : IDataStruct
    {
        public TryPurchaseItem()
        {
        }
        /// <summary>
        /// Starts at -1 rather than 0, so an unset money type is written as -1. The property casts
        /// without a range check.
        /// </summary>
        private int _moneyType = -1;
        public MoneyType moneyType { get { return (MoneyType)_moneyType; } set { _moneyType = (int)value; } }

		public void serialize( ISaver saver )
		{
			saver.Add( ref itemId );
			saver.Add( ref _moneyType );
			saver.Add( ref count );
			saver.Add( ref context );
            saver.Add( ref crystalCount );
            saver.Add( ref freeCrystalCount );
            saver.Add( ref fromPremiumShop );
            saver.Add( ref lotID );
            saver.Add(ref visiblePrice);
            saver.Add(ref featurePrices);
            saver.Add(ref featureKey);
		}

        /// <summary>
        /// Returns null when there is no table or no entry has this key; repeated keys yield the
        /// first.
        /// </summary>
        public FeatureTablePriceItem getFeaturePriceItem(int featureKey)
        {
            if(featurePrices == null)
            {
                return null;
            }
            FeatureTablePriceItem item = featurePrices.Find(priceItem => priceItem.key == featureKey);
            return item;
        }
        public UInt32 itemId;
        public UInt32 count;
        public string context;
        public Int64 crystalCount;
        public Int64 freeCrystalCount;
        public bool fromPremiumShop;
        public string lotID;
        public UInt32 visiblePrice;
        public List<FeatureTablePriceItem> featurePrices;
        public int featureKey;
    }
}
