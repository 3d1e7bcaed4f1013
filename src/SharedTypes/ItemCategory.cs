/*
 * An item category that is both a MongoDB document and a binary-serialized struct, plus a list
 * wrapper for sending all categories. The Bson attributes fix element names and order in stored
 * documents, while serialize writes category, name, order, minLevel and isHidden in a separate
 * fixed order; _id is stored but never serialized. ItemCategoryList.Clone builds a new list of
 * cloned categories, so changing a copy leaves the source list and its entries untouched.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using Loot;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class ItemCategory : IDataStruct
    {
        public ItemCategory()
        {}

        [BsonId]
        public ObjectId _id { get; set; }

        [BsonElement("category", Order=1)]
        public UInt32 category;

        [BsonElement("name", Order=2)]
        public string name;

        [BsonElement("order", Order=3)]
        public UInt32 order;

        [BsonElement("minLevel", Order = 4)]
        public UInt32 minLevel;

        [BsonElement("isHidden", Order = 5)]
        public bool isHidden;

        public void serialize(ISaver saver)
        {
            saver.Add(ref category);
            saver.Add(ref name);
            saver.Add(ref order);
            saver.Add(ref minLevel);
            saver.Add(ref isHidden);
        }

        /// <summary>
        /// The fields are value types, an ObjectId and an immutable string, so a memberwise copy is
        /// independent of the original.
        /// </summary>
        public ItemCategory Clone()
        {
            return (ItemCategory)MemberwiseClone();
        }
    }

    public class ItemCategoryList : IDataStruct
    {
        public List<ItemCategory> categories = new List<ItemCategory>();

        public ItemCategoryList()
        { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref categories);
        }

        /// <summary>
        /// Each entry is cloned in list order; a null entry in categories throws
        /// NullReferenceException at item.Clone().
        /// </summary>
        public ItemCategoryList Clone()
        {
            ItemCategoryList list = new ItemCategoryList();

            foreach (ItemCategory item in categories)
            {
                list.categories.Add(item.Clone());
            }

            return list;
        }
    }
}
