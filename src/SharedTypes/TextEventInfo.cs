/*
 * Declares serializable containers for text events and crafting events: a plain event list,
 * weighted loot tables with a drop chance, and craft collections that map ingredient items to a
 * result item. Bson attributes fix the stored element names and let unknown stored fields be
 * ignored. ISaver carries the same data plus the eventId fields, which BsonIgnore keeps out of
 * storage.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class TextEventInfoSimpleList : IDataStruct
	{
		public List<TextEventInfoSimple> events;

		public TextEventInfoSimpleList()
		{}

		public void serialize(ISaver saver)
		{
			saver.Add(ref events);
		}
	}

	[BsonIgnoreExtraElements]
	public class CraftEventLootTables : IDataStruct
	{
		[BsonElement("tables")]
		public List<Table> tables;
		[BsonElement("dropChance")]
		public float dropChance = float.Epsilon;

		[BsonIgnoreExtraElements]
		public class Table : IDataStruct
		{
			[BsonElement("items")]
			public List<Item> items;

			[BsonIgnoreExtraElements]
			public class Item : IDataStruct
			{
				[BsonElement("itemId")]
				public uint itemId = UInt32.MaxValue;
				[BsonElement("weight")]
				public uint weight;

				public Item()
				{}

				public void serialize(ISaver saver)
				{
					saver.Add(ref itemId);
					saver.Add(ref weight);
				}
			}

			public Table()
			{}

			public void serialize(ISaver saver)
			{
				saver.Add(ref items);
			}
		}

		[BsonIgnore]
		public uint eventId = UInt32.MaxValue;
		
		
		public CraftEventLootTables()
		{}

		/// <summary>
		/// Succeeds when dropChance exceeds the value from RandomStatic.NextDouble; at the
		/// float.Epsilon default, it passes only for a value below that epsilon.
		/// </summary>
		public bool checkChance()
		{
			return dropChance > RandomStatic.NextDouble();
		}

		/// <summary>
		/// The write order is dropChance, tables, eventId, which differs from declaration order.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref dropChance);
			saver.Add(ref tables);
			saver.Add(ref eventId);
		}
	}

	[BsonIgnoreExtraElements]
	public class CraftEventCollections : IDataStruct
	{
		[BsonElement("collections")]
		public List<Collection> collections;
		[BsonElement("enableCraftingTab")]
		public bool enableCraftingTab;

		[BsonIgnoreExtraElements]
		public class Collection : IDataStruct
		{
			[BsonElement("result")]
			public Element result;
			[BsonElement("ingridients")]
			public List<Element> ingridients;
			[BsonElement("canBuy")]
			public bool canBuy;
			[BsonElement("templateId")]
			public int templateId = -1;
		
			[BsonIgnore]
			public uint eventId = UInt32.MaxValue;

			[BsonIgnoreExtraElements]
			public class Element : IDataStruct
			{
				[BsonElement("itemId")]
				public uint itemId = UInt32.MaxValue;
				[BsonElement("count")]
				public uint count;

				public Element()
				{}

				public void serialize(ISaver saver)
				{
					saver.Add(ref itemId);
					saver.Add(ref count);
				}
			}

			public Collection()
			{}

			/// <summary>
			/// Writes templateId first and includes the storage-ignored eventId.
			/// </summary>
			public void serialize(ISaver saver)
			{
				saver.Add(ref templateId);
				saver.Add(ref result);
				saver.Add(ref ingridients);
				saver.Add(ref canBuy);
				saver.Add(ref eventId);
			}
		}

		public CraftEventCollections()
		{}

		public void serialize(ISaver saver)
		{
			saver.Add(ref collections);
			saver.Add(ref enableCraftingTab);
		}
	}
}
