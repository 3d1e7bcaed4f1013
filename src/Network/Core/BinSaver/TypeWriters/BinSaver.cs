/*
 * Serializes values into a binary buffer through a Writer, which callers get from the Writers
 * singleton, one per managed thread. The endian-specific long and short writers store a value in
 * the ManagedUnions argument and emit its byte fields in ascending order (marked little) or
 * descending order (marked big). Writer forwards primitives to ManagedWriter. Strings and lists
 * are prefixed with an Int16 count, where -1 marks null, and each nested IDataStruct gets a 0/1
 * presence byte before its own serialize call. packAndGetByteData may compress the finished buffer
 * and adds a two-byte header whenever the output could be confused with packed data.
 */
using System;
using System.Collections.Generic;

/**
 * binary serialization
 * http://rsdn.ru/forum/dotnet/3884564.flat.aspx
 * http://www.codeproject.com/KB/macros/Binary_Serialization_Macros.aspx
 * http://www.codeproject.com/KB/dotnet/gutsofbinaryserializat.aspx
 * 
 * Primitives https://docs.microsoft.com/en-us/dotnet/framework/unmanaged-api/hosting/clr-primitive-types
 */
namespace Network.Core.BinSaver.TypeWriters
{	
	/// <summary>
	/// Writes byte0 through byte7 in that order and advances startPos by 8. The buffer needs 8 free
	/// bytes from startPos, otherwise the indexing throws IndexOutOfRangeException.
	/// </summary>
	class LongWriter_01234567 : ILongWriter
	{
		public void write(long value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
		{
			unions.longValue = value;

			// little
			buffer[startPos++] = unions.byte0;
			buffer[startPos++] = unions.byte1;
			buffer[startPos++] = unions.byte2;
			buffer[startPos++] = unions.byte3;
			buffer[startPos++] = unions.byte4;
			buffer[startPos++] = unions.byte5;
			buffer[startPos++] = unions.byte6;
			buffer[startPos++] = unions.byte7;
		}
	}

	/// <summary>
	/// Same fields as the writer above, emitted in reverse, byte7 first. startPos again advances by
	/// 8.
	/// </summary>
	class LongWriter_76543210 : ILongWriter
	{
		public void write(long value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
		{
			unions.longValue = value;

			// big
			buffer[startPos++] = unions.byte7;
			buffer[startPos++] = unions.byte6;
			buffer[startPos++] = unions.byte5;
			buffer[startPos++] = unions.byte4;
			buffer[startPos++] = unions.byte3;
			buffer[startPos++] = unions.byte2;
			buffer[startPos++] = unions.byte1;
			buffer[startPos++] = unions.byte0;
		}
	}

	/// <summary>
	/// Two-byte counterpart: byte0 then byte1, and startPos advances by 2.
	/// </summary>
	class ShortWriter_01 : IShortWriter
	{
		public void write(short value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
		{
			unions.shortValue = value;
			// little
			buffer[startPos++] = unions.byte0;
			buffer[startPos++] = unions.byte1;
		}
	}

	/// <summary>
	/// Two-byte reverse order: byte1 then byte0.
	/// </summary>
	class ShortWriter_10 : IShortWriter
	{
		public void write(short value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
		{
			unions.shortValue = value;
			// big
			buffer[startPos++] = unions.byte1;
			buffer[startPos++] = unions.byte0;
		}
	}
}

namespace Network.Core.BinSaver
{
#region writer

	/// <summary>
	/// save classes to binary packed format, write, read
	/// </summary>
    public sealed class Writer : ISaver 
	{
        public const int MAX_DATA_SIZE = 32768;
        /// <summary>
        /// Buffers smaller than this many bytes skip the compression attempt in packAndGetByteData.
        /// </summary>
        public const int MIN_DATA_SIZE_TO_PACK = 64;
        //maker of packed data that stored at the begin of buffer 
        public const byte DATA_PACKED_MARK = 0x9d;
        //maker of not packed data that stored at the begin of buffer 
        public const byte DATA_NOT_PACKED_MARK = 0;
        private static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(Writer));
        /// <summary>
        /// Allocated by Reset, which the public constructor calls, so it is non-null on every
        /// constructed Writer.
        /// </summary>
        private ManagedWriter _writer = null;

        //must use writer from factory

        private Writer()
        {
            // Any call to this constructor throws. Instances are only built through the
            // constructor that takes a Writers.
            throw new NotImplementedException("Конструктор по умолчанию не разрешен");
        }

        public Writer(Writers dummyParam)
        {
            // The parameter is only checked for null; Writers.getWriter passes itself here.
            if (dummyParam == null)
            {
                throw new ArgumentNullException("Звать этот конструктор может только объект Writers");
            }
            Reset();
        }
        //settings
        public int size
        {
            get { return _writer.size; }
        }

		/// <summary>
		/// Hands out the underlying ManagedWriter itself, so anything written through it lands in
		/// this Writer's buffer.
		/// </summary>
		public ManagedWriter tinyWriter
		{
			get
			{
				return _writer;
			}
		}

