/*
 * Binary-serialized record of who sent a gift (giftFrom) and which item it was (itemId), in that
 * wire order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class GiftFromPlayer : IDataStruct
    {
        public ulong giftFrom;
        public uint itemId;

        public void serialize(ISaver saver)
        {
            saver.Add(ref giftFrom);
            saver.Add(ref itemId);
        }
    }
}
