using Network.Core.BinSaver;

namespace SharedTypes
{
	/// <summary>
	/// The wire order is itemId, count, slotId, wearing.
	/// </summary>
	public class InventoryItemDescription : IDataStruct
	{
		public uint itemId;
		public ulong count;

		public uint slotId;
		public bool wearing;

		public InventoryItemDescription()
		{
			//default constructor for serializer
		}

		public InventoryItemDescription(uint itemId, ulong count)
		{
			this.itemId = itemId;
			this.count = count;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref itemId);
			saver.Add(ref count);
			saver.Add(ref slotId);
			saver.Add(ref wearing);
		}
	}
}
