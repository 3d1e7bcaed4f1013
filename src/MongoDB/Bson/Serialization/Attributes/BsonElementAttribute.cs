/*
 * Attribute that puts a field or property under a stored element name; Order ranks it among the
 * other elements and defaults to zero.
 */
using System;

namespace MongoDB.Bson.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BsonElementAttribute : Attribute
    {
        public string ElementName;
        public int Order = 0;

        public BsonElementAttribute()
        {
        }

        public BsonElementAttribute(string elementName)
        {
            ElementName = elementName;
        }
    }
}
