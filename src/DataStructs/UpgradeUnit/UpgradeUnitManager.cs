/*
 * Loads unit upgrade rules from storage and builds upgraded unit descriptions. Book cost and
 * chance per upgrade level and tier are parsed from one string per tier, merged into per-level
 * records, sorted, and checked to form levels 1..N. Per-creature stat upgrades are loaded into a
 * cache keyed by creature uid, and running totals are built for each level. An instance
 * description is a copy of the template with the summed stats for its level, then equipment
 * impacts, applied through a table of handlers indexed by RpgParams. Creature lookups return null
 * until setInit is called, and cost queries return int.MaxValue until cost data loads.
 */
using System;
using System.Collections.Generic;
using RPG;
using Storage;
using Common.Logger;
using Units;
using SharedTypes;
using BattleLogic1;

namespace DataStructs.UpgradeUnit
{
	public class UpgradeUnitManager
	{
		#region constants
		/// <summary>
		/// Item names inside the folder passed to loadUpgradeCreatureData, one cost/chance string
		/// per tier.
		/// </summary>
		private const string UPGRADE_CREATURE_COST_TIER_1 = "tier_1";
		private const string UPGRADE_CREATURE_COST_TIER_2 = "tier_2";
		private const string UPGRADE_CREATURE_COST_TIER_3 = "tier_3";
		/// <summary>
		/// Each ';'-separated entry is split on both ':' and ')' and must give exactly three parts
		/// (level, cost, chance), e.g. "2:15)40" gives level 2, cost 15, chance 40. An extra
		/// trailing separator adds a fourth part and rejects the entry.
		/// </summary>
		private const int UPGRADE_CREATURE_ENTRY_ITEM_COUNT = 3;
		private static readonly char[] UPGRADE_CREATURE_ENTRY_SEPARATOR = new char[]{';'};
		private static readonly char[] UPGRADE_CREATURE_SEPARATORS = new char[]{':', ')'};
		
		/// <summary>
		/// Item names read by _loadData and _loadUpgradeDescOneLevel from each creature's storage
		/// folder.
		/// </summary>
		private const string STR_UPGRRADES_FOLDER = "upgrades";
		private const string STR_UPGRRADES_PARAMS_FOLDER = "params";
		private const string STR_UPGRRADE_LEVEL = "level";
		private const string STR_UPGRRADE_COST = "price";
		private const string STR_PARAM_NAME = "name";
		private const string STR_PARAM_VAL = "value";
		private const string STR_PARAM_AB_UPGR_LVL = "abil_level";
		private const string STR_PARAM_ABILITY_UPGR = "ability_upgr";
		#endregion

		#region variabales

		/// <summary>
		/// One record per upgrade level. After a successful load it is sorted so that index i holds
		/// level i+1, which getUpgradeCostChance relies on.
		/// </summary>
		private static List<UpgradeCostChanceData>	_upgradeCostChanceList	=	new List<UpgradeCostChanceData>();
		/// <summary>
		/// Set only when all three tiers parsed and _checkUpgradeData passed. It both blocks
		/// reloading and enables cost/chance queries.
		/// </summary>
		private static bool							_isInitUpgradeCost	=	false;

		private static readonly Logger _log = Logger.get(typeof(UpgradeUnitManager));
		/// <summary>
		/// Creature uid to upgrade description, filled by loadData; failed loads are not stored.
		/// </summary>
		private static Dictionary<uint, UpgradeUnitDescription> _dataList = null;
		/// <summary>
		/// Handler per RpgParams value, taking (unit, absolute delta, percent delta) and changing
		/// one unit field.
		/// </summary>
		private static readonly Action<ArmyUnit, int, int>[] _addParam = null;
		#endregion

		/// <summary>
		/// Turned on only by setInit; until then creature upgrade lookups log an error and return
		/// null.
		/// </summary>
		public static bool isInit { get; private set; }

		static UpgradeUnitManager()
		{
			_dataList = new Dictionary<uint, UpgradeUnitDescription>();
			// Sized to MAX_VAL so every parameter below MAX_VAL has a slot; _initAddParam then
			// fills the slots.
			_addParam = new Action<ArmyUnit, int, int>[(int)RpgParams.MAX_VAL];
			_initAddParam();
			UpgradeUnitManager.isInit = false;
		}

		#region static methods

		/// <summary>
		/// Book cost for reaching upgradeLevel at the given tier, or int.MaxValue when data is
		/// missing.
		/// </summary>
		public static int getUpgradeCost( int upgradeLevel, UnitTir tir )
		{
			int chance;
			return getUpgradeCostChance(upgradeLevel, tir, out chance);
		}

