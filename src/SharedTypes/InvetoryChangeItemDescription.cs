/*
 * One inventory change: an item id and an Int64 count, which is signed unlike the ulong count of
 * InventoryItemDescription. Both are serialized in that order.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class InvetoryChangeItemDescription : IDataStruct
	{
		public UInt32 itemId;
		public Int64 count;

		public InvetoryChangeItemDescription()
		{

		}

		public InvetoryChangeItemDescription(UInt32 itemId, Int64 count)
		{
			this.itemId = itemId;
			this.count = count;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref itemId);
			saver.Add(ref count);
		}
	}
}
