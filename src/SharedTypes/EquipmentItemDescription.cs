/*
 * One equipped item, given by its item id and slot id. Both are UInt32.MaxValue until set and are
 * written in that order.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class EquipmentItemDescription : IDataStruct
	{
		public uint itemId = UInt32.MaxValue;
		public uint slotId = UInt32.MaxValue;

	    public EquipmentItemDescription()
		{

		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref itemId);
			saver.Add(ref slotId);
		}
	}
}
