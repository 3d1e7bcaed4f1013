/*
 * Base for global impacts such as buffs. It reads a config of per-level parameter strings, merges
 * shared defaults into each level, and lets a subclass turn them into typed modifier objects.
 * Loading runs initFromFile or initFromStorageFolder, then loadFromStorageFolder, then _initBase
 * and the subclass _init, which fills _modifersByLevel. Afterwards a caller's uid is cut to its
 * low 16 bits and matched against each level's configured uid. The match gives the duration and
 * modifiers, builds a new impact description, or extends an existing one. Modifier getters return
 * zero unless overridden.
 */
using System.Collections.Specialized;
using System.Collections.Generic;
using Common.Logger;
using static SharedTypes.GlobalImpacts;
using Storage;
using ZENRAVIA.Server.Times;

namespace Shared.GlobalImpacts
{
    public abstract class GlobalImpactBase
    {
        #region CONSTS

        /// <summary>
        /// One logger shared by all subclasses, typed as GlobalImpactBase.
        /// </summary>
        protected static readonly Logger _log = Logger.get(typeof(GlobalImpactBase));

        // Param names in Modifers which is available by uid
        public static class Consts
        {
            public const string STAMINA_REL_MODIFIER = "staminaRelModifier";
            public const string STAMINA_ABS_MODIFIER = "staminaAbsModifier";

            public const string MONEY_REL_MODIFER = "moneyRelModifier";
            public const string MONEY_ABS_MODIFER = "moneyAbsModifier";

            public const string EXPERIENCE_REL_MODIFER = "experienceRelModifier";
            public const string EXPERIENCE_ABS_MODIFER = "experienceAbsModifier";

            /// <summary>
            /// The leadership keys are spelled "Modifer", unlike the others; config entries must
            /// use the exact spelling.
            /// </summary>
            public const string LEADERSHIP_REL_MODIFER = "leadershipRelModifer";
            public const string LEADERSHIP_ABS_MODIFER = "leadershipAbsModifer";

            public const string WAR_POINTS_REL_MODIFER = "warPointsRelModifier";
            public const string WAR_POINTS_ABS_MODIFER = "warPointsAbsModifier";

            public const string GLOBAL_BUFF_DURATION = "duration";
            public const string GLOBAL_BUFF_UID = "uid";
        }

        #endregion

        #region Types

        public enum GlobalImpactTypes
        {
            GlobalBuff = 0,
            Talent
        }

        /// <summary>
        /// Per-level filler passed to _initLevelModifers; it gets the new object, the level name
        /// and all parsed params.
        /// </summary>
        public delegate void initModifersFunc<T>(T modifersObj, string strLevel, ImpactParamsStrings impactParams);

        public class ModifersBase
        {
            /// <summary>
            /// Matched against the low 16 bits of a caller's uid.
            /// </summary>
            public int uid;
            /// <summary>
            /// Minutes; read only for time-limited impacts.
            /// </summary>
            public int duration;
        }
        #endregion

        #region Props
        public abstract short                       globalImpactId { get; }
        public abstract bool                        isTimeLimited { get; }
        public abstract GlobalImpactTypes           globalImpactType { get; }
        #endregion

        #region Fields
        /// <summary>
        /// Level name to modifier object, built by a subclass's _init through _initLevelModifers;
        /// null until then.
        /// </summary>
        protected Dictionary<string, ModifersBase>  _modifersByLevel;
        #endregion

        #region Virtual/Abstract

        protected abstract bool _init(ImpactParamsStrings impactParams);
        #endregion

        #region Virtual/Abstract

        public virtual bool showInBuffsBar { get { return true; } }
        #endregion

        #region Virtual

        /// <summary>
        /// Zero defaults let a subclass override only the modifiers it affects.
        /// </summary>
        public virtual int      getLeadershipAbsModifer(uint uid) { return 0; }
        public virtual double   getLeadershipRelModifer(uint uid) { return 0.0; }

        public virtual int      getExpBattleBonusAbsModifer(uint uid) { return 0; }
        public virtual double   getExpBattleBonusRelModifer(uint uid) { return 0.0; }

        public virtual int      getMoneyBattleBonusAbsModifer(uint uid) { return 0; }
        public virtual double   getMoneyBattleBonusRelModifer(uint uid) { return 0.0; }

        public virtual double   getWarPointsBattleBonusRelModifer(uint uid) { return 0.0; }
        public virtual int      getWarPointsBattleBonusAbsModifer(uint uid) { return 0; }

        public virtual int      getStaminaAbsModifier(uint uid) { return 0; }
        public virtual double   getStaminaRelModidief(uint uid) { return 0.0; }

        #endregion

