/*
 * Loads and stores the upgrade levels of one spell from a storage folder laid out like the JSON
 * example: one child per level, each with a list of named parameter deltas. load parses each child
 * with _loadOneLevelData, drops levels that fail validation and sorts the rest by upgradeLevel;
 * getUpgradeDataByLevel then finds a level by position. _str2UpgradedParams maps storage parameter
 * names to UpgradedParams. UpgradeAbilityData uses it and the public key constants too, so ability
 * and spell upgrades share one entry format.
 */
namespace RPG
{
    using System;
    using System.Collections.Generic;

    using Common.Logger;

    using HashObject = System.Collections.Generic.Dictionary<string, object>;
    using String = System.String;
    using Storage;

    /// <summary>
    ///     JSON Example
    ///     
    ///     upgradeSpells: {
	///		 'upgrade_entry_1_1' :{
	///			'spellId' : 3,													// Id Ability
	///			'level' : 1,													// Level spell - all pararms = cast + upgrade -> FINAL PARAMS
	///			'cost' : 10000,													// Cost upgrade
	///			'minLevel': 10,													// Player Level Restricted (req Player Level)
	///			
	///			'entry' : [
	///				{'upgradeName' : 'OneVolleyRadius', 'delta' : 30},			// +30 радиус волны
	///				{'upgradeName' : 'MinRange', 'delta' : 15}					// +15 минимальная дистанция
	///			],	
	///		 },
    ///
    ///	
    ///}
    ///</summary>
    public class UpgradeSpellData
    {
        #region Constants

        /// <summary>
        /// Keys read only by this class; the public keys below are also read by
        /// UpgradeAbilityData.OneLevel.
        /// </summary>
        protected const String MINLEVEL = "minLevel";
        protected const String COST = "cost";

        public const String UPGRADE_LEVEL = "level";
        public const String LIST_PARAMS_FOLDER = "entry";
        public const String PARAM_NAME = "upgradeName";
        public const String PARAM_VALUE = "delta";

        // Param UpgradeName
        protected const String UP_Buf_Attack = "Buf_Attack";
        protected const String UP_Buf_Crit = "Buf_Crit";
        protected const String UP_Buf_Defence = "Buf_Defence";
        protected const String UP_Buf_Duration = "Buf_Duration";
        protected const String UP_Buf_ResistAlchemic = "Buf_ResistAlchemic";
        protected const String UP_Buf_ResistMagic = "Buf_ResistMagic";
        protected const String UP_Buf_ResistPhysic = "Buf_ResistPhysic";

        protected const String UP_Control_DistanceMove = "Control_DistanceMove";
        protected const String UP_Control_Duration = "Control_Duration";
        protected const String UP_Cooldown = "Cooldown";

        protected const String UP_Debuf_Attack = "Debuf_Attack";
        protected const String UP_Debuf_Crit = "Debuf_Crit";
        protected const String UP_Debuf_Defence = "Debuf_Defence";
        protected const String UP_Debuf_Duration = "Debuf_Duration";
        protected const String UP_Debuf_ResistAlchemic = "Debuf_ResistAlchemic";
        protected const String UP_Debuf_ResistMagic = "Debuf_ResistMagic";
        protected const String UP_Debuf_ResistPhysic = "Debuf_ResistPhysic";

        protected const String UP_Dmg_DamageMin = "Dmg_DamageMin";
        protected const String UP_Dmg_DamageMax = "Dmg_DamageMax";
        protected const String UP_Dmg_MaxWithoutPenalty = "Dmg_MaxWithoutPenalty";

        /// <summary>
        /// HateMod is the only parameter whose delta is read as a float; both loaders scale it by
        /// 1000.
        /// </summary>
        protected const String UP_HateMod = "HateMod";
        protected const String UP_MaxRange = "MaxRange";
        protected const String UP_MinRange = "MinRange";
        protected const String UP_RadiusArea = "RadiusArea";
        
        protected const String UP_HealHeal = "Heal_Heal";

        protected const String UP_HotHeal = "Hot_Heal";
        protected const String UP_HotAddHeal = "Hot_HealAdd";

        protected const String UP_DotDmgMin = "Dot_DmgMin";
        protected const String UP_DotDmgMax = "Dot_DmgMax";
        protected const String UP_DotAddDmg = "Dot_DmgAdd";

        protected const String UP_VampireVal = "Vampire_Value";
        protected const String UP_VampireAddVal = "Vampire_ValueAdd";
        protected const String UP_VampireConvertCoeff = "Vampire_ConvertCoeff";

        protected const String UP_ShotCount = "ShotCount";

        #endregion Constants

        // **************************************************************************
        #region Fields

        private static readonly Logger _log = Logger.get(typeof(UpgradeSpellData));
        
        #endregion Fields

