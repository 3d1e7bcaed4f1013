/*
 * Wraps a single byte for serialization through ISaver; the parameterless constructor starts it at
 * zero.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class ByteDataStruct : IDataStruct
	{
		public byte data;

		public ByteDataStruct()
		{
			data = 0;
		}

		public ByteDataStruct(byte data)
		{
			this.data = data;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref data);
		}
	}
}
