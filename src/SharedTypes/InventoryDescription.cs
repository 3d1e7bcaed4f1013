/*
 * An inventory as a list of InventoryItemDescription entries, with a total count per item id and
 * an O(1) removal by index.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
namespace SharedTypes
{
    public class InventoryDescription : IDataStruct
    {
        public List<InventoryItemDescription> items = new List<InventoryItemDescription>();

		public ulong countItems(uint baseItemId)
		{
			ulong count = 0;
			// Several entries may share an item id, so their counts are summed.
			items.ForEach(iid => { if (iid.itemId == baseItemId) count += iid.count;});
			return count;
		}

		public void removeItem(int index)
		{
			// Moves the last entry into the removed slot, so item order is not kept. If index is
			// the last slot, the entry is copied onto itself and then dropped.
			items[index] = items[items.Count - 1];//fast remove
			items.RemoveAt(items.Count - 1);
		}

		public void serialize(ISaver saver)
        {
			saver.Add(ref items);
        }
    }
}
