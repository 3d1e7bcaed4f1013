/*
 * Packs an entity identifier into one 64-bit value: the high 32 bits hold the number and the low
 * 32 bits the node id. Equality, ordering and hashing all work on that single long. Ordering
 * therefore sorts by number first, then by the low half taken as unsigned. Int64.MaxValue marks
 * the invalid id and 0 the zero entity, and ToString prints both specially.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace Network.Types
{
    public struct EntityId
    {
        public readonly long value;

        public EntityId(long setValue)
        {
            this.value = setValue;
        }

        public EntityId(int entityIdHigh, int entityIdLow)
        {
            // The low half goes through uint so a negative value is not sign-extended into the
            // high half: high 1 and low -1 give 0x00000001FFFFFFFF.
            this.value = (((long)entityIdHigh) << 32) | ((uint)entityIdLow);
        }

        public EntityId(Dictionary<byte, object> h, int index)
        {
            this.value = (long)h[(byte)index];
        }

        // Record internal values for fast egual comparing
        private static readonly long _invalidValue = Int64.MaxValue;
        public static EntityId zeroEntity = new EntityId(0);
        public static EntityId invalidId = new EntityId(_invalidValue);

        public int entityIdHigh
        {
            get { return (int)(this.value >> 32); }
        }
        public int entityIdLow
        {
            // Masks the low 32 bits and casts back to int, so the packed example above reads its
            // low half as -1 again.
            get { return (int)(this.value & ((1L << 32) - 1)); }
        }
        public int nodeId { get { return this.entityIdLow; } }
        public int number { get { return this.entityIdHigh; } }

        public bool isZeroEntity
        {
            get { return 0 == this.value; }
        }

        public bool isInvalidId
        {
            get { return _invalidValue == this.value; }
        }

        public override int GetHashCode()
        {
            // XOR of the two 32-bit halves, so ids that differ only in one half still hash
            // differently.
            return (int)this.value ^ (int)(this.value >> 32);
        }

        public override bool Equals(object obj)
        {
            if (null != obj && obj is EntityId)
            {
                return ((EntityId)obj).value == this.value;
            }
            return false;
        }

        public bool Equals(EntityId obj)
        {
            return this.value == obj.value;
        }

        public override string ToString()
        {
            if (this.value == _invalidValue)
            {
                return "Invalid EntityId";
            }
            if (this.value == 0)
            {
                return "Zero Entity";
            }
            return "node:" + (this.nodeId).ToString() + ";No:" + this.number.ToString();
        }

        public static bool operator ==(EntityId lhs, EntityId rhs)
        {
            return lhs.value == rhs.value;
        }
        public static bool operator !=(EntityId lhs, EntityId rhs)
        {
            return lhs.value != rhs.value;
        }
        public static bool operator <(EntityId lhs, EntityId rhs)
        {
            return lhs.value < rhs.value;
        }
        public static bool operator >(EntityId lhs, EntityId rhs)
        {
            return lhs.value > rhs.value;
        }
        public static bool operator <=(EntityId lhs, EntityId rhs)
        {
            return lhs.value <= rhs.value;
        }
        public static bool operator >=(EntityId lhs, EntityId rhs)
        {
            return lhs.value >= rhs.value;
        }
    }
}
