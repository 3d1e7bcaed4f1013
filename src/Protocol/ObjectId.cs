using System;

namespace Protocol
{
    /// <summary>
    /// Id of an object of the world: a player's id is his client id, a mob's id is the uid of its map
    /// node with the mob flag set, and the copy of a player that stands in an async PvP battle has
    /// the fake-player flag. A struct, so `ref id.value` reads straight into the id; on the wire only
    /// the value travels, as a long.
    /// </summary>
    public struct ObjectId
    {
        private const ulong MOB_FLAG = 1UL << 32;
        private const ulong FAKE_PLAYER_FLAG = 1UL << 33;

        public ulong value;

        /// <summary>
        /// Same value as Consts.INVALID_HERO_ID.
        /// </summary>
        public static readonly ObjectId invalidId = new ObjectId(Consts.INVALID_HERO_ID);

        public ObjectId(ulong value)
        {
            this.value = value;
        }

        public static ObjectId getObjectIdByMobUid(uint uid)
        {
            return new ObjectId(MOB_FLAG | uid);
        }

        public bool isPlayer
        {
            get { return value != invalidId.value && 0 == (value & MOB_FLAG); }
        }

        public bool isFakePlayer
        {
            get { return isPlayer && 0 != (value & FAKE_PLAYER_FLAG); }
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is ObjectId)
            {
                return ((ObjectId)obj).value == value;
            }
            return false;
        }

        public override string ToString()
        {
            return value.ToString();
        }

        public static bool operator ==(ObjectId lhs, ObjectId rhs)
        {
            return lhs.value == rhs.value;
        }
        public static bool operator !=(ObjectId lhs, ObjectId rhs)
        {
            return lhs.value != rhs.value;
        }
        public static bool operator ==(ObjectId lhs, ulong rhs)
        {
            return lhs.value == rhs;
        }
        public static bool operator !=(ObjectId lhs, ulong rhs)
        {
            return lhs.value != rhs;
        }
    }
}
