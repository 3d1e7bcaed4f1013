/*
 * Wire-level item records: ItemData is an item instance with its base template, and ItemDef adds
 * ownership, voting and quest context for a dropped item. In both, UInt32.MaxValue marks an absent
 * prefix or suffix, and ItemDef also uses it for no quest.
 */
using System;
using SharedTypes;

namespace Protocol
{
	public struct ItemData
	{
		public UInt64 itemId;
		public UInt32 baseItemId;
		public UInt32 prefix;
		public UInt32 suffix;

		/// <summary>
		/// Without affixes, prefix and suffix get the absent marker.
		/// </summary>
		public ItemData(UInt64 itemId, UInt32 baseItemId)
		{
			this.itemId = itemId;
			this.baseItemId = baseItemId;
			this.prefix = UInt32.MaxValue;
			this.suffix = UInt32.MaxValue;
		}

		public ItemData(UInt64 itemId, UInt32 baseItemId, UInt32 prefix, UInt32 suffix)
		{
			this.itemId = itemId;
			this.baseItemId = baseItemId;
			this.prefix = prefix;
			this.suffix = suffix;
		}
	}

	public class ItemDef
	{
		public ObjectId ownerId;
		public bool needGreedPass;
		public double voteStartTime;
		public int voteInterval;

		public UInt64 itemId;
		public UInt32 baseItemId;
		public UInt32 prefix = UInt32.MaxValue;
		public UInt32 suffix = UInt32.MaxValue;
		public UInt32 count = 1;

		public bool isPersonal;
		public int quality;

		public UInt32 questId = UInt32.MaxValue;

		// --------------------------------------------------
		public ItemDef() { this.ownerId = ObjectId.invalidId; }
		/// <summary>
		/// Omits fields holding their default: count 3, id 5 and baseId 7 give "3 items, id=5,
		/// baseId=7".
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);

			if (this.count != 1) { sb.Append(string.Format("{0} items, ", this.count)); }
			sb.Append(string.Format("id={0}, baseId={1}", this.itemId, this.baseItemId));
			if (this.prefix != UInt32.MaxValue) { sb.Append(", prefix="+this.prefix); }
			if (this.suffix != UInt32.MaxValue) { sb.Append(", suffix="+this.suffix); }
			if (this.questId != UInt32.MaxValue) { sb.Append(", quest="+this.questId); }

			return sb.ToString();
		}
	}
}; //namespace Protocol
