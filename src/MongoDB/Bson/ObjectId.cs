/*
 * Declares an ObjectId value type whose Empty field holds its default value.
 */
namespace MongoDB.Bson
{
    public struct ObjectId
    {
        public static readonly ObjectId Empty = new ObjectId();
    }
}
