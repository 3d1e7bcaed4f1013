/*
 * Reduced mail reward holding id, item, count, created time and end time. It is filled by
 * MailReward.Simplify and is stored in MongoDB or written in binary form.
 */
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class SimpleMailReward : IDataStruct
    {
        [BsonId]
        public uint _id = uint.MaxValue;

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

        /// <summary>
        /// These underscore-named public fields map to "createdTime" and "endTime", the same
        /// element names MailReward uses.
        /// </summary>
        [BsonElement("createdTime")]
        public int _createdTime = 0;

        [BsonElement("endTime")]
        public int _endTime = 0;

        public SimpleMailReward()
        {
        }

        /// <summary>
        /// Writes id, item id and count, then the two times; this order is the binary layout.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _id);
            saver.Add(ref _itemId);
            saver.Add(ref _itemCount);
            saver.Add(ref _createdTime);
            saver.Add(ref _endTime);
        }
    }
}
