/*
 * Core networking constants and the contracts for binary serialization. Consts holds invalid-id
 * markers, server names, callback status codes and coordinator result codes. IDataStruct lets a
 * type pass its fields to an ISaver, ManagedUnions overlays each primitive on the same eight
 * bytes, and ISaver offers one by-ref Add per supported type plus isReader.
 */
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;

namespace Network.Core
{
    static public class Consts
    {
        public const int INVALID_CLIENT_ID = -1;
        /// <summary>
        /// The marker is the largest ushort, 65535.
        /// </summary>
        public const ushort INVALID_CLIENT_NO = 0xFFFF;
        public const int INVALID_NODE_ID = -1;
        public const string RELAY_SERVER_NAME = "RelaySrv";
        public const string LOGIN_SERVER_NAME = "LoginSrv";
        public const string RELAY_COORD_SERVER_NAME = "RelayCoordinatorSrv";
        public const string CHAT_SERVER_DEFAULT = "system";
        /// <summary>
        /// LOCAL_NODE_ID is -2, which keeps it distinct from INVALID_NODE_ID at -1.
        /// </summary>
        public const int LOCAL_NODE_ID = -2;
        /// <summary>
        /// 10 * 60 is 600 seconds, or ten minutes, stored as a double.
        /// </summary>
        public const double RESPONSE_WAITER_TIMEOUT = 10 * 60; // sec

        /// <summary>
        /// Success is zero and both error codes are negative.
        /// </summary>
        public const int S_CALLBACK = 0;
        public const int E_CALLBACK_TIMEOUT = -1;
        public const int E_CALLBACK_BREAKCONN = -2;

        public enum CoordinatorCodes
        {
            /// <summary>
            /// RESPONSE_OK shares 0 with RESPONSE_SUCCEEDED_BEGIN. Codes 0 and 1 lie at or above
            /// BEGIN and below RESPONSE_SUCCEEDED_END (2), while RESPONSE_FAIL at 3 lies above END.
            /// </summary>
            RESPONSE_SUCCEEDED_BEGIN = 0,
            RESPONSE_OK = 0,
            NODE_REQUESTED_ALREADY = 1, // специально для людей которым стукнуло раньше времени что узел создан
                                        // (запрашивал нода с клиента LoginSrv, а затем сам LoginSrv - достаточно любому из них, уже.
            RESPONSE_SUCCEEDED_END = 2,
            RESPONSE_FAIL = 3
        }

        public const int TUTORIAL_VERSION_NUMBER = 3;
    }
}

namespace Network.Core.BinSaver
{
    public interface IDataStruct // DataStruct на основе ISaver.
    {
        /// <summary>
        /// Because ISaver.Add takes every value by ref, one serialize method can both fill and emit
        /// the same fields, and isReader tells which direction is in use.
        /// </summary>
        void serialize(ISaver saver);
    }

    /// <summary>
    /// Explicit layout puts every value field at offset 0, so writing one field and reading byte0
    /// to byte7 exposes its bytes in the running machine's byte order. For example, on a
    /// little-endian machine setting intValue to 0x01020304 gives byte0 = 0x04 and byte3 = 0x01.
    /// Only the long, ulong and double fields span all eight bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ManagedUnions
    {
        [FieldOffset(0)] public char charValue;
        [FieldOffset(0)] public short shortValue;
        [FieldOffset(0)] public ushort ushortValue;
        [FieldOffset(0)] public int intValue;
        [FieldOffset(0)] public uint uintValue;
        [FieldOffset(0)] public long longValue;
        [FieldOffset(0)] public ulong ulongValue;
        [FieldOffset(0)] public float floatValue;
        [FieldOffset(0)] public double doubleValue;
        [FieldOffset(0)] public byte byte0;
        [FieldOffset(1)] public byte byte1;
        [FieldOffset(2)] public byte byte2;
        [FieldOffset(3)] public byte byte3;
        [FieldOffset(4)] public byte byte4;
        [FieldOffset(5)] public byte byte5;
        [FieldOffset(6)] public byte byte6;
        [FieldOffset(7)] public byte byte7;
    }

    public interface ISaver
    {
        void Add(ref char v);
        void Add(ref int v);
        void Add(ref uint v);
        void Add(ref float v);
        void Add(ref double v);
        void Add(ref string v);
        void Add(ref bool v);
        void Add(ref short v);
        void Add(ref ushort v);
        void Add(ref byte v);
        void Add(ref sbyte v);
        void Add(ref long v);
        void Add(ref ulong v);

        void Add(ref List<System.UInt32> v);
        void Add(ref List<System.Int32> v);
        void Add(ref List<System.Single> v);
        void Add(ref List<System.Double> v);
        void Add(ref System.Guid v);
        void Add(ref System.DateTime v);
        void Add(ref TimeSpan v);
        void Add(ref List<string> v);
        void Add(ref List<bool> v);
        void Add(ref List<short> v);
        void Add(ref List<ushort> v);
        void Add(ref List<byte> v);
        void Add(ref List<sbyte> v);
        void Add(ref List<long> v);
        void Add(ref List<ulong> v);
        void Add(ref List<System.DateTime> v);
        void Add(ref List<System.TimeSpan> v);

        /// <summary>
        /// The new() constraint lets an implementation construct a fresh T before filling it.
        /// </summary>
        void Add<T>(ref T v) where T : IDataStruct, new();
        void Add<T>(ref List<T> v) where T : IDataStruct, new();

        void AddRObj<T>(ref T v) where T : Network.Core.RClasses.REntityBase;

        void AddListOfRObjs<T>(ref List<T> v) where T : Network.Core.RClasses.REntityBase;

        bool isReader();
    }
}
