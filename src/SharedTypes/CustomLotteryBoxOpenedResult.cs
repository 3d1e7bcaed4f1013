/*
 * Result of opening a custom lottery box: the box id and the items granted with their counts,
 * built with addItem and written by serialize.
 */
namespace SharedTypes
{
    using Network.Core.BinSaver;

    using System.Collections.Generic;

    public class CustomLotteryBoxOpenedResult : IDataStruct
    {
        public uint boxUid = uint.MaxValue;
        /// <summary>
        /// Starts as an empty list sized for three entries, so addItem can be called without a null
        /// check.
        /// </summary>
        public List<Item> items = new List<Item>(3);

        public CustomLotteryBoxOpenedResult()
        {
        }

        public CustomLotteryBoxOpenedResult(uint id)
        {
            boxUid = id;
        }

        /// <summary>
        /// Appends one entry per call; adding the same itemId twice gives two entries.
        /// </summary>
        public void addItem(uint itemId, int count)
        {
            Item item = new Item();
            item.itemId = itemId;
            item.count = count;
            items.Add(item);
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref boxUid);
            saver.Add(ref items);
        }

        public class Item : IDataStruct
        {
            public uint itemId = uint.MaxValue;
            public int count;

            public Item()
            {
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref itemId);
                saver.Add(ref count);
            }
        }
    }
}
