using System;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The async PvP opponent picked for a hero and when (unix time). Field order is the wire
    /// format.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ApvpOpponentInfo : IDataStruct
    {
        [BsonElement("heroId", Order = 1)]
        public ulong heroId;

        [BsonElement("time", Order = 2)]
        public int time;

        public ApvpOpponentInfo()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId);
            saver.Add(ref time);
        }
    }
}
