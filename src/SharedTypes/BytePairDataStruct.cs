/*
 * Wraps two bytes for serialization through ISaver, writing data1 before data2; the parameterless
 * constructor zeroes both.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class BytePairDataStruct : IDataStruct
	{
		public byte data1;
		public byte data2;

		public BytePairDataStruct()
		{
			data1 = data2 = 0;
		}

		public BytePairDataStruct(byte data1, byte data2)
		{
			this.data1 = data1;
			this.data2 = data2;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref data1);
			saver.Add(ref data2);
		}
	}
}
