/*
 * Empty marker attribute that can be put on a field or property to exclude it.
 */
using System;

namespace MongoDB.Bson.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BsonIgnoreAttribute : Attribute { }
}
