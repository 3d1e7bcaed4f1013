/*
 * Static lookup tables between store product ids of crystal packs and the game's item ids. The
 * forward map is written out in the static constructor, and the reverse map is built from it by
 * walking each pair.
 */
using System.Collections.Generic;

namespace Loot
{
	public static class CrystalPacks
	{
		public static readonly Dictionary<string, uint> ProductId2ItemId;
		public static readonly Dictionary<uint, string> ItemId2ProductId;

		static CrystalPacks() // идентификаторы пакетов
		{
			ProductId2ItemId = new Dictionary<string, uint>()
			{
				{"com.fenbenix.kingsbounty.10gem", 951222477},
				{"com.fenbenix.kingsbounty.50gem", 122923362},
				{"com.fenbenix.kingsbounty.100gem", 1446752689},
				{"com.fenbenix.kingsbounty.500gem", 934321829},
				{"com.fenbenix.kingsbounty.1000gem", 1939720852},
				{"com.fenbenix.kingsbounty.10and10gem", 858204367},
				{"com.fenbenix.kingsbounty.50and50gem", 940139734},
				{"com.fenbenix.kingsbounty.100and100gem", 1508214044},
				{"com.fenbenix.kingsbounty.500and500gem", 247704958},
				{"com.fenbenix.kingsbounty.1000and1000gem", 315639234},
				{"com.fenbenix.kingsbounty.5000and750gem", 1498173688},
				{"com.fenbenix.kingsbounty.5000and5000gem", 1092207369},
				{"com.fenbenix.kingsbounty.250and20gem", 660207307},
				{"com.fenbenix.kingsbounty.250and250gem", 53385851},
				{"com.fenbenix.kingsbounty.30gem", 448142588},
				{"com.fenbenix.kingsbounty.30and30gem", 490427592},
				{"com.fenbenix.kingsbounty.20gem", 1000113},
				{"com.fenbenix.kingsbounty.20and20gem", 1000114}
			};

			ItemId2ProductId = new Dictionary<uint, string>();

			// Each item id maps back to its product id; if two products shared an item id, the
			// later pair in enumeration order would overwrite the earlier one.
			foreach (var kvp in ProductId2ItemId)
			{
				ItemId2ProductId[kvp.Value] = kvp.Key;
			}
		}
	}
}
