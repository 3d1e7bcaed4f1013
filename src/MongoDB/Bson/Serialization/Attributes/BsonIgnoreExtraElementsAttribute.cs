/*
 * Class or struct attribute that carries an IgnoreExtraElements flag; the parameterless
 * constructor leaves the flag false, so only the bool constructor can set it true.
 */
using System;

namespace MongoDB.Bson.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class BsonIgnoreExtraElementsAttribute : Attribute
    {
        public bool IgnoreExtraElements;

        public BsonIgnoreExtraElementsAttribute()
        {
        }

        public BsonIgnoreExtraElementsAttribute(bool ignoreExtraElements)
        {
            IgnoreExtraElements = ignoreExtraElements;
        }
    }
}
