// Stand-in for the Photon client library's transport (ExitGames.Client.Photon): the framing shared by PhotonPeer
// and PhotonListener. A frame is an int32 length followed by its body; parameter values keep their CLR types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    internal sealed class Frame
    {
        public const byte CONNECT = 1;      // client: application name; server: the answer that completes the connect
        public const byte OPERATION = 2;
        public const byte RESPONSE = 3;
        public const byte EVENT = 4;
        public const byte PING = 5;
        public const byte PONG = 6;

        public byte Kind;
        public byte Code;
        public short ReturnCode;
        public Dictionary<byte, object> Parameters;
        public string Text;
        public int Time;
    }

    /// <summary>
    /// One TCP connection: sends frames from any thread and reads them on its own thread. onClosed
    /// runs once, with true when the other side closed the connection.
    /// </summary>
    internal sealed class FrameConnection
    {
        private const int MAX_FRAME_SIZE = 64 * 1024 * 1024;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private readonly Action<Frame> _onFrame;
        private readonly Action<bool> _onClosed;
        private volatile bool _closedLocally;

        public FrameConnection(TcpClient client, Action<Frame> onFrame, Action<bool> onClosed)
        {
            _client = client;
            _client.NoDelay = true;
            _stream = client.GetStream();
            _onFrame = onFrame;
            _onClosed = onClosed;
        }

        public void Start()
        {
            Thread reader = new Thread(_readLoop);
            reader.IsBackground = true;
            reader.Name = "Photon frame reader";
            reader.Start();
        }

        public bool Send(Frame frame)
        {
            byte[] body = _encode(frame);
            lock (_sendLock)
            {
                try
                {
                    byte[] length = BitConverter.GetBytes(body.Length);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(length);
                    }
                    _stream.Write(length, 0, 4);
                    _stream.Write(body, 0, body.Length);
                    return true;
                }
                catch (Exception)
                {
                    Close();
                    return false;
                }
            }
        }

        public void Close()
        {
            _closedLocally = true;
            _client.Close();
        }

        private void _readLoop()
        {
            bool byRemote;
            try
            {
                byte[] header = new byte[4];
                while (true)
                {
                    if (!_readFully(header))
                    {
                        break;
                    }
                    int size = header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24);
                    if (size <= 0 || size > MAX_FRAME_SIZE)
                    {
                        break;
                    }
                    byte[] body = new byte[size];
                    if (!_readFully(body))
                    {
                        break;
                    }
                    _onFrame(_decode(body));
                }
                byRemote = !_closedLocally;
            }
            catch (Exception)
            {
                byRemote = !_closedLocally;
            }
            _client.Close();
            _onClosed(byRemote);
        }

        private bool _readFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = _stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        #region encoding
        private const byte T_NULL = 0, T_BYTE = 1, T_BOOL = 2, T_SHORT = 3, T_INT = 4, T_LONG = 5, T_FLOAT = 6, T_DOUBLE = 7,
            T_STRING = 8, T_BYTES = 9, T_BOOLS = 10, T_SHORTS = 11, T_INTS = 12, T_LONGS = 13, T_FLOATS = 14, T_DOUBLES = 15,
            T_STRINGS = 16, T_DICTIONARY = 17;

        private static byte[] _encode(Frame frame)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(frame.Kind);
            switch (frame.Kind)
            {
                case Frame.CONNECT:
                    _writeValue(w, frame.Text);
                    break;
                case Frame.OPERATION:
                case Frame.EVENT:
                    w.Write(frame.Code);
                    _writeValue(w, frame.Parameters);
                    break;
                case Frame.RESPONSE:
                    w.Write(frame.Code);
                    w.Write(frame.ReturnCode);
                    _writeValue(w, frame.Parameters);
                    break;
                case Frame.PING:
                case Frame.PONG:
                    w.Write(frame.Time);
                    break;
            }
            w.Flush();
            return ms.ToArray();
        }

        private static Frame _decode(byte[] body)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(body));
            Frame frame = new Frame();
            frame.Kind = r.ReadByte();
            switch (frame.Kind)
            {
                case Frame.CONNECT:
                    frame.Text = (string)_readValue(r);
                    break;
                case Frame.OPERATION:
                case Frame.EVENT:
                    frame.Code = r.ReadByte();
                    frame.Parameters = (Dictionary<byte, object>)_readValue(r);
                    break;
                case Frame.RESPONSE:
                    frame.Code = r.ReadByte();
                    frame.ReturnCode = r.ReadInt16();
                    frame.Parameters = (Dictionary<byte, object>)_readValue(r);
                    break;
                case Frame.PING:
                case Frame.PONG:
                    frame.Time = r.ReadInt32();
                    break;
                default:
                    throw new InvalidDataException("Unknown frame kind " + frame.Kind);
            }
            return frame;
        }

        private static void _writeValue(BinaryWriter w, object value)
        {
            // Values go out little-endian, with BinaryWriter's length-prefixed strings and this
            // file's own type codes, a layout unlike Photon's own protocol, so these frames cannot
            // reach a real Photon server.
            if (value == null) { w.Write(T_NULL); }
            else if (value is byte) { w.Write(T_BYTE); w.Write((byte)value); }
            else if (value is bool) { w.Write(T_BOOL); w.Write((bool)value); }
            else if (value is short) { w.Write(T_SHORT); w.Write((short)value); }
            else if (value is int) { w.Write(T_INT); w.Write((int)value); }
            else if (value is long) { w.Write(T_LONG); w.Write((long)value); }
            else if (value is float) { w.Write(T_FLOAT); w.Write((float)value); }
            else if (value is double) { w.Write(T_DOUBLE); w.Write((double)value); }
            else if (value is string) { w.Write(T_STRING); w.Write((string)value); }
            else if (value is byte[])
            {
                byte[] a = (byte[])value;
                w.Write(T_BYTES); w.Write(a.Length); w.Write(a);
            }
            else if (value is bool[])
            {
                bool[] a = (bool[])value;
                w.Write(T_BOOLS); w.Write(a.Length);
                foreach (bool v in a) { w.Write(v); }
            }
            else if (value is short[])
            {
                short[] a = (short[])value;
                w.Write(T_SHORTS); w.Write(a.Length);
                foreach (short v in a) { w.Write(v); }
            }
            else if (value is int[])
            {
                int[] a = (int[])value;
                w.Write(T_INTS); w.Write(a.Length);
                foreach (int v in a) { w.Write(v); }
            }
            else if (value is long[])
            {
                long[] a = (long[])value;
                w.Write(T_LONGS); w.Write(a.Length);
                foreach (long v in a) { w.Write(v); }
            }
            else if (value is float[])
            {
                float[] a = (float[])value;
                w.Write(T_FLOATS); w.Write(a.Length);
                foreach (float v in a) { w.Write(v); }
            }
            else if (value is double[])
            {
                double[] a = (double[])value;
                w.Write(T_DOUBLES); w.Write(a.Length);
                foreach (double v in a) { w.Write(v); }
            }
            else if (value is string[])
            {
                string[] a = (string[])value;
                w.Write(T_STRINGS); w.Write(a.Length);
                foreach (string v in a) { _writeValue(w, v); }
            }
            else if (value is Dictionary<byte, object>)
            {
                Dictionary<byte, object> d = (Dictionary<byte, object>)value;
                w.Write(T_DICTIONARY); w.Write(d.Count);
                foreach (KeyValuePair<byte, object> kv in d)
                {
                    w.Write(kv.Key);
                    _writeValue(w, kv.Value);
                }
            }
            else
            {
                // Any other type throws here, such as a Hashtable, an object[], a dictionary with
                // other key or value types, or a registered custom type, all of which Photon's own
                // serializer sends.
                throw new ArgumentException("Photon stand-in can't send a value of type " + value.GetType().FullName);
            }
        }

        private static object _readValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            int i, n;
            switch (type)
            {
                case T_NULL: return null;
                case T_BYTE: return r.ReadByte();
                case T_BOOL: return r.ReadBoolean();
                case T_SHORT: return r.ReadInt16();
                case T_INT: return r.ReadInt32();
                case T_LONG: return r.ReadInt64();
                case T_FLOAT: return r.ReadSingle();
                case T_DOUBLE: return r.ReadDouble();
                case T_STRING: return r.ReadString();
                case T_BYTES:
                    n = r.ReadInt32();
                    return r.ReadBytes(n);
                case T_BOOLS:
                {
                    bool[] a = new bool[r.ReadInt32()];
                    for (i = 0; i < a.Length; i++) { a[i] = r.ReadBoolean(); }
                    return a;
                }
                case T_SHORTS:
                {
                    short[] a = new short[r.ReadInt32()];
                    for (i = 0; i < a.Length; i++) { a[i] = r.ReadInt16(); }
                    return a;
                }
                case T_INTS:
                {
                    int[] a = new int[r.ReadInt32()];
                    for (i = 0; i < a.Length; i++) { a[i] = r.ReadInt32(); }
                    return a;
                }
                case T_LONGS:
                {
                    long[] a = new long[r.ReadInt32()];
                    for (i = 0; i < a.Length; i++) { a[i] = r.ReadInt64(); }
                    return a;
                }
                case T_FLOATS:
                {
                    float[] a = new float[r.ReadInt32()];
                    for (i = 0; i < a.Length; i++) { a[i] = r.ReadSingle(); }
                    return a;
                }
                case T_DOUBLES:
                {
                    double[] a = new double[r.ReadInt32()];
                    for (i = 0; i < a.Length; i++) { a[i] = r.ReadDouble(); }
                    return a;
                }
                case T_STRINGS:
                {
                    string[] a = new string[r.ReadInt32()];
                    for (i = 0; i < a.Length; i++) { a[i] = (string)_readValue(r); }
                    return a;
                }
                case T_DICTIONARY:
                {
                    n = r.ReadInt32();
                    Dictionary<byte, object> d = new Dictionary<byte, object>(n);
                    for (i = 0; i < n; i++)
                    {
                        byte key = r.ReadByte();
                        d[key] = _readValue(r);
                    }
                    return d;
                }
                default:
                    throw new InvalidDataException("Unknown value type " + type);
            }
        }
        #endregion
    }
}
