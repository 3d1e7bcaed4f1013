/*
 * Extension helpers for the byte-keyed parameter dictionaries used in network messages, plus an
 * MD5 hex helper. Every AddByteKey overload comes in an int-key form and a byte-key form and calls
 * Dictionary.Add, so a duplicate key throws ArgumentException rather than overwriting. Structs
 * implementing IDataStruct are stored as serialized byte arrays and read back through the
 * deserializer with a NetworkBase. Other values are stored boxed and read back with a plain cast.
 */
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

public static class ClassExtensions
{
    /// <summary>
    /// In the default unchecked context the int key keeps only its low 8 bits, so 300 becomes 44;
    /// the other int-key overloads behave the same way.
    /// </summary>
    public static void AddByteKey(this Dictionary<byte, object> h, int key, string value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, string value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, bool value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, bool value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, byte value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, byte value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, short value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, short value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, int value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, int value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, long value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, long value)
    {
        h.Add(key, value);
    }

    /// <summary>
    /// The ulong is stored as a long with the same bits, so ulong.MaxValue is stored as -1, and
    /// readers must cast back to ulong.
    /// </summary>
    public static void AddByteKey(this Dictionary<byte, object> h, int key, ulong value)
    {
        h.Add((byte)key, (long)value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, ulong value)
    {
        h.Add(key, (long)value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, float value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, float value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, double value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, double value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, string[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, string[] value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, bool[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, bool[] value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, byte[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, byte[] value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, short[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, short[] value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, int[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, int[] value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, long[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, long[] value)
    {
        h.Add(key, value);
    }

    public static void AddByteKey(this Dictionary<byte, object> h, int key, float[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, float[] value)
    {
        h.Add(key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, int key, double[] value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, double[] value)
    {
        h.Add(key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, int key, Dictionary<byte, object> value)
    {
        h.Add((byte)key, value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, Dictionary<byte, object> value)
    {
        h.Add(key, value);
    }

    /// <summary>
    /// Untyped form for values with no dedicated overload.
    /// </summary>
    public static void AddByteKeyObj(this Dictionary<byte, object> h, byte key, object value)
    {
        h.Add(key, value);
    }
    public static void AddByteKeyObj(this Dictionary<byte, object> h, int key, object value)
    {
        h.Add((byte)key, value);
    }

    /// <summary>
    /// Only the raw long is stored, so readers get a long back and can rebuild the id with the
    /// EntityId(Dictionary, int) constructor.
    /// </summary>
    public static void AddByteKey(this Dictionary<byte, object> h, int key, Network.Types.EntityId value)
    {
        h.Add((byte)key, value.value);
    }
    public static void AddByteKey(this Dictionary<byte, object> h, byte key, Network.Types.EntityId value)
    {
        h.Add((byte)key, value.value);
    }

    /// <summary>
    /// The struct is stored as the byte array returned by StructSerializer.toArray.
    /// </summary>
    public static void AddByteKey<T>(this Dictionary<byte, object> h, byte key, ref T value)
        where T : Network.Core.BinSaver.IDataStruct
    {
        h.Add(key, Network.Core.RClasses.StructSerializer.toArray<T>(ref value));
    }
    public static void AddByteKey<T>(this Dictionary<byte, object> h, int key, ref T value)
        where T : Network.Core.BinSaver.IDataStruct
    {
        h.Add((byte)key, Network.Core.RClasses.StructSerializer.toArray<T>(ref value));
    }
    /// <summary>
    /// Expects a byte[] under key and hands the network instance to the deserializer.
    /// </summary>
    public static T GetByteKey<T>(this Dictionary<byte, object> h, byte key, Network.Core.NetworkBase network)
        where T : Network.Core.BinSaver.IDataStruct, new()
    {
        return Network.Core.RClasses.StructDeserializer.fromArray<T>(network, (byte[])h[key]);
    }
    public static T GetByteKey<T>(this Dictionary<byte, object> h, int key, Network.Core.NetworkBase network)
        where T : Network.Core.BinSaver.IDataStruct, new()
    {
        return Network.Core.RClasses.StructDeserializer.fromArray<T>(network, (byte[])h[(byte)key]);
    }

    /// <summary>
    /// Throws KeyNotFoundException for a missing key, and InvalidCastException when the boxed type
    /// differs; a stored int cannot be read as long.
    /// </summary>
    public static T GetByteValue<T>(this Dictionary<byte, object> h, int key)
    {
        return (T)h[(byte)key];
    }
    public static T GetByteValue<T>(this Dictionary<byte, object> h, byte key)
    {
        return (T)h[key];
    }

    /// <summary>
    /// Returns def only when the key is absent; a present value of another type still throws
    /// InvalidCastException.
    /// </summary>
    public static T GetValueIfExist<T>(this Dictionary<byte, object> h, byte key, T def)
    {
        if (h.ContainsKey(key))
        {
            return (T)h[key];
        }
        return def;
    }
}

namespace Network.Shared
{
    public static class MD5Helper
    {
        /// <summary>
        /// The text is turned into bytes with Encoding.Default before hashing.
        /// </summary>
        public static string msdnGetMd5Hash(string input)
        {
            return msdnGetMd5Hash(Encoding.Default.GetBytes(input));
        }
        /// <summary>
        /// The result is the 16-byte digest written as 32 lowercase hex characters, two per byte
        /// from the x2 format.
        /// </summary>
        public static string msdnGetMd5Hash(byte[] data)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            var md5Hasher = MD5.Create();
            data = md5Hasher.ComputeHash(data);
            var sb = new StringBuilder();
            for (var i = 0; i < data.Length; i++)
            {
                sb.Append(data[i].ToString("x2"));
            }
            return sb.ToString();
        }

    }
}
