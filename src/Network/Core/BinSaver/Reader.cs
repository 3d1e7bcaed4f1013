/*
 * Reads values back from a serialized byte stream through the ISaver overloads. Each Add
 * overwrites its ref argument with the next value, so a data struct's serialize method called with
 * this reader refills its fields in the order they were written. Strings and lists carry an Int16
 * length prefix, where -1 (any negative count for lists) means null and 0 means empty. Nested data
 * structs carry a one-byte presence flag, and R-objects are rebuilt from four Int32 ids through
 * the network.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Network.Core.BinSaver.TypeReaders;
using Ionic.Zlib;
using Common.Logger;
using Network.Core.RClasses;
using System;

namespace Network.Core.BinSaver
{
	public sealed class Reader : ISaver
	{
		private static readonly Logger _logger = Logger.get( typeof(Reader) );

		private ManagedReader	_reader;
		private readonly NetworkBase _network;

		public Reader( NetworkBase network, byte[] inputData, int startIndex )
		{
			// Initializes the static serializer on each construction, before any read goes through
			// it.
			EndianIndependentSerializer.init();
			_network	   = network;
			_reader      = new ManagedReader( inputData, startIndex );
		}

		public bool isEndOfBuffer
		{
			get { return _reader.IsEndOfBuffer; }
		}

		public int bufferSize
		{
			get { return _reader.bufferSize; }
		}

		public int bufferPos
		{
			get { return _reader.bufferPos; }
		}

		/// <summary>
		/// Decides where the payload starts. A leading 0x9D 0x9D pair marks a zlib stream, which is
		/// inflated into a new array. A 0x9D followed by any other byte marks a two-byte header
		/// that is skipped. Anything else is used as is from index 0. For example, [0x9D, 0x01,
		/// 0x05] gives dest = source and destStartIndex = 2.
		/// </summary>
		public static void unpackData( byte[] source, out byte[] dest, out int destStartIndex )
		{
			if ( source.Length == 0 )
			{
				dest = source;
				destStartIndex = 0;
				return;
			}

			if ( source[ 0 ] == (byte)0x9D )
			{
				byte secondByte = source[ 1 ];
			
				if ( secondByte == (byte)0x9D )
				{
					// Initial capacity only; the stream grows to the inflated size.
					MemoryStream ms = new MemoryStream( 32 * 1024 );
					ZlibStream z = new ZlibStream( ms, CompressionMode.Decompress, true );
					// Writing the compressed bytes after the two marker bytes into the
					// decompressing stream emits the inflated bytes into ms.
					z.Write( source, 2, source.Length - 2 );
					z.Flush();
					
					dest = ms.ToArray();
					destStartIndex = 0;
					return;
				}

				dest = source;
				destStartIndex = 2;
				return;
			}
			
			dest = source;
			destStartIndex = 0;
		}

		public void Add(ref int      v ) {	v = _reader.ReadInt32();		}
		public void Add(ref uint     v ) {	v = _reader.ReadUInt32();		}
		public void Add(ref float    v ) {	v = _reader.ReadSingle();		}
		public void Add(ref double   v ) {	v = _reader.ReadDouble();		}
		public void Add(ref string   v ) {	v = _ReadString();				}

		#region private:_ReadString
		/// <summary>
		/// The length counts chars, and each char is read as two bytes, so a length of 3 consumes
		/// the next 6 bytes. Negative lengths other than -1 reach the StringBuilder constructor,
		/// which throws ArgumentOutOfRangeException.
		/// </summary>
		private string _ReadString()
		{
			Int16 len = _reader.ReadInt16();

			if( len == (Int16) (-1) )
			{
				return null;
			}
			else if( len == (Int16) 0 )
			{
				return string.Empty;
			}
			else
			{
				StringBuilder v = new StringBuilder((int)len);
				for (int i = 0; i < len; i++)
				{
					v.Append(_reader.ReadChar());
				}
				return v.ToString();
			}
		}
		#endregion

		public void Add(ref bool   v ) {	v = _reader.ReadBoolean();	}
		public void Add(ref short  v ) {	v = _reader.ReadInt16();				}
		public void Add(ref ushort v ) {	v = _reader.ReadUInt16();				}
		public void Add(ref byte   v ) {	v = _reader.ReadByte();					}
		public void Add(ref sbyte  v ) {	v = _reader.ReadSByte();				}
		public void Add(ref long   v ) {	v = _reader.ReadInt64();				}
		public void Add(ref ulong  v ) {	v = _reader.ReadUInt64();				}
		public void Add(ref char   v ) {	v = _reader.ReadChar();					}
		/// <summary>
		/// The Guid is stored in its string form; a null string makes the Guid constructor throw.
		/// </summary>
		public void Add(ref Guid     v ) {	v = new Guid(_ReadString());		}
		/// <summary>
		/// Stored as an Int64 tick count.
		/// </summary>
		public void Add(ref DateTime v ) {	v = new DateTime(_reader.ReadInt64());	}
		public void Add(ref TimeSpan v ) {	v = new TimeSpan(_reader.ReadInt64());	}

		public void Add(ref List<int   > v ) { _AddList(ref v, r => r.ReadInt32()		); }
		public void Add(ref List<uint  > v ) { _AddList(ref v, r => r.ReadUInt32()	); }
		public void Add(ref List<float > v ) { _AddList(ref v, r => r.ReadSingle()	); }
		public void Add(ref List<double> v ) { _AddList(ref v, r => r.ReadDouble()	); }
		public void Add(ref List<string> v ) { _AddList(ref v, r => _ReadString()); }

		public void Add(ref List<bool  > v ) { _AddList(ref v, r => r.ReadBoolean());	}
		public void Add(ref List<short > v ) { _AddList(ref v, r => r.ReadInt16());		}
		public void Add(ref List<ushort> v ) { _AddList(ref v, r => r.ReadUInt16());	}
		public void Add(ref List<byte  > v ) { _AddList(ref v, r => r.ReadByte());		}
		public void Add(ref List<sbyte > v ) { _AddList(ref v, r => r.ReadSByte());		}
		public void Add(ref List<long  > v ) { _AddList(ref v, r => r.ReadInt64());		}
		public void Add(ref List<ulong > v ) { _AddList(ref v, r => r.ReadUInt64());	}
        public void Add(ref List<DateTime> v) { _AddList(ref v, r => new DateTime(r.ReadInt64())); }
        public void Add(ref List<TimeSpan> v) { _AddList(ref v, r => new TimeSpan(r.ReadInt64())); }

		/// <summary>
		/// Each element goes through Add&lt;T&gt;(ref T) and carries its own presence flag, so an
		/// element may come back as default(T).
		/// </summary>
		public void Add<T>(ref List<T> strList) where T : IDataStruct, new()
		{
			Int16 len = _reader.ReadInt16();

			if( len < 0 )
			{
				strList = null;
				return;
			}
			else if( len == 0 )
			{
				_setEmptyList( ref strList );
				return;
			}

			// A positive count always replaces the caller's list with a new one, while a zero
			// count clears the existing list in place.
			strList = new List<T>(len);

			for( int i = 0; i < len; ++i )
			{
				T l = default(T);
				this.Add( ref l );
				strList.Add( l );
			}
		}

        public void Add<T>(ref T v) where T : IDataStruct, new()
        {
            Byte isNull = _reader.ReadByte();

            if (isNull == 0)
            {
				v = default(T);
                return;
            }

			// default(T) is null only for reference types, which need a new instance; a struct T
			// starts from its zero value. Any object the caller passed in is not reused.
			v = (default(T) == null) ? new T() : default(T);

            v.serialize(this);
        }

		/// <summary>
		/// Clearing in place keeps other references to the same list in step; a new list is made
		/// only when v was null.
		/// </summary>
		private void _setEmptyList<T>( ref List<T> v )
		{
			if (v != null)
			{
				v.Clear();
			}
			else
			{
				v = new List<T>();
			}
		}

        public void AddRObj<T>(ref T v) where T : REntityBase
        {
            v = _ReadRObj<T>();
        }
        #region private:_ReadRObj
        /// <summary>
        /// Shared by the primitive list overloads: getter is called once per element, in stream
        /// order, with the inner reader.
        /// </summary>
        private void _AddList<T>(ref List<T> strList, Func<ManagedReader, T> getter)
		{
			Int16 len = _reader.ReadInt16();

			if(len < 0)
			{
				strList = null;
				return;
			}
			else if(len == 0)
			{
				_setEmptyList( ref strList );
				return;
			}

			strList = new List<T>((int)len);

			for(int i = 0; i < len; ++i)
			{
				strList.Add( getter(_reader) );
			}
		}

        private T _ReadRObj<T>() where T : REntityBase
        {
            Int16 version = 0;
            Add(ref version);
            // -1 marks a null reference; any other version value is not used further.
            if (version == -1) return null;

            if (_network == null)
            {
                _logger.FatalA("Can't read R-obj - network is null");
                return null;
            }

            Int32[] ids = new Int32[ 4 ];

            Add( ref ids[ 0 ] );
            Add( ref ids[ 1 ] );
            Add( ref ids[ 2 ] );
            Add( ref ids[ 3 ] );

            // The result is cast with as, so an entity of another type yields null.
            return _network.createREntity(ids) as T;
        }
        #endregion

        public void AddListOfRObjs<T>(ref List<T> v) where T : REntityBase
        {
            Int16 len = _reader.ReadInt16();

            if (len < 0)
            {
                v = null;
            }
            else if (len == 0)
            {
                _setEmptyList(ref v);
            }
            else
            {
				v = new List<T>((Int32)len);

                for (int i = 0; i < len; ++i)
                {
                    v.Add( _ReadRObj<T>() );
                }
            }
        }

		public bool isReader()		{	return true;	}
	}
}
