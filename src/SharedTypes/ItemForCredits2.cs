/*
 * A shop lot sold for credits, with a base price, a percentage discount and an optional
 * per-feature price table. actualizePrice recomputes the stored actualPrice of the lot and of each
 * FeatureTablePriceItem through getItemPriceWithDiscount. Those stored values are what serialize
 * sends, so price or discount changes must be followed by actualizePrice. getFeaturePriceItem
 * looks up a table entry by key, and isCreatureLocked checks a creature item against the hero's
 * unit store.
 */
using System;
using System.Collections.Generic;
using Loot;
using MongoDB.Bson;
using Network.Core.BinSaver;
using Protocol;
using Units;

namespace SharedTypes
{
    public class ItemForCredits2 : IDataStruct
    {
        public enum ItemBackgroundType
        {
            Empty = 0,
            Blessings = 1,
            Chaos = 2,
            Contracts = 3,
            Kingdom = 4,
            Trade = 5,
        };

        public ItemForCredits2()
        { }

        /// <summary>
        /// The order of these Add calls is the wire layout and does not follow field declaration
        /// order.
        /// </summary>
        public void serialize( ISaver saver )
        {
            saver.Add( ref itemId );
            saver.Add( ref cat );
            saver.Add( ref price );
            saver.Add( ref discount );
            saver.Add( ref tag2 );
            saver.Add( ref credits );
            saver.Add( ref row );
            saver.Add( ref col );
            saver.Add( ref actualPrice );
            saver.Add( ref discountEndDate );
            saver.Add( ref discountItemsCount );
            saver.Add( ref icon );
            saver.Add( ref tag1 );
            saver.Add( ref back );
            saver.Add( ref featurePrices );
            saver.Add( ref context );
            saver.Add( ref lotId );
            saver.Add( ref st1 );
            saver.Add( ref st2 );
            saver.Add( ref st3 );
        }

        /// <summary>
        /// Returns null when there is no table or no entry has this key; repeated keys yield the
        /// first.
        /// </summary>
        public FeatureTablePriceItem getFeaturePriceItem(int featureKey)
        {
            if (featurePrices == null)
            {
                return null;
            }
            FeatureTablePriceItem item = featurePrices.Find(priceItem => priceItem.key == featureKey);
            return item;
        }
        /// <summary>
        /// Results are cast back to int, and featurePrices may be null, in which case only the base
        /// price is updated.
        /// </summary>
        public void actualizePrice()
        {
            actualPrice = (int)getItemPriceWithDiscount(price);

            if (featurePrices != null)
            {
                foreach (FeatureTablePriceItem item in featurePrices)
                {
                    item.actualPrice = (int)getItemPriceWithDiscount(item.price);
                }
            }
        }

        /// <summary>
        /// Takes the price times (100 minus discount) percent, then adds 0.5 before truncating,
        /// which rounds non-negative results half up. For example, price 199 with discount 15 gives
        /// 199 × 85 / 100 = 169.15, plus 0.5 is 169.65, which truncates to 169.
        /// </summary>
        public ulong getItemPriceWithDiscount( int price )
        {
            return ( ulong )( price * ( double )( 100.0f - discount ) / 100 + 0.5 );
        }

        /// <summary>
        /// This is a shallow copy: the featurePrices list and its items are shared, so
        /// actualizePrice on the clone also changes the original's table entries.
        /// </summary>
        public ItemForCredits2 Clone()
        {
            return ( ItemForCredits2 ) MemberwiseClone();
        }
        /// <summary>
        /// Returns false when hero is null, the item is not in the Creature category, the creature
        /// id comes back as UInt32.MaxValue, or the hero has no unitsStore. Otherwise it returns
        /// true exactly when getCreatureCountWithCheck returns false. itemDesc is dereferenced
        /// right away, so it must not be null.
        /// </summary>
        public bool isCreatureLocked(HeroDescription hero, ItemDesc itemDesc)
        {
            if (hero == null || itemDesc.category != ItemDecl.ItemCategories.Creature) return false;
            UInt32 creatureId = itemDesc.tryGetCreatureUid(false);
            if (creatureId == UInt32.MaxValue) return false;
            if (hero.unitsStore == null) return false;
            UInt32 creatureCount = 0;
            return hero.unitsStore.getCreatureCountWithCheck(creatureId, out creatureCount) ? false : true;
        }
		
        public string context = string.Empty;
        public string lotId;
        public UInt32 itemId;
        public UInt32 cat;
        public Int32 price;
        public Int32 actualPrice;
        public float discount;
        public UInt32 discountEndDate;
        public UInt32 discountItemsCount;
        public Int32 tag2;
        public string tag1;
        public bool credits;
        public UInt32 row;
        public UInt32 col;
        public string icon;
        public Int32 back;

        public List<FeatureTablePriceItem> featurePrices;
        public string st1;
        public string st2;
        public string st3;
    }
    /// <summary>
    /// One row of a per-feature price table: key is matched by getFeaturePriceItem, and actualPrice
    /// is filled in by actualizePrice.
    /// </summary>
    public class FeatureTablePriceItem : IDataStruct
    {
        public int key;
        public int price;
        public int actualPrice;

        public FeatureTablePriceItem()
        {}

        public void serialize(ISaver saver)
        {
            saver.Add(ref key);
            saver.Add(ref price);
            saver.Add(ref actualPrice);
        }
    }
}
