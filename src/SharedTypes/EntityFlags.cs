/*
 * Pairs an entity uid with its CFlags set for binary transfer, and sort orders items by uid for
 * use as a List.Sort comparison.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class EntityFlags : IDataStruct
	{
		public UInt32 uid;
		public CFlags flags = new CFlags();

		public EntityFlags()
		{
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref uid);
			// CFlags travels as a single UInt32: when reading it is loaded and then applied with
			// Set, and when writing it is taken from Flags.
			UInt32 currentFlags = 0;
			if (saver.isReader())
			{
				saver.Add(ref currentFlags);
				flags.Set(currentFlags);
			}
			else
			{
				currentFlags = flags.Flags;
				saver.Add(ref currentFlags);
			}
		}

		public static int sort(EntityFlags item1, EntityFlags item2)
		{
			return item1.uid.CompareTo(item2.uid);
		}
	}
}