		/// <summary>
		/// Chance for reaching upgradeLevel at the given tier, or 0 when data is missing.
		/// </summary>
		public static int getUpgradeChance( int upgradeLevel, UnitTir tir )
		{
			int chance;
			getUpgradeCostChance(upgradeLevel, tir, out chance);
			return chance;
		}

		/// <summary>
		/// Returns the cost and writes the chance. On any failure the cost is int.MaxValue and the
		/// chance is 0. Example: level 2 reads the record at index 1, which validation guarantees
		/// is level 2.
		/// </summary>
		public static int getUpgradeCostChance( int upgradeLevel, UnitTir tir, out int chance )
		{
			chance	=	0;

			if( !_isInitUpgradeCost )
			{
				_log.Error("UpgradeUnitManager.getUpgradeCostChance(): try get upgrade cost/chance for not inited data");
				return int.MaxValue;
			}

			// Levels are contiguous from 1 after validation, so the list count is the highest
			// valid level.
			if( upgradeLevel < 1 || upgradeLevel > _upgradeCostChanceList.Count )
			{
				_log.Error("UpgradeUnitManager.getUpgradeCostChance(): unknown upgrade level={0} for tier={1}", upgradeLevel, tir);
				return int.MaxValue;
			}

			UpgradeCostChanceData	data	=	_upgradeCostChanceList[ upgradeLevel - 1 ];

			int				cost;

			// getData fails only for a tier outside T1..T3.
			if( data.getData( tir, out chance, out cost ) )
			{
				return cost;
			}
			else
			{
				_log.Error("UpgradeUnitManager.getUpgradeCostChance(): can't get upgrade cost/chance for upgradeLevel={0} by tier={1}", upgradeLevel, tir);
				chance	=	0;
				return int.MaxValue;
			}

		}

		#region upgrade creature cost reading

		/// <summary>
		/// Reads the three tier strings once. If a tier fails to parse, the partial list is cleared
		/// and the flag stays unset, so the data stays unavailable.
		/// </summary>
		public static void loadUpgradeCreatureData( CStorageFolder	fld )
		{
			// already loaded
			if( _isInitUpgradeCost )
				return;

			if( fld == null )
			{
				_log.Error("UpgradeUnitManager.loadUpgradeCreatureData(): upgrade cost data not found");
				return;
			}

			// && short-circuits, so a bad tier 1 string leaves tiers 2 and 3 unparsed.
			if( _parseUpgradeData( fld.GetItemAsString( UPGRADE_CREATURE_COST_TIER_1 ), UnitTir.T1 ) &&
			    _parseUpgradeData( fld.GetItemAsString( UPGRADE_CREATURE_COST_TIER_2 ), UnitTir.T2 ) &&
			    _parseUpgradeData( fld.GetItemAsString( UPGRADE_CREATURE_COST_TIER_3 ), UnitTir.T3 ) )                                            
			{
                // Validation runs only after all tiers are merged, because each level record needs
                // all three tiers set.
                if (_checkUpgradeData())
                {
                    // succesfull reading upgrade cost data
                    _isInitUpgradeCost = true;
                }
			}
			else
			{
				_log.ErrorA("UpgradeUnitManager.loadUpgradeCreatureData(): error loading upgrade cost data");
				_upgradeCostChanceList.Clear();
			}
		}

