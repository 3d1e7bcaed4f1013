/*
 * Empty marker attribute for a field or property whose null value should be left out.
 */
using System;

namespace MongoDB.Bson.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BsonIgnoreIfNullAttribute : Attribute { }
}
