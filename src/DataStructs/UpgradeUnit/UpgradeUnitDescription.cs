/*
 * Describes a unit's upgrade path as per-level entries, each with a cost, stat additions and
 * ability levels. Lookups by level are one-based, so level 1 maps to index 0. UpgradeDescOneLevel
 * can be copied and merged, and sortComparer orders levels ascending, which fits List.Sort.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Copy;
using JetBrains.Annotations;
using RPG;

namespace DataStructs.UpgradeUnit
{
	public class UpgradeUnitDescription
	{
		[NotNull]
		private static readonly Logger _log = Logger.get(typeof(UpgradeUnitDescription));

		[NotNull]
		private static Logger _logger
		{
			get { return _log; }
		}

		// UnitID
		public uint unitUid;

		// Desc of unit upgrade
		public List<UpgradeDescOneLevel> listUpgrade = new List<UpgradeDescOneLevel>();

		// Desc of summ unit upgrade
		public List<UpgradeDescOneLevel> listSummUpgrade = new List<UpgradeDescOneLevel>();

		public UpgradeDescOneLevel getUpgradeDescByLevel(int upgradeLevel)
		{
			// Level 0, negative levels and levels past the list length give null; e.g. with 3
			// entries, level 3 returns index 2 and level 4 returns null.
			if (upgradeLevel > 0 && upgradeLevel <= listUpgrade.Count)
			{
				return listUpgrade[upgradeLevel - 1];
			}
			return null;
		}

		/// <summary>
		/// Follows the same one-based rule, applied to the summed list.
		/// </summary>
		public UpgradeDescOneLevel getSummUpgradeDescByLevel(int upgradeLevel)
		{
			if (upgradeLevel > 0 && upgradeLevel <= listSummUpgrade.Count)
			{
				return listSummUpgrade[upgradeLevel - 1];
			}
			return null;
		}

		public int getUpgradesCount()
		{
			return listUpgrade == null ? 0 : listUpgrade.Count;
		}
	}

	public class UpgradeDescOneLevel
	{
		/// <summary>
		/// Stays -1 until a real level is set, for instance by merge.
		/// </summary>
		public int level = -1;
		public long cost;
		public List<Pair> listParams = new List<Pair>();
		public List<UpgrAbil> listAbilityUpgrades = new List<UpgrAbil>();

		public class Pair : ICopy
		{
			public RpgParams prm;
			public int val;

			public Pair(Pair pair)
			{
				prm = pair.prm;
				val = pair.val;
			}

			public Pair(RpgParams prm, int val)
			{
				this.prm = prm;
				this.val = val;
			}

			public ICopy getCopy()
			{
				return new Pair(this);
			}
		}

		public class UpgrAbil : ICopy
		{
			public uint abilityId;
			public int upgradeLevel; // 0 - not open, 1 ..

			public UpgrAbil(UpgrAbil pair)
			{
				this.abilityId = pair.abilityId;
				this.upgradeLevel = pair.upgradeLevel;
			}

			public UpgrAbil(uint abilityId, int upgradeLevel)
			{
				this.abilityId = abilityId;
				this.upgradeLevel = upgradeLevel;
			}

			public ICopy getCopy()
			{
				return new UpgrAbil(this);
			}
		}

		public UpgradeDescOneLevel getCopy()
		{
			UpgradeDescOneLevel _ud = new UpgradeDescOneLevel()
			                          {
				                          level = level,
				                          cost = cost,
				                          listParams = Copy.Copy.getListCopy(listParams),
				                          listAbilityUpgrades = Copy.Copy.getListCopy(listAbilityUpgrades)
			                          };
			return _ud;
		}

		internal void merge(UpgradeDescOneLevel data)
		{
			// level is overwritten with data's level, while the lists below are combined.
			this.level = data.level;
			// Params
			for (int i = 0; i < data.listParams.Count; i++)
			{
				int _inx = i;
				// Params with the same prm are summed, so an existing Attack 3 merged with Attack
				// 2 becomes Attack 5. Unknown prms are appended as copies, so this object never
				// holds data's Pair objects.
				Pair _pp = this.listParams.Find(p => p.prm == data.listParams[_inx].prm);

				if (_pp == null)
				{
					this.listParams.Add((Pair)data.listParams[i].getCopy());
				}
				else
				{
					_pp.val += data.listParams[i].val;
				}
			}

			// Abilities upgrade
			for (int i = 0; i < data.listAbilityUpgrades.Count; i++)
			{
				int _inx = i;
				// Abilities are not summed: a matching abilityId takes data's upgradeLevel, so 2
				// merged with 1 gives 1.
				UpgrAbil _abil = this.listAbilityUpgrades.Find(p => p.abilityId == data.listAbilityUpgrades[_inx].abilityId);

				if (_abil == null)
				{
					this.listAbilityUpgrades.Add((UpgrAbil)data.listAbilityUpgrades[i].getCopy());
				}
				else
				{
					_abil.upgradeLevel = data.listAbilityUpgrades[i].upgradeLevel;
				}
			}
		}

		/// <summary>
		/// Orders ascending by level; suits List.Sort(Comparison).
		/// </summary>
		public static int sortComparer(UpgradeDescOneLevel it1, UpgradeDescOneLevel it2)
		{
			return it1.level.CompareTo(it2.level);
		}
	}
}
