/*
 * Loads unit descriptions from a storage folder tree into two static lookup tables, one keyed by
 * uid and one by shortcut, and then serves them as shared templates. init runs once and hands the
 * folder to _load. _load reads each child folder's identity, class, tier, abilities and params,
 * skips any unit that is marked deleted or fails a check, and registers upgrade data with
 * UpgradeUnitManager for each accepted unit. Lookups and ForEach do nothing useful until isInit is
 * true. Each instance also turns its ability ids into ability objects through
 * UpgradeAbilityManager, can be cloned with getCopy, and keeps its own list of ability upgrade
 * levels.
 */
using System.Collections.Generic;
using System.Linq;
using Storage;
using Common.Logger;
using DataStructs.UpgradeUnit;
using Copy;
using RPG;

namespace DataStructs
{
    public class ArmyUnit
    {
        /// <summary>
        /// Name of the data file that holds the unit list; the constants below are item names
        /// inside each unit's folder in that file.
        /// </summary>
        public const string ARMY_UNITS_FILENAME = "army_units";
        //--------------- Константы для парсинга файла army_units ----------------
        public const string ROOT_FOLDER = "units";
        public const string ITEM_FOLDER = "unit";
        public const string NAME_UID_UNIT = "uid";
        public const string NAME_UNIT = "name";
        public const string NAME_UNIT_DESCR = "description";
        public const string NAME_ATOM = "prefab";
        public const string NAME_ICON = "icon";
        public const string NAME_CLASS = "class";
        public const string NAME_TIER = "tier";
        public const string NAME_DELETED = "deleted";

        /// <summary>
        /// Sub-folder names inside one unit's folder: abilities holds a list of ability ids, and
        /// params holds the numeric stats that _load reads.
        /// </summary>
        public const string ABILITY_FOLDER = "abilities";
        public const string PARAMS_FOLDER = "params";

        // имена в папке PARAMS ------------------------------------
        public const string NAME_HEALTH = "health";
        public const string NAME_ATTACK = "attack";
        public const string NAME_DEFENCE = "defence";
        public const string NAME_CRIT_CHANCE = "criticalchance";
        public const string NAME_INITIATIVE = "initiative";
        public const string NAME_MISS_CHANCE = "misschance";
        public const string NAME_RESIST_PHYSIC = "resistphysical";
        public const string NAME_RESIST_MAGIC = "resistmagical";
        public const string NAME_RESIST_ALCHEMIC = "resistalchemical";
        public const string NAME_DISTANCE = "distance";
        public const string NAME_LEADERSHIP = "leadership";
        public const string NAME_TACTICID = "script";
        public const string NAME_ABILITY_UPGR = "ability_upgr";
        public const string NAME_COL = "col";
        public const string NAME_RACE = "race";
        public const string NAME_SHORTCUT = "cheat";
        public const string NAME_MONSTER = "monster";

        /// <summary>
        /// These are the accepted values of the class item, mapped to Units.UnitClass by
        /// _str2RpgUnitClass. VAL_RESURRECT is not a class value; _load uses it as the params item
        /// name for resurrectCost.
        /// </summary>
        public const string VAL_ARCHER = "archer";
        public const string VAL_WARRIOR = "warrior";
        public const string VAL_DEFENDER = "defender";
        public const string VAL_CASTER = "caster";
        public const string VAL_SUPPORT = "support";
        public const string VAL_RESURRECT = "resurrect";
        /// <summary>
        /// Optional pawn items in the params folder. When they are absent, _load falls back to 1
        /// for the sizes, 1f for the coefficients and 0 for static_hate.
        /// </summary>
        public const string NAME_PAWN_FLAG = "pawn_flag";
        public const string NAME_PAWN_DAMAGESIZE = "damage_size";
        public const string NAME_PAWN_DAMAGESIZE_COEFF = "damage_size_coeff";
        public const string NAME_PAWN_HEALSIZE = "heal_size";
        public const string NAME_PAWN_HEALSIZE_COEFF = "heal_size_coeff";
        public const string NAME_PAWN_HEALTH_COEFF = "health_coeff";
        public const string NAME_STATIC_HATE = "static_hate";

