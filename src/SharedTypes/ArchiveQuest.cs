/*
 * Records one finished quest: its ids, end time, state, run count, player level and daily flag. It
 * has named elements for document storage and a fixed binary order in serialize that matches the
 * attribute order. All fields are scalars, so copyTo and the copy constructor produce a complete,
 * independent copy.
 */
using Network.Core.BinSaver;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{
    public class ArchiveQuest : IDataStruct
    {
        uint _UID;
        uint _orderID;
        uint _endTime;
        uint _qState;
        uint _runCount;
        uint _playerLevel;
        bool _isDaily;

        public ArchiveQuest()
        {

        }

        /// <summary>
        /// The source writes its values into this new instance.
        /// </summary>
        public ArchiveQuest(ArchiveQuest from)
        {
            from.copyTo(this);
        }

        [BsonElement("UID", Order = 1)]
        public uint UID
        {
            get { return _UID; }
            set { _UID = value; }
        }

        [BsonElement("orderID", Order = 2)]
        public uint orderID
        {
            get { return _orderID; }
            set { _orderID = value; }
        }

        [BsonElement("endTime", Order = 3)]
        public uint endTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        [BsonElement("qState", Order = 4)]
        public uint qState
        {
            get { return _qState; }
            set { _qState = value; }
        }

        [BsonElement("runCount", Order = 5)]
        public uint runCount
        {
            get { return _runCount; }
            set { _runCount = value; }
        }

        [BsonElement("playerLevel", Order = 6)]
        public uint playerLevel
        {
            get { return _playerLevel; }
            set { _playerLevel = value; }
        }

        [BsonElement("isDaily", Order = 7)]
        public bool isDaily
        {
            get { return _isDaily; }
            set { _isDaily = value; }
        }      

        /// <summary>
        /// Seven scalars in attribute order; a reader must expect exactly this sequence.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _UID);
            saver.Add(ref _orderID);
            saver.Add(ref _endTime);
            saver.Add(ref _qState);
            saver.Add(ref _runCount);
            saver.Add(ref _playerLevel);
            saver.Add(ref _isDaily);
        }

        /// <summary>
        /// Internal, so only code in the same assembly can call it; the order of assignments has no
        /// effect because the fields are independent.
        /// </summary>
        internal void copyTo(ArchiveQuest to)
        {
            to.UID = UID;
            to.endTime = endTime;
            to.orderID = orderID;
            to.qState = qState;
            to.runCount = runCount;
            to.playerLevel = playerLevel;
            to.isDaily = isDaily;
        }
    }
}
