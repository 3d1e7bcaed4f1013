/*
 * Loads named groups of unit uids from a storage folder and answers membership queries. loadData
 * runs once and delegates to _createListNamesAllGroups, which reads each group folder's name and
 * units list into a static dictionary keyed by the lower-cased name. isContains and getUnitGroups
 * then search those lists. Names are lower-cased both on load and on lookup, so matching ignores
 * case.
 */
using System.Collections.Generic;
using Storage;
using Common.Logger;

namespace DataStructs
{
    // Хранит группы отрядов
    public class GroupsArmyUnit
    {
        public const string FILE_NAME = "groups";
        // Корневая папка файла групп
        public const string ROOT_NAME = "groups";
        public const string GROUPS_NAME = "name";
        public const string FOLDER_UNITS = "units";

        //группа и список айдишников юнитов
        private static Dictionary<string, List<uint>> _listNamesAllGroups = null;
        private static readonly Logger _log = Logger.get(typeof(GroupsArmyUnit));

        public static bool isInit
        {
            get;
            private set;
        }
        /// <summary>
        /// списко всех групп по именам
        /// </summary>
        public static Dictionary<string, List<uint>> listNamesAllGroups
        {
            get
            {                
                // Returns the live dictionary, so callers see the same lists the queries use; it
                // stays null until _createListNamesAllGroups finds the groups folder.
                return GroupsArmyUnit._listNamesAllGroups;                
            }
        }

        /// <summary>
        /// Does nothing after a successful load, while a failed load can be run again. root is the
        /// parent of the groups folder, not the groups folder itself.
        /// </summary>
        public static bool loadData(CStorageFolder root)
        {
            if (GroupsArmyUnit.isInit)
                return true;
            if (root == null)
            {
                GroupsArmyUnit._log.Error("Null reference to groups folder.");
                return false;
            }
            GroupsArmyUnit.isInit = _createListNamesAllGroups(root);
            return GroupsArmyUnit.isInit;
        }
        // принадлежит ли юнит такой то группе
        public static bool isContains(string groupName, uint id)
        {            
            // Returns false for an empty name or before loading. For example, isContains("Elite",
            // 12) looks up "elite" and scans that list for 12.
            if (string.IsNullOrEmpty(groupName) || isInit == false)
                return false;
            groupName = groupName.ToLower();

            if (GroupsArmyUnit.listNamesAllGroups.ContainsKey(groupName))
            {
                List<uint> l = GroupsArmyUnit.listNamesAllGroups[groupName];
                return l.IndexOf(id) != -1;
            }
            return false;
        }
        // получить список групп в которых состоит данный юнит
        public static List<string> getUnitGroups(uint id)
        {
            // Collects every group whose list contains id, in dictionary order. Unlike isContains,
            // it does not check isInit and reads the dictionary directly.
            List<string> res = new List<string>();
            foreach (KeyValuePair<string, List<uint>> keyValue in GroupsArmyUnit.listNamesAllGroups)
            {
                if (keyValue.Value.IndexOf(id) != -1)
                {
                    res.Add(keyValue.Key);
                }
            }
            return res;
        }

        private static bool _createListNamesAllGroups(CStorageFolder root)
        {
            CStorageFolder groupsFolder = (CStorageFolder)root.GetItem(GroupsArmyUnit.ROOT_NAME);
            if (groupsFolder == null)
            {
                GroupsArmyUnit._log.Error("Can't get root folder (ROOT_NAME)");
                return false;
            }
            // The dictionary is created before the empty check, so an empty groups folder leaves
            // an empty dictionary while loading reports failure.
            GroupsArmyUnit._listNamesAllGroups = new Dictionary<string, List<uint>>(groupsFolder.Count);
            if (groupsFolder.Count == 0)
            {
                GroupsArmyUnit._log.Error("Data count for groups is zero.");
                return false;
            }

            // Each child is a group folder. A group is skipped when its name is empty, its units
            // folder is missing, its lower-cased name is already taken or it has no non-zero ids;
            // the first group with a given name is kept.
            for (int i = 0; i < groupsFolder.Count; ++i)
            {
                CStorageItem csItem = groupsFolder.GetItem(i);
                if (csItem == null)
                {
                    GroupsArmyUnit._log.Error("Can't get next folder number={0}", i);
                    continue;
                }

                CStorageFolder folder = (CStorageFolder)csItem;
                string groupName = folder.GetItemAsString(GroupsArmyUnit.GROUPS_NAME, string.Empty);
                if (string.IsNullOrEmpty(groupName))
                    continue;
                groupName = groupName.ToLower();

                CStorageFolder unitsFolder = (CStorageFolder)folder.GetItem(GroupsArmyUnit.FOLDER_UNITS);
                if (unitsFolder == null)
                {
                    GroupsArmyUnit._log.Error("Can't get folder '{0}' for group '{1}'", FOLDER_UNITS, groupName);
                    continue;
                }

                if (GroupsArmyUnit._listNamesAllGroups.ContainsKey(groupName) == true)
                {
                    GroupsArmyUnit._log.Error("Group '{0}' already present", groupName);
                    continue;
                }

                List<uint> buffer = new List<uint>(unitsFolder.Count);
                for (int u = 0; u < unitsFolder.Count; ++u)
                {
                    CStorageItem csItem1 = unitsFolder.GetItem(u);
                    if (csItem1 == null)
                    {
                        GroupsArmyUnit._log.Error("Can't get next item number={0} for group '{1}'", u, groupName);
                        continue;
                    }

                    // Zero ids are dropped one by one, and the rest keep file order, duplicates
                    // included.
                    uint d = csItem1.asUInt();
                    if (d == 0)
                    {
                        GroupsArmyUnit._log.Error("Zero unit id for group '{0}'", groupName);
                        continue;
                    }
                    buffer.Add(d);
                }
                if (buffer.Count == 0)
                {
                    GroupsArmyUnit._log.Error("Not found units for group '{0}'", groupName);
                    continue;
                }
                GroupsArmyUnit._listNamesAllGroups.Add(groupName, buffer);
            }

            // Loading counts as success if at least one group was kept.
            return GroupsArmyUnit._listNamesAllGroups.Count > 0;
        }
    }
}
