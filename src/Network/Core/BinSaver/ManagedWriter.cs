/*
 * Serializes primitive values into a fixed-size byte array and mirrors ManagedReader. Single bytes
 * are stored directly, and multi-byte values go through the static writers on
 * EndianIndependentSerializer with the cursor passed by ref. The array never grows, so writing
 * past its capacity throws IndexOutOfRangeException. The written prefix can be copied out,
 * appended to another writer or zlib-compressed.
 */
using System;
using Network.Core.BinSaver.TypeWriters;
using Ionic.Zlib;

namespace Network.Core.BinSaver
{
	public sealed class ManagedWriter
	{
		/// <summary>
		/// 262144 bytes (256 KiB), all allocated up front.
		/// </summary>
		private const int		DEFAULT_BUFFER_SIZE = 262144;
		private byte[]			_buffer;
		private int				_bufferPos;
		private ManagedUnions		_unions;

		public  ManagedWriter()
		{
			_buffer = new byte[ DEFAULT_BUFFER_SIZE ];
			Clear();
		}

		public  ManagedWriter( int setBufferSize )
		{
			_buffer = new byte[ setBufferSize ];
			Clear();
		}

		public int size
		{
			get { return _bufferPos; }
		}

		public void Clear()
		{
			// Only rewinds the cursor; old bytes stay in the array, but size and every copy method
			// use just the first _bufferPos bytes.
			_bufferPos = 0;
		}

        public void AddBoolean( bool v )
        {
            AddByte( ( v ) ? (byte) 0x01 : (byte) 0x00 );
        }

        public void AddByte( byte v )
        {
            _buffer[ _bufferPos++ ] = v;
        }

        public void AddChar( char v )
        {
            EndianIndependentSerializer.charWriter.write( v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddDouble( double v )
        {
            EndianIndependentSerializer.doubleWriter.write( v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddInt16( Int16 v )
        {
            EndianIndependentSerializer.shortWriter.write( v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddInt32( Int32 v )
        {
            EndianIndependentSerializer.intWriter.write( v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddInt64( Int64 v )
        {
            EndianIndependentSerializer.longWriter.write( v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddSByte( SByte v )
        {
            _buffer[ _bufferPos++ ] = (byte) v;
        }

        public void AddSingle( float v )
        {
            EndianIndependentSerializer.floatWriter.write( v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddUInt16( UInt16 v )
        {
            // The cast keeps the bits, so 65535 is written as the Int16 -1, which
            // ManagedReader.ReadUInt16 turns back into 65535.
            EndianIndependentSerializer.shortWriter.write( (Int16) v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddUInt32( UInt32 v )
        {
            EndianIndependentSerializer.intWriter.write( (Int32) v, _buffer, ref _bufferPos, ref _unions );
        }

        public void AddUInt64( UInt64 v )
        {
            EndianIndependentSerializer.longWriter.write( (Int64) v, _buffer, ref _bufferPos, ref _unions );
        }

		/// <summary>
		/// Copies only the bytes the other writer has written, placing them at this writer's
		/// cursor; the combined length must fit this buffer.
		/// </summary>
		public void Append( ManagedWriter otherWriter )
		{
			for (int i = 0; i < otherWriter._bufferPos; ++i)
			{
				_buffer[_bufferPos++] = otherWriter._buffer[i];
			}
		}

		/// <summary>
		/// Gives the first written byte, or returns false and leaves v untouched when nothing has
		/// been written.
		/// </summary>
		public bool GetFrontByte( ref byte v )
		{
			if( _bufferPos > 0 )
			{
				v = _buffer[ 0 ];
				return true;
			}
	
			return false;
		}

		public byte[] GetByteData()
		{
			byte[] temp = new Byte[ _bufferPos ];
			Array.Copy( _buffer, temp, _bufferPos );
			return temp;
		}

		public void GetByteData( Byte[] data, int startIndex )
		{
			// data must have room for size bytes starting at startIndex.
			Array.Copy( _buffer, 0, data, startIndex, _bufferPos );
		}

		public byte[] PackByteData()
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream( this.size );
			// The final true keeps ms open after Close, which finishes the compressed stream, so
			// ToArray can still read it. The result carries no 0x9D marker bytes in front.
			ZlibStream z = new ZlibStream( ms, CompressionMode.Compress, CompressionLevel.BestCompression, true );
			z.Write( _buffer, 0, _bufferPos );
			z.Flush();
			z.Close();

			return ms.ToArray();
		}
	}
}
