/*
 * A MongoDB document for one event message, with short element names and a fixed element order set
 * by the Order attributes. It does not implement IDataStruct, so it is stored only through BSON
 * mapping.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class EventData
    {
        public EventData()
        {}

        [BsonId]
        public ObjectId _id { get; set; }

        [BsonElement("client_id", Order = 1)]
        public uint clientId;

        [BsonElement("type", Order=2)]
        public uint msgType;

        [BsonElement("from", Order = 3)]
        public uint from;

        [BsonElement("time", Order = 4)]
        public uint dateTime;

        [BsonElement("data", Order=5)]
        public string messageData;

        [BsonElement("disp", Order=6)]
        public bool dispatched;
    }
}
