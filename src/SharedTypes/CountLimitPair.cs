/*
 * Binary-serialized record of a node id with a count and a limit. The wire order is nodeId, count,
 * limit, and both sides must keep it.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class CountLimitPair : IDataStruct
    {
        public uint nodeId;
        public uint count;
        public uint limit;

        public void serialize(ISaver saver)
        {
            saver.Add(ref nodeId);
            saver.Add(ref count);
            saver.Add(ref limit);
        }
    }
}
