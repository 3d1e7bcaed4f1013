/*
 * Attribute marking a field or property as the identifier, with an optional generator type and an
 * order.
 */
using System;

namespace MongoDB.Bson.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BsonIdAttribute : Attribute
    {
        public Type IdGenerator;
        public int Order;

        public BsonIdAttribute()
        {
        }
    }
}
