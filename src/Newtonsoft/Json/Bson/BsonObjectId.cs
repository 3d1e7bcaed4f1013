using System;

namespace Newtonsoft.Json.Bson
{
    /// <summary>
    /// Represents a BSON Oid (object id) value.
    /// </summary>
    public class BsonObjectId
    {
        /// <summary>
        /// Gets the value of the Oid.
        /// </summary>
        /// <value>The value of the Oid.</value>
        public byte[] Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BsonObjectId"/> class.
        /// </summary>
        /// <param name="value">The Oid value.</param>
        public BsonObjectId(byte[] value)
        {
            Newtonsoft.Json.Utilities.ValidationUtils.ArgumentNotNull(value, "value");

            // A BSON ObjectId is exactly 12 bytes; any other length throws before Value is set.
            if (value.Length != 12)
            {
                throw new Exception("An ObjectId must be 12 bytes");
            }

            // The array is kept by reference, not copied, so later changes by the caller show
            // through Value.
            Value = value;
        }
    }
}
