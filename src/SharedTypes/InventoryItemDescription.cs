using Network.Core.BinSaver;

namespace SharedTypes
{
	/// <summary>
	/// The wire order is itemId, count, slotId, wearing, inst.
	/// </summary>
	public class InventoryItemDescription : IDataStruct
	{
		public uint itemId;
		public ulong count;

		public uint slotId;
		public bool wearing;
		/// <summary>
		/// The item's own state (its energy) for an item that has one, else null.
		/// </summary>
		public ItemInstanceDescription inst;

		public InventoryItemDescription()
		{
			//default constructor for serializer
		}

		public InventoryItemDescription(uint itemId, ulong count)
		{
			this.itemId = itemId;
			this.count = count;
		}

		/// <summary>
		/// True when two items are in the same state: both without an instance, or both with the
		/// same energy.
		/// </summary>
		public static bool CompareInstances(ItemInstanceDescription lhs, ItemInstanceDescription rhs)
		{
			if (lhs == null || rhs == null)
				return lhs == rhs;
			return lhs.energy == rhs.energy;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref itemId);
			saver.Add(ref count);
			saver.Add(ref slotId);
			saver.Add(ref wearing);
			saver.Add(ref inst);
		}
	}
}
