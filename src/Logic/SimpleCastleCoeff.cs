/*
 * Holds sphere reward tuning values for castle battles, read once from a storage folder. The
 * values cover aggressor and defender rewards and a list of three sphere item ids. Each read in
 * _loadAll supplies a fallback as its second argument, so missing keys still yield values.
 * loadData must succeed before getRandomSphereId is used, because the id list does not exist until
 * then. After a successful load, later loadData calls return true without reading the folder
 * again.
 */
using System.Collections.Generic;
using Common.Logger;

namespace Logic
{
	public class SimpleCastleCoeff
	{
		private static readonly Logger _log = Logger.get(typeof(SimpleCastleCoeff));

		/// <summary>
		/// Set only by a successful _loadAll. It stays false after a null folder, so a later call
		/// can still load.
		/// </summary>
		private bool _isInit;

		public SimpleCastleCoeff()
		{
			_isInit = false;
		}

		public double battleReward_Sphere_aggressor_deltaLevelCoeff { get; private set; }
		public int battleReward_Sphere_aggressor_deltaLevelAddin { get; private set; }
		public int battleReward_Sphere_aggressor_maxCount { get; private set; }
		public List<uint> battleReward_Sphere_itemIds { get; private set; }
		public double battleReward_Sphere_defender_win_deltaLevelCoeff { get; private set; }
		public double battleReward_Sphere_defender_win_deltaLevelAddin { get; private set; }
		public int battleReward_Sphere_defender_win_deltaLevelAddin_rndMin { get; private set; }
		public int battleReward_Sphere_defender_win_deltaLevelAddin_rndMax { get; private set; }
		public int battleReward_Sphere_defender_win_maxCount { get; private set; }
		public int battleReward_Sphere_defender_win_minCount { get; private set; }
		public double battleReward_Sphere_defender_loose_deltaLevelCoeff { get; private set; }
		public double battleReward_Sphere_defender_loose_deltaLevelAddin { get; private set; }
		public int battleReward_Sphere_defender_loose_deltaLevelAddin_rndMin { get; private set; }
		public int battleReward_Sphere_defender_loose_deltaLevelAddin_rndMax { get; private set; }
		public int battleReward_Sphere_defender_loose_maxCount { get; private set; }
		public int battleReward_Sphere_defender_loose_minCount { get; private set; }

		/// <summary>
		/// Picks one of the configured sphere item ids with equal chance each. It returns
		/// uint.MaxValue only when the list is empty.
		/// </summary>
		public uint getRandomSphereId()
		{
			uint sphereId = uint.MaxValue;
			int count = battleReward_Sphere_itemIds.Count;
			if (count > 0)
			{
				sphereId = battleReward_Sphere_itemIds[SharedTypes.RandomStatic.Next(count)];
			}
			return sphereId;
		}

		public bool loadData(Storage.CStorageFolder fld)
		{
			if (!_isInit)
			{
				if (fld == null)
				{
					_log.Error("SimpleCastleCoeff.loadData(): not set folder for load SimpleCastleCoeff");
				}
				else
				{
					_isInit = _loadAll(fld);
				}
			}
			return _isInit;
		}

		/// <summary>
		/// Always reports success, so once a folder is given loadData marks the object initialised.
		/// </summary>
		private bool _loadAll(Storage.CStorageFolder fld)
		{
			battleReward_Sphere_aggressor_deltaLevelCoeff = fld.GetItemAsDouble("battleReward_Sphere_aggressor_deltaLevelCoeff", 0.33);
			battleReward_Sphere_aggressor_deltaLevelAddin = fld.GetItemAsInt("battleReward_Sphere_aggressor_deltaLevelAddin", 3);
			battleReward_Sphere_aggressor_maxCount = fld.GetItemAsInt("battleReward_Sphere_aggressor_maxCount", 8);
			// The list is rebuilt with exactly three ids, in the order itemId1, itemId2, itemId3.
			battleReward_Sphere_itemIds = new List<uint>();
			battleReward_Sphere_itemIds.Add(fld.GetItemAsUInt("battleReward_Sphere_itemId1", 963450004u));
			battleReward_Sphere_itemIds.Add(fld.GetItemAsUInt("battleReward_Sphere_itemId2", 1187728013u));
			battleReward_Sphere_itemIds.Add(fld.GetItemAsUInt("battleReward_Sphere_itemId3", 1187728014u));
			battleReward_Sphere_defender_win_deltaLevelCoeff = fld.GetItemAsDouble("battleReward_Sphere_defender_win_deltaLevelCoeff", 0.33f);
			battleReward_Sphere_defender_win_deltaLevelAddin = fld.GetItemAsDouble("battleReward_Sphere_defender_win_deltaLevelAddin", 6d);
			battleReward_Sphere_defender_win_deltaLevelAddin_rndMin = fld.GetItemAsInt("battleReward_Sphere_defender_win_deltaLevelAddin_rndMin", -1);
			battleReward_Sphere_defender_win_deltaLevelAddin_rndMax = fld.GetItemAsInt("battleReward_Sphere_defender_win_deltaLevelAddin_rndMax", 1);
			battleReward_Sphere_defender_win_maxCount = fld.GetItemAsInt("battleReward_Sphere_defender_win_maxCount", 4);
			battleReward_Sphere_defender_win_minCount = fld.GetItemAsInt("battleReward_Sphere_defender_win_minCount", 9);
			battleReward_Sphere_defender_loose_deltaLevelCoeff = fld.GetItemAsDouble("battleReward_Sphere_defender_loose_deltaLevelCoeff", 0.33f);
			battleReward_Sphere_defender_loose_deltaLevelAddin = fld.GetItemAsDouble("battleReward_Sphere_defender_loose_deltaLevelAddin", 3d);
			battleReward_Sphere_defender_loose_deltaLevelAddin_rndMin = fld.GetItemAsInt("battleReward_Sphere_defender_loose_deltaLevelAddin_rndMin", -1);
			battleReward_Sphere_defender_loose_deltaLevelAddin_rndMax = fld.GetItemAsInt("battleReward_Sphere_defender_loose_deltaLevelAddin_rndMax", 1);
			battleReward_Sphere_defender_loose_maxCount = fld.GetItemAsInt("battleReward_Sphere_defender_loose_maxCount", 1);
			battleReward_Sphere_defender_loose_minCount = fld.GetItemAsInt("battleReward_Sphere_defender_loose_minCount", 6);
			return true;
		}
	}
}
