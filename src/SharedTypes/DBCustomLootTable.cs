/*
 * MongoDB form of a loot table, keyed by uid, with a name and a list of weighted items. convert
 * turns it into the binary CustomLootTable and drops items that fail its checks; the name is not
 * carried over.
 */
using MongoDB.Bson.Serialization.Attributes;

using System.Collections.Generic;

namespace SharedTypes
{
    public class DBCustomLootTable
    {
        private List<Item> _items;
        private uint _uid = uint.MaxValue;
        private string _name = string.Empty;

        public DBCustomLootTable()
        {
        }

        [BsonId]
        public uint uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        [BsonElement("name")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [BsonElement("items")]
        public List<Item> items
        {
            get { return _items; }
            set { _items = value; }
        }

        /// <summary>
        /// Returns null when items is null or no entry passes. An entry is kept only if it is not
        /// null, its itemId is not uint.MaxValue, its weight is positive and 0 &lt;= minCount &lt;=
        /// maxCount. For entries {itemId 5, weight 10, min 1, max 3} and {itemId 7, weight 0}, the
        /// table holds only item 5.
        /// </summary>
        public CustomLootTable convert()
        {
            if (items != null)
            {
                CustomLootTable table = new CustomLootTable();
                table.uid = uid;
                // Sized to the input count, which is the upper bound after filtering.
                table.items = new List<CustomLootTable.Item>(items.Count);
                foreach (var item in items)
                {
                    if (item != null
                        && item.itemId != uint.MaxValue
                        && item.weight > 0
                        && 0 <= item.minCount
                        && item.minCount <= item.maxCount)
                    {
                        table.items.Add(item.convert());
                    }
                }
                if (table.items.Count > 0)
                    return table;
            }
            return null;
        }
        
        public class Item
        {
            private int _weight;

            private int _minCount;

            private int _maxCount;

            private uint _itemId = uint.MaxValue;

            public Item()
            {
            }

            [BsonElement("weight")]
            public int weight
            {
                get { return _weight; }
                set { _weight = value; }
            }

            [BsonElement("minCount")]
            public int minCount
            {
                get { return _minCount; }
                set { _minCount = value; }
            }

            [BsonElement("maxCount")]
            public int maxCount
            {
                get { return _maxCount; }
                set { _maxCount = value; }
            }

            [BsonElement("itemId")]
            public uint itemId
            {
                get { return _itemId; }
                set { _itemId = value; }
            }

            /// <summary>
            /// Copies all four fields without checks; the filtering happens in the outer convert.
            /// </summary>
            public CustomLootTable.Item convert()
            {
                return new CustomLootTable.Item() {
                    itemId = itemId,
                    maxCount = maxCount,
                    minCount = minCount,
                    weight = weight
                };
            }
        }
    }
}
