/*
 * Wraps one uint for serialization through ISaver; the parameterless constructor sets it to zero,
 * and the other stores the given value.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class UInt32DataStruct : IDataStruct
    {
        public uint data;

        public UInt32DataStruct()
        {
			data = 0;
        }

        public UInt32DataStruct(uint data)
        {
            this.data = data;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref data);
        }
    }
}