        // **************************************************************************
        #region Properties
        
        public List<OneLevel> list;

        #endregion Properties

        // **************************************************************************
        #region Constructor

        public UpgradeSpellData()
        {
            // Stays null until load sees a non-empty folder; getUpgradeDataByLevel treats null as
            // having no levels.
            this.list = null;
        }

        #endregion Constructor

        // **************************************************************************
        #region Methods

        // **************************************************************************
        public OneLevel getUpgradeDataByLevel(uint upgradeLevel)
        {
            OneLevel result = null;
            // Lookup is by position, not by the stored upgradeLevel: level N reads list[N - 1],
            // which matches only when the sorted levels run 1, 2, 3 without gaps. With five
            // levels, 3 returns list[2], while 0 and 6 return null.
            if (null != list
                && 0 != list.Count
                && upgradeLevel <= list.Count
                && 0 < upgradeLevel)
            {
                result = list[(int)upgradeLevel - 1];
            }
            return result;
        }

        public bool load(CStorageFolder folder)
        {
            if (null == folder)
            {
                _log.Error("Null referense to incoming data.");
                return false;
            }

            // An empty folder returns false and leaves any earlier list in place; otherwise the
            // list is rebuilt from scratch.
            int count = folder.Count;
            if (0 == count)
            {
                return false;
            }

            this.list = new List<OneLevel>(count);

            for (int index = 0; index < count; ++index)
            {
                // Each child is cast to CStorageFolder; null children and levels rejected by
                // _loadOneLevelData are skipped.
                CStorageFolder oneLevel = (CStorageFolder)folder.GetItem(index);
                if (null == oneLevel)
                {
                    continue;
                }

                OneLevel levelData = _loadOneLevelData(oneLevel);
                if (null == levelData)
                {
                    continue;
                }

                this.list.Add(levelData);
            }

            if (1 < this.list.Count)
            {
                // Sorting by upgradeLevel makes positional lookup and the manager's first-N merge
                // follow level order whatever the storage order.
                this.list.Sort(OneLevel.sortComparer);
            }

            // Succeeds when at least one level loaded, even if others were dropped.
            return this.list.Count > 0;
        }
        
        private OneLevel _loadOneLevelData(CStorageFolder entry)
        {
            var data = new OneLevel();

            // Missing keys fall back to -1 for minLevel and 0 for cost and upgradeLevel; a
            // minLevel of -1 later fails validation.
            data.minLevel = entry.GetItemAsInt(MINLEVEL, -1);

            data.cost = entry.GetItemAsUInt64(COST, 0);
            data.upgradeLevel = entry.GetItemAsUInt(UPGRADE_LEVEL, 0);

            int count = entry.Count;
            data.listParams = new List<UpgradeAbilityParams.Param>();

            for (int index = 0; index < count; ++index)
            {
                CStorageItem listOneItem = entry.GetItem(index);
                // Only children named entry that are folders carry parameters; the scalar keys of
                // the level are passed over.
                if (null != listOneItem && LIST_PARAMS_FOLDER == listOneItem.Name)
                {
                    CStorageFolder fromEntry = listOneItem as CStorageFolder;
                    if (null != fromEntry)
                    {
                        UpgradedParams param = _str2UpgradedParams(
                            fromEntry.GetItemAsString(PARAM_NAME, string.Empty));
                        // Unknown or empty names map to MAX_VAL and are dropped without logging.
                        if (UpgradedParams.MAX_VAL == param)
                        {
                            continue;
                        }

                        int paramValue = 0;
                        if (UpgradedParams.HateMod == param)
                        {
                            // Example: a HateMod delta of 0.25 is stored as 250; a missing delta
                            // reads as NaN and skips the entry.
                            float floatValue = fromEntry.GetItemAsFloat(PARAM_VALUE, float.NaN);
                            if (float.IsNaN(floatValue))
                            {
                                continue;
                            }
                            // конвертируем в нужный формат
                            paramValue = Convert.ToInt32(floatValue * 1000.0f);
                        }
                        else
                        {
                            paramValue = fromEntry.GetItemAsInt(PARAM_VALUE, int.MinValue);
                        }
                        // int.MinValue is the default for a missing integer delta, so those
                        // entries are dropped.
                        if (int.MinValue == paramValue)
                        {
                            continue;
                        }

                        UpgradeAbilityParams.Param item = new UpgradeAbilityParams.Param();
                        item.param = param;
                        item.value = paramValue;
                        data.listParams.Add(item);
                    }
                }
            }

            // A level is rejected and logged when minLevel is missing or not positive, or when no
            // parameter survived; upgradeLevel is not checked here.
            if (0 >= data.minLevel
                || 0 > data.cost
                || null == data.listParams
                || 0 == data.listParams.Count)
            {
                _log.Error("Bad 'OneLevel' data:\n{0}", data.ToString());
                return null;
            }

            return data;
        }

