/*
 * A mail reward stored in MongoDB and sent in binary form, holding an item id and count, creation,
 * start and end times, and descriptions. Simplify builds the smaller SimpleMailReward from it.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class MailReward : IDataStruct
    {
        [BsonId]
        public uint _id = uint.MaxValue;

        [BsonElement("createdTime")]
        public int createdTime = 0;
        
        [BsonElement("startTime")]
        public int startTime = 0;

        [BsonElement("endTime")]
        public int endTime = 0;

        private uint _itemId = 0;
        [BsonElement("itemId")]
        public uint itemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        private long _itemCount = 0;
        [BsonElement("itemCount")]
        public long itemCount
        {
            get { return _itemCount; }
            set { _itemCount = value; }
        }
        
        [BsonElement("descriptions")]
        public List<ClanPvPChallenge.Subchallenge.Description> descriptions = null;

        public MailReward()
        {
        }

        /// <summary>
        /// Drops startTime and descriptions; the other fields are copied unchanged.
        /// </summary>
        public SimpleMailReward Simplify()
        {
            return new SimpleMailReward()
            {
                _id = this._id,
                itemCount = this._itemCount,
                itemId = this._itemId,
                _createdTime = this.createdTime,
                _endTime = this.endTime
            };
        }

        /// <summary>
        /// Writes id, the three times, item id, count and descriptions. SimpleMailReward uses a
        /// different order, so the two binary layouts are not interchangeable.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _id);
            saver.Add(ref createdTime);
            saver.Add(ref startTime);
            saver.Add(ref endTime);
            saver.Add(ref _itemId);
            saver.Add(ref _itemCount);
            saver.Add(ref descriptions);
        }
    }
}
