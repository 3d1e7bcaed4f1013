/*
 * A spellbook that holds scroll entries with counts and usage records, with helpers to find a
 * scroll and to use scrolls up while keeping the hot-spell bar in step. Only scrolls is
 * serialized; scrollsUsageInfo is not part of the binary form.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class SpellbookDescription : IDataStruct
	{
		public List<InventoryItemDescription> scrolls = new List<InventoryItemDescription>();
		public List<ScrollUsageInfo> scrollsUsageInfo = new List<ScrollUsageInfo>();

		void IDataStruct.serialize(ISaver saver)
		{
			saver.Add(ref scrolls);
		}

		public InventoryItemDescription findScroll(uint baseItemId)
		{
			InventoryItemDescription scroll = null;
			// UInt32.MaxValue is the empty-slot id, so it is never looked up; otherwise the first
			// matching entry, or null, is returned.
			if (null != scrolls && uint.MaxValue != baseItemId)
			{
				scroll = scrolls.Find(iid => { return iid.itemId == baseItemId; });
			}
			return scroll;
		}

		public InventoryItemDescription removeScrollsFromSpellbook(uint scrollItemId, ulong countChange, HotSpells hotSpells)
		{
			// A zero change or an unknown scroll returns null and changes nothing.
			if (0 != countChange)
			{
				int idx = scrolls.FindIndex(iid => { return iid.itemId == scrollItemId; });
				if (-1 != idx)
				{
					InventoryItemDescription scroll = scrolls[idx];
					// The count clamps at zero instead of wrapping, so count 3 minus 5 gives 0.
					// The entry stays in the list and the scroll leaves the hot-spell bar, so
					// hotSpells must be non-null on this path.
					if (countChange >= scroll.count)
					{
						scroll.count = 0;
						hotSpells.removeScroll(scrollItemId);
					}
					else
					{
						scroll.count -= countChange;
					}
					return scroll;
				}
			}
			return null;
		}

		/// <summary>
		/// The wire order is battlesAgo, scrollItemId, timesUsed.
		/// </summary>
		public class ScrollUsageInfo : IDataStruct
		{
			public const uint KEEP_RECORD_AFTER_BATTLES = 5;
			public uint battlesAgo;
			public uint scrollItemId;
			public uint timesUsed;

			public ScrollUsageInfo()
			{

			}

			public ScrollUsageInfo(uint battlesAgo, uint scrollItemId, uint timesUsed)
			{
				this.battlesAgo = battlesAgo;
				this.scrollItemId = scrollItemId;
				this.timesUsed = timesUsed;
			}

			void IDataStruct.serialize(ISaver saver)
			{
				saver.Add(ref battlesAgo);
				saver.Add(ref scrollItemId);
				saver.Add(ref timesUsed);
			}
		}
	}
}