        public bool initFromStorageFolder(CStorageFolder folder, bool isFolder)
        {
            ImpactParamsStrings impactParams = new ImpactParamsStrings();
            // isFolder means the given folder holds several configs, and this one's subfolder,
            // named by _getConfigName, is picked; if that yields null, loading returns false.
            if (isFolder)
                folder = folder.GetFolder(_getConfigName());
            bool res = loadFromStorageFolder(folder, string.Empty, impactParams);
            // _initBase and then _init run only after the parameters load, and their results do
            // not change the returned value.
            if (res)
            {
                _initBase(impactParams);
                _init(impactParams);
            }

            return res;
        }

        public bool initFromFile(string dataPath, bool isFolder)
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Loading global impact data: {0}", this);

            CStorageFolder git = new CStorageFolder();
            string cfgPath = dataPath;
            // With isFolder, dataPath is a directory, e.g. "data/" becomes
            // "data/GlobalBuffs/GlobalBuffMobilizationCfg.xml"; otherwise dataPath is the file
            // itself.
            if (isFolder)
                cfgPath = _getFileName(dataPath);
            if (!CStorageSerializer.loadFromFile(cfgPath, git, false, true))
            {
                _log.Fatal("Failed to load global impact file: {0}", cfgPath);
                return false;
            }

            // The file root holds only this impact's config, hence isFolder false.
            return initFromStorageFolder(git, false);
        }

        protected GlobalImpactBase()
        {
        }

        protected virtual void _modifersInitFunc(ModifersBase modifers, string strLevel, ImpactParamsStrings impactParams)
        {
            // A missing duration or uid is logged and left at 0, and loading continues.
            if(isTimeLimited)
            {
                if (!impactParams.getImpactParamAsInteger(strLevel, Consts.GLOBAL_BUFF_DURATION, out modifers.duration))
                    _errorCantReadModifer(Consts.GLOBAL_BUFF_DURATION);
            }

            if (!impactParams.getImpactParamAsInteger(strLevel, Consts.GLOBAL_BUFF_UID, out modifers.uid))
                _errorCantReadModifer(Consts.GLOBAL_BUFF_UID);
        }

        protected ModifersBase _getModifierByUid(uint uid)
        {
            // Linear scan returning the first level, in dictionary enumeration order, whose
            // configured uid equals the given value; null when none matches.
            foreach (var level in _modifersByLevel)
                if (level.Value.uid == uid)
                    return level.Value;

            return null;
        }

        public static uint getLevelFromUid(uint uid)
        {
            // Keeps the low 16 bits, e.g. 0x00050003 gives 3; higher bits play no part in the
            // lookup.
            return uid & 0xFFFF;
        }

        public int getDuration(uint uid)
        {
            // 0 for impacts that are not time-limited or whose uid matches no level; otherwise the
            // configured minutes.
            int res = 0;
            if (isTimeLimited)
            {
                uint levelFromUid = getLevelFromUid(uid);
                ModifersBase modifers = _getModifierByUid(levelFromUid);
                if (modifers != null)
                    res = modifers.duration;
            }
            return res;
        }

        public virtual GlobalImpactDescription createImpact(uint uid)
        {
            uint levelFromUid = getLevelFromUid(uid);
            ModifersBase modifers = _getModifierByUid(levelFromUid);
            if (modifers != null)
            {
                GlobalImpactDescription impact = new GlobalImpactDescription();

                // Time-limited impacts expire duration minutes from now, others get -1; impactId
                // keeps the full uid, not only the low bits.
                if (isTimeLimited)
                    impact.expDateTime = TimeManager.getFutureTimeFromMinutes(modifers.duration);
                else
                    impact.expDateTime = -1;
                impact.startTime = TimeManager.getUnixTime();
                impact.impactId = uid;

                return impact;
            }
            else
            {
                _log.Warn("Cant get description for license = {0}", uid);
                return null;
            }
        }

        public virtual bool prolongateImpact(GlobalImpactDescription impact, int extraTime, bool forceReduce)
        {
            uint levelFromUid = getLevelFromUid(impact.impactId);
            ModifersBase modifers = _getModifierByUid(levelFromUid);
            // Positive extraTime is used as given; a non-positive one only with forceReduce (e.g.
            // -300 shortens by 300); otherwise the configured duration in seconds, e.g. 30 minutes
            // gives 1800. The expiry moves from its current value while startTime is reset to now.
            int extraTimeInSec = extraTime > 0 ? extraTime : forceReduce ? extraTime : modifers != null ? modifers.duration * 60 : 0;
            if (modifers != null)
            {
                if(isTimeLimited)
                    impact.expDateTime += extraTimeInSec;
                else
                    impact.expDateTime = -1;
                impact.startTime = TimeManager.getUnixTime();
                return true;
            }

            // Without a matching level nothing changes and false is returned, whatever extraTime
            // is.
            _log.Warn("Cant prolongate impact = {0}", impact.impactId);
            return false;
        }

