/*
 * Binary-serialized result of a gift operation. The wire order comes from serialize, not from the
 * field declarations: dateTime is sent last, after the giftAllPlayers list, so both sides must
 * keep that order.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class GiftOperationResult : IDataStruct
    {
        public GiftOperationResult() { }
        public int operationResult;
        public int giftToPlayer;
        public uint dateTime;
        public uint itemId;
        public uint maxGiftsCount; 
        public List<int> giftAllPlayers;

        public void serialize(ISaver saver)
        {
            saver.Add(ref operationResult);
            saver.Add(ref giftToPlayer);
            saver.Add(ref itemId);
            saver.Add(ref maxGiftsCount);
            saver.Add(ref giftAllPlayers);
            saver.Add(ref dateTime);
        }
    }
}
