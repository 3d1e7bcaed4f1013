/*
 * Keeps the hot-spell bar as a list of scroll item ids, with UInt32.MaxValue marking an empty
 * slot. Only that list is serialized. Scrolls are cleared in place and the list can be cut down to
 * a smaller size.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class HotSpells: IDataStruct
	{
		public const int DEFAULT_HOT_SPELLS = 3;
		public const int HOT_SPELLS_PER_ROW = 6;

		public List<uint> scrolls = new List<uint>();


		void IDataStruct.serialize(ISaver saver)
		{
			saver.Add(ref scrolls);
		}

		public bool removeScroll(uint scrollItemId)
		{
			bool scrollWasInHotSpell = false;
			int idxToClear = scrolls.IndexOf(scrollItemId);
			if (0 <= idxToClear)
			{
				// Only the first occurrence is cleared. It is set to MaxValue rather than removed,
				// so the other scrolls keep their slot positions.
				scrolls[idxToClear] = UInt32.MaxValue;
				scrollWasInHotSpell = true;
			}
			return scrollWasInHotSpell;
		}

		public bool hasScroll(uint scrollItemId)
		{
			return 0 <= scrolls.IndexOf(scrollItemId);
		}

		// Удаляет все элементы за i-с (i >= newSize), т.е. новый размер вектора = newSize
		//------------------------------------
		//           count = 10
		//   0 1 2 3 4 5 6 7 8 9
		// +++++++++++ 
		// 0 1 2 3 4 5  newSize = 6
		// -------------------------
		// И очищает последние items
		//------------------------------------
		public void shrinkScrollsList(int newSize)
		{
			// The list only ever shrinks: a newSize at or above the count leaves it unchanged,
			// while count 10 with newSize 6 removes indexes 6 to 9.
			if (newSize < scrolls.Count)
			{
				scrolls.RemoveRange(newSize, scrolls.Count - newSize); // Range то [ ) поэтому здесь без -1
			}
		}
	}
}