        // ===============================================================================
        private static readonly Dictionary<uint, ArmyUnit> _unitsDescription = new Dictionary<uint, ArmyUnit>();
        /// <summary>
        /// Shortcut index over the same objects as the uid table. It is written with the indexer,
        /// so a later unit with an equal shortcut, the empty shortcut included, replaces the
        /// earlier entry here while both stay in the uid table.
        /// </summary>
        private static readonly Dictionary<string, ArmyUnit> _unitsShortcutDescription = new Dictionary<string, ArmyUnit>();
        private static readonly Logger _log = Logger.get(typeof(ArmyUnit));
        /// <summary>
        /// Set only by init. While it is false, every lookup logs an error and returns null, and
        /// ForEach calls nothing.
        /// </summary>
        public static bool isInit
        {
            get;
            private set;
        }

        /// <summary>
        /// uid существа
        /// </summary>
        public uint uid = 0u;
        /// <summary>
        /// имя существа
        /// </summary>
        public string name = string.Empty;
        /// <summary>
        /// описание
        /// </summary>
        public string description = string.Empty;
        /// <summary>
        /// имя Атома
        /// </summary>
        public string atomName = string.Empty;
        /// <summary>
        /// Шорткат для формирования строки шоткутом(юнитов)
        /// </summary>
        public string shortcut = string.Empty;
        /// <summary>
        /// имя иконки
        /// </summary>
        public string icon = string.Empty;

        /// <summary>
        /// флаг юнит-монстр
        /// </summary>
        public bool monster = false;
        /// <summary>
        /// Класс юнита
        /// </summary>
        public Units.UnitClass unitClass = Units.UnitClass.MAX_VAL;
        /// <summary>
        /// Тир
        /// </summary>
        public Units.UnitTir tier = Units.UnitTir.MAX_VAL;
        /// <summary>
        /// Раса
        /// </summary>
        public Units.UnitRace race = Units.UnitRace.MAX_VAL;
        /// <summary>
        /// флаг "юнит помечен на удаление"
        /// </summary>
        public bool deleted = false;

        /// <summary>
        /// Макс. здоровье
        /// </summary>
        public uint maxHealth = 0u;
        /// <summary>
        /// Атака
        /// </summary>
        public uint attack = 0u;
        /// <summary>
        /// Защита
        /// </summary>
        public uint defence = 0u;
        /// <summary>
        /// Шанс крита, [0...10000]
        /// </summary>
        public uint critChance = 0u;
        /// <summary>
        /// Инициатива, ЗНАЧЕНИЕ МІНИМУМ 1!!!
        /// </summary>
        public uint initiative = 0;
        /// <summary>
        /// Шанс уклонения,[0...10000]
        /// </summary>
        public uint missChance = 0u;
        /// <summary>
        /// Ability ids in file order, with zeros dropped by _getAbilities;
        /// getInstanceAbilityByIndex takes indexes into this list.
        /// </summary>
        public List<uint> abilities = new List<uint>(6);
        /// <summary>
        /// Resistances indexed by Ability.Elements; _load fills the Alchemic, Magic and Physical
        /// slots from params.
        /// </summary>
        public uint[] resist = new uint[(int)Ability.Elements.MAX_VAL_ELEMENT];
        /// <summary>
        /// Дистанция
        /// </summary>
        public uint distance = 0u;
        /// <summary>
        /// Лидерство - каждое отнимает часть поведения
        /// </summary>
        public uint leaderShipCost = 0u;
        /// <summary>
        /// Read from the params item named script.
        /// </summary>
        public uint tacticId = 0u;
        /// <summary>
        /// Read from the params item named by VAL_RESURRECT through GetItemAsUInt, not through
        /// _strToUint like the stats.
        /// </summary>
        public uint resurrectCost = 0u;
        /// <summary>
        /// флаг "выводить камеру при анимации смерти"
        /// </summary>
        public bool cameraAnimOfDeathEnabled = true;
        /// <summary>
        /// позиция юнита в столбце
        /// </summary>
        public int col = 0;

        /// <summary>
        /// уровень улучшения данного юнита
        /// </summary>
        public uint upgradeLevel = 0;

        /// <summary>
        /// Per-instance copy of the ability upgrades set by setUpgradeAbilitiesInfo. It is null
        /// until then, and in that case getUpgradeAbilityLevel returns 0 for every ability.
        /// </summary>
        private List<UpgradeDescOneLevel.UpgrAbil> _upgradeAbilitiesInfo = null;

