/*
 * Holds one PvE challenge record: time window, army id, player level bounds, descriptions, and
 * gold, silver and bronze awards. It is mapped to BSON element names for MongoDB and also written
 * field by field through ISaver. The order of serialize fixes the binary layout, and it puts
 * descriptions last even though that field is declared earlier.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes {
    /// <summary>
    /// Stored fields with no matching member are skipped on read instead of failing.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PveChallenge : IDataStruct {
        /// <summary>
        /// Stays UInt32.MaxValue until an id is assigned or read.
        /// </summary>
        [BsonId]
        public UInt32 _id = UInt32.MaxValue;
        [BsonElement("startTime")]
        public Int32 startTime;
        [BsonElement("endTime")]
        public Int32 endTime;
        [BsonElement("armyId")]
        public UInt32 armyId;
        [BsonElement("minPlayerLevel")]
        public Int32 minPlayerLevel;
        [BsonElement("maxPlayerLevel")]
        public Int32 maxPlayerLevel;
        [BsonElement("descriptions")]
        public List<ClanPvPChallenge.Subchallenge.Description> descriptions;
        [BsonElement("goldAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> goldAward;
        [BsonElement("silverAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> silverAward;
        [BsonElement("bronzeAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> bronzeAward;

        public void serialize(ISaver saver)
        {
            saver.Add(ref _id);
            saver.Add(ref startTime);
            saver.Add(ref endTime);
            saver.Add(ref armyId);
            saver.Add(ref minPlayerLevel);
            saver.Add(ref maxPlayerLevel);
            saver.Add(ref goldAward);
            saver.Add(ref silverAward);
            saver.Add(ref bronzeAward);
            saver.Add(ref descriptions);
        }
    }
}