        protected virtual bool _initBase(ImpactParamsStrings impactParams)
        { 
            // Hook run before _init after a successful load; the base does nothing.
            return true;
        }

        public bool loadFromStorageFolder(CStorageFolder git, string strImpactLevel, ImpactParamsStrings impactParams)
        {
            if (git == null)
                return false;

            // Expects a "main" folder whose child folders are levels named by the folder name.
            // Non-folder children are skipped, and an unnamed level fails the whole load.
            CStorageFolder mainFolder = git.GetFolderMustPresent("main");
            if (mainFolder == null)
                return false;

            foreach(var item in mainFolder.Items)
            {
                CStorageFolder levelFolder = item as CStorageFolder;
                
                if (levelFolder == null)
                    continue;

                if (string.IsNullOrEmpty(levelFolder.Name) == false)
                {
                    StringDictionary levelFolderAsString = impactParams.getImpactParamsByLevel(levelFolder.Name);
                    foreach(var levelItem in levelFolder.Items)
                    {
                        // StringDictionary keys are case-insensitive, and Add throws
                        // ArgumentException on an existing key, so two items in a level whose
                        // names differ only in case clash.
                        levelFolderAsString.Add(levelItem.Name, levelItem.asString());
                    }

                    
                }
                else
                {
                    _log.ErrorA("StorageItem for global impact {0} has empty name", this);
                    return false;
                }
            }

            System.Collections.Generic.Dictionary<string, StringDictionary>.KeyCollection levels = impactParams.getLevelsNamesList();

            // Each common_config item is added to every known level that lacks that key, so
            // per-level values win; a missing common_config, or no levels, still counts as
            // success.
            CStorageFolder levelCommonFolder = git.GetFolderMustPresent("common_config");
            if(levelCommonFolder == null || levels.Count == 0)
                return true;

            foreach (var item in levelCommonFolder.Items)
            {
                foreach(var level in levels)
                {
                    StringDictionary impactParam = impactParams.findImpactParamsByLevel(level);
                    if(impactParam == null)
                        continue;

                    if(impactParam.ContainsKey(item.Name))
                        continue;

                    impactParam.Add(item.Name, item.asString());
                }
            }
            
            return true;
        }

        protected virtual string    _getFileName(string dataPath)
        {
            // Only GlobalBuff adds a subfolder; Talent logs an error and keeps the base path.
            switch (globalImpactType)
            {
            case GlobalImpactTypes.GlobalBuff:
                dataPath += "GlobalBuffs/";
                break;
            case GlobalImpactTypes.Talent:
                _log.Error("GlobalImpactTypes.Talent not implemented");
                break;
            }

            dataPath = dataPath + _getConfigName() + ".xml";
            return dataPath;
        }

        protected virtual string    _getConfigName()
        {
            // Runtime type name plus "Cfg", e.g. GlobalBuffMobilizationCfg; used both as subfolder
            // name and as file stem.
            return  GetType().Name + "Cfg";
        }

        protected void _errorCantReadModifer(string modifierName)
        {
            _log.ErrorA("Can't read modifer {0} for global impact {1}", modifierName, this);
        }

        protected static void _initLevelModifers<T>(ImpactParamsStrings impactParams, out Dictionary<string, ModifersBase> listOfModifers, initModifersFunc<T> modifersInitFunc) where T : class, new()
        {
            listOfModifers = null;
            System.Collections.Generic.Dictionary<string, StringDictionary>.KeyCollection levels = impactParams.getLevelsNamesList();
            // One entry per level name: a fresh T, filled by modifersInitFunc when that level's
            // params are found and otherwise left at defaults, stored through an as-cast to
            // ModifersBase.
            listOfModifers = new Dictionary<string, ModifersBase>(levels.Count);

            foreach(string str in levels)
            {
                T newModifers = new T();

                StringDictionary level = impactParams.findImpactParamsByLevel(str);
                if(level != null)
                    modifersInitFunc(newModifers, str, impactParams);

                ModifersBase modBase = newModifers as ModifersBase;
                listOfModifers.Add(str, modBase);
            }
        }

        protected static T _getLevelModifers<T>(Dictionary<string, T> listOfModifers, string levelName) where T : class
        {
            T res;
            // Returns null when the level name is absent.
            listOfModifers.TryGetValue(levelName, out res);
            return res;
        }
    }
}