        /// <summary>
        /// Returns the object held in the table for this uid, not a copy, or null when the uid is
        /// unknown or init has not succeeded. Changes made to the result are seen by every later
        /// lookup; getCopy gives an independent object.
        /// </summary>
        public static ArmyUnit getDescByCreatureId(uint uid)
        {
            if (ArmyUnit.isInit)
            {
                ArmyUnit r = null;
                if (ArmyUnit._unitsDescription.TryGetValue(uid, out r))
                    return r;
            }
            else
                ArmyUnit._log.ErrorA("ArmyUnit.getDescByCreatureId(): 'army unit description' not inited");
            return null;
        }
        /// <summary>
        /// Same lookup as getDescByCreatureId, but by shortcut. Arena items use it to turn
        /// creature_shortcut into a uid. A null shortcut makes Dictionary.TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static ArmyUnit getDescByShortcut(string shortcut)
        {
            if (ArmyUnit.isInit)
            {
                ArmyUnit r = null;
                if (ArmyUnit._unitsShortcutDescription.TryGetValue(shortcut, out r))
                    return r;
            }
            else
                ArmyUnit._log.ErrorA("ArmyUnit.getDescByShortcut(): 'army unit description' not inited");
            return null;
        }
        /// <summary>
        /// Calls act once per loaded unit in dictionary order, which is not guaranteed to be file
        /// order; a null act is ignored.
        /// </summary>
        public static void ForEach(System.Action<ArmyUnit> act)
        {
            if (ArmyUnit.isInit)
            {
                if (act != null)
                    foreach (KeyValuePair<uint, ArmyUnit> kvp in ArmyUnit._unitsDescription)
                        act(kvp.Value);
            }
            else
                ArmyUnit._log.ErrorA("ArmyUnit.ForEach(): 'army unit description' not inited");
        }

