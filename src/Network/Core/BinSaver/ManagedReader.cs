/*
 * Reads primitive values in sequence from a byte array through one shared cursor. Single-byte
 * types are read directly. Multi-byte types go to the static readers on
 * EndianIndependentSerializer, which take the array, the cursor by ref and a scratch unions value,
 * and move the cursor past what they consumed. No bounds checks are made, so reading past the end
 * throws IndexOutOfRangeException from the array access.
 */
using System;
using Network.Core.BinSaver.TypeReaders;

namespace Network.Core.BinSaver
{
	public sealed class ManagedReader
	{
		private byte[] _buffer;
		private int    _bufferPos;
		/// <summary>
		/// Scratch value passed by ref to each multi-byte reader, which fills its byte fields and
		/// reads the typed value back.
		/// </summary>
		private ManagedUnions _unions;

		/// <summary>
		/// startIndex lets the caller skip leading bytes, such as the destStartIndex of 2 that
		/// Reader.unpackData reports for marked but uncompressed data.
		/// </summary>
		public ManagedReader( byte[] buffer, int startIndex )
		{
			_buffer    = buffer;
			_bufferPos = startIndex;
		}

		public void Reset( byte[] buffer )
		{
			_buffer    = buffer;
			_bufferPos = 0;
		}

		public bool IsEndOfBuffer
		{
			// Also true for a null buffer, so a reader with no data counts as finished.
			get { return ( _buffer == null ) || ( _buffer.Length <= _bufferPos ); }
		}

		public int bufferSize
		{
			get { return ( _buffer != null ) ? _buffer.Length : 0; }
		}

		public int bufferPos
		{
			get { return ( _buffer != null ) ? _bufferPos : 0; }
		}

        public bool ReadBoolean()
        {
            // Any nonzero byte reads as true.
            return ( _buffer[ _bufferPos++ ] != 0x00 );
        }

        public byte ReadByte()
		{
			return _buffer[ _bufferPos++ ];
 		}

        public char ReadChar()
        {
            return EndianIndependentSerializer.charReader.read( _buffer, ref _bufferPos, ref _unions );
        }

        public double ReadDouble()
        {
            return EndianIndependentSerializer.doubleReader.read( _buffer, ref _bufferPos, ref _unions );
        }

        public Int16 ReadInt16()
        {
            return EndianIndependentSerializer.shortReader.read( _buffer, ref _bufferPos, ref _unions );
        }

        public Int32 ReadInt32()
        {
            return EndianIndependentSerializer.intReader.read( _buffer, ref _bufferPos, ref _unions );
        }

        public Int64 ReadInt64()
        {
            return EndianIndependentSerializer.longReader.read( _buffer, ref _bufferPos, ref _unions );
        }

        public SByte ReadSByte()
        {
            return (SByte) _buffer[ _bufferPos++ ];
        }

        public float ReadSingle()
        {
            return EndianIndependentSerializer.floatReader.read( _buffer, ref _bufferPos, ref _unions );
        }
        
        public UInt16 ReadUInt16()
        {
            // The cast keeps the 16 bits, so in the default unchecked context a stored -1 comes
            // back as 65535.
            return (UInt16) EndianIndependentSerializer.shortReader.read( _buffer, ref _bufferPos, ref _unions );
        }

        public UInt32 ReadUInt32()
        {
            return (UInt32) EndianIndependentSerializer.intReader.read( _buffer, ref _bufferPos, ref _unions );
        }

        public UInt64 ReadUInt64()
        {
            return (UInt64) EndianIndependentSerializer.longReader.read( _buffer, ref _bufferPos, ref _unions );
        }
	}
}