        /// <summary>
        ///  reset pointer to the begin of a stream
        /// </summary>
        public void Reset()
        {
            // The first call allocates; later calls clear and reuse the same ManagedWriter.
            if (_writer == null)
            {
                _writer = new ManagedWriter();
            }
            else
            {
                _writer.Clear();
            }
        }

        public byte[] getByteData()
        {
            return _writer.GetByteData();
        }

        /// <summary>
        /// Output forms: compressed data becomes [0x9d, 0x9d, packed...]; raw data whose first byte
        /// is 0x9d becomes [0x9d, 0x00, raw...]; any other raw data is returned unchanged. Example:
        /// a 100-byte buffer that packs to 60 bytes returns 62 bytes. If it packs to 100 or more,
        /// it falls through to the raw paths.
        /// </summary>
        public byte[] packAndGetByteData()
        {
            byte frontByte = 0;
            // When ManagedWriter reports no front byte, the raw data is returned without any
            // header.
            if (!_writer.GetFrontByte(ref frontByte))
            {
                return _writer.GetByteData();
            }

            if (MIN_DATA_SIZE_TO_PACK <= _writer.size)
            {
                byte[] packedData = _writer.PackByteData();
                // Compression is kept only if it makes the data strictly shorter.
                if (packedData.Length < _writer.size)
                {
                    byte[] dataWithMarker = new byte[packedData.Length + 2];
                    dataWithMarker[0] = DATA_PACKED_MARK;
                    dataWithMarker[1] = DATA_PACKED_MARK;
                    Array.Copy(packedData, 0, dataWithMarker, 2, packedData.Length);
                    return dataWithMarker;
                }
            }

            // Raw data can be sent unmarked here because its first byte cannot be mistaken for the
            // packed marker.
            if (frontByte != DATA_PACKED_MARK)
            {
                return _writer.GetByteData();
            }

            // техническая проблема: первый байт у зипованных данных такой же, как у не зипованных. так что вводим доп признак - в первом байте стоит DATA_PACKED_MARK, во втором - код что данные не зипованы 
            byte[] dataWithMarker2 = new byte[_writer.size + 2];
            dataWithMarker2[0] = DATA_PACKED_MARK;
            dataWithMarker2[1] = DATA_NOT_PACKED_MARK;
            // Fills the new array from offset 2, after the marker pair. Example: 10 raw bytes
            // starting with 0x9d come back as 12 bytes.
            _writer.GetByteData(dataWithMarker2, 2);
            return dataWithMarker2;
        }

        //write primitive
        public void Add(ref int v)
        {
            _writer.AddInt32(v);
        }
        public void Add(ref uint v)
        {
            _writer.AddUInt32(v);
        }
        public void Add(ref float v)
        {
            _writer.AddSingle(v);
        }
        public void Add(ref double v)
        {
            _writer.AddDouble(v);
        }
        public void Add(ref short v)
        {
            _writer.AddInt16(v);
        }
        public void Add(ref ushort v)
        {
            _writer.AddUInt16(v);
        }
        public void Add(ref byte v)
        {
            _writer.AddByte(v);
        }
        public void Add(ref sbyte v)
        {
            _writer.AddSByte(v);
        }
        public void Add(ref long v)
        {
            _writer.AddInt64(v);
        }
        public void Add(ref ulong v)
        {
            _writer.AddUInt64(v);
        }
        public void Add(ref char v)
        {
            _writer.AddChar(v);
        }
        public void Add(ref bool v)
        {
            _writer.AddBoolean(v);
        }

        public void Add(ref String v)
        {
            _Add(v);
        }
        /// <summary>
        /// Layout is an Int16 length followed by one AddChar per character; an empty string writes
        /// length 0 and nothing else. A string longer than short.MaxValue is logged and writes
        /// nothing at all, not even a length.
        /// </summary>
        public void _Add(String v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                if (v.Length > short.MaxValue)
                {
                    _logger.ErrorA("Can't serialize data - string is too long ({0} chars)", v.Length);
                    return;
                }

                _writer.AddInt16((short)v.Length);
                for (int i = 0; i < v.Length; i++)
                {
                    _writer.AddChar(v[i]);
                }
            }
        }

        /// <summary>
        /// A Guid is written as the text of its default ToString form, through the same string
        /// layout.
        /// </summary>
        public void Add(ref Guid v)
        {
            _Add(v.ToString());
        }

        /// <summary>
        /// Only Ticks is written, so DateTime.Kind is not part of the stream.
        /// </summary>
        public void Add(ref DateTime v)
        {
            _writer.AddInt64(v.Ticks);
        }

        public void Add(ref TimeSpan v)
        {
            _writer.AddInt64(v.Ticks);
        }

