/*
 * Keeps a player's list of timed offers and picks which one to show at a given moment. Each
 * OfferInfo stores its end as a Unix time in endTime, and isPresent compares that with the time
 * given. OffersDescription scans its list in order, so the first or the last offer still running
 * is the one returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    public class OffersDescription : IDataStruct
    {
        public static readonly Dictionary<uint, uint> OfferAdditionalLoot = new Dictionary<uint, uint>()
        {
            { 1000432, 1000076 },
            { 1000990, 1000126 },
            { 1000991, 1000127 },
            { 1000992, 1000128 }
        };

        public List<OfferInfo> items = new List<OfferInfo>();

        public OffersDescription() { }

        public int Count { get { return items.Count; } }

        /// <summary>
        /// Stops at the first running offer; an empty list gives false.
        /// </summary>
        public bool hasActive(DateTime currTime)
        {
            foreach (OfferInfo item in items)
            {
                if (item.isPresent(currTime)) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no offer is running; the overload below also requires a matching uid.
        /// </summary>
        internal OfferInfo GetOfferToShow(DateTime currTime)
        {
            return items.FirstOrDefault(o => o.isPresent(currTime));
        }

        internal OfferInfo GetOfferToShow(DateTime currTime, uint uid)
        {
            return items.FirstOrDefault(o => o.isPresent(currTime) && o.uid == uid);
        }

        /// <summary>
        /// Same test scanned from the end, giving the running offer listed last.
        /// </summary>
        internal OfferInfo GetLastOfferToShow(DateTime currTime)
        {
            return items.LastOrDefault(o => o.isPresent(currTime));
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
        }
    }

    [BsonIgnoreExtraElements]
    public class OfferInfo : IDataStruct
    {
        [BsonIgnore]
        public static double LifeTime = 24;

        public uint uid;
        public String offerMallId;
        public uint lootTableId;
        public long endTime = DateTime.MinValue.ToBinary();

        public OfferInfo(uint uid, String offerMallId, uint lootTableId)
        {
            this.uid = uid;
            this.offerMallId = offerMallId;
            this.lootTableId = lootTableId;
        }

        public OfferInfo()
        {
        }

        /// <summary>
        /// endTime is read as Unix time, and the offer counts as present only strictly before that
        /// moment.
        /// </summary>
        public bool isPresent(DateTime currTime)
        {
            DateTime endDateTime = TimeManager.getDateTimeFromUnixTime((int)endTime);
            return currTime < endDateTime;
        }

        /// <summary>
        /// Negative once the end has passed.
        /// </summary>
        public TimeSpan getRemainLifeTime(DateTime currTime)
        {
            DateTime endDateTime = TimeManager.getDateTimeFromUnixTime((int)endTime);
            return endDateTime - currTime;
        }

        /// <summary>
        /// endTime goes first, ahead of the fields the constructor sets.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref endTime);
            saver.Add(ref uid);
            saver.Add(ref offerMallId);
            saver.Add(ref lootTableId);
        }
    }
}