        /// <summary>
        /// Returns true at once after an earlier success. UpgradeUnitManager.setInit is called only
        /// after every unit has gone through _load, because _load feeds that manager one unit at a
        /// time. Returns false for a null folder or when no unit passes _load's checks.
        /// </summary>
        public static bool init(Storage.CStorageFolder data)
        {
            if (ArmyUnit.isInit)
                return true;
            if (data == null)
            {
                _log.ErrorA("DataStructs.ArmyUnit.init(): Army units data is null.");
                return false;
            }
            ArmyUnit.isInit = ArmyUnit._load(data);
            if (ArmyUnit.isInit)
                UpgradeUnitManager.setInit();
            return ArmyUnit.isInit;
        }
        // парсинг army_units
        private static bool _load(Storage.CStorageFolder data)
        {
            // An empty folder counts as failure just like a null one, so init returns false.
            if (data == null || data.Count == 0)
            {
                _log.ErrorA("DataStructs.ArmyUnit.()_load: Null or empty folder data for {0}",
                    typeof(ArmyUnit).Name);
                return false;
            }

            // Each child is one unit folder. A failed check below skips that unit only, and the
            // loop moves on to the next child.
            for (int i = 0; i < data.Count; ++i)
            {
                CStorageItem csItem = data.GetItem(i);
                if (csItem == null)
                {
                    _log.Error("DataStructs.ArmyUnit._load(): Can't get next item number={0}", i);
                    continue;
                }

                CStorageFolder unitDescFolder = (CStorageFolder)csItem;

                // Any positive deleted value drops the unit before anything else is read; a
                // missing value or 0 keeps it.
                int deleted = unitDescFolder.GetItemAsInt(ArmyUnit.NAME_DELETED, 0);
                if (deleted > 0)
                    continue;
                ArmyUnit au = new ArmyUnit();
                // The default for a missing uid is UInt32.MaxValue; the check below rejects only
                // the value 0.
                au.uid = unitDescFolder.GetItemAsUInt(ArmyUnit.NAME_UID_UNIT, System.UInt32.MaxValue);
                if (au.uid == 0)
                {
                    au._showIncorrectData(NAME_UID_UNIT, au.uid); 
                    continue;
                }
                au.name = unitDescFolder.GetItemAsString(ArmyUnit.NAME_UNIT, string.Empty);
                au.description = unitDescFolder.GetItemAsString(ArmyUnit.NAME_UNIT_DESCR, string.Empty);
                au.atomName = unitDescFolder.GetItemAsString(ArmyUnit.NAME_ATOM, string.Empty);
                // A unit without a prefab name is skipped, while name, description, shortcut and
                // icon may stay empty.
                if (string.IsNullOrEmpty(au.atomName))
                {
                    au._showIncorrectData(NAME_ATOM, au.atomName); 
                    continue;
                }
                au.shortcut = unitDescFolder.GetItemAsString(ArmyUnit.NAME_SHORTCUT, string.Empty);
                au.icon = unitDescFolder.GetItemAsString(ArmyUnit.NAME_ICON, string.Empty);
                // Any non-zero monster value marks the unit as a monster.
                au.monster = unitDescFolder.GetItemAsInt(ArmyUnit.NAME_MONSTER) != 0;

                // The class string must match one of the VAL_ constants exactly. For example,
                // 'archer' becomes UnitClass.Gunner, while 'Archer' or an empty string gives
                // MAX_VAL and the unit is skipped.
                string classStr = unitDescFolder.GetItemAsString(ArmyUnit.NAME_CLASS, string.Empty);
                Units.UnitClass uc = _str2RpgUnitClass(classStr);
                if (uc == Units.UnitClass.MAX_VAL)
                {
                    au._showIncorrectData(NAME_CLASS, classStr); 
                    continue;
                }
                au.unitClass = uc;

                // A missing tier reads as -1, which _int2RpgUnitTir maps to MAX_VAL, so the unit
                // is skipped; only 1, 2 and 3 pass.
                int tierInt = unitDescFolder.GetItemAsInt(ArmyUnit.NAME_TIER, -1);
                au.tier = ArmyUnit._int2RpgUnitTir(tierInt);
                if (au.tier == Units.UnitTir.MAX_VAL)
                {
                    au._showIncorrectData(NAME_TIER, tierInt); 
                    continue;
                }

                // col goes through _strToInt, so a missing or unparsable value logs an error and
                // becomes 0 rather than skipping the unit.
                au.col = au._strToInt(unitDescFolder, ArmyUnit.NAME_COL);
                // The integer is cast to UnitRace as is, without a range check.
                au.race = (Units.UnitRace)unitDescFolder.GetItemAsInt(NAME_RACE, (int)Units.UnitRace.Kingdom); // если нет строки - юнит считается "люди"

                // Abilities are read before params, and a unit without at least one non-zero
                // ability id is skipped.
                if (!ArmyUnit._getAbilities(au, unitDescFolder))
                    continue;

                // paramFolder keeps the unit's own folder, because unitDescFolder is reassigned to
                // the params sub-folder on the next line and UpgradeUnitManager.loadData is later
                // given the whole unit folder.
                CStorageFolder paramFolder = (CStorageFolder)unitDescFolder;
                unitDescFolder = unitDescFolder.GetFolder(PARAMS_FOLDER);
                // Each stat goes through _strToUint. A missing or non-numeric value logs an error
                // and stores 0 without skipping the unit, so a unit with no initiative item loads
                // with initiative 0.
                au.maxHealth = au._strToUint(unitDescFolder, NAME_HEALTH);
                au.attack = au._strToUint(unitDescFolder, NAME_ATTACK);
                au.defence = au._strToUint(unitDescFolder, NAME_DEFENCE);
                au.critChance = au._strToUint(unitDescFolder, NAME_CRIT_CHANCE);
                au.initiative = au._strToUint(unitDescFolder, NAME_INITIATIVE);
                au.missChance = au._strToUint(unitDescFolder, NAME_MISS_CHANCE);
                au.resist[(int)Ability.Elements.Alchemic] = au._strToUint(unitDescFolder, NAME_RESIST_ALCHEMIC);
                au.resist[(int)Ability.Elements.Magic] = au._strToUint(unitDescFolder, NAME_RESIST_MAGIC);
                au.resist[(int)Ability.Elements.Physical] = au._strToUint(unitDescFolder, NAME_RESIST_PHYSIC);
                au.distance = au._strToUint(unitDescFolder, NAME_DISTANCE);
                au.leaderShipCost = au._strToUint(unitDescFolder, NAME_LEADERSHIP);
                au.tacticId = au._strToUint(unitDescFolder, NAME_TACTICID);
                au.resurrectCost = unitDescFolder.GetItemAsUInt(ArmyUnit.VAL_RESURRECT);
                au.isPawn = unitDescFolder.GetItemAsBool(NAME_PAWN_FLAG);
                au.damageSize = unitDescFolder.GetItemAsUInt(NAME_PAWN_DAMAGESIZE, 1);
                au.damageSizeCoeff = unitDescFolder.GetItemAsFloat(NAME_PAWN_DAMAGESIZE_COEFF, 1f);
                au.healSize = unitDescFolder.GetItemAsUInt(NAME_PAWN_HEALSIZE, 1);
                au.healSizeCoeff = unitDescFolder.GetItemAsFloat(NAME_PAWN_HEALSIZE_COEFF, 1f);
                au.maxHealthCoeff = unitDescFolder.GetItemAsFloat(NAME_PAWN_HEALTH_COEFF, 1f);
                au.staticHate = unitDescFolder.GetItemAsInt(NAME_STATIC_HATE, 0);

                // The duplicate check comes after all parsing. The first unit with a given uid is
                // kept, and a later one is dropped before its upgrade data is loaded.
                if (ArmyUnit._unitsDescription.ContainsKey(au.uid) == true)
                {
                    _log.ErrorA("DataStructs.ArmyUnit._load(): ArmyUnit description uid={0} already present in collection.", au.uid);
                    continue;
                }

                // Upgrade data is registered only for units that pass every check, and before the
                // unit is added to the tables.
                UpgradeUnitManager.loadData(paramFolder, au.uid);

                ArmyUnit._unitsDescription.Add(au.uid, au);
                ArmyUnit._unitsShortcutDescription[au.shortcut] = au;
            }

            // Loading succeeds if at least one unit was accepted, even when others were skipped.
            return ArmyUnit._unitsDescription.Count > 0;
        }
        /// <summary>
        /// Fills au.abilities from the abilities sub-folder, converting each child with asUInt and
        /// dropping zeros. For example, children 5, 0, 7 give [5, 7]. It returns false, so the
        /// caller skips the unit, when no non-zero id is found.
        /// </summary>
        private static bool _getAbilities(ArmyUnit au, Storage.CStorageFolder data)
        {
            // A missing abilities folder makes the cast give null, and the unit is then skipped.
            data = (Storage.CStorageFolder)data.GetItem(ArmyUnit.ABILITY_FOLDER);
            if (data == null)
            {
                _log.Error("DataStructs.ArmyUnit._getAbilities(): Abilities folder for unit uid={0} not found.", au.uid);
                return false;
            }
            for (int i = 0; i < data.Count; ++i)
            {
                CStorageItem csItem = data.GetItem(i);
                if (csItem == null)
                {
                    _log.Error("DataStructs.ArmyUnit._getAbilities(): Can't get next item number={0}", i);
                    continue;
                }
                uint a = csItem.asUInt();
                if (a != 0u)
                    au.abilities.Add(a);
            }
            if (au.abilities.Count == 0)
            {
                _log.Error("DataStructs.ArmyUnit._getAbilities(): Abilities for unit uid={0} not found.", au.uid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps 1, 2 and 3 to T1, T2 and T3 and every other value to MAX_VAL, which _load treats as
        /// invalid.
        /// </summary>
        internal static Units.UnitTir _int2RpgUnitTir(int tier)
        {
            switch (tier)
            {
                case 1: return Units.UnitTir.T1;
                case 2: return Units.UnitTir.T2;
                case 3: return Units.UnitTir.T3;
                default: return Units.UnitTir.MAX_VAL;
            }
        }
        /// <summary>
        /// Exact, case-sensitive match on the VAL_ class constants; null, empty or any other string
        /// gives MAX_VAL.
        /// </summary>
        private static Units.UnitClass _str2RpgUnitClass(string str)
        {
            if (string.IsNullOrEmpty(str))
                return Units.UnitClass.MAX_VAL;
            switch (str)
            {
                case ArmyUnit.VAL_ARCHER: return Units.UnitClass.Gunner;
                case ArmyUnit.VAL_CASTER: return Units.UnitClass.Mage;
                case ArmyUnit.VAL_DEFENDER: return Units.UnitClass.Defender;
                case ArmyUnit.VAL_SUPPORT: return Units.UnitClass.Support;
                case ArmyUnit.VAL_WARRIOR: return Units.UnitClass.Warrior;
                default: return Units.UnitClass.MAX_VAL;
            }
        }
        /// <summary>
        /// Logs a rejected value together with this unit's uid as read so far. ToString is called
        /// on p, so p must not be null; every caller passes a value already read, the empty-string
        /// default included.
        /// </summary>
        private void _showIncorrectData(string name, object p)
        {
            _log.ErrorA("DataStructs.ArmyUnit._showIncorrectData(): Incorrect value='{0}', params name='{1}' for unit description uid={2}.",
                p.ToString(), name, this.uid);
        }
        /// <summary>
        /// Reads the item as a string and parses it as an unsigned integer. A missing item and a
        /// parse error both log and return 0, so callers cannot tell a stored 0 from a failure. For
        /// example, '-1' or '3.5' make uint.Parse throw, and the result is 0.
        /// </summary>
        private uint _strToUint(Storage.CStorageFolder entry, string str)
        {
            string s1 = entry.GetItemAsString(str, string.Empty);
            if (string.IsNullOrEmpty(s1))
            {
                _log.Error("DataStructs.ArmyUnit._strToUint(): Can't get item '{0}', unit uid={1}", str, uid);
                return 0;
            }
            uint res = 0;
            try
            {
                res = uint.Parse(s1);
            }
            catch (System.Exception e)
            {
                _log.ErrorA("DataStructs.ArmyUnit._strToUint(): Error parse item '{0}' - error msg:'{1}', unit uid={2}",
                    str, e.Message, uid);
                return 0;
            }
            return res;
        }
        /// <summary>
        /// Signed counterpart of _strToUint, with the same rule of returning 0 on failure.
        /// </summary>
        private int _strToInt(Storage.CStorageFolder entry, string str)
        {
            string s1 = entry.GetItemAsString(str, string.Empty);
            if (string.IsNullOrEmpty(s1))
            {
                _log.ErrorA("DataStructs.ArmyUnit._strToInt(): Can't get item '{0}', unit uid={1}", str, uid);
                return 0;
            }
            int res = 0;
            try
            {
                res = int.Parse(s1);
            }
            catch (System.Exception e)
            {
                _log.ErrorA("DataStructs.ArmyUnit._strToInt(): Error parse item '{0}' - error msg:'{1}', unit uid={2}",
                    str, e.Message, uid);
                return 0;
            }

            return res;
        }

        /// <summary>
        /// Builds an ability object only for ids this unit owns; any other id gives null without
        /// calling the manager.
        /// </summary>
        public AbilityBase getInstanceAbilityById(uint abilityId)
        {
            AbilityBase a = null;
            if (this.abilities != null && this.abilities.Contains(abilityId))
                a = this._getInstanceAbilityById(abilityId);
            return a;
        }
        /// <summary>
        /// нужно для проверки бафа
        /// </summary>
        public void getInstanceAbilityByIdEx(uint abilityId, out AbilityBase parentAbility, out AbilityBase postAbility)
        {
            // Both outputs start null. If the id is one of the unit's own abilities, only
            // parentAbility is set. Otherwise each own ability is instantiated in list order and
            // its postAbilities are searched. The first entry with a matching id and a non-null
            // instance sets parentAbility to the owning ability and postAbility to that instance.
            // If nothing matches, both outputs stay null.
            parentAbility = null;
            postAbility = null;
            if (this.abilities != null)
            {
                if (this.abilities.Contains(abilityId))
                    parentAbility = this._getInstanceAbilityById(abilityId);
                else
                {
                    int abilitiesCount = this.abilities.Count;
                    for (int i = 0; i < abilitiesCount; ++i)
                    {
                        AbilityBase ab = this.getInstanceAbilityByIndex(i);
                        if (ab != null && ab.postAbilities != null)
                        {
                            AbilityBase.PostAbility p = ab.postAbilities.Find(delegate(AbilityBase.PostAbility pa)
                            {
                                return pa.abilityId == abilityId;
                            });
                            if (p != null && p.instance != null)
                            {
                                parentAbility = ab;
                                postAbility = p.instance;
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns null instead of throwing when the list is empty or the index is out of range.
        /// </summary>
        public AbilityBase getInstanceAbilityByIndex(int index)
        {
            AbilityBase a = null;
            if (this.abilities != null && this.abilities.Count > 0 && index >= 0 && index < this.abilities.Count)
                a = this._getInstanceAbilityById(this.abilities[index]);
            return a;
        }
        /// <summary>
        /// Ability ids become objects only here: the manager receives the id together with this
        /// unit.
        /// </summary>
        private AbilityBase _getInstanceAbilityById(uint abilityId)
        {
            return UpgradeAbilityManager.getInstanceAbilityFromTemplate(abilityId, this  );
        }

        /// <summary>
        /// пешка или нет
        /// </summary>
        public bool isPawn
        {
            // The pawn properties in this block have private setters, so only _load (from the
            // params folder) and getCopy assign them.
            get;
            private set;
        }
        /// <summary>
        /// если это пешка с абилкой атаки
        /// </summary>
        public uint damageSize
        {
            get;
            private set;
        }
        /// <summary>
        /// если это пешка с абилкой атаки
        /// </summary>
        public float damageSizeCoeff
        {
            get;
            private set;
        }
        /// <summary>
        /// если это пешка с абилкой хила
        /// </summary>
        public uint healSize
        {
            get;
            private set;
        }
        /// <summary>
        /// если это пешка с абилкой хила
        /// </summary>
        public float healSizeCoeff
        {
            get;
            private set;
        }
        /// <summary>
        /// коэф увеличения хп
        /// </summary>
        public float maxHealthCoeff
        {
            get;
            private set;
        }
        /// <summary>
        /// взятие "неподмен" целей
        /// </summary>
        public int staticHate
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a new instance with its own abilities list and resist array, so changes to the
        /// copy do not reach the template in the lookup tables. upgradeLevel and the stored ability
        /// upgrade list are not copied and keep their defaults in the new object.
        /// </summary>
        public ArmyUnit getCopy()
        {
            ArmyUnit au = new ArmyUnit();
            if (this.abilities == null)
                au.abilities = null;
            else
            {
                int abilitiesCount = this.abilities.Count;
                au.abilities = new List<uint>(abilitiesCount);
                for (int i = 0; i < abilitiesCount; i++)
                    au.abilities.Add(this.abilities[i]);
            }
            au.atomName = this.atomName;
            au.attack = this.attack;
            au.col = this.col;
            au.critChance = this.critChance;
            au.defence = this.defence;
            au.deleted = this.deleted;
            au.distance = this.distance;
            au.icon = this.icon;
            au.initiative = this.initiative;
            au.leaderShipCost = this.leaderShipCost;
            au.maxHealth = this.maxHealth;
            au.missChance = this.missChance;
            au.monster = this.monster;
            au.name = this.name;
            au.description = this.description;
            if (this.resist == null)
                au.resist = null;
            else
            {
                int resistLen = this.resist.Length;
                au.resist = new uint[resistLen];
                for (int i = 0; i < resistLen; ++i)
                    au.resist[i] = this.resist[i];
            }
            au.cameraAnimOfDeathEnabled = this.cameraAnimOfDeathEnabled;
            au.resurrectCost = this.resurrectCost;
            au.race = this.race;
            au.shortcut = this.shortcut;
            au.tacticId = this.tacticId;
            au.tier = this.tier;
            au.uid = this.uid;
            au.unitClass = this.unitClass;

            au.isPawn = this.isPawn;
            au.damageSize = this.damageSize;
            au.damageSizeCoeff = this.damageSizeCoeff;
            au.healSize = this.healSize;
            au.healSizeCoeff = this.healSizeCoeff;
            au.maxHealthCoeff = this.maxHealthCoeff;
            au.staticHate = this.staticHate;

            return au;
        }

        /// <summary>
        /// сохранить, информацию по улучшению способностей юнита
        /// </summary>
        /// <param name="summUpgr"></param>
        public void setUpgradeAbilitiesInfo(UpgradeDescOneLevel summUpgr)
        {
            // Stores a copy of the upgrade list made by Copy.getListCopy. A null summary, or a
            // null or empty list, leaves any earlier stored info unchanged.
            if (summUpgr != null && summUpgr.listAbilityUpgrades != null && summUpgr.listAbilityUpgrades.Count > 0)
            {
                this._upgradeAbilitiesInfo = Copy.Copy.getListCopy(summUpgr.listAbilityUpgrades);
            }
        }

        /// <summary>
        /// получить информацию об улучшении способности
        /// </summary>
        /// <param name="abilityId"></param>
        /// <returns></returns>
        public uint getUpgradeAbilityLevel(uint abilityId)
        {
            // Returns the upgradeLevel of the first stored entry for abilityId, cast to uint, or 0
            // when nothing is stored or no entry matches.
            uint res = 0;
            if (this._upgradeAbilitiesInfo != null)
            {
                UpgradeDescOneLevel.UpgrAbil a = this._upgradeAbilitiesInfo.
                    Find((UpgradeDescOneLevel.UpgrAbil d) => { return d.abilityId == abilityId; });
                if (a != null)
                {
                    res = (uint)a.upgradeLevel;
                }
            }
            return res;
        }
    }
}