        /// <summary>
        /// Every list overload below shares this layout: an Int16 count (-1 for null, 0 for empty),
        /// then each element in its primitive form.
        /// </summary>
        public void Add(ref List<Int32> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddInt32(v[i]);
                }
            }
        }
        //write array
        public void Add(ref List<UInt32> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddUInt32(v[i]);
                }
            }
        }

        public void Add(ref List<float> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddSingle(v[i]);
                }
            }
        }

        public void Add(ref List<double> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddDouble(v[i]);
                }
            }
        }

        public void Add(ref List<String> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    // Each element carries its own Int16 length, or -1 when that element is null.
                    _Add(v[i]);
                }
            }
        }

        public void Add(ref List<bool> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddBoolean(v[i]);
                }
            }
        }

        public void Add(ref List<short> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddInt16(v[i]);
                }
            }
        }

        public void Add(ref List<ushort> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddUInt16(v[i]);
                }
            }
        }

        public void Add(ref List<byte> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddByte(v[i]);
                }
            }
        }

        public void Add(ref List<sbyte> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddSByte(v[i]);
                }
            }
        }
        public void Add(ref List<Int64> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddInt64(v[i]);
                }
            }
        }

        public void Add(ref List<UInt64> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddUInt64(v[i]);
                }
            }
        }

        public void Add(ref List<DateTime> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddInt64(v[i].Ticks);
                }
            }
        }

        public void Add(ref List<TimeSpan> v)
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _writer.AddInt64(v[i].Ticks);
                }
            }
        }

        /// <summary>
        /// Null elements are allowed: each element writes presence byte 0, or 1 followed by its own
        /// serialized fields.
        /// </summary>
        public void Add<T>(ref List<T> v) where T : IDataStruct, new()
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    if (v[i] == null)
                    {
                        _writer.AddByte(0);
                    }
                    else
                    {
                        _writer.AddByte(1);
                        v[i].serialize(this);
                    }
                }
            }
        }

        //write class
        public void Add<T>(ref T v) where T : IDataStruct, new()
        {
            // Same format as WriteT: presence byte, then the struct's fields.
            WriteT(ref v);
        }

        //writer
        public void WriteT<T>(ref T v) where T : IDataStruct
        {
            if (v == null)
            {
                _writer.AddByte(0);
            }
            else
            {
                _writer.AddByte(1);
                v.serialize(this);
            }
        }

        /// <summary>
        /// Same presence-byte format for a value held only through the IDataStruct interface.
        /// </summary>
        public void WriteI(ref IDataStruct v)
        {
            if (v == null)
            {
                _writer.AddByte(0);
            }
            else
            {
                _writer.AddByte(1);
                v.serialize(this);
            }
        }

        public void AddRObj<T>(ref T v) where T : RClasses.REntityBase
        {
            _WriteRObj(v);
        }

        /// <summary>
        /// A null reference writes Int16 -1. Otherwise it writes Int16 0 followed by four Int32
        /// values in the order REntityInfo.serializeRObj returns them.
        /// </summary>
        private void _WriteRObj<T>(T v) where T : RClasses.REntityBase
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16(0);
                int id;
                int idPart0;
                int idPart1;
                int remoteNodeId;
                RClasses.REntityInfo.serializeRObj(v, out id, out idPart0, out idPart1, out remoteNodeId);
                _writer.AddInt32(id);
                _writer.AddInt32(idPart0);
                _writer.AddInt32(idPart1);
                _writer.AddInt32(remoteNodeId);
            }
        }

        /// <summary>
        /// The count comes first, then each reference with its own -1/0 marker, so null entries
        /// inside the list survive.
        /// </summary>
        public void AddListOfRObjs<T>(ref List<T> v) where T : RClasses.REntityBase
        {
            if (v == null)
            {
                _writer.AddInt16(-1);
            }
            else
            {
                _writer.AddInt16((Int16)v.Count);
                for (int i = 0; i < v.Count; i++)
                {
                    _WriteRObj<T>(v[i]);
                }
            }
        }

        /// <summary>
        /// Tells code that works through ISaver that this instance writes rather than reads.
        /// </summary>
        public bool isReader()
        {
            return false;
        }
    }
#endregion

    /// <summary>
    /// common object
    /// </summary>
    /// 
	public sealed class Writers //common man. only for instatiation, static tasks...: sealed:
	{
        /// <summary>
        /// Keyed by ManagedThreadId. Entries are added but never removed here, so each thread that
        /// ever called getWriter keeps its Writer.
        /// </summary>
        private Dictionary<int, Writer> _dictOfWriters = new Dictionary<int, Writer>(16);
		private static Writers _the;

		public static Writers the
		{
			get
			{
				return _the;
			}
		}

		//--------------------------------------------interface --------------------------------------------
		// must do it - writer has ptr - unsafe way to get data. each thread must have own writer
        static Writers()
		{
			// The static constructor builds the single shared instance that the property returns.
			_the = new Writers();
		}

        private Writers()
        {
            
        }

        public Writer getWriter()
        {
            EndianIndependentSerializer.init();
            int curThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Writer writer = null;
            //get old or create new
            lock (_dictOfWriters)
            {
                if (!_dictOfWriters.TryGetValue(curThreadId, out writer))
                {
                    writer = new Writer(this);
                    _dictOfWriters.Add(curThreadId, writer);
                }
            }
            if (writer != null)
            {
                // The same object comes back on every call from one thread, and this Reset wipes
                // it. Callers must take their bytes out before calling getWriter again on that
                // thread.
                writer.Reset();
            }
            return writer;
        }

	}
}
