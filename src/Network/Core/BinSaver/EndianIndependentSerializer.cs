using Network.Core.BinSaver.TypeReaders;
using Network.Core.BinSaver.TypeWriters;

namespace Network.Core.BinSaver
{
	/// <summary>
	/// Picks the byte-order readers and writers once for this machine so that the wire is always
	/// little-endian: ManagedUnions lays bytes out in machine order, so a little-endian host copies
	/// union bytes in order (_0123) and a big-endian host reverses them (_3210).
	/// </summary>
	internal static class EndianIndependentSerializer
	{
		private static bool _inited;

		public static ICharReader   charReader;
		public static IShortReader  shortReader;
		public static IIntReader    intReader;
		public static ILongReader   longReader;
		public static IFloatReader  floatReader;
		public static IDoubleReader doubleReader;

		public static ICharWriter   charWriter;
		public static IShortWriter  shortWriter;
		public static IIntWriter    intWriter;
		public static ILongWriter   longWriter;
		public static IFloatWriter  floatWriter;
		public static IDoubleWriter doubleWriter;

		public static void init()
		{
			if( _inited )
			{
				return;
			}

			if( System.BitConverter.IsLittleEndian )
			{
				charReader   = new CharReader_01();
				shortReader  = new ShortReader_01();
				intReader    = new IntReader_0123();
				longReader   = new LongReader_01234567();
				floatReader  = new FloatReader_0123();
				doubleReader = new DoubleReader_01234567();

				charWriter   = new CharWriter_01();
				shortWriter  = new ShortWriter_01();
				intWriter    = new IntWriter_0123();
				longWriter   = new LongWriter_01234567();
				floatWriter  = new FloatWriter_0123();
				doubleWriter = new DoubleWriter_01234567();
			}
			else
			{
				charReader   = new CharReader_10();
				shortReader  = new ShortReader_10();
				intReader    = new IntReader_3210();
				longReader   = new LongReader_76543210();
				floatReader  = new FloatReader_3210();
				doubleReader = new DoubleReader_76543210();

				charWriter   = new CharWriter_10();
				shortWriter  = new ShortWriter_10();
				intWriter    = new IntWriter_3210();
				longWriter   = new LongWriter_76543210();
				floatWriter  = new FloatWriter_3210();
				doubleWriter = new DoubleWriter_76543210();
			}
			_inited = true;
		}

		/// <summary>
		/// Names the chosen readers and writers, for error reports.
		/// </summary>
		public static string debugLog()
		{
			init();
			return string.Format( "LittleEndian={0} readers: {1} {2} {3} {4} {5} {6}; writers: {7} {8} {9} {10} {11} {12}",
				System.BitConverter.IsLittleEndian,
				charReader.GetType().Name, shortReader.GetType().Name, intReader.GetType().Name,
				longReader.GetType().Name, floatReader.GetType().Name, doubleReader.GetType().Name,
				charWriter.GetType().Name, shortWriter.GetType().Name, intWriter.GetType().Name,
				longWriter.GetType().Name, floatWriter.GetType().Name, doubleWriter.GetType().Name );
		}
	}
}
