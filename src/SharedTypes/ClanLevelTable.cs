/*
 * Loads the clan level table from a storage folder whose child folders each hold level,
 * min_points, license_item_id and cost, then answers lookups of level and per-level data. The
 * constructor runs _load and then _init, and isInit is true only when both succeed. Every public
 * method checks isInit first and falls back to level 1 or null. _init sorts entries by level and
 * requires levels 1..N with no gap and strictly rising minimum points, which the lookups rely on.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Logger;
using Storage;

namespace SharedTypes
{
	public class ClanLevelTable
	{
		#region Data Types

		public class Entry
		{
			public Entry(uint level, Int64 minPoints, uint licenseItemId, uint cost)
			{
				this.level = level;
				this.minPoints = minPoints;
				this.licenseItemId = licenseItemId;
				this.cost = cost;
			}

			public UInt32 level { get; private set; }

			public Int64 minPoints { get; private set; }

			public UInt32 licenseItemId { get; private set; }

			public UInt32 cost { get; private set; }
		}

		#endregion

		#region Fields

		private List<Entry> _dataList;

		private static readonly Common.Logger.Logger _log = Logger.get(typeof(ClanLevelTable));

		#endregion

		#region Constants

		private const string STR_LEVEL = "level";

		private const string STR_MIN_POINTS = "min_points";

		private const string STR_LICENCE = "license_item_id";

		private const string STR_COST = "cost";

		#endregion

		#region Properties

		public Boolean isInit { get; private set; }

		#endregion

		#region Methods

		public ClanLevelTable(Storage.CStorageFolder folder)
		{
			isInit = false;

			if (_load(folder))
			{
				isInit = _init();
			}
			else
			{
				_log.FatalA(".ctor(): Can't loading data for initialising.");
			}
		}

		public uint getMaxLevel()
		{
			if (!isInit)
			{
				_log.Error("getMaxLevel(): instance not inited.");
				return 1;
			}
			return _dataList[_dataList.Count-1].level;
		}

		/// <summary>
		/// Returns the highest level whose minPoints is at or below currPoints; points below the
		/// first threshold give the first level. Example: with thresholds 0, 100 and 250, 150 gives
		/// level 2, 300 gives level 3 and -5 gives level 1.
		/// </summary>
		public uint getLevelByPoints(Int64 currPoints)
		{
			if (!isInit)
			{
				_log.Error("getLevelByPoints(): instance not inited.");
				return 1;
			}
			if (_dataList.Count == 1)
			{
				return _dataList[0].level;
			}

			if (currPoints < _dataList[0].minPoints)
			{
				return _dataList[0].level;
			}

			Int32 lastValidIndex = 0;
			for (Int32 i = 1; i < _dataList.Count; i++)
			{
				if ((currPoints >= _dataList[lastValidIndex].minPoints) && (currPoints < _dataList[i].minPoints))
				{
					return _dataList[lastValidIndex].level;
				}
				lastValidIndex = i;
			}

			return _dataList[_dataList.Count - 1].level;
		}

		public Entry getDataByLevel(uint level)
		{
			if (!isInit)
			{
				_log.Error("getDataByLevel(): instance not inited.");
				return null;
			}

			return _getDataByLevel(level);
		}

		private Entry _getDataByLevel(uint level)
		{
			if ((level < 1) || (level > _dataList.Count))
			{
				return null;
			}
			// Indexing by level - 1 works because _init guarantees that position i holds level i +
			// 1.
			return _dataList[(int)level - 1];
		}

		private bool _init()
		{
			if (_dataList.Count == 0)
			{
				_log.Error("_init(): init data not found.");
				return false;
			}

			if (_dataList.Count == 1)
			{
				_log.Warn("_init(): found only one clan level.");
			}

			// check data
			_dataList.Sort((e1, e2) => (e1.level > e2.level) ? 1 : (e1.level < e2.level) ? -1 : 0 );

			// After sorting, levels must run 1, 2, 3 and so on without gaps or duplicates; for
			// example, 1, 2, 4 fails at 3.
			uint level = 1;
			for (int i = 0; i < _dataList.Count; i++)
			{
				if (level != _dataList[i].level)
				{
					_log.Error("_init(): level={0} not found",level);
					return false;
				}
				level++;
			}

			// Points thresholds must rise strictly with level, so each points value maps to
			// exactly one level.
			Int64 prevMinPoints = _dataList[0].minPoints;
			for (int i = 1; i < _dataList.Count; i++)
			{
				if (prevMinPoints >= _dataList[i].minPoints)
				{
					_log.Error("_init(): minPoints={0} for level={1} more or equal minPoints={2} for level={3}", prevMinPoints,
						_dataList[i-1].level, _dataList[i].minPoints, _dataList[i].level);
					return false;
				}
				prevMinPoints = _dataList[i].minPoints;
			}

			return true;
		}

		private bool _load(Storage.CStorageFolder folder)
		{
			bool result = false;
			if (folder == null)
			{
				_log.ErrorA("_load(): folder not found");
			}
			else if (folder.Count == 0)
			{
				_log.ErrorA("_load(): folder '{0}' is empty",folder.Name);
			}
			else
			{
				// The first bad entry stops loading, leaves a partial list and makes the whole
				// load fail.
				_dataList = new List<Entry>(folder.Count);

				bool isError = false;
				for(Int32 i=0; i<folder.Count; i++)
				{
					CStorageItem item = folder.GetItem(i);
					
					Entry entry = null;
					if (_loadEntry((CStorageFolder)item, out entry))
					{
						_dataList.Add(entry);
					}
					else
					{
						_log.ErrorA("_load(): error while loading entry index={0} in folder '{1}'", i, folder.Name);
						isError = true;
						break;
					}
				}

				result = !isError;
			}

			return result;
		}

		private bool _loadEntry(CStorageFolder folder, out Entry entry)
		{
			entry = null;

			bool result = false;

			if (folder == null)
			{
				_log.Error("_loadEntry(): folder is null.");
			}
			else
			{
				// Each read uses a default that counts as invalid: level 0, Int64.MaxValue points,
				// or UInt32.MaxValue for the license id and cost. A stored value equal to its
				// default is rejected too.
				UInt32 level = folder.GetItemAsUInt(STR_LEVEL, 0);
				if (level < 1)
				{
					_log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_LEVEL);
				}
				else
				{
					Int64 minPoints = folder.GetItemAsInt64(STR_MIN_POINTS, Int64.MaxValue);
					if (minPoints == Int64.MaxValue)
					{
						_log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_MIN_POINTS);
					}
					else
					{
						UInt32 licenceItemId = folder.GetItemAsUInt(STR_LICENCE, UInt32.MaxValue);
						if (licenceItemId == UInt32.MaxValue)
						{
							_log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_LICENCE);
						}
						else
						{
							UInt32 cost = folder.GetItemAsUInt(STR_COST, UInt32.MaxValue);
							if (cost == UInt32.MaxValue)
							{
								_log.Error("_loadEntry(): incorrect data for item name='{0}'", STR_COST);
							}
							else
							{
								entry = new Entry(level, minPoints, licenceItemId, cost);
								result = true;
							}
						}
					}
				}
			}

			return result;
		}
		#endregion



	}
}