        #endregion Methods

        // **************************************************************************
        #region Private/Protected

        public static UpgradedParams _str2UpgradedParams(string str)
        {
            // Matches exact, case-sensitive names; null, empty or unknown input returns MAX_VAL,
            // which both loaders treat as "skip this entry". Adding a parameter kind needs a
            // constant above and a case here.
            if (!string.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case UP_Buf_Attack:
                        return UpgradedParams.Buf_Attack;
                    case UP_Buf_Crit:
                        return UpgradedParams.Buf_Crit;
                    case UP_Buf_Defence:
                        return UpgradedParams.Buf_Defence;
                    case UP_Buf_Duration:
                        return UpgradedParams.Buf_Duration;
                    case UP_Buf_ResistAlchemic:
                        return UpgradedParams.Buf_ResistAlchemic;
                    case UP_Buf_ResistMagic:
                        return UpgradedParams.Buf_ResistMagic;
                    case UP_Buf_ResistPhysic:
                        return UpgradedParams.Buf_ResistPhysic;

                    case UP_Control_DistanceMove:
                        return UpgradedParams.Control_DistanceMove;
                    case UP_Control_Duration:
                        return UpgradedParams.Control_Duration;
                    case UP_Cooldown:
                        return UpgradedParams.Cooldown;

                    case UP_Debuf_Attack:
                        return UpgradedParams.Debuf_Attack;
                    case UP_Debuf_Crit:
                        return UpgradedParams.Debuf_Crit;
                    case UP_Debuf_Defence:
                        return UpgradedParams.Debuf_Defence;
                    case UP_Debuf_Duration:
                        return UpgradedParams.Debuf_Duration;
                    case UP_Debuf_ResistAlchemic:
                        return UpgradedParams.Debuf_ResistAlchemic;
                    case UP_Debuf_ResistMagic:
                        return UpgradedParams.Debuf_ResistMagic;
                    case UP_Debuf_ResistPhysic:
                        return UpgradedParams.Debuf_ResistPhysic;

                    case UP_Dmg_DamageMin:
                        return UpgradedParams.Dmg_DamageMin;
                    case UP_Dmg_DamageMax:
                        return UpgradedParams.Dmg_DamageMax;
                    case UP_Dmg_MaxWithoutPenalty:
                        return UpgradedParams.Dmg_MaxWithoutPenalty;

                    case UP_HateMod:
                        return UpgradedParams.HateMod;
                    case UP_MaxRange:
                        return UpgradedParams.MaxRange;
                    case UP_MinRange:
                        return UpgradedParams.MinRange;
                    case UP_RadiusArea:
                        return UpgradedParams.RadiusArea;

                    case UP_HealHeal:
                        return UpgradedParams.Heal_Heal;

                    case UP_HotHeal:
                        return UpgradedParams.Hot_Heal;
                    case UP_HotAddHeal:
                        return UpgradedParams.Hot_HealAdd;

                    case UP_DotDmgMin:
                        return UpgradedParams.Dot_DmgMin;
                    case UP_DotDmgMax:
                        return UpgradedParams.Dot_DmgMax;
                    case UP_DotAddDmg:
                        return UpgradedParams.Dot_DmgAdd;

                    case UP_VampireVal:
                        return UpgradedParams.Vampire_Value;
                    case UP_VampireAddVal:
                        return UpgradedParams.Vampire_ValueAdd;
                    case UP_VampireConvertCoeff:
                        return UpgradedParams.Vampire_ConvertCoeff;

                    case UP_ShotCount:
                        return UpgradedParams.ShotCount;

                    default:
                        break;
                }
            }

            return UpgradedParams.MAX_VAL;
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
            /// Lowest player level allowed to use this upgrade level; UpgradeSpellManager compares
            /// it with restrictLevel.
            /// </summary>
            public int minLevel;
            /// <summary>
            /// Cost of this level, read from the cost key, 0 when absent.
            /// </summary>
            public ulong cost;
            /// <summary>
            /// Parameter deltas added by this level alone; the manager merges levels one after
            /// another to get the totals.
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
                // Ascending by upgradeLevel; load sorts with it.
                return item1.upgradeLevel.CompareTo(item2.upgradeLevel);
            }

            public override string ToString()
            {
                string paramsText = string.Empty;
                // The log text names null and empty parameter lists separately and leaves out
                // upgradeLevel.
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
                return string.Format("minLevel = {0}; cost = {1}; listParams = {2}", minLevel, cost, paramsText);
            }
            
            #endregion Methods

            // **************************************************************************
            #region Handlers
            
            #endregion

            // **************************************************************************
            #region Private/Protected

            #endregion
        }

        #endregion
    }
}
