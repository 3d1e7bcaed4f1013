/*
 * Holds shop data used in two ways: exchanged over the binary ISaver protocol and, for single
 * lots, mapped to MongoDB documents. It covers single lots, two lot lists with Clone methods, and
 * a stamina timer. ItemForCredits carries both BSON element mappings and an ordered serialize, and
 * the two cover different fields. ItemForCreditList2 keeps a creature-to-lot lookup that stays
 * empty until refillCreatureToItemForClients runs against an ItemConstuctor. StaminaIncrementTimer
 * turns its absolute deadline into remaining seconds when written and back into a deadline when
 * read.
 */
using System;
using System.Collections.Generic;

using MongoDB.Bson.Serialization.Attributes;

using Loot;
using MongoDB.Bson;
using Network.Core.BinSaver;
using Storage;
using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    /// <summary>
    /// BsonIgnoreExtraElements lets documents with unknown fields still load. Each BsonElement maps
    /// a field to its short stored key and position.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ItemForCredits : IDataStruct
    {
        [BsonElement("use", Order = 1)]
        public bool use;
        [BsonElement("item", Order = 2)]
        public uint itemId;
        [BsonElement("category", Order = 3)]
        public uint category;
        [BsonElement("price", Order = 4)]
        public int pricePerItem;
        [BsonElement("discount", Order = 5)]
        public float discount;
        [BsonElement("label", Order = 6)]
        public int label;
        [BsonElement("credits", Order = 7)]
        public bool credits;
        [BsonElement("timered", Order = 8)]
        public bool timered;
        [BsonElement("from", Order = 9)]
        public int validFrom;
        [BsonElement("to", Order = 10)]
        public int validTo;
        [BsonElement("row", Order = 11)]
        public uint row;
        [BsonElement("col", Order = 12)]
        public uint column;
        [BsonElement("actualPrice", Order = 13)]
        public int actualPrice;
        [BsonElement("icon", Order = 14)]
        public string icon;
        [BsonElement("minLevel", Order = 15)]
        public int minLevel;
        [BsonElement("accentText", Order = 16)]
        public string AccentText;
        [BsonElement("itemBackground", Order = 17)]
        public int ItemBackground;
        [BsonElement("saleAbilities", Order = 18)]
        public List<uint> saleAbilities;
        [BsonElement("unlockPrice", Order = 19)]
        public int unlockPrice;

        /// <summary>
        /// Exists only for MongoDB; serialize does not write it.
        /// </summary>
        [BsonId]
        public ObjectId _id { get; set; }

        /// <summary>
        /// MongoDB skips context, but it is part of the binary layout, written between
        /// ItemBackground and saleAbilities.
        /// </summary>
        [BsonIgnore]
        public string context = string.Empty;

        /// <summary>
        /// Defines with which type from our background-packs
        /// </summary>
        public enum ItemBackgroundType
        {
            Empty = 0,
            Blessings = 1,
            Chaos = 2,
            Contracts = 3,
            Kingdom = 4,
            Trade = 5
        }

        public ItemForCredits() { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref use);
            saver.Add(ref itemId);
            saver.Add(ref category);
            saver.Add(ref pricePerItem);
            saver.Add(ref discount);
            saver.Add(ref label);
            saver.Add(ref credits);
            saver.Add(ref timered);
            saver.Add(ref validFrom);
            saver.Add(ref validTo);
            saver.Add(ref row);
            saver.Add(ref column);
            saver.Add(ref actualPrice);
            saver.Add(ref icon);
            saver.Add(ref minLevel);
            saver.Add(ref AccentText);
            saver.Add(ref ItemBackground);
            saver.Add(ref context);
            saver.Add(ref saleAbilities);
            saver.Add(ref unlockPrice);
        }

        public ulong getItemPriceWithDiscount(int price)
        {
            // discount is a percentage taken off price. Adding 0.5 before the cast truncates
            // rounds to nearest: price 200 with discount 15 gives 170, and price 99 with discount
            // 10 gives 89.1 + 0.5, truncated to 89.
            return (ulong)((double)price * (double)(100.0f - discount) / 100.0 + 0.5);
        }

        public ItemForCredits Clone()
        {
            // MemberwiseClone is shallow: the clone shares the saleAbilities list with the source,
            // so changing that list affects both.
            return ((ItemForCredits)this.MemberwiseClone());
        }

        /// <summary>
        /// Locked creature cannot be bought. If it is locked then user may unlock that creature by other ways
        /// (e.g. by opening boosters or through real shop)
        /// Description: allows to find a creature in WB barracks and check whether it is available now or not
        /// </summary>
        /// <param name="hero">Player</param>
        /// <param name="itemDesc">creature description instead of item description</param>
        /// <returns>true if user has no such creature</returns>
        public bool isCreatureLocked(HeroDescription hero, ItemDesc itemDesc)
        {
            // Each guard returns false (not locked) on missing input: no hero, a non-creature
            // item, no creature uid (uint.MaxValue) or no units store. itemDesc itself must be
            // non-null.
            if (hero == null)
                return false;

            if (itemDesc.category != ItemDecl.ItemCategories.Creature)
                return false;

            uint creatureUid = itemDesc.tryGetCreatureUid(false);
            if (creatureUid == uint.MaxValue)
                return false;

            if (hero.unitsStore == null)
                return false;

            uint creCnt = 0;
            // The method returns true only when getCreatureCountWithCheck reports false for this
            // creature. The count it outputs is not used.
            if (hero.unitsStore.getCreatureCountWithCheck(creatureUid, out creCnt))
                return false;

            // {if user has this creature in his WB barracks then he can buy it}
            return true;
        }
    }

    public class ItemForCreditList : IDataStruct
    {
        public uint platformId;
        public List<ItemForCredits> items = new List<ItemForCredits>();
        public ItemCategoryList categories = new ItemCategoryList();

        public ItemForCreditList() { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
            saver.Add(ref categories);
            saver.Add(ref platformId);
        }

        /// <summary>
        /// Clones each item shallowly through ItemForCredits.Clone and clones categories through
        /// its own Clone, so the new list holds separate item objects.
        /// </summary>
        public ItemForCreditList Clone()
        {
            ItemForCreditList data = new ItemForCreditList();
            foreach (var i in items)
            {
                data.items.Add(i.Clone());
            }
            data.categories = categories.Clone();
            data.platformId = platformId;

            return data;
        }
    }

    public class ItemForCreditList2 : IDataStruct
    {
        public List<ItemForCredits2> items = new List<ItemForCredits2>();
        public ItemCategoryList categories = new ItemCategoryList();
        public List<SpecialOffer> specialOffers = new List<SpecialOffer>();
        public List<CrystalForReal> crystalForReal = new List<CrystalForReal>();
        public List<CrystalForReal> crystalForRedBrilliant = new List<CrystalForReal>();
        public List<uint> staminaMiniShopList = new List<uint>();
        public List<uint> gameMoneyMiniShopList = new List<uint>();

        /// <summary>
        /// The platform id is kept as an int that defaults to -1 and is exposed as
        /// SocialNetworkOrPlatformIDs through a cast. serialize writes the int.
        /// </summary>
        private int _platformId = -1;
        private Dictionary<uint, ItemForCredits2> _creature_item = new Dictionary<uint, ItemForCredits2>();

        public SocialNetworkOrPlatformIDs socNetOrPlatform
        {
            get { return (SocialNetworkOrPlatformIDs)_platformId; }
            set { _platformId = (int)value; }
        }

        public ItemForCreditList2() { }

        /// <summary>
        /// A linear scan that returns the first lot whose lotId equals lotID, using ordinal string
        /// comparison. Returns null when nothing matches or items is null.
        /// </summary>
        public ItemForCredits2 getLotData(string lotID)
        {
            if (items == null)
                return null;

            foreach (ItemForCredits2 lot in items)
            {
                if (lot.lotId == lotID)
                    return lot;
            }
            return null;
        }

        /// <summary>
        /// The same scan keyed on itemId; when several lots share one item, only the first is
        /// returned.
        /// </summary>
        public ItemForCredits2 getLotDataByItemId(uint itemId)
        {
            if (items == null)
                return null;

            foreach (ItemForCredits2 lot in items)
            {
                if (lot.itemId == itemId)
                    return lot;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the creature lookup from scratch. Lots whose base item is missing, is not a
        /// creature, or has no creature uid are skipped. When two lots resolve to one creature, the
        /// later lot in items wins.
        /// </summary>
        public void refillCreatureToItemForClients(ItemConstuctor itemsConstructor)
        {
            _creature_item.Clear();

            if (items == null)
                return;

            foreach (ItemForCredits2 lot in items)
            {
                ItemDesc itemDesc = itemsConstructor.getBaseItemDesc(lot.itemId);
                if (itemDesc == null)
                    continue;

                if (itemDesc.category != ItemDecl.ItemCategories.Creature)
                    continue;

                uint creatureUid = itemDesc.tryGetCreatureUid(false);
                if (creatureUid == uint.MaxValue)
                    continue;

                _creature_item[creatureUid] = lot;
            }
        }

        /// <summary>
        /// Reads only the lookup built by refillCreatureToItemForClients. It returns null for every
        /// creature until that has run and does not reflect later changes to items.
        /// </summary>
        public ItemForCredits2 getCreatureCorrespondedItemForClients(uint creatureId)
        {
            ItemForCredits2 itemFoundedObj = null;
            if (_creature_item.TryGetValue(creatureId, out itemFoundedObj))
            {
                return itemFoundedObj;
            }
            return null;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
            saver.Add(ref categories);
            // _platformId goes third on the wire. gameMoneyMiniShopList is written before
            // staminaMiniShopList, the reverse of their declaration order.
            saver.Add(ref _platformId);
            saver.Add(ref specialOffers);
            saver.Add(ref crystalForReal);
            saver.Add(ref crystalForRedBrilliant);
            saver.Add(ref gameMoneyMiniShopList);
            saver.Add(ref staminaMiniShopList);
        }

        /// <summary>
        /// Copies items, special offers and both crystal lists element by element, and carries the
        /// platform over. The creature lookup is not copied, so the clone needs its own refill
        /// before creature queries.
        /// </summary>
        public ItemForCreditList2 Clone()
        {
            ItemForCreditList2 data = new ItemForCreditList2();
            foreach (var i in items)
            {
                data.items.Add(i.Clone());
            }
            data.categories = categories.Clone();

            foreach (SpecialOffer offer in specialOffers)
            {
                data.specialOffers.Add(offer.Clone());
            }

            data.socNetOrPlatform = this.socNetOrPlatform;

            foreach (CrystalForReal c4r in crystalForReal)
            {
                data.crystalForReal.Add(c4r.Clone());
            }

            foreach (CrystalForReal c4r in crystalForRedBrilliant)
            {
                data.crystalForRedBrilliant.Add(c4r.Clone());
            }

            return data;
        }
    }

    public class StaminaIncrementTimer : IDataStruct
    {
        /// <summary>
        /// An absolute Unix time, compared against TimeManager.getUnixTime() when written.
        /// </summary>
        public int incrementTime;
        public bool isTimerRunning;

        public StaminaIncrementTimer() { }

        public void serialize(ISaver saver)
        {
            // The deadline travels as seconds remaining, so the two sides' clocks need not agree.
            // Writing incrementTime 1000 at time 940 sends 60, and reading 60 at local time 2000
            // gives 2060. A deadline already past is clamped to 0 rather than sent negative.
            int secondsToIncremention = 0;
            if (!saver.isReader())
                secondsToIncremention = System.Math.Max(0, incrementTime - TimeManager.getUnixTime());
            saver.Add(ref secondsToIncremention);            
            // On read, Add has filled secondsToIncremention, which is turned back into a deadline
            // relative to the reader's clock.
            if(saver.isReader())
                incrementTime = TimeManager.getUnixTime() + secondsToIncremention;

            saver.Add(ref isTimerRunning);
        }
    }
}
