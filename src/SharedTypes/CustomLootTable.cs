/*
 * Binary-serializable loot table: an id and a list of weighted items, each with a count range, as
 * produced by DBCustomLootTable.convert.
 */
namespace SharedTypes
{
    using Network.Core.BinSaver;

    using System.Collections.Generic;

    public class CustomLootTable : IDataStruct
    {
        public uint uid = uint.MaxValue;
        public List<Item> items;
        /// <summary>
        /// serialize writes only uid and items, so summWeights is not carried in the binary form.
        /// </summary>
        public int summWeights;

        public CustomLootTable()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref uid);
            saver.Add(ref items);
        }

        public class Item : IDataStruct
        {
            public uint itemId = uint.MaxValue;
            
            public int weight;

            public int minCount;

            public int maxCount;

            public Item()
            {
            }

            /// <summary>
            /// Writes itemId last, after the counts, which differs from the field declaration
            /// order.
            /// </summary>
            public void serialize(ISaver saver)
            {
                saver.Add(ref weight);
                saver.Add(ref minCount);
                saver.Add(ref maxCount);
                saver.Add(ref itemId);
            }
        }
    }
}
