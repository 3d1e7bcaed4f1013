/*
 * Stores the per-level parameter upgrades of one non-spell ability, read from a storage folder
 * whose children each describe one level. deserialize builds OneLevel entries, drops any that fail
 * to parse and sorts the rest by upgradeLevel. The lookup and enumeration methods read that sorted
 * list and yield nothing until deserialize has filled it. The level-limited enumUpgrades walks the
 * list from its start, so the caller receives every level up to and including the requested one in
 * ascending order. Storage key names and parameter name mapping are shared with UpgradeSpellData.
 */
namespace RPG
{
    using System;
    using System.Collections.Generic;

    #region Usings

    using Common.Logger;

    using Storage;

    #endregion

    // **************************************************************************
    // ** Abilities Upgrade class

    public class UpgradeAbilityData
    {
        #region Constants

        #endregion

        // **************************************************************************
        #region Fields

        private static readonly Logger _log = Logger.get(typeof(UpgradeAbilityData));

        /// <summary>
        /// Null until deserialize runs on a non-empty folder; kept sorted by upgradeLevel, which
        /// the level-limited enumUpgrades relies on to stop early.
        /// </summary>
        private List<OneLevel> _list; 

        #endregion

        // **************************************************************************
        #region Properties

        #endregion

        // **************************************************************************
        #region Constructor

        public UpgradeAbilityData()
        { }

        #endregion

        // **************************************************************************
        #region Methods

        public OneLevel getUpgradeDataByLevel(uint upgradeLevel)
        {
            OneLevel result = null;
            if (null != _list && 0 != _list.Count)
            {
                // Returns the first entry whose upgradeLevel matches exactly, or null; a later
                // duplicate of the same level is never returned by this lookup.
                result = _list.Find(d => upgradeLevel == d.upgradeLevel);
            }
            return result;
        }

        public void enumUpgrades(Action<OneLevel> action)
        {
            if (null != action
                && null != _list
                && 0 != _list.Count)
            {
                _list.ForEach(d =>
                {
                    action(d);
                });
            }
        }

        /// <summary>
        /// Enums upgrades list from 0 index on upgradeLevel value.
        ///  For this call need check upgradeLevel to valid.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="upgradeLevel"></param>
        public void enumUpgrades(Action<OneLevel> action, uint upgradeLevel)
        {
            // The exact-level lookup is both the validity check and the _list null guard: if no
            // entry has exactly this level, nothing is enumerated, even when lower levels exist.
            if (null != action && null != getUpgradeDataByLevel(upgradeLevel))
            {
                for (int index = 0; index < _list.Count; ++index)
                {
                    OneLevel item = _list[index];
                    // Because the list is sorted, the first entry above the limit ends the walk;
                    // with levels 1, 2, 3 and upgradeLevel 2 the action sees 1 and 2.
                    if (item.upgradeLevel > upgradeLevel)
                    {
                        break;
                    }
                    action(item);
                }
            }
        }

        #endregion Methods

        // **************************************************************************
        #region Handlers

        #endregion

        // **************************************************************************
        #region Private/Protected

        internal bool deserialize(CStorageFolder folder)
        {
            bool result = false;

            if (null != folder)
            {
                int count = folder.Count;
                if (0 != count)
                {
                    // The list is replaced only when the folder has children; a null or empty
                    // folder leaves any earlier list untouched and returns false.
                    this._list = new List<OneLevel>(count);

                    for (int index = 0; index < count; ++index)
                    {
                        // Each child is cast to CStorageFolder; a null child or one whose OneLevel
                        // parse fails is skipped rather than aborting the load.
                        CStorageFolder item = (CStorageFolder)folder.GetItem(index);

                        if (null == item)
                        {
                            continue;
                        }

                        OneLevel level = new OneLevel();
                        if (!level.deserialize(item))
                        {
                            continue;
                        }

                        this._list.Add(level);
                    }

                    if (this._list.Count > 1)
                    {
                        // Sorting restores ascending upgradeLevel order whatever order the
                        // children had in storage.
                        this._list.Sort(OneLevel.sortComparer);
                    }

                    // Succeeds only if at least one level survived parsing; the new list is kept
                    // even when it ends up empty.
                    result = this._list.Count > 0;
                }
            }
            return result;
        }

