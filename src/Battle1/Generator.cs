/*
 * Loads two static lookup tables from storage folders. One maps a pawn group name to a list of
 * unit ids. The other maps a folder name to obstacle names, split by a "1_" or "2_" prefix. Each
 * table is filled by its class's static load, which runs once and then returns true on every later
 * call; bad entries are logged and skipped rather than failing the load. The tables are shared by
 * all instances, and containsGroup only answers after the pawn table has been loaded.
 */
using System.Collections.Generic;

using Common.Logger;

using Storage;

namespace Battle1
{
    public class PawnsGenerator
    {
        public const string GROUPS_FILE_NAME = "pawn_groups.xml";

        public const string GROUP_NAME = "name";
        public const string FOLDER_UNITS = "units";

        private ArenaBoardBase _board;

        public PawnsGenerator(ArenaBoardBase board)
        {
            _board = board;
        }

        /// <summary>
        /// Returns false with an error when called before load, even for a valid name; after that
        /// it is a plain case-sensitive key lookup.
        /// </summary>
        public bool containsGroup(string group)
        {
            if (!isInit)
            {
                _log.Error("PawnsGenerator.containsGroup(): pawns group info not inited.");
                return false;
            }

            return _groups.ContainsKey(group);
        }

        public static bool isInit
        {
            get;
            private set;
        }

        private static readonly Logger _log = Logger.get(typeof(PawnsGenerator));

        /// <summary>
        /// Static, so it is filled once and seen by every PawnsGenerator; every stored list holds
        /// at least one unit id.
        /// </summary>
        private static Dictionary<string, List<uint>> _groups = new Dictionary<string, List<uint>>();

        public static bool load(CStorageFolder fld)
        {
            if (isInit)
            {
                return true;
            }

            if (fld == null)
            {
                _log.Error("PawnsGenerator.load(): null reference to folder data.");
                return false;
            }

            // i caches the item count; each item is expected to be a folder, and the cast throws
            // InvalidCastException for any other item type.
            for (int i = fld.Count, j = 0; j < i; ++j)
            {
                CStorageItem item = fld.GetItem(j);
                if (item == null)
                {
                    _log.Error("PawnsGenerator.load(): Can't get next folder number={0}", j);
                    continue;
                }

                CStorageFolder groupFld = (CStorageFolder)item;
                string groupName = groupFld.GetItemAsString(GROUP_NAME, string.Empty);
                if (string.IsNullOrEmpty(groupName))
                {
                    _log.Error("PawnsGenerator.load(): Can't get pawn group name, folder number='{0}'", j);
                    continue;
                }

                List<uint> units = null;
                CStorageFolder unitsFld = groupFld.GetFolder(FOLDER_UNITS);
                if (unitsFld != null)
                {
                    int unitsCount = unitsFld.Count;
                    units = new List<uint>(unitsCount);
                    for (int k = 0; k < unitsCount; ++k)
                    {
                        // uint.MaxValue entries are dropped, so a units folder holding only such
                        // entries ends up as an empty list and the group is skipped below.
                        uint val = unitsFld.GetItem(k).asUInt();
                        if (val != uint.MaxValue)
                        {
                            units.Add(val);
                        }
                    }
                }

                // On a duplicate name the first group wins and the later one's units are
                // discarded.
                if (_groups.ContainsKey(groupName))
                {
                    _log.Error("PawnsGenerator.load(): group name='{0}' alrady contains in dictionary.", groupName);
                    continue;
                }

                if (units == null || units.Count == 0)
                {
                    _log.Error("PawnsGenerator.load(): not set units for group name='{0}'.", groupName);
                    continue;
                }

                _groups.Add(groupName, units);
            }

            // isInit is set even when every group was skipped, so later calls return true without
            // reloading.
            isInit = true;
            return true;
        }

        public static bool loadGroupsData()
        {
            if (isInit)
            {
                return true;
            }

            // Entry point that fetches the pawn groups folder itself and then defers to load.
            Storage.CStorageFolder generatorFld = ResourceLoader.getPawnGroupsFolder();
            if(generatorFld == null)
            {
                _log.Error("PawnsGenerator.loadGroupsData(): Can't get folder for pawn groups info.");
                return false;
            }

            return load(generatorFld);
        }
    }

    public class ObstacleGenerator
    {
        private ArenaBoardBase _board;

        public ObstacleGenerator(ArenaBoardBase board)
        {
            _board = board;
        }

        public static bool isInit
        {
            get;
            private set;
        }

        private static readonly Logger _log = Logger.get(typeof(ObstacleGenerator));

        public class Data
        {
            public List<string> ones = new List<string>();
            public List<string> doubles = new List<string>();
        }

        /// <summary>
        /// Keyed by the group folder's Name; unlike the pawn table, a group with no valid obstacle
        /// names is still added with empty lists.
        /// </summary>
        private static Dictionary<string, Data> _groups = new Dictionary<string, Data>();

        public static bool load(CStorageFolder fld)
        {
            if(isInit)
            {
                return true;
            }

            if(fld == null)
            {
                _log.Error("ObstacleGenerator.load(): null reference to folder data.");
                return false;
            }

            for(int i = fld.Count, j = 0; j < i; ++j)
            {
                CStorageItem item = fld.GetItem(j);
                if(item == null)
                {
                    _log.Error("ObstacleGenerator.load(): Can't get next folder number={0}", j);
                    continue;
                }

                CStorageFolder groupFld = (CStorageFolder)item;
                string groupName = groupFld.Name;
                int itemsCount = groupFld.Count;
                Data data = new Data();
                
                for(int k = 0; k < itemsCount; ++k)
                {
                    // Names are sorted by prefix only: "1_" goes to ones and "2_" to doubles.
                    // Empty strings are skipped silently, and anything else is logged and ignored.
                    string val = groupFld.GetItem(k).asString();
                    if (string.IsNullOrEmpty(val))
                    {
                        continue;
                    }

                    if(val.StartsWith("1_"))
                    {
                        data.ones.Add(val);
                        continue;
                    }

                    if(val.StartsWith("2_"))
                    {
                        data.doubles.Add(val);
                        continue;
                    }

                    _log.Error("ObstacleGenerator.load(): Bad obstacle name='{0}', group='{1}'", val, groupName);
                }

                // As with pawn groups, the first folder with a given name is kept.
                if(_groups.ContainsKey(groupName))
                {
                    _log.Error("ObstacleGenerator.load(): group name='{0}' alrady contains in dicdionary.", groupName);
                    continue;
                }

                _groups.Add(groupName, data);
            }

            isInit = true;
            return true;
        }
    }
}