		/// <summary>
		/// Trims the whole string and splits it on ';'. Each entry is trimmed before parsing, so
		/// spaces around separators are allowed, and an empty entry, such as one after a trailing
		/// ';', is skipped as valid.
		/// </summary>
		private static bool _parseUpgradeData( string data, UnitTir tier )
		{
			if( string.IsNullOrEmpty( data ) )
			{
				_log.ErrorA("UpgradeUnitManager._parseUpgradeDatav(): not set upgrade data for tier={0}", tier);
				return false;
			}

			string[]	entries	=	data.Trim().Split( UPGRADE_CREATURE_ENTRY_SEPARATOR );

			if( entries == null|| entries.Length == 0 )
			{
				_log.ErrorA("UpgradeUnitManager._parseUpgradeData(): not found upgrade entries for tier={0}", tier);
				return false;
			}

			foreach( string entry in entries )
			{
				if( !_parseEntry( entry.Trim(), tier ) )
				{
					_log.ErrorA("UpgradeUnitManager._parseUpgradeData(): not found upgrade entries for tier={0}", tier);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true for an empty entry or a stored entry. It returns false for a wrong part
		/// count or a non-integer part; Convert.ToInt32 throws on bad text, and the catch turns
		/// that into false.
		/// </summary>
		private static bool	 _parseEntry( string entry, UnitTir tier )
		{
			bool	res	=	false;

			if( string.IsNullOrEmpty( entry ) )
			{
				res	=	true;
			}
			else
			{
				string[]	items	=	entry.Split( UPGRADE_CREATURE_SEPARATORS );

				if( items == null || items.Length != UPGRADE_CREATURE_ENTRY_ITEM_COUNT )
				{
					_log.ErrorA("UpgradeUnitManager._parseEntry(): incorrect entry - '{0}', for tier-{1}", entry, tier);
				}
				else	
				{
					int	level	=	0;
					int	count	=	int.MaxValue;
					int	chance	=	0;

					try
					{
						level	=	Convert.ToInt32( items[0] ); 
						count	=	Convert.ToInt32( items[1] );
						chance	=	Convert.ToInt32( items[2] );
					}
					catch( Exception e )
					{
						_log.ErrorA("UpgradeUnitManager._parseEntry(): error extract data, entry:'{0}', tier={1}, msg='{2}'", entry, tier, e.Message );
						return res;
					}

					_addUpgradeData( level, count, chance, tier );

					res	=	true;
				}
			}

			return res;
		}

		/// <summary>
		/// Looks up the record for this level by linear search, so the three tier strings fill the
		/// same record for a shared level.
		/// </summary>
		private static void _addUpgradeData( int level, int count, int chance, UnitTir tier )
		{
			UpgradeCostChanceData	data	=	_upgradeCostChanceList.Find( ( UpgradeCostChanceData d ) => { return level == d.level; } );

			if( data == null )
			{
				data	=	new UpgradeCostChanceData( level );
				_upgradeCostChanceList.Add( data );
			}

			// A second entry for the same level and tier is logged by setData but still overwrites
			// the first.
			data.setData( count, chance, tier );
		}

		/// <summary>
		/// Sorts by level and then requires the level at index i to equal i+1, so levels must run
		/// 1..N with no gap. Example: levels {1,2,4} fail at index 2 (expected 3). Every record
		/// must also pass checkData.
		/// </summary>
		private static bool _checkUpgradeData()
		{
			_upgradeCostChanceList.Sort( (UpgradeCostChanceData l, UpgradeCostChanceData r) => {
				if( l.level < r.level )	return (-1);
				if( l.level > r.level )	return	1;
				return	0;
			} );

			for( int i = 0; i < _upgradeCostChanceList.Count; ++i )
			{
				UpgradeCostChanceData	data	=	_upgradeCostChanceList[i];

				if( data == null )
				{
					_log.ErrorA("UpgradeUnitManager._checkUpgradeData(): not found upgrade data for level={0}", i + 1);
					return false;
				}

				if( data.level != i + 1 )
				{
					_log.ErrorA("UpgradeUnitManager._checkUpgradeData(): incorrect level upgrade, expected level={0}, current level={1}", i + 1, data.level);
					return false;
				}

				if( !data.checkData() )
				{
					_log.ErrorA("UpgradeUnitManager._checkUpgradeData(): incorrect upgrade data for level={0}", data.level);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Book cost and chance for one level, with one slot per tier in a three-element array
		/// indexed by (int)tier.
		/// </summary>
		private class UpgradeCostChanceData
		{
			public UpgradeCostChanceData(int level)
			{
				this.level	=	level;
			}

			public int level { get; private set; }

			/// <summary>
			/// Outputs start as chance 0 and cost int.MaxValue, so callers get sentinels when the
			/// tier is rejected.
			/// </summary>
			public bool getData( UnitTir tir, out int chance, out int cost )
			{
				chance	=	0;
				cost	=	int.MaxValue;

				if( tir < UnitTir.T1 || tir > UnitTir.T3 )
					return false;

				Data	data	=	_list[ (int)tir ];

				chance	=	data.chance;
				cost	=	data.cost;

				return true;
			}

			/// <summary>
			/// Creates the tier slot on first use. The parameter named count is stored as the cost.
			/// </summary>
			public void setData( int count, int chance, UnitTir tier )
			{
				Data	data	=	_list[ (int)tier ];

				if( data == null )
				{
					data	=	new Data();
					_list[ (int)tier ]	=	data;
				}
				else
				{
					_log.ErrorA("UpgradeUnitManager.UpgradeCostChanceData.setData(): dublicate data, level={0} tier={1}", level, tier);
				}

				data.chance	=	chance;
				data.cost	=	count;
			}

			/// <summary>
			/// Valid only if all three tiers were set and none has the int.MaxValue "unset" cost.
			/// </summary>
			public bool checkData()
			{
				for( UnitTir  tir = UnitTir.T1; tir <= UnitTir.T3; tir = tir + 1 )
				{
					Data	data	=	_list[ (int)tir ];
					
					if( data == null )
					{
						_log.ErrorA("UpgradeUnitManager.UpgradeCostChanceData.checkData(): not set data for tier={0}, level={1}", tir, level );
						return false;
					}

					if( data.cost == int.MaxValue )
					{
						_log.ErrorA("UpgradeUnitManager.UpgradeCostChanceData.checkData(): not set upgrade cost tier={0}, level={1}", tir, level );
						return false;
					}
				}


				return true;
			}


			/// <summary>
			/// Default values mark a slot as having no cost.
			/// </summary>
			private class Data
			{
				public int chance	=	0;
				public int cost		=	int.MaxValue;
			}

			private Data[]	_list	=	new Data[3];
		}

		#endregion

		#region upgrade creature list reading

		/// <summary>
		/// Call after creature data has been loaded through loadData, so getUpgrDescByCreatureId
		/// and the instance builders start answering.
		/// </summary>
		public static void setInit()
		{
			isInit = true;
		}

        /// <summary>
        /// Returns the cached description if present; otherwise it parses one. Only non-null
        /// results are cached, so a creature with bad data is parsed again on every call.
        /// </summary>
        public static UpgradeUnitDescription loadData(CStorageFolder folder, uint armyUnitUID)
		{
			UpgradeUnitDescription res;

			if (_dataList.TryGetValue(armyUnitUID, out res))
			{
				return res;
			}

			res = _loadData(folder, armyUnitUID);
			if (res != null)
			{
				_dataList.Add(armyUnitUID, res);
			}
			return res;
		}

		/// <summary>
		/// Each child folder of "upgrades" is one level; unreadable levels are skipped. After
		/// sorting, the kept levels must run 1..N or the whole creature gets null. Example: levels
		/// 1 and 3 only gives null.
		/// </summary>
		private static UpgradeUnitDescription _loadData(CStorageFolder folder, uint armyUnitUID)
		{
			CStorageFolder res = folder.GetItem(STR_UPGRRADES_FOLDER) as CStorageFolder;
			if (res == null)
			{
				return null;				
			}

			int count = res.Count;
			if (count > 0)
			{
                UpgradeUnitDescription data = new UpgradeUnitDescription();
				data.unitUid = armyUnitUID;

				data.listUpgrade = new List<UpgradeDescOneLevel>(count);
				data.listSummUpgrade = new List<UpgradeDescOneLevel>(count);

				for (int i = 0; i < count; i++)
				{
					CStorageFolder levelNode = res.GetItem(i) as CStorageFolder;
					if (levelNode == null)
					{
						continue;
					}

					UpgradeDescOneLevel upgr = _loadUpgradeDescOneLevel(levelNode);
					if (upgr == null)
					{
						continue;
					}

                    data.listUpgrade.Add(upgr);
				}

                // Null when no level folder produced a usable upgrade.
                if (data.getUpgradesCount() == 0)
				{
					return null;
				}

                data.listUpgrade.Sort(UpgradeDescOneLevel.sortComparer);
                for (int i = 0; i < data.getUpgradesCount(); i++)
				{
                    if (data.listUpgrade[i].level != i + 1)
					{
						return null;
					}
				}

				// Running totals are built only after the order check, so the totals line up with
				// levels 1..N.
				_fillListSummUpgrade(data);

				return data;
			}
			return null;
		}
		#endregion
		
		/// <summary>
		/// Returns null if the params folder is missing or empty, price or level is missing or
		/// negative, or no stat parameter was read. A level that only upgrades abilities therefore
		/// yields null.
		/// </summary>
		private static UpgradeDescOneLevel _loadUpgradeDescOneLevel(CStorageFolder fld)
		{
			if (fld == null)
			{
				return null;
			}
			CStorageFolder res = fld.GetItem(STR_UPGRRADES_PARAMS_FOLDER) as CStorageFolder;
			if (res == null)
			{
				return null;
			}

			int count = res.Count;
			if (count > 0)
			{
				UpgradeDescOneLevel data = new UpgradeDescOneLevel();

				data.cost = fld.GetItemAsInt(STR_UPGRRADE_COST, -1);
				if (data.cost < 0)
				{
					return null;
				}
				data.level = fld.GetItemAsInt(STR_UPGRRADE_LEVEL, -1);
				if (data.level < 0)
				{
					return null;
				}

				data.listParams = new List<UpgradeDescOneLevel.Pair>(count);
				for (int i = 0; i < count; i++)
				{
					CStorageFolder upgrParamNode = res.GetItem(i) as CStorageFolder;
					if (upgrParamNode == null)
					{
						continue;
					}
					string paramName = upgrParamNode.GetItemAsString(STR_PARAM_NAME, string.Empty);
					// The ability marker is matched case-insensitively, while stat names in
					// _str2RpgParams must match exactly in lowercase.
					if (string.Compare(STR_PARAM_ABILITY_UPGR, paramName, true) == 0)
					{
						// uint.MaxValue is the "missing" default; the ability is added only with
						// an id and a positive abil_level.
						uint abilUpgrId = upgrParamNode.GetItemAsUInt(STR_PARAM_VAL, uint.MaxValue);
						if (abilUpgrId != uint.MaxValue)
						{
							int abilLevel = upgrParamNode.GetItemAsInt(STR_PARAM_AB_UPGR_LVL, -1);
							if (abilLevel > 0)
							{
								data.listAbilityUpgrades.Add(new UpgradeDescOneLevel.UpgrAbil(abilUpgrId, abilLevel));
							}
						}
					}
					else
					{
						RpgParams prm = _str2RpgParams(paramName);
						if (prm != RpgParams.MAX_VAL)
						{
							// Missing values (default -1) and negative values are skipped, so
							// upgrades can only add to stats.
							int val = upgrParamNode.GetItemAsInt(STR_PARAM_VAL, -1);
							if (val >= 0)
							{
								data.listParams.Add(new UpgradeDescOneLevel.Pair(prm, val));
							}
						}
					}
				}
				
				if (data.listParams.Count > 0)
				{
					return data;
				}
			}
			return null;
		}

		/// <summary>
		/// Maps a lowercase stat name to its parameter. Unknown or empty names give MAX_VAL, which
		/// callers treat as "not a stat".
		/// </summary>
		private static RpgParams _str2RpgParams(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return RpgParams.MAX_VAL;
			}
			switch (str)
			{
				case "resistalchemical":
					return RpgParams.AlchmicResist;
				case "attack":
					return RpgParams.Attack;
				case "criticalchance":
					return RpgParams.CriticalChance;
				case "defence":
					return RpgParams.Defence;
				case "distance":
					return RpgParams.DistMove;
				case "initiative":
					return RpgParams.Initiative;
				case "resistmagical":
					return RpgParams.MagicResist;
				case "health":
					return RpgParams.MaxHealth;
				case "misschance":
					return RpgParams.MissChance;
				case "resistphysical":
					return RpgParams.PhysicResist;
				default:
					return RpgParams.MAX_VAL;
			}

		}

        /// <summary>
        /// Entry i is a copy of level 1 merged in turn with levels 2..i+1. Each step copies the
        /// previous total before merging, so earlier totals and the per-level list stay unchanged.
        /// </summary>
        private static void _fillListSummUpgrade(UpgradeUnitDescription data)
		{
            int count = data.listUpgrade.Count;
            data.listSummUpgrade = new List<UpgradeDescOneLevel>(count);
			if (count > 0)
			{
                UpgradeDescOneLevel curr = data.listUpgrade[0].getCopy();
				data.listSummUpgrade.Add(curr);
				for (int i = 1; i < count; i++) 
				{
					curr = curr.getCopy();
                    curr.merge(data.listUpgrade[i]);
					data.listSummUpgrade.Add(curr);
				}
			}
		}


		/// <summary>
		/// True when the creature has a description for level currUpgradeLevel+1 whose level is
		/// above the current one.
		/// </summary>
		public static bool isFoundNextUpgrade(int currUpgradeLevel, uint creatureId)
		{
			UpgradeUnitDescription data = getUpgrDescByCreatureId(creatureId);
            if (data != null && data.getUpgradesCount() != 0)
			{
                UpgradeDescOneLevel oneLvlData = data.getUpgradeDescByLevel(currUpgradeLevel + 1);
                if (oneLvlData != null && oneLvlData.level > currUpgradeLevel)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the outputs with the books and gold the hero has and needs for the next level. It
		/// returns true only when both suffice. With a null hero, an unknown creature or no next
		/// level, every output stays 0 and the result is false.
		/// </summary>
		public static bool verifyEnoughUpgRes(uint creatureId, int currUpgradeLevel, UnitTir tier, HeroDescription heroDescr,
			out ulong currBooksCount, out ulong needBooksCount, out int chance, out ulong currGoldCount, out ulong needGoldCount)
		{
			chance = 0;
			currBooksCount = 0;
			needBooksCount = 0;
			currGoldCount = 0;
			needGoldCount = 0;
			if (heroDescr != null)
			{
				UpgradeUnitDescription data = getUpgrDescByCreatureId(creatureId);
				if (data != null && data.getUpgradesCount() != 0)
				{
					int nextUpgradeLevel = currUpgradeLevel + 1;
					UpgradeDescOneLevel upgDesc = data.getUpgradeDescByLevel(nextUpgradeLevel);
					if (upgDesc != null)
					{
						// If the cost table is missing, the int.MaxValue sentinel becomes
						// 2147483647 books needed.
						needBooksCount = (ulong)UpgradeUnitManager.getUpgradeCostChance(nextUpgradeLevel, tier, out chance);
						currBooksCount = heroDescr.inventory.countItems(BattleLogic.getBaseCoefficients().tacticBookItemId);

						needGoldCount = (ulong)upgDesc.cost;
						currGoldCount = (ulong)heroDescr.GetMoney(MoneyType.Money);

						if (currBooksCount < needBooksCount ||
							currGoldCount < needGoldCount)
						{
							return false;
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same check, with the counts and chance discarded.
		/// </summary>
		public static bool verifyEnoughUpgRes(uint creatureId, int currUpgradeLevel, UnitTir tier, HeroDescription heroDescr)
		{
			ulong currBooksCount, needBooksCount, currGoldCount, needGoldCount;
			int chance;

			return verifyEnoughUpgRes(creatureId, currUpgradeLevel, tier, heroDescr,
				out currBooksCount, out needBooksCount, out chance, out currGoldCount, out needGoldCount);
		}

        /// <summary>
        /// Reads only the cache filled by loadData, and returns null before setInit.
        /// </summary>
        public static UpgradeUnitDescription getUpgrDescByCreatureId(uint creatureId)
		{
			if (!isInit)
			{
				_log.Error("Not init UpgradeUnitDescription data");
				return null;
			}
            UpgradeUnitDescription res;

			if (_dataList.TryGetValue(creatureId, out res))
			{
				return res;
			}
			return null;
		}

        public static UpgradeDescOneLevel getLevelUpgrDesc(uint creatureId, int level)
		{
            UpgradeUnitDescription data = getUpgrDescByCreatureId(creatureId);
			if (data != null)
			{
                return data.getUpgradeDescByLevel(level);
			}
			return null;
		}

        /// <summary>
        /// Gives the cumulative description for a level, not the single-level one.
        /// </summary>
        private static UpgradeDescOneLevel _getSummLevelUpgrDesc(uint creatureId, int level)
		{
            UpgradeUnitDescription data = getUpgrDescByCreatureId(creatureId);
			if (data != null)
			{
                return data.getSummUpgradeDescByLevel(level);
			}
			return null;
		}

		#region unit descr generation
		/// <summary>
		/// Returns a copy of the unit with the summed stats of every level up to the given one. It
		/// returns null when not initialised, when the unit is null, or when no total exists for
		/// that level; the template itself is never changed.
		/// </summary>
		private static ArmyUnit _getDescriptionWithUpgradeParam(ArmyUnit unitInstance, uint level)
		{
			if (!isInit)
			{
				_log.Error("Not init UpgradeUnitDescription data");
				return null;
			}

			if(unitInstance != null)
			{
                UpgradeDescOneLevel levelDescr = _getSummLevelUpgrDesc(unitInstance.uid, (int)level);
				if(levelDescr != null)
				{
					ArmyUnit armyUnitWithUpgrade = unitInstance.getCopy();
					_mergeUpgradeParam(armyUnitWithUpgrade, levelDescr);

					armyUnitWithUpgrade.upgradeLevel = (uint)levelDescr.level;
					armyUnitWithUpgrade.setUpgradeAbilitiesInfo(levelDescr);

					return armyUnitWithUpgrade;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the saved upgrade level for this creature if one exists; otherwise, or if that
		/// fails, it uses a plain copy at level 0. Equipment is always applied last, so percent
		/// bonuses scale upgraded values. Example: attack 10 with +5 upgrade gives 15, then +10%
		/// equipment adds (int)1.5 = 1 for 16.
		/// </summary>
		public static ArmyUnit getInstanceDescription(ArmyUnit armyUnitTemplate, UpgradeUnitDataList upgradeData, HeroEquipment equipment)
		{
			if (armyUnitTemplate == null)
			{
				_log.Error("Null reference for incoming data");
				return null;
			}

			ArmyUnit result = null;

			if (upgradeData != null && upgradeData.listUpgrade != null && upgradeData.listUpgrade.Count > 0)
			{
				UpgradeUnitData unitUpgrData = upgradeData.listUpgrade.Find((UpgradeUnitData d) => { return d.creatureId == armyUnitTemplate.uid; });
				if (unitUpgrData != null)
				{
					result = _getDescriptionWithUpgradeParam(armyUnitTemplate, unitUpgrData.upgradeLevel);
					if (result == null)
					{
						_log.Error("Can't get 'upgrade unit data' for creatureId={0}", unitUpgrData.creatureId);
					}
					else
					{
						// The saved level replaces the level taken from the description.
						result.upgradeLevel = unitUpgrData.upgradeLevel;
					}
				}
			}

			if(result == null)
			{
				result = armyUnitTemplate.getCopy();
				result.upgradeLevel = 0u;
			}

			_mergeEquipmentParamToInstance(result, equipment);

			return result;
		}
		
		/// <summary>
		/// Resolves the template by creature id and then follows the template-based overload.
		/// </summary>
		public static ArmyUnit getInstanceDescription(uint creatureId, UpgradeUnitDataList upgradeData, HeroEquipment equipment)
		{
			ArmyUnit template = ArmyUnit.getDescByCreatureId(creatureId);
			if (template == null)
			{
				_log.Error("Can't get creature by id={0}.", creatureId);
				return null;
			}

			return getInstanceDescription(template, upgradeData, equipment);
		}

		/// <summary>
		/// A null impact list from calcImpacts leaves the unit unchanged.
		/// </summary>
		private static void _mergeEquipmentParamToInstance(ArmyUnit unitInstance, HeroEquipment equipment)
		{
			List<UnitImpactParams.EquipmentUpgrVal> impactParams = UnitImpactParams.calcImpacts(equipment, unitInstance);
			if(impactParams != null)
			{
				_mergeEquipmentParam(unitInstance, impactParams);
			}
		}

        /// <summary>
        /// Upgrade values are applied as absolute deltas only (percent 0), in list order.
        /// </summary>
        private static void _mergeUpgradeParam(ArmyUnit result, UpgradeDescOneLevel upgrDesc)
		{
			if (result == null || upgrDesc == null || upgrDesc.listParams == null)
			{
				return;
			}

			for (int vs = upgrDesc.listParams.Count, i = 0; i < vs; i++)
			{
				UpgradeDescOneLevel.Pair upgrVal = upgrDesc.listParams[i];
				// The range check keeps MAX_VAL and out-of-range values from indexing past the
				// handler table.
				if (upgrVal.prm >= 0 && (int)upgrVal.prm < _addParam.Length)
				{
					_addParam[(int)upgrVal.prm](result, upgrVal.val, 0);
				}
			}
		}

		private static void _mergeEquipmentParam(ArmyUnit result, List<UnitImpactParams.EquipmentUpgrVal> equipParams)
		{
			if (result == null || equipParams == null)
			{
				return;
			}

			for (int vs = equipParams.Count, i = 0; i < vs; i++)
			{
				UnitImpactParams.EquipmentUpgrVal upgrVal = equipParams[i];
				if (upgrVal.prm >= 0 && (int)upgrVal.prm < _addParam.Length)
				{
					_addParam[(int)upgrVal.prm](result, upgrVal.valAbs, upgrVal.valRel);
				}
			}
		}
		#endregion

		#region _addParam_definition
		/// <summary>
		/// Fills every slot with _unknown first, so a parameter without a dedicated handler logs an
		/// error instead of calling a null delegate.
		/// </summary>
		private static void _initAddParam()
		{
			for (RpgParams prm = RpgParams.Attack; prm < RpgParams.MAX_VAL; prm++)
			{
				_addParam[(int)prm] = _unknown;
			}

			_addParam[(int)RpgParams.MaxHealth] = _addParamMaxHealth;
			_addParam[(int)RpgParams.Attack] = _addParamAttack;
			_addParam[(int)RpgParams.Defence] = _addParamDefence;
			_addParam[(int)RpgParams.Initiative] = _addParamInitiative;
			_addParam[(int)RpgParams.DistMove] = _addParamDistMove;
			_addParam[(int)RpgParams.CriticalChance] = _addParamCriticalChance;
			_addParam[(int)RpgParams.PhysicResist] = _addParamPhysicResist;
			_addParam[(int)RpgParams.AlchmicResist] = _addParamAlchmicResist;
			_addParam[(int)RpgParams.MagicResist] = _addParamMagicResist;
			_addParam[(int)RpgParams.LeadershipCost] = _addParamLeadershipCost;
		}

		/// <summary>
		/// Applies the percent first, truncated toward zero, then the absolute delta, and floors
		/// the result at 1. Example: 7 with +15% adds (int)1.05 = 1 to give 8; a further -20 gives
		/// -12, which becomes 1.
		/// </summary>
		private static void _calcAddParamHelper(ArmyUnit result, int valueAbs, int valueRel, ref uint val)
		{
			int iVal = (int)val;
			if (valueRel != 0)
			{
				iVal += (int)((double)iVal * (double)valueRel * 0.01);
			}
			iVal += valueAbs;
			if (iVal <= 0)
			{
				iVal = 1;
			}
			val = (uint)iVal;
		}

		private static void _addParamMaxHealth(ArmyUnit result, int valueAbs, int valueRel)
		{
			_calcAddParamHelper(result, valueAbs, valueRel, ref result.maxHealth);
		}

		private static void _addParamAttack(ArmyUnit result, int valueAbs, int valueRel)
		{
			_calcAddParamHelper(result, valueAbs, valueRel, ref result.attack);
		}

		private static void _addParamDefence(ArmyUnit result, int valueAbs, int valueRel)
		{
			_calcAddParamHelper(result, valueAbs, valueRel, ref result.defence);
		}

		private static void _addParamInitiative(ArmyUnit result, int valueAbs, int valueRel)
		{
			_calcAddParamHelper(result, valueAbs, valueRel, ref result.initiative);
		}

		private static void _addParamDistMove(ArmyUnit result, int valueAbs, int valueRel)
		{
			_calcAddParamHelper(result, valueAbs, valueRel, ref result.distance);
		}

		private static void _addParamCriticalChance(ArmyUnit result, int valueAbs, int valueRel)
		{
			_calcAddParamHelper(result, valueAbs, valueRel, ref result.critChance);
		}

		/// <summary>
		/// Resist handlers follow the same order but floor at 0 instead of 1, so a resist can drop
		/// to zero.
		/// </summary>
		private static void _addParamPhysicResist(ArmyUnit result, int valueAbs, int valueRel)
		{
			int iVal = (int)result.resist[ (int)SkillOwner.Physic ];
			if (valueRel != 0)
			{
				iVal += (int)((double)iVal * (double)valueRel * 0.01);
			}
			iVal += valueAbs;
			if (iVal < 0)
			{
				iVal = 0;
			}
			result.resist[ (int)SkillOwner.Physic ] = (uint)iVal;
		}

		private static void _addParamAlchmicResist(ArmyUnit result, int valueAbs, int valueRel)
		{
			int iVal = (int)result.resist[(int)SkillOwner.Alchemic];
			if (valueRel != 0)
			{
				iVal += (int)((double)iVal * (double)valueRel * 0.01);
			}
			iVal += valueAbs;
			if (iVal < 0)
			{
				iVal = 0;
			}
			result.resist[(int)SkillOwner.Alchemic] = (uint)iVal;
		}

		private static void _addParamMagicResist(ArmyUnit result, int valueAbs, int valueRel)
		{
			int iVal = (int)result.resist[(int)SkillOwner.Magical];
			if (valueRel != 0)
			{
				iVal += (int)((double)iVal * (double)valueRel * 0.01);
			}
			iVal += valueAbs;
			if (iVal < 0)
			{
				iVal = 0;
			}
			result.resist[(int)SkillOwner.Magical] = (uint)iVal;
		}

		private static void _addParamLeadershipCost(ArmyUnit result, int valueAbs, int valueRel)
		{
			_calcAddParamHelper(result, valueAbs, valueRel, ref result.leaderShipCost);
		}

		/// <summary>
		/// Leaves the unit unchanged and only logs the unit's uid.
		/// </summary>
		private static void _unknown(ArmyUnit result, int valueAbs, int valueRel)
		{
			_log.Error("Try merge unknown param for creatureId={0}", result.uid);
		}
		#endregion
		#endregion
	}
}