        // **************************************************************************
        /// <summary>
        /// Data structure for one level upgrade.
        /// </summary>
        public class OneLevel
        {
            #region Constants

            #endregion

            // **************************************************************************
            #region Fields

            #endregion

            // **************************************************************************
            #region Properties
            
            public uint upgradeLevel;
            /// <summary>
            /// Parameter deltas of this level alone; HateMod values are stored multiplied by 1000
            /// so every value fits in an int.
            /// </summary>
            public List<UpgradeAbilityParams.Param> listParams; 

            #endregion

            // **************************************************************************
            #region Constructor

            public OneLevel()
            { }

            #endregion

            // **************************************************************************
            #region Methods

            public static int sortComparer(OneLevel item1, OneLevel item2)
            {
                // Orders ascending by upgradeLevel; deserialize sorts with it so level-limited
                // enumeration can stop at the first higher level.
                return item1.upgradeLevel.CompareTo(item2.upgradeLevel);
            }

            public override string ToString()
            {
                string paramsText = string.Empty;
                // Used for log text; null and empty parameter lists are spelled out so the two
                // cases can be told apart.
                if (null == this.listParams)
                {
                    paramsText = "null";
                }
                else if (0 == this.listParams.Count)
                {
                    paramsText = "zero item";
                }
                else
                {
                    foreach (var item in this.listParams)
                    {
                        paramsText += string.Format("({0}, ", item.ToString());
                    }
                }
                return string.Format("upgradeLevel = {0}; listParams = {1}", upgradeLevel, paramsText);
            }

            #endregion Methods

            // **************************************************************************
            #region Handlers

            #endregion

            // **************************************************************************
            #region Private/Protected

            internal bool deserialize(CStorageFolder folder)
            {
                bool result = false;
                // A missing level key yields 0; the key names come from UpgradeSpellData so
                // ability and spell upgrades share one storage layout.
                this.upgradeLevel = folder.GetItemAsUInt(UpgradeSpellData.UPGRADE_LEVEL, 0);
                int count = folder.Count;

                this.listParams = new List<UpgradeAbilityParams.Param>();

                for (int index = 0; index < count; ++index)
                {
                    CStorageItem listOneItem = folder.GetItem(index);
                    // Only children named by LIST_PARAMS_FOLDER that are themselves folders hold
                    // parameters; other children, such as the level value, are passed over.
                    if (null != listOneItem && UpgradeSpellData.LIST_PARAMS_FOLDER == listOneItem.Name)
                    {
                        CStorageFolder entry = listOneItem as CStorageFolder;
                        if (null != entry)
                        {
                            string paramName = entry.GetItemAsString(UpgradeSpellData.PARAM_NAME, string.Empty);
                            var param = UpgradeSpellData._str2UpgradedParams(paramName);
                            // MAX_VAL is the result for an unrecognised or empty name, so such
                            // entries are dropped without logging.
                            if (UpgradedParams.MAX_VAL == param)
                            {
                                continue;
                            }

                            int paramValue = 0;
                            if (UpgradedParams.HateMod == param)
                            {
                                float floatValue = entry.GetItemAsFloat(UpgradeSpellData.PARAM_VALUE, float.NaN);
                                if (float.IsNaN(floatValue))
                                {
                                    continue;
                                }
                                // HateMod is read as a float and scaled to thousandths, e.g. 0.25
                                // becomes 250; a missing value reads as the NaN default and skips
                                // the entry.
                                paramValue = Convert.ToInt32(floatValue * 1000.0f);
                            }
                            else
                            {
                                paramValue = entry.GetItemAsInt(UpgradeSpellData.PARAM_VALUE, int.MinValue);
                            }

                            // int.MinValue is the default returned when the delta key is absent,
                            // so such entries are skipped.
                            if (int.MinValue == paramValue)
                            {
                                continue;
                            }

                            UpgradeAbilityParams.Param item = new UpgradeAbilityParams.Param();
                            item.param = param;
                            item.value = paramValue;

                            this.listParams.Add(item);
                        }
                    }
                }

                // The level counts as parsed only when at least one parameter was kept.
                if (null != this.listParams && 0 != this.listParams.Count)
                {
                    result = true;
                }

                return result;
            } 

            #endregion
        }

        #endregion
    }
}
