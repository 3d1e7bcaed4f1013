/*
 * Binary-serialized record of a received gift: sender, item and time.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class PlayerGiftInfo : IDataStruct
    {
        public ulong fromPlayer;
        public uint itemId;
        public uint time;

        /// <summary>
        /// Compares all three fields by value. It does not override Equals, so List.Remove,
        /// Contains and dictionary keys still use reference equality.
        /// </summary>
        public bool isEqual(PlayerGiftInfo other)
        {
            return fromPlayer == other.fromPlayer && itemId == other.itemId && time == other.time;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref fromPlayer);
            saver.Add(ref itemId);
            saver.Add(ref time);
        }
    }
}
