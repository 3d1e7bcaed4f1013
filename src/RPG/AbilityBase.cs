/*
 * Defines the abstract base for every ability. A static loader reads ability entries and area
 * templates from storage folders into one registry keyed by id, and per-instance code decides
 * which units an ability may be cast on and which units it then affects. Loading must run before
 * getAbilityById can return anything. Templates are read first because dynamic-radius entries are
 * checked against them, and a per-class factory table builds the concrete subclass before the
 * common fields and the subclass's loadAbilityData fill it. checkTarget filters arena units
 * through chained stages, while canCast validates one cast target and then dispatches on the area
 * type to a collector that fills TargetData. merge applies upgrades through a per-parameter
 * delegate table, and getCopy builds a fresh instance of the same class carrying the common
 * fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Common;
using Storage;

using Object = UnityEngine.Object;

using Copy;


namespace RPG
{
    /// <summary>
    /// The instance state falls into four groups: fields read once by the static loader, two
    /// per-instance delegate tables built in the constructor, scratch collections reused between
    /// target queries, and the saved values setEnemyChanged needs to undo its own changes. Static
    /// state is the registry, the area templates, the factory table and the init flag, and all
    /// instances share it.
    /// </summary>
    public abstract class AbilityBase
    {
        /// <summary>
        /// Called by the loader only after every common field (range, area type, targets, shot
        /// count and so on) has been set, so an override can read them. Returning false makes the
        /// loader log the id and skip the entry, so it never reaches the registry.
        /// </summary>
        public abstract bool loadAbilityData(CStorageFolder entry);

        #region stuff

        #region child ability can write information to context
        /// <summary>
        /// Looks up a value by a string key and boxes it into result, returning true on a match and
        /// false otherwise. On false, result is left as the caller passed it. Prefixed keys are
        /// handled before the switch: "chance_subabil_N" reads a post-ability chance, and any key
        /// starting with "sub" is forwarded to a post-ability instance. Because of that order, a
        /// new switch case whose key starts with "sub" would never be reached.
        /// </summary>
        public virtual bool getContextParam(string fieldName, ref object result)
        {
            // A null or empty key matches nothing and leaves result untouched.
            if (String.IsNullOrEmpty(fieldName))
                return false;                       // Нет, параметр не найден

            // Example: "chance_subabil_2" yields the chance of postAbilities[2]. The prefix
            // "chance_subabil_" does not begin with "sub", so this test and the next never compete
            // for the same key.
            if (fieldName.StartsWith(FN_SUBABIL_CHANCE))
                return _getSubAbilityChance(fieldName, ref result);

            // Every key beginning with "sub" goes to the nested lookup, including keys the switch
            // below might otherwise match.
            if (fieldName.StartsWith(SUBABIL_PARAM))
            {
                return _getSubAbilityParams(fieldName, ref result);
            }

            // The boxed types differ by key: cooldown is int, ability_affection is bool, ranges,
            // radius, chain count, upgrade level are uint, hate_mod is float, shot_count is int. A
            // caller must unbox to the matching type, or the cast throws.
            switch (fieldName)
            {
                case FN_COOLDOWN:
                    result = this.cooldown;
                    break;

                case FN_AFFECTION:
                    result = this.isPositive;
                    break;

                // The literal here has the same value as FN_NAME, so the key for this case is
                // "name".
                case "name":
                    result = this.name;
                    break;
                
                // maxRange can be UInt32.MaxValue when the data gave 0, and it is 1 for moved
                // attacks. Callers therefore see the effective value, not the raw data value.
                case FN_MAXRANGE:
                    result = this.maxRange;
                    break;

                case FN_MINRANGE:
                    result = this.minRange;
                    break;

                case FN_HATEMOD:
                    result = this.hateMod;
                    break;
                
                case FN_RADIUS:
                    result = this.radiusAreaAbility;
                    break;

                case FN_CHAIN_TARGETCOUNT:
                    result = this.targetCountForChain;
                    break;

                case FN_CURRENT_UPGRADE_LEVEL:
					// Reads the backing field directly and bypasses the template check in
					// currentUpgradeLevel, so this key can return a stored level even on a
					// template.
					result = this._currentUpgradeLevel;
					break;

                // Int32.MaxValue here means unlimited shots, as isUnlimitedShotCount tests.
                case FN_SHOT_COUNT: result = this.shotCount; break;



                // Unknown keys fall through to false without touching result.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Parses everything after the "chance_subabil_" prefix as an integer index into
        /// postAbilities. Convert.ToInt32 throws on text that is not a number, and that failure is
        /// logged and turned into false. Example: "chance_subabil_ 1" trims to "1" and gives index
        /// 1. "chance_subabil_x" logs an error and returns false.
        /// </summary>
        private bool _getSubAbilityChance(string fieldName, ref object result)
        {
            string valueStr = fieldName.Substring(FN_SUBABIL_CHANCE.Length);
            // The sentinel is overwritten by the parse or the method returns from the catch, so it
            // never reaches the bounds test with its initial value.
            Int32 index = Int32.MaxValue;

            try
            {
                index = System.Convert.ToInt32(valueStr.Trim());
            }
            catch (Exception e)
            {
                _log.Error("Can't extract subAbility index from tag='{0}', abilityId={1}, exeption message: {2}'",
                        fieldName, this.id, e.Message);
                return false;
            }

            // Rejects a missing or empty post-ability list and any index outside [0, Count). A
            // negative parse result such as "-1" is also refused here.
            if (null == this.postAbilities || this.postAbilities.Count == 0 || index >= this.postAbilities.Count || index < 0)
                return false;

            // The chance is boxed as an int, the same value the loader read from the matching
            // postAbility{N}Chance key.
            result = this.postAbilities[index].chance;
            return true;
        }

        /// <summary>
        /// Resolves "sub&lt;digit&gt;_&lt;key&gt;" by taking one character after "sub" as the
        /// post-ability index and passing the rest of the key to that post-ability's instance.
        /// Because only one character is taken, indices from 0 to 9 are reachable. Keys can nest:
        /// "sub0_sub1_cooldown_base" descends two levels.
        /// </summary>
        private bool _getSubAbilityParams(string fieldName, ref object result)
        {
            // Формат fieldName = "sub1_paramName"
            string valueStr = fieldName.Substring(SUBABIL_PARAM.Length, 1);
            // Same sentinel pattern as the chance lookup: either parsed or the method returns
            // early.
            Int32 index = Int32.MaxValue;

            try
            {
                index = System.Convert.ToInt32(valueStr.Trim());
            }
            catch (Exception e)
            {
                _log.Error("Can't extract subAbility index from tag='{0}', abilityId={1}, exeption message: {2}'",
                        fieldName, this.id, e.Message);
                return false;
            }

            // The index must address an existing post-ability entry; otherwise the key is treated
            // as not found.
            if (null == this.postAbilities ||
                    this.postAbilities.Count == 0 || index >= this.postAbilities.Count || index < 0)
            {
                return false;
            }

            // instance is null after construction and is only set by code outside this file or by
            // PostAbility.getCopy. A post-ability without an attached instance therefore cannot
            // answer parameter queries.
            AbilityBase ai = this.postAbilities[index].instance;

            if (null == ai)
                return false;

            // Skips "sub", the index digits and the "_" separator. Example: for "sub1_hate_mod", 3
            // + "1".Length 1 + 1 = 5, so the nested key is "hate_mod".
            valueStr = fieldName.Substring(
                        SUBABIL_PARAM.Length + index.ToString().Length + 1);    // +1 тк есть еще разделитель "_"

            // Goes through the virtual getContextParam of the sub-ability, so subclass overrides
            // and further "sub" nesting apply there too.
            return ai.getContextParam(valueStr, ref result);
        }

        #endregion
        #endregion

        #region thing for check targets

        /// <summary>
        /// The FN_ constants are the keys getContextParam accepts. Renaming one changes the key
        /// callers must send.
        /// </summary>
        private const string FN_COOLDOWN = "cooldown_base";

        private const string FN_AFFECTION = "ability_affection";

        private const string FN_NAME = "name";

        public const string FN_MAXRANGE = "max_range";

        public const string FN_MINRANGE = "min_range";

        private const string FN_HATEMOD = "hate_mod";

        public const string FN_RADIUS = "radius_area_ability";

        private const string FN_CHAIN_TARGETCOUNT = "target_count_for_chain";

        /// <summary>
        /// Prefix form: the digits that follow are parsed as the post-ability index.
        /// </summary>
        private const string FN_SUBABIL_CHANCE = "chance_subabil_";

        /// <summary>
        /// Prefix form: one digit and an underscore follow, then the nested key.
        /// </summary>
        private const string SUBABIL_PARAM = "sub";

        private const string FN_CURRENT_UPGRADE_LEVEL = "current_upgrade_level";
		
        private const string FN_SHOT_COUNT = "shot_count";

        /// <summary>
        /// Bit flags combined in _abilityScope. isBattleAbility and isAdventureAbility each test
        /// one bit, and strToAbilityScope returns one of these or 0 for an unknown scope.
        /// </summary>
        protected const int _battleAbility = 1;
        protected const int _adventureAbility = 2;
        /// <summary>
        /// Scratch list that checkTarget uses when the caller passes null. It is cleared at the
        /// start of such a call, so it holds only the result of the latest null-list call on this
        /// instance.
        /// </summary>
        private LinkedList<Battle.UnitStack> _internalTargets = new LinkedList<Battle.UnitStack>();
        /// <summary>
        /// Signature shared by the per-area-type target collectors. Each one appends TargetData for
        /// the units it selects to targets and returns false only on a lookup or distance failure.
        /// </summary>
        private delegate bool _GetTargets(Units.UnitStackBase targetCast,
                                            Units.UnitStackBase skillUser,
                                            LinkedList<Battle1.TargetData> targets,
                                            BattleLogic1.BattleLogic bl,
                                            Int32 addVal);

        /// <summary>
        /// Dispatch table indexed by (int)DistribTargetType. _initdelegates fills it in the
        /// constructor, and _getAffectedTarget calls through it, so an area-type value needs a slot
        /// here before it can be used.
        /// </summary>
        private _GetTargets[] _getAffectedTargetsByDistribTargetType = new _GetTargets[(int)DistribTargetType.MAX_VAL];

        /// <summary>
        /// Reused buffer holding one affectable neighbour per direction around the chain's cast
        /// target. Each _chain_getOptimalChainDirection call rewrites every slot.
        /// </summary>
        private Units.UnitStackBase[] _chain_dataForGetOptimalChainDirection = new Units.UnitStackBase[(int)Battle1.Neighbors.MAX_VAL];

        public const string FILE_NAME = "abilities";

        public const string PLCE_TEMPLATE_DATA_FILE_NAME = "abilityTemplates";

        // Строковы значения для парсинга
        protected const string STR_PHYSICAL = "physical";
        protected const string STR_MAGICAL = "magical";
        protected const string STR_ALCHEMICAL = "alchemical";
        protected const string STR_NONE = "<None>";
        protected const string STR_FIRE = "fire";
        protected const string STR_LIGHTNING = "lightning";
        protected const string STR_AIR = "air";
        protected const string STR_DARKNESS = "darkness";
        protected const string STR_WATER = "water";
        protected const string STR_ICE = "ice";
        protected const string STR_EARTH = "earth";
        protected const string STR_LIGHT = "light";
        protected const string STR_ABSORB = "absorb";
        protected const string STR_BUFF = "buff";
        protected const string STR_CONTROL = "control";
        protected const string STR_COUNTERATTACK = "counterattack";
        protected const string STR_DAMAGE = "damage";
        protected const string STR_DEBUFF = "debuff";
        protected const string STR_DISPEL = "dispel";
        protected const string STR_HATE = "hate";
        protected const string STR_HEAL = "heal";
        protected const string STR_DEFENCE = "defence";
        protected const string STR_HOT = "hot";
        protected const string STR_DOT = "dot";
        protected const string STR_VAMPIRIC = "vampiric";
        protected const string STR_CONTROLREMOVE = "controlRemove";
        protected const string STR_PASSIVE_ATTACK = "passiveAttack";
        protected const string STR_PASSIVE_DEFENCE = "passiveDefence";
        protected const string STR_PASSIVE_PERMANENT = "passivePermanent";
        protected const string STR_FAKE_IMMUNE = "immune";
        /// <summary>
        /// strToUnitClass maps these five data strings to UnitClass values as written: "elemental"
        /// to Warrior, "mercenary" to Defender, "priest" to Gunner, "mage" to Mage and "tramp" to
        /// Support.
        /// </summary>
        protected const string STR_WARRIOR = "elemental";
        protected const string STR_MAGE = "mage";
        protected const string STR_DEFENDER = "mercenary";
        protected const string STR_GUNNER = "priest";
        protected const string STR_SUPPORT = "tramp";
        /// <summary>
        /// Values of targetToCast and targetToAffected: Any, Friends, Foes and SelfOnly map to All,
        /// Ally, Enemy and SelfOnly.
        /// </summary>
        protected const string STR_ANY = "Any";
        protected const string STR_FRIENDS = "Friends";
        protected const string STR_FOES = "Foes";
        protected const string STR_SELF_ONLY = "SelfOnly";
        protected const string STR_POINT = "Point";
        protected const string STR_CHAIN = "Chain";
        protected const string STR_CONE = "Cone";
        protected const string STR_DYNAMIC_RADIUS = "Dynamic_Radius";
        protected const string STR_FIXED_RADIUS = "Fixed_radius";
        protected const string STR_ACTIVE = "Active";
        protected const string STR_PASSIVE = "Passive";
        protected const string STR_DELAY = "Delay";
        protected const string STR_STANDARD = "Standard";
        protected const string STR_RPGPRM_ATTACK = "Attack";
        protected const string STR_RPGPRM_CRITCHANCE = "CriticalDamageChance";
        protected const string STR_RPGPRM_MAXHEALTH = "MaxHealth";
        protected const string STR_RPGPRM_DEFENCE = "Defence";
        protected const string STR_RPGPRM_INITIATIVE = "Initiative";
        protected const string STR_RPGPRM_MISSCHANCE = "MissChance";
        protected const string STR_RPGPRM_PHYSICRESIST = "PhysicalResist";
        protected const string STR_RPGPRM_MAGICRESIST = "MagicalResist";
        protected const string STR_RPGPRM_ALCHEMICRESIST = "AlchemicalResist";
        protected const string STR_RPGPRM_LEADERSHIP = "Leadership";

        /// <summary>
        /// Scope values are compared after the loader lowercases the entry, so the data may use any
        /// case for these two.
        /// </summary>
        protected const string STR_IN_BATTLE = "inbattle";
        protected const string STR_IN_ADVENTURE = "adventure";
        protected const string STR_ABILITY_SIDE_NEGATIVE = "negative";
        protected const string STR_ABILITY_SIDE_POSITIVE = "positive";
        protected const string STR_PASSIVE_TYPE_ATTACK = "Attack";
        protected const string STR_PASSIVE_TYPE_DEFENCE = "Defence";
        /// <summary>
        /// The data string "Continue" selects PassiveAbilityType.Permanent.
        /// </summary>
        protected const string STR_PASSIVE_TYPE_PERMANENT = "Continue";
        protected const string STR_PASSIVE_TYPE_OTHER = "Other";
        protected const string STR_RECIEVER_EFFECT_POINT_BODY = "body";
        protected const string STR_RECIEVER_EFFECT_POINT_HEAD = "head";
        protected const string STR_RECIEVER_EFFECT_POINT_FEET = "feet";
        protected const string STR_ENTRY_DELTA_VALUE = "delta";
        protected const string STR_CONTROL_DISTMOVE = "speed";
        protected const string STR_CONTROL_ATTACKRANGE = "distance";
        protected const string STR_CONTROL_COOLDOWN = "cooldown";
        protected const string STR_CONTROL_SIDE = "side";
        protected const string STR_CONTROL_USEABILITY = "use";
        protected const string STR_CONTROL_AGRESSION = "aggression";
        protected const string STR_CONTROL_ROOT = "root";
        protected const string STR_CONTROL_SHOCK = "shock";
        protected const string STR_CONTROL_STUN = "stun";
        protected const string STR_SPELLBOOK_CATEGORY_ORDER = "Order";
        protected const string STR_SPELLBOOK_CATEGORY_DISTORTION = "Distortion";
        protected const string STR_SPELLBOOK_CATEGORY_CHAOS = "Chaos";
        protected const string STR_SPELLBOOK_CATEGORY_HIDE = "Hide";

        // Названия параметров в общей (для всех успособностей) секции Xml данных
        protected const string STR_CLASS_ABILITY_TYPE = "classType";
        protected const string STR_ABILITY_SPELLBOOK_CATEGORY = "spellbookCategory";
        protected const string STR_ABILITY_SPEELBOOK_ORDER = "spellbookPosition";
        protected const string STR_ABILITY_UID = "abilityUID";
        protected const string STR_ABILITY_NAME = "name";
        protected const string STR_ABILITY_MODE = "abilityMode";
        protected const string STR_ABIL_PASSIVE_MODE = "abilityPassiveMode";
        protected const string STR_ONLY_BEFORE_MOVE = "onlyBeforeMove";
        protected const string STR_ABILITY_ELEMENT = "abilityElement";
        protected const string STR_CAN_SELF_CAST = "canSelfCast";
        protected const string STR_AVAILABLE_CAST_TARGET = "targetToCast";
        protected const string STR_CAN_SELF_AFFECTED = "canSelfAffected";
        protected const string STR_AVAILABLE_AFFECTED_TARGET = "targetToAffected";
        protected const string STR_HATE_MODIFICATOR = "hateModifer";
        protected const string STR_MAX_RANGE = "maxCastRange";
        protected const string STR_MIN_RANGE = "minCastRange";
        protected const string STR_MAX_WITHOUT_PENALTY_RANGE = "maxWithoutPenalty";
        protected const string STR_TARGETS_COUNT = "targetsCount";
        protected const string STR_ATTENUATE_DMG_FORCHAIN = "targetsDecrease";
        protected const string STR_EFFECT_BETWEEN_TARGET_DMG_FORCHAIN = "targetsEffect";
        protected const string STR_AREA_TYPE = "abilityArea";
        protected const string STR_AREA_TEMPLATE = "areaTemplate";
        protected const string STR_ABILITY_SCOPE = "abilityScope";
        protected const string STR_ABILITY_ATTACK_TYPE = "abilityType";
        protected const string STR_COOLDOWN_FOR_ADVENTURE = "globalActivity";
        protected const string STR_COOLDOWN_FOR_BATTLE = "cooldown";
        protected const string STR_WITHOUT_NEXT_STEP = "withoutNextStep";
        protected const string STR_RADIUS = "radius";
        /// <summary>
        /// Format string filled with j from 0 to 4 by the loader, for example "postAbility0Uid", so
        /// at most five post-abilities are read per entry.
        /// </summary>
        protected const string STR_POSTABIL_UID = "postAbility{0}Uid"; // Доп. заклинания после кастования
        protected const string STR_POSTABIL_CHANCE = "postAbility{0}Chance";
        protected const string STR_AVAILABLE_CAST_GROUP = "targetToCastGroup";
        protected const string STR_AVAILABLE_AFFECTED_GROUP = "targetToAffectedGroup";
        protected const string STR_NOT_AVAILABLE_CAST_GROUP = "targetNoCastGroup";
        protected const string STR_NOT_AVAILABLE_AFFECTED_GROUP = "targetNoAffectedGroup";
        protected const string STR_ICON = "iconPath";
        protected const string STR_CURSOR = "cursor";
        protected const string STR_PENALTY_CURSOR = "cursorAdd";
        protected const string STR_MOVED_ATTACK = "movedAttack";
        protected const string STR_ANIM_ATTACK = "anim_attack";
        protected const string STR_RECIEVER_EFFECT = "reciever_effect";
        protected const string STR_RECIEVER_EFFECT_POINT = "reciever_place";
        protected const string STR_HOTSPEEL_EFFECT = "hotSpeelEffect";
        protected const string STR_ABILITY_SIDE = "abilitySide";
        protected const string STR_NOTACTIVATE_COUNTERATTACK = "notActivateCounterattack";
        protected const string STR_SPEEL = "isSpellbookAbility";
        protected const string STR_UPGRADE_DATA_FOLDER = "upgrades";
        protected const string STR_CHANGED_ENEMY = "changedEnemy";
        protected const string STR_START_COOLDOWN = "startCooldown";
        protected const string STR_SHOT_COUNT = "shot_count";

        // Названия параметров для специфических способностей
        protected const string STR_HEAL_ABILITY = "heal";
        protected const string STR_HEAL_SINGLE_VALUE = "healValue";
        protected const string STR_HEAL_RESURRECTION = "healResurrection";
        protected const string STR_HOT_ABILITY = "hot";
        protected const string STR_HOT_SINGLE_VALUE = "hotValue";
        protected const string STR_HOT_PERMANENT_VALUE = "hotAdditionalValue";
        protected const string STR_HOT_PERMANENT_DURATION = "hotSpellDuration";
        protected const string STR_HOT_PERMANENT_TIMER_TYPE = "hotTimerType";
        protected const string STR_HOT_RESURRECTION = "hotResurrection";
        protected const string STR_HATE_ABILITY = "hate";
        protected const string STR_HATE_DELTA = "hateDelta";
        protected const string STR_DAMAGE_ABILITY = "damage";
        protected const string STR_DAMAGE_VALUE = "damageValue";
        protected const string STR_DAMAGE_DELTA = "damageDelta";
        protected const string STR_DAMAGE_ATTENUATE_SPELL_FOR_PVP_COEFF = "attenuateSpellForPvp";
        protected const string STR_DOT_ABILITY = "dot";
        protected const string STR_DOT_SINGLE_VALUE_MIN = "dotValue";
        protected const string STR_DOT_SINGLE_VALUE_DELTA = "dotDelta";
        protected const string STR_DOT_PERMANENT_VALUE = "dotAdditionalValue";
        protected const string STR_DOT_PERMANENT_DURATION = "dotSpellDuration";
        protected const string STR_DOT_PERMANENT_TIMER_TYPE = "dotTimerType";

        protected const string STR_COUNTERATTACK_ABILITY = "counterattack";
        protected const string STR_COUNTERATTACK_CHANCE = "counterattackChance";
        protected const string STR_COUNTERATTACK_FREQUENCY = "counterattackOncePerRound";

        protected const string STR_CONTROL_SPEEL_DURATION = "spellDuration";
        protected const string STR_CONTROL_DELTA_VALUE = "deltaValue";
        protected const string STR_CONTROL_CONTROL_WHAT = "controlWhat";
        protected const string STR_CONTROL_PERMANENT_EFFECT = "controlEffect";
        protected const string STR_CONTROL_REMOVE_BY_DAMAGE = "removeByDamage";

        protected const string STR_BUFF_ABILITY = "buff";
        protected const string STR_DEBUFF_ABILITY = "debuff";
        protected const string STR_BUFF_DURATION = "buffSpellDuration";
        protected const string STR_DEBUFF_DURATION = "debuffSpellDuration";
        protected const string STR_DEBUFF_ENTRYES = "debuffEntries";
        protected const string STR_BUFF_ENTRYES = "buffEntries";
        protected const string STR_ENTRY_PARAM_NAME = "paramName";

        protected const string STR_ABSORB_ABILITY = "absorb";
        protected const string STR_ABSORB_DURATION = "absorbSpellDuration";
        protected const string STR_ABSORB_SHIELD = "absorbShieldValue";
        protected const string STR_ABSORB_ALL_TYPE = "absorbAllType";

        protected const string STR_DISPEL_ABILITY = "dispel";
        protected const string STR_DISPEL_POSITIVE = "dispelPositive";
        protected const string STR_DISPEL_NEGATIVE = "dispelNegative";

        protected const string STR_DEFENCE_ABILITY = "defence";
        protected const string STR_DEFENCE_VALUE = "defenceDefence";
        protected const string STR_DEFENCE_RESIST_PHYSIC = "defencePhysical";
        protected const string STR_DEFENCE_RESIST_MAGIC = "defenceMagical";
        protected const string STR_DEFENCE_RESIST_ALCHEMIC = "defenceAlchemical";

        protected const string STR_VAMPIRIC_ABILITY = "vampiric";
        protected const string STR_VAMPIRIC_SINGLE_VALUE = "vampiricValue";
        protected const string STR_VAMPIRIC_PERMANENT_VALUE = "vampiricAdditionalValue";
        protected const string STR_VAMPIRIC_PERMANENT_DURATION = "vampiricSpellDuration";
        protected const string STR_VAMPIRIC_PERMANENT_TIMER_TYPE = "vampiricTimerType";
        protected const string STR_VAMPIRIC_VAMPIRED_PARAM = "vampiricParam";
        protected const string STR_VAMPIRIC_COEFF = "vampiricCoeff";
        protected const string STR_VAMPIRIC_CURRHEALTH = "Health";
        protected const string STR_VAMPIRIC_RESURRECTION = "vampiricResurrection";

        protected const string STR_RESURECTION_ABILITY = "resurection";
        protected const string STR_RESURECTION_HEALTH = "healthPercent";
        protected const string STR_RESURECTION_ENERGY = "energyPercent";
        protected const string STR_RESURECTION_AUTO = "autoResurection";

        protected const string STR_PASSIVE_NAME_ATTACKNOTACTIVATED = "passiveNeverActivated";
        protected const string STR_PASSIVE_NAME_ATTACKANYTIME = "attackAnytime";
        protected const string STR_PASSIVE_NAME_ATTACKGROUP = "attackGroup";
        protected const string STR_PASSIVE_NAME_ATTACKDOTHOTBUFFDEBUFF = "attackDotHotBuffDebuff";
        protected const string STR_PASSIVE_NAME_ATTACKHEALTH = "attackHealth";
        protected const string STR_PASSIVE_NAME_ATTACKCONTROL = "attackControl";
        protected const string STR_PASSIVE_NAME_ATTACKATTACK = "attackAttack";
        protected const string STR_PASSIVE_NAME_ATTACKDAMAGE = "attackDamage";
        protected const string STR_PASSIVE_NAME_ATTACKHEAL = "attackHeal";
        protected const string STR_PASSIVE_NAME_ATTACKABILITY = "attackAbility";

        // ** файл с данными для шаблонов дальнего действия, расширения и т.п. эффектов (расширение можно сделать и визуально)
        //  от этого зависит урон (например, работа заклинаний по направлению или заклинаний расширения)
        public const string STR_TEMPLATES_FOLDER = "templates";

        /// <summary>
        /// Name of the subfolder inside each area template that holds the coefficients, for both
        /// dynamic-radius and cone templates.
        /// </summary>
        public const string STR_ATTENUATIONS_FORDER = "attenuations";
        protected const string STR_TEMPLATE_TYPE = "type";
        protected const string STR_TEMPLATE_DYNRADIUS_TYPE = "Dynamic_Radius";
        protected const string STR_TEMPLATE_CONE_TYPE = "Cone";
        protected const string STR_TEMPLATE_NAME = "name";
        protected const string STR_CONE_FORWARD = "forward";
        protected const string STR_CONE_FORWARD_LEFT = "forward_left";
        protected const string STR_CONE_FORWARD_RIGHT = "forward_right";
        protected const string STR_CONE_TYPE = "type";
        protected const string STR_CONE_TYPE_11 = "cone1_1";
        protected const string STR_CONE_TYPE_31 = "cone3_1";
        /// <summary>
        /// Template name to damage coefficient list. The loader stores each coefficient as a
        /// fraction from 0 to 1, one per distance step, and the list's Count also serves as the
        /// reach of a dynamic-radius ability. It is static and filled once by
        /// _loadPlaceTemplateData before any ability is read.
        /// </summary>
        public static readonly Dictionary<String, List<float>> dynamicRanges = new Dictionary<string,List<float>>();    // Для dynamic радиуса (работает совместно с DistribTargetType.Dynamic_Radius)
        /// <summary>
        /// Template name to cone shape and its three direction coefficients. The cone collector
        /// looks up the ability's areaTemplate here at cast time.
        /// </summary>
        public static readonly Dictionary<String, ConeTemplate> coneTemplates = new Dictionary<string, ConeTemplate>();

        #endregion

        #region Fields

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(AbilityBase));

        /// <summary>
        /// classAbility starts at MAX_VAL until the loader or getCopy sets it. _initdelegates fills
        /// both per-instance delegate tables. A null upgradeAbilityParams makes a new object a
        /// template until merge attaches parameters.
        /// </summary>
        public AbilityBase()
        {
            classAbility = ClassAbility.MAX_VAL;
            _initdelegates();
            upgradeAbilityParams = null;
        }

        /// <summary>
        /// Arena-side check that fills targets with units the ability can be cast on, returning
        /// true when at least one is left. The stages run in order (side, group, distance, control
        /// immunity, then the SelfOnly check), and each one returns false once the list is empty. A
        /// non-null list is not cleared first, so anything already in it is filtered along with the
        /// new units.
        /// </summary>
        public bool checkTarget(LinkedList<Battle.UnitStack> targets, Battle.UnitStack caster, Arena arena,
                                                uint maxMoveDist, bool casterAlreadyMoved)
        {
            _log.Assert(null != caster, "Reference to 'caster' can't be null.");
            _log.Assert(null != arena, "Reference to 'arena' can't be null.");

            // Abilities whose scope lacks the battle bit are rejected with an error, so
            // adventure-only abilities never yield arena targets.
            if (!isBattleAbility)
            {
                _log.ErrorA("battleAbility == false");
                return false;
            }

            // With no list from the caller, the shared scratch list is cleared and used, so the
            // outcome is only the return value.
            if (null == targets)
            {
                _internalTargets.Clear();
                targets = _internalTargets;
            }

            // An ability marked castOnlyBeforeMove is unavailable once the caster has moved,
            // whatever the targets.
            if (castOnlyBeforeMove && casterAlreadyMoved)
                return false;

            // Zero or fewer shots left means the ability is spent. Unlimited abilities hold
            // Int32.MaxValue and pass.
            if (shotCount <= 0)
            {
                return false;
            }

            if (!_getTargetBySide(targets, caster, arena))
                return false;

            if (!_getTargetByGroup(targets, caster, arena))
                return false;

            if (!_getTargetByDistance(targets, caster, arena, maxMoveDist))
                return false;

            if (!_getTargetByControlImmune(targets, caster, arena))
                return false;

            // For SelfOnly the side stage added only the caster, so this extra check requires the
            // list to be exactly the caster and an affected target to exist.
            if (AvailableTarget.SelfOnly == availableCastTarget)
            {
                if (!_getTargetAdditionalSelfOnly(targets, caster, arena))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Appends the arena units whose side matches availableCastTarget. SelfOnly adds the caster
        /// alone and succeeds at once. All and Ally skip the caster unless canSelfCast. Enemy
        /// excludes the caster because it shares its own side. Dead units are not filtered here.
        /// The result is true whenever the list is non-empty, entries from the caller included.
        /// </summary>
        private bool _getTargetBySide(LinkedList<Battle.UnitStack> targets, Battle.UnitStack caster, Arena arena)
        {
            if (AvailableTarget.SelfOnly == availableCastTarget)
            {
                targets.AddLast(caster);
                return true;
            }

            foreach (Battle.UnitStack each in arena.units.stackUnits)
            {
                switch (availableCastTarget)
                {
                    case AvailableTarget.All:
                        // Identity is compared by id, not by reference.
                        if (each.id == caster.id && !canSelfCast)
                            continue;

                        targets.AddLast(each);
                        break;

                    case AvailableTarget.Ally:
                        if (each.realSide != caster.realSide)
                            continue;

                        if (each.id == caster.id && !canSelfCast)
                            continue;

                        targets.AddLast(each);
                        break;

                    case AvailableTarget.Enemy:
                        if (each.realSide == caster.realSide)
                            continue;

                        targets.AddLast(each);
                        break;

                    // Any other value, MAX_VAL included, adds nothing, and with an empty list the
                    // stage fails.
                    default:
                        break;
                }
            }

            return (0 != targets.Count);
        }

        /// <summary>
        /// Removes units whose stack fails the cast whitelist or blacklist in _stackIsTestedGroup.
        /// It fails early on an empty list so later stages never run on nothing.
        /// </summary>
        private bool _getTargetByGroup(LinkedList<Battle.UnitStack> targets, Battle.UnitStack caster, Arena arena)
        {
            if (0 == targets.Count)
            {
                return false;
            }

            LinkedListNode<Battle.UnitStack> each = targets.First;
            while (null != each)
            {
                if (_stackIsTestedGroup(each.Value.unitStackBase, availableCastGroups, notAvailableCastGroups))
                {
                    each = each.Next;
                }
                else
                {
                    // The node is kept before advancing so removing it does not break the walk.
                    // This remove-while-iterating pattern recurs in the stages below.
                    LinkedListNode<Battle.UnitStack> removed = each;
                    each = each.Next;
                    targets.Remove(removed);
                }
            }

            return (0 != targets.Count);
        }

        /// <summary>
        /// Keeps units in cast range per _checkRangeDist. When canSelfAffected is set, the caster
        /// is kept without a range check. Otherwise a caster at distance 0 would be dropped by any
        /// minRange of 1 or more.
        /// </summary>
        private bool _getTargetByDistance(LinkedList<Battle.UnitStack> targets, Battle.UnitStack caster, Arena arena,
                                            uint maxMoveDist)
        {
            if (0 == targets.Count)
            {
                return false;
            }

            LinkedListNode<Battle.UnitStack> each = targets.First;
            while (null != each)
            {
                if (canSelfAffected)
                {
                    // Если себя можно атаковать - пропустить проверку дистанции т тут 
                    if (each.Value.id == caster.id)
                    {
                        each = each.Next;
                        continue;
                    }
                }

                if (_checkRangeDist(each.Value, caster, arena, maxMoveDist))
                {
                    each = each.Next;
                }
                else
                {
                    LinkedListNode<Battle.UnitStack> removed = each;
                    each = each.Next;
                    targets.Remove(removed);
                }
            }

            return (0 != targets.Count);
        }

        /// <summary>
        /// Answers whether a unit is in range for this ability. A unit without a cell is out of
        /// range. Moved attacks use the cell's precomputed range value instead of a distance; other
        /// abilities use the arena distance between the two cells.
        /// </summary>
        private bool _checkRangeDist(Battle.UnitStack unit, Battle.UnitStack caster, Arena arena, uint maxMoveDist)
        {
            Cell unitCell = unit.cell;
            if (null == unitCell)
                return false;

            bool retVal = false;

            // Moved attacks always have min and max range 1 from the loader, so the movement reach
            // here takes the place of those bounds.
            if (movedAttack)
            {
                // Для movedAttack = true мы до этого должны были вызывать IsEnemyAndInRangeMove()
                if (maxMoveDist == 0)
                {
                    // With no movement budget only adjacent cells qualify.
                    retVal = unitCell.isNeighbor(caster.cell);
                }
                else
                {
                    // A range of -1 is rejected. Otherwise the cell qualifies when its range is at
                    // most maxMoveDist + 1, one step beyond the move. Example: maxMoveDist 3
                    // accepts range 4 and rejects range 5.
                    retVal = (unitCell.range != -1) && !(
                            unitCell.range > (maxMoveDist + 1));
                }
            }
            else
            {
                // Inclusive on both ends. Example: minRange 2, maxRange 4 accepts distances 2, 3
                // and 4. A maxRange of UInt32.MaxValue, set when the data gave 0, leaves no upper
                // bound.
                uint dist = arena.arenaHelper.getDistanceBetweenCells(caster.cell, unitCell);

                retVal = (dist >= minRange) && (dist <= maxRange);
            }

            return retVal;
        }

        /// <summary>
        /// Only Control-class abilities run this stage; for them it removes units whose
        /// affected-ability state reports immunity to this control type. Other classes pass
        /// unchanged whenever the list is non-empty.
        /// </summary>
        private bool _getTargetByControlImmune(LinkedList<Battle.UnitStack> targets, Battle.UnitStack caster, Arena arena)
        {
            if (0 == targets.Count)
                return false;

            // Если способность не контроля - пропустить проверку
            if (ClassAbility.Control != this.classAbility)
                return true;

            // Relies on Control-class instances being ControlAbility, which the loader and getCopy
            // build through _createControlAbility.
            ControlAbility ca = this as ControlAbility;
            LinkedListNode<Battle.UnitStack> each = targets.First;
            while (null != each)
            {
                if (each.Value.unitStackBase.affectedAbilities.isImmuneControl(ca.type))
                {
                    LinkedListNode<Battle.UnitStack> removed = each;
                    each = each.Next;
                    targets.Remove(removed);
                }
                else
                {
                    each = each.Next;
                }
            }

            return (0 != targets.Count);
        }

        /// <summary>
        /// Runs only for SelfOnly cast targets. The list must hold exactly the caster, and at least
        /// one unit must exist that the ability would affect. On any failure it clears the list and
        /// returns false; on success the list still holds only the caster.
        /// </summary>
        private bool _getTargetAdditionalSelfOnly(LinkedList<Battle.UnitStack> targets,
                                                    Battle.UnitStack caster, Arena arena)
        {
            // NOTE: (EN) don't refactor this function
            //       (RU) Не переписывайте функцию
            if (1 != targets.Count)
            {
                // More or fewer than one entry, including units the caller passed in, fails the
                // SelfOnly rule.
                targets.Clear();
                return false;
            }

            if (targets.First.Value.id != caster.id)
            {
                targets.Clear();
                return false;
            }

            // When the affected target is also SelfOnly, only the caster's creature id against the
            // affected whitelist decides. The blacklist is not consulted on this path.
            if (AvailableTarget.SelfOnly == availableAffectedTarget)
            {
                // Кудас поехали? Бежим к _isAvailableGroup()
                if (_isAvailableGroup(availableAffectedGroups, caster.unitStackBase.unitBase.creatureId))
                    return true;

                targets.Clear();
                return false;
            }

            // Otherwise it scans every arena unit for one affected candidate; the first match
            // returns true. The node is advanced before the checks so continue cannot stall the
            // loop.
            LinkedListNode<Battle.UnitStack> current = arena.units.stackUnits.First;
            while (null != current)
            {
                Battle.UnitStack unit = current.Value;
                current = current.Next;

                if (null == unit)
                    continue;

                if (unit.isDead)
                    continue;

                // The caster counts only when canSelfAffected is set and its creature id passes
                // the affected whitelist.
                if (unit.id == caster.id)
                {
                    if (AvailableTarget.SelfOnly == availableAffectedTarget)
                        continue;

                    if (!canSelfAffected)
                        continue;

                    if (_isAvailableGroup(availableAffectedGroups, unit.unitStackBase.unitBase.creatureId))
                        return true;
                }
                else
                {
                    // For other units the side must match availableAffectedTarget. Any other value
                    // leaves sideIsOk false.
                    bool sideIsOk = false;
                    switch (availableAffectedTarget)
                    {
                        case AvailableTarget.All:
                            sideIsOk = true;
                            break;

                        case AvailableTarget.Ally:
                            sideIsOk = caster.realSide == unit.realSide;
                            break;

                        case AvailableTarget.Enemy:
                            sideIsOk = caster.realSide != unit.realSide;
                            break;
                    }

                    if (sideIsOk)
                    {
                        // The area shape then decides reach. Chain needs a unit adjacent to the
                        // caster. Cone never qualifies here. Fixed radius needs distance within
                        // radiusAreaAbility. Dynamic radius needs distance within the template's
                        // coefficient count. Point and any other value never qualify.
                        switch (areaType)
                        {
                            case DistribTargetType.Chain:
                                if (caster.cell.isNeighbor(unit.cell.id) &&
                                        _isAvailableGroup(availableAffectedGroups, unit.unitStackBase.unitBase.creatureId))
                                {
                                    return true;
                                }
                                break;

                            case DistribTargetType.Conical:
                                break;

                            case DistribTargetType.FixedRarius:
                            case DistribTargetType.DynamicRadius:
                                    uint dist = arena.arenaHelper.getDistanceBetweenCells(caster.cell, unit.cell);

                                if (areaType == DistribTargetType.DynamicRadius)
                                {
                                    List<float> damageCoeffForDist;

                                    if (!dynamicRanges.TryGetValue(areaTemplate, out damageCoeffForDist))
                                    {
                                        _log.Error("Can't get area template={0} for dynamic radius abilityId={1}", areaTemplate, id);
                                        break;
                                    }

                                    // Example: a template with three coefficients accepts
                                    // distances 0 to 3 and rejects 4.
                                    if (dist > damageCoeffForDist.Count)
                                        break;
                                }
                                else if (areaType == DistribTargetType.FixedRarius)
                                {
                                    // Example: radiusAreaAbility 2 accepts a unit two cells away
                                    // and rejects one three away.
                                    if (dist > radiusAreaAbility)
                                        break;
                                }

                                if (_isAvailableGroup(availableAffectedGroups, unit.unitStackBase.unitBase.creatureId))
                                    return true;

                                break;

                            default:
                                break;
                        }
                    }
                }
            }

            // No candidate was found, so the caster is removed too and the cast is refused.
            targets.Clear();
            return false;
        }

        /// <summary>
        /// Whitelist test by creature id: a null or empty list means no restriction. Otherwise the
        /// id must belong to at least one named group per GroupsArmyUnit.isContains. This differs
        /// from _stackIsTestedGroup, which reads the stack's own group list and also applies a
        /// blacklist.
        /// </summary>
        private bool _isAvailableGroup(List<string> list, uint creatureId)
        {
            if (null == list || 0 == list.Count)
            {
                return true;
            }

            foreach (var br in list)
            {
                if (DataStructs.GroupsArmyUnit.isContains(br, creatureId))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Returns true only for a value that is a defined member of enum T and is not the MAX_VAL
        /// sentinel; the comparison is by name through ToString. A non-enum T, an undefined value,
        /// MAX_VAL itself and an enum without a MAX_VAL member all give false with an error.
        /// </summary>
        protected bool checkEnumRange<T>(T val)
        {
            Type type = typeof(T);
            if (null == val)
            {
                _log.Error("Incomming value can't be null. (Enum '{0}')", type.Name);
                return false;
            }

            if (type.IsEnum && Enum.IsDefined(type, val))
            {
                object maxVal = null;

                try
                {
                    // Enum.Parse throws ArgumentException when the enum has no member named
                    // MAX_VAL. That is caught below and falls through to the final false.
                    maxVal = Enum.Parse(type, "MAX_VAL");
                    if (null != maxVal)
                    {
                        if (maxVal.ToString() != val.ToString())
                        {
                            return true;
                        }
                        else
                        {
                            _log.Error("Field == MAX_VAL");
                            return false;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    _log.Error("Enum '{0}' not contain filed 'MAX_VAL'", type.Name);
                    _log.ErrorA("Enum '{0}' not contain filed 'MAX_VAL'", type.Name);
                }
            }

            _log.Error("Enum '{0}' not contain filed '{1}'", type.Name, val);
            return false;
        }

        /// <summary>
        /// Gets the ability and template folders from ResourceLoader and loads both. If either is
        /// missing nothing is loaded and false is returned, so getAbilityById keeps reporting not
        /// inited.
        /// </summary>
        public static bool loadData()
        {
            // abilities
            CStorageFolder folderData = ResourceLoader.getAbilityData();
            if (null == folderData)
            {
                _log.Error("Can't get ability data.");
                return false;
            }

            // Templates
            CStorageFolder templateData = ResourceLoader.getPlaceTemplateData();
            // Without templates the loader could not validate dynamic-radius abilities, so this is
            // treated as fatal for the whole load.
            if (null == templateData)
            {
                _log.Error("Can't get table attenuate damage data.");
                return false;
            }

            return load(folderData, templateData);
        }

        /// <summary>
        /// Same entry point with folders supplied by the caller. Both must be non-null.
        /// </summary>
        public static bool load(CStorageFolder root, CStorageFolder areaTmplFld)
        {
            if (null != root && null != areaTmplFld)
            {
                return _createListAllAbilities(root, areaTmplFld);
            }

            _log.Error("Error loading abilities list.");
            return false;
        }

        /// <summary>
        /// Turns the short icon name from data into a resource path under "textures/abilities/",
        /// falling back to "invalidicon" when the image is missing or invalid. Spells also get a
        /// scroll icon path under "spells/" built from the short name, even if the main icon fell
        /// back. isSpell must already be read, which the loader does just before calling this.
        /// </summary>
        private static void _createIconPath(AbilityBase ability)
        {
            if (!String.IsNullOrEmpty(ability.iconPath))
            {
                string basicIconPath = ability.iconPath;
                ability.iconPath = "textures/abilities/" + basicIconPath;
                var image = Gui.ResourceManager.Singleton.GetImage(ability.iconPath);
                if (image == null || !image.IsValid)
                {
                    _log.Warn("Failed to load {0}", ability.iconPath);
                    ability.iconPath = "textures/abilities/invalidicon";
                }

                if (ability.isSpell)
                {
                    ability.scrollIconInSpellBook = "spells/" + basicIconPath;
                }
                else
                {
                    ability.scrollIconInSpellBook = "textures/abilities/invalidicon";
                }
            }
            else
            {
                _log.Warn("Icon not set for ability name {0},  id {1}", ability.name, ability.id);
                ability.iconPath = "textures/abilities/invalidicon";
                ability.scrollIconInSpellBook = "textures/abilities/invalidicon";
            }
        }

        /// <summary>
        /// Clears a cursor name whose resource under "textures/cursors/" cannot be loaded. After
        /// loading, an empty name means no usable cursor, not a missing data value.
        /// </summary>
        private static void _checkCursorName(AbilityBase ability)
        {
            if (!String.IsNullOrEmpty(ability.cursorName))
            {
                string curName = "textures/cursors/" + ability.cursorName;
                Object res = ResourcesEx.LoadResources<Object>(curName);
                if (null == res)
                {
                    ability.cursorName = String.Empty;
                }
            }

            if (!String.IsNullOrEmpty(ability.penaltyCursorName))
            {
                string curName = "textures/cursors/" + ability.penaltyCursorName;
                Object res = ResourcesEx.LoadResources<Object>(curName);
                if (null == res)
                {
                    ability.penaltyCursorName = String.Empty;
                }
            }
        }

        public bool isDefenceAbil { get { return ClassAbility.Defence == classAbility; } }

        /// <summary>
        /// Battle-logic check for casting on one chosen target and collecting every affected unit
        /// into targets. Passive or non-battle abilities and a dead caster or target fail first.
        /// Then the cast target is validated, and the area collector for areaType appends
        /// TargetData. A true result can come with an empty list, as with a point cast on self when
        /// self is not affectable.
        /// </summary>
        public virtual bool canCast(Units.UnitStackBase caster, Units.UnitStackBase targetCast,
                                        BattleLogic1.BattleLogic bl, LinkedList<Battle1.TargetData> targets,
                                        bool casterAlreadyMoved)
        {
            if (!isBattleAbility || !isActive)
                return false;

            if (caster.isDead || targetCast.isDead)
                return false;

            if (!_checkTargetCast(targetCast, caster, bl, casterAlreadyMoved))
                return false;

            if (!_getAffectedTarget(targetCast, caster, targets, bl, 0))
                return false;

            return true;
        }


        /// <summary>
        /// Validates the chosen target in a fixed order: control immunity, remaining shots, the
        /// before-move rule, side, cast groups, then distance in [minRange, maxRange]. Each failure
        /// returns false, with a debug log where shown.
        /// </summary>
        private bool _checkTargetCast(Units.UnitStackBase targetCast, Units.UnitStackBase caster,
                                        BattleLogic1.BattleLogic bl, bool casterAlreadyMoved)
        {
            // Если способность контроля c запретом контроля - проверку выполнять
            if (ClassAbility.Control == this.classAbility)
            {
                // The immunity test is on the cast target only; affected units are filtered later
                // by the collector and group checks.
                ControlAbility ca = this as ControlAbility;
                if (targetCast.affectedAbilities.isImmuneControl(ca.type))
                    return false;
            }

            //  Если может кастоватся еще раз
            if (shotCount <= 0)
                return false;

            // Если способность можно кастовать только до хода - проверку не проходит
            if (castOnlyBeforeMove && casterAlreadyMoved)
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Caster already moved.");
                return false;
            }

            // Проверка на side
            if (!_checkTargetCastBySide(targetCast, caster, bl))
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Can't get target by side. Caster side={0}", caster.realSide);
                return false;
            }

            // Проверка на группу
            if (!_checkTargetCastByGroup(targetCast, caster, bl))
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Can't get potencial targets by group.");
                return false;
            }

            // The distance is filled by _getDistanceBetween, which presets UInt32.MaxValue so a
            // failed lookup can never pass the range test.
            uint dist;
            if (!_getDistanceBetween(targetCast, caster, out dist, bl.arenaBoardBase))
            {
                _log.ErrorA("Error get distance between stackId={0} and stackId={1}.", targetCast.id, caster.id);
                return false;
            }

            // Проверка на дистанцию
            if (dist < minRange)
            {
                // Example: minRange 2 rejects a target at distance 1. Moved attacks have min and
                // max 1, so only adjacent targets pass.
                if (_log.IsDebugEnabled)
                    _log.Debug("dist({0}) < minRange({1})", dist, minRange);
                return false;
            }

            if (dist > maxRange)
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("dist({0}) > maxRange({1})", dist, maxRange);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Casting on oneself is allowed only for SelfOnly or canSelfCast. A SelfOnly ability aimed
        /// at another stack is refused. Otherwise the side relation to availableCastTarget decides,
        /// and MAX_VAL or any other value gives false with a debug log.
        /// </summary>
        private bool _checkTargetCastBySide(Units.UnitStackBase target, Units.UnitStackBase skillUser,
                                        BattleLogic1.BattleLogic bl)
        {
            // NOTE: (RU) Используется в canCast()
            if (target.id == skillUser.id)
            {
                if (AvailableTarget.SelfOnly == availableCastTarget || canSelfCast)
                    return true;

                if (_log.IsDebugEnabled)
                    _log.Debug("Try cast not 'self affected' ability(id={0}) to self.", id);

                return false;
            }

            if (AvailableTarget.SelfOnly == availableCastTarget)
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Try cast 'SelfOnly' ability(id={0}) to another stack.", id);

                return false;
            }

            switch (availableCastTarget)
            {
                case AvailableTarget.All:
                    return true;

                case AvailableTarget.Ally:
                    return target.realSide == skillUser.realSide;

                case AvailableTarget.Enemy:
                    return target.realSide != skillUser.realSide;

                default:
                    _log.Debug("'availableCastTarget'={0}, 'skillUser.side'={1}, 'tergetStack.side'={2}",
                    availableCastTarget, skillUser.realSide, target.realSide);
                    return false;
            }
        }

        /// <summary>
        /// Applies the cast whitelist and blacklist to the single target; the side and distance
        /// checks are done separately.
        /// </summary>
        private bool _checkTargetCastByGroup(Units.UnitStackBase target, Units.UnitStackBase skillUser,
                                                        BattleLogic1.BattleLogic bl)
        { 
                    return _stackIsTestedGroup(target, availableCastGroups, notAvailableCastGroups);
        }

        /// <summary>
        /// Guards every reference the distance lookup needs and logs which one was null. dist
        /// starts at UInt32.MaxValue so callers see the maximum on any failure.
        /// </summary>
        private bool _getDistanceBetween(Units.UnitStackBase target, Units.UnitStackBase skillUser, out uint dist, Battle1.ArenaBoardBase arena)
		{
			dist = UInt32.MaxValue;
			if(arena == null)
			{
				_log.ErrorA("Reference to arena is null.");
				return false;
			}
			if(target == null)
			{
				_log.ErrorA("Target is null.");
				return false;
			}
			if(skillUser == null)
			{
				_log.ErrorA("SkillUser is null.");
				return false;
			}
			if(target.cell == null)
			{
				_log.ErrorA("Target cell is null.");
				return false;
			}
			if(skillUser.cell == null)
			{
				_log.ErrorA("SkillUser cell is null.");
				return false;
			}

			return arena.getDistanceBetweenCell(target.cell, skillUser.cell, out dist);
		}

        /// <summary>
        /// Calls the collector stored for areaType. The loader skips abilities whose area type
        /// parses to MAX_VAL, so loaded abilities index a filled slot. For every area type except
        /// Chain, the affected whitelist and blacklist are applied afterwards. The chain collector
        /// applies them itself while walking, through _chain_checkUnitAffected.
        /// </summary>
        private bool _getAffectedTarget(Units.UnitStackBase targetCast, Units.UnitStackBase skillUser,
                                                LinkedList<Battle1.TargetData> targets, BattleLogic1.BattleLogic bl, Int32 addVal)
        {
            bool getTargetRes = _getAffectedTargetsByDistribTargetType[(int)areaType](targetCast, skillUser, targets, bl, addVal);

            if (getTargetRes && DistribTargetType.Chain != areaType)
            {
                // для chain групповые ограничения проводятся отдельно (либо линия, либо цель и штук 5 ячеек рядом)
                _checkTargetsByGroups(targets);
            }

            return getTargetRes;
        }

        /// <summary>
        /// Removes TargetData entries whose stack fails the affected-group rules, keeping list
        /// order for the rest.
        /// </summary>
        private void _checkTargetsByGroups(LinkedList<Battle1.TargetData> targets)
        {
            LinkedListNode<Battle1.TargetData> current = targets.First;

            while (null != current)
            {
                Units.UnitStackBase stack = current.Value.stack;

                if (_stackIsTestedGroup(stack, availableAffectedGroups, notAvailableAffectedGroups))
                {
                    current = current.Next;
                }
                else
                {
                    LinkedListNode<Battle1.TargetData> removed = current;
                    current = current.Next;
                    targets.Remove(removed);
                }
            }
        }

        #region Child ability can cache to _getAffectedTargetsByDistribTargetType this way or by overloading _getAffectedTargetsByDistribTargetType() function (can be both method possible)
        /// <summary>
        /// Binds one collector per area type into the dispatch table, then builds the upgrade
        /// table. Both are per-instance and must exist before canCast or merge is used, which is
        /// why the constructor calls this.
        /// </summary>
        private void _initdelegates()
        {
            _getAffectedTargetsByDistribTargetType[(int)DistribTargetType.Point] = _getTarget_point;
            _getAffectedTargetsByDistribTargetType[(int)DistribTargetType.Chain] = _getTarget_chain;
            _getAffectedTargetsByDistribTargetType[(int)DistribTargetType.Conical] = _getTarget_cone;
            _getAffectedTargetsByDistribTargetType[(int)DistribTargetType.DynamicRadius] = _getTarget_dynamicRadius;
            _getAffectedTargetsByDistribTargetType[(int)DistribTargetType.FixedRarius] = _getTarget_fixedRarius;

            _initdelegatesForUpgaradeAbility();
        }

        #region delegate _GetTargets members
        /// <summary>
        /// Affects only the cast target. A cast on the caster's own cell adds the caster when
        /// SelfOnly or canSelfAffected allows it; otherwise it returns true with nothing added. For
        /// another target, the side relation to availableAffectedTarget decides whether it is
        /// added, with its distance from the caster. A mismatch still returns true with nothing
        /// added.
        /// </summary>
        private bool _getTarget_point(Units.UnitStackBase targetCast, Units.UnitStackBase skillUser,
                                    LinkedList<Battle1.TargetData> targets, BattleLogic1.BattleLogic bl, Int32 addVal)
        {
            // The test compares cells, so the caster's own cell counts as self.
            if (targetCast.cell.id == skillUser.cell.id)
            {
                if (AvailableTarget.SelfOnly == availableAffectedTarget || canSelfAffected)
                {
                    targets.AddLast(new Battle1.TargetData(skillUser));
                    return true;
                }

                _log.Debug("Try affected ability to self, 'availableAffectedTarget'={0} 'canSelfAffected'={1}",
                            availableAffectedTarget, canSelfAffected);
                return true;
            }

            uint dist;

            // The distance is computed before the side switch so each added TargetData carries it.
            if (!bl.arenaBoardBase.getDistanceBetweenCell(skillUser.cell, targetCast.cell, out dist))
            {
                _log.ErrorA("Error calc dist");
                return false;
            }

            switch (availableAffectedTarget)
            {
                case AvailableTarget.All:
                    targets.AddLast(new Battle1.TargetData(targetCast, dist));
                    return true;

                case AvailableTarget.Ally:
                    if (skillUser.realSide == targetCast.realSide)
                        targets.AddLast(new Battle1.TargetData(targetCast, dist));

                    return true;

                case AvailableTarget.Enemy:
                    if (skillUser.realSide != targetCast.realSide)
                        targets.AddLast(new Battle1.TargetData(targetCast, dist));

                    return true;

                // A SelfOnly affected target cannot be another stack, so nothing is added and the
                // call still succeeds.
                case AvailableTarget.SelfOnly:
                    _log.Debug("Try affected to another stack ability 'availableAffectedTarget'={0}",
                                            availableAffectedTarget);
                    return true;

                // Only a value outside the four known cases fails the collection.
                default:
                    _log.ErrorA("Unknown value={0} in enum 'RPG.AvailableTarget'", availableAffectedTarget);
                    return false;
            }
        }

        /// <summary>
        /// Chain collector for a neighbour-to-neighbour chain. It resets the chain marks, adds the
        /// cast target at the head as Primary (step 0) when it is affectable, picks up to two
        /// adjacent starting units, then extends each branch one cell per step. SelfOnly affected
        /// abilities cannot chain and return false.
        /// </summary>
        private bool _getTarget_chain(Units.UnitStackBase targetCast, Units.UnitStackBase skillUser,
                                    LinkedList<Battle1.TargetData> targets, BattleLogic1.BattleLogic bl, Int32 addVal)
        {
            #region Важные примечания

            // То же самое, что и для точки + цепная реакция с определенным интервалом

            #endregion

            if (AvailableTarget.SelfOnly == availableAffectedTarget)
                return false;

            // Marks left from an earlier chain would block units from being picked, so every
            // stack's mark is cleared before this one starts.
            bl.stackContainer.resetMarksForChainAbil();

            // Only a one-cell step between links is handled. The loader always sets
            // maxDistForChain to 1, so loaded abilities take this branch.
            if (1 == maxDistForChain)
            {
                // Сначала проверяем точку, на которую собираемся кастовать и создаем 
                // три команды - центральную и две боковые
                targetCast.markForChainAbil = true;

                // The cast target is marked even when it is not itself affected, so neither branch
                // can walk back onto it.
                if (_chain_checkUnitAffected(targetCast, skillUser))
                {
                    uint dist = 0;

                    if (!bl.arenaBoardBase.getDistanceBetweenCell(targetCast.cell, skillUser.cell, out dist))
                    {
                        _log.Error("Error get distance between cell for '_getTarget_chain()'");
                        return false;
                    }
                    
                    // AddFirst keeps the primary target at the head of the list, ahead of the
                    // branch entries added with AddLast.
                    targets.AddFirst(new Battle1.TargetData(targetCast, dist, 0,
                                                            Battle1.TargetData.ChainQueueNum.Primary));
                }

                // Теперь необходимо определить, в какую сторону будет шириться цепная реакция
                // Сначала вычисляем два лучших направления
                Units.UnitStackBase us1, us2;
                // Either or both results can be null when the cast target has too few affectable
                // neighbours. The branches below then stay shorter or empty.
                _chain_getOptimalChainDirection(targetCast, skillUser, bl, out us1, out us2);

                // Вычисляем каким соседям соответствуют эти команды
                Battle1.Neighbors dir1, dir2;
                // Directions from the cast target to each starting unit become the heading each
                // branch keeps while it grows.
                _chain_calcDir(targetCast, us1, us2, out dir1, out dir2);

                // и представляем запись на свиток
                _chain_createChain(targetCast, us1, us2, skillUser, targets, bl, dir1, dir2);

                return true;
            }

            _log.Error("Logic not realised for distance between targets more 1");
            return false;
        }

        /// <summary>
        /// Finds the neighbour direction from the cast target to each starting unit. A missing
        /// unit, or a failed direction lookup, leaves LEFT as the value, so a null branch still
        /// gets a defined heading.
        /// </summary>
        private void _chain_calcDir(Units.UnitStackBase targetCast, Units.UnitStackBase us1, Units.UnitStackBase us2,
                                                                                out Battle1.Neighbors dir1, out Battle1.Neighbors dir2)
        {
            dir1 = Battle1.Neighbors.LEFT;
            dir2 = Battle1.Neighbors.LEFT;

            if (null != targetCast)
            {
                if (null != us1)
                {
                    if (!targetCast.cell.getDirectionToNeighbor(us1.cell.id, out dir1, false))
                        dir1 = Battle1.Neighbors.LEFT;
                }

                if (null != us2)
                {
                    if (!targetCast.cell.getDirectionToNeighbor(us2.cell.id, out dir2, false))
                        dir2 = Battle1.Neighbors.LEFT;
                }
            }
        }

        /// <summary>
        /// Chooses two neighbours of the cast target to start the chain. The first pass looks for
        /// an affectable neighbour with another one roughly opposite it, so the chain can run in a
        /// line. The second pass falls back to the first two affectable neighbours found. Both
        /// outputs are null when the target is missing or dead.
        /// </summary>
        private void _chain_getOptimalChainDirection(Units.UnitStackBase targetCast, Units.UnitStackBase skillUser,
                                        BattleLogic1.BattleLogic bl, out Units.UnitStackBase us1, out Units.UnitStackBase us2)
        {
            // Подходят лучшие 2
            //  1) две вражеских уг. в противоположные стороны (если есть хотябы две, значит есть будет и
            //  третья в одно из двух направлений - т.е. будет прямая - то, что нам надо)
            //  2) если противников только 3 (2 в одно место, и некто посередине), то подходим
            //  и бьем сразу этих двух (слева и справа)
            us1 = null;
            us2 = null;

            if (null == targetCast || targetCast.isDead)
                return;

            // Создаем массив противников
            const UInt32 arraySz = (int)Battle1.Neighbors.MAX_VAL;
            Units.UnitStackBase[] arr = _chain_dataForGetOptimalChainDirection;

            // Every slot is cleared before it is filled, so entries from an earlier call cannot
            // leak into this one.
            for (Battle1.Neighbors dir = Battle1.Neighbors.RIGHT_UP; dir < Battle1.Neighbors.MAX_VAL; ++dir)
            {
                arr[(int)dir] = null;
                Battle1.CellBase neighbor = targetCast.cell.neighbors[(int)dir];
                if (null == neighbor)
                    continue;

                Units.UnitStackBase us = bl.stackContainer.getStackById(neighbor.stackId);
                if (null == us)
                    continue;

                if (us.isDead)
                    continue;

                // A slot is filled only for a live stack that passes the affected side and group
                // rules, or for the caster when canSelfAffected.
                if (_chain_checkUnitAffected(us, skillUser))
                {
                    arr[(int)dir] = us;
                } 
            }

            // Тут логика такова, что если у нас есть два рядом стоящих объекта, то мы туда наносим удар
            // Если мы встречаем сначала один, а вдруг за ним сразу еще один, то мы и туда наносим удар

            // смотрим, куда мы вообще можем перепрыгнуть, т.е. какая из соседних целей нам подходит
            Battle1.Neighbors startDir = Battle1.NeighborsMath.inc(targetCast.direction, 1);
            // The scan starts one direction past the cast target's facing and goes round all
            // slots, so the facing direction itself is checked last.
            for (int i = 0; i < arraySz; ++i)
            {
                Battle1.Neighbors dir = Battle1.NeighborsMath.inc(startDir, i);
                Units.UnitStackBase us = arr[(int)dir];
                if (null == us)
                    continue;   // неподходящая цель

                // стоит ли бить дальше в этом направлении?
                us2 = _chain_findOppositeCreature(arr, dir);
                // The first unit with a partner at offset 4, 3 or 2 wins; with six directions, as
                // the cone code's wrap assumes, offset 3 is the opposite side.
                if (null != us2)
                {
                    us1 = us;
                    return;
                }
            }

            // что делать, если есть две близких цели? чужие или свои - неважно
            for (int i = 0; i < arraySz; ++i)
            {
                Battle1.Neighbors dir = Battle1.NeighborsMath.inc(startDir, i);
                Units.UnitStackBase us = arr[(int)dir];
                if (null == us)
                    continue;   // неподходящая цель

                if (null == us1)
                {
                    us1 = us;       // инициализируем первую цель
                }
                else
                {
                    us2 = us;       // инициализируем вторую цель
                    return;
                }
            }
        }

        /// <summary>
        /// Tries the slots 4, 3 and 2 steps round from dir, in that order, and returns the first
        /// occupied one, or null.
        /// </summary>
        private Units.UnitStackBase _chain_findOppositeCreature(Units.UnitStackBase[] arr, Battle1.Neighbors dir)
        {
            Units.UnitStackBase us = null;

            if (this._chain_findOppositeCreature_helper(arr, dir, 4, out us))
                return us;

            if (this._chain_findOppositeCreature_helper(arr, dir, 3, out us))
                return us;

            if (this._chain_findOppositeCreature_helper(arr, dir, 2,out  us))
                return us;

            return us;
        }

        /// <summary>
        /// Reads the array slot at dir shifted by delta through NeighborsMath.inc and reports
        /// whether a unit is there.
        /// </summary>
        private bool _chain_findOppositeCreature_helper(Units.UnitStackBase[] arr, Battle1.Neighbors dir,
                                                        int delta, out Units.UnitStackBase result)
        {
            Battle1.Neighbors newDir = Battle1.NeighborsMath.inc(dir, delta);
            result = arr[(int)newDir];
            return (null != result);
        }

        /// <summary>
        /// Adds both starting units as step 1 on the Left and Right queues, then grows each branch
        /// for steps 2 up to targetCountForChain - 1. Example: targetCountForChain 4 runs steps 2
        /// and 3, adding up to two more units per branch, six besides the primary. With the default
        /// of 1 only the first ring is added. Any distance failure clears the whole list, primary
        /// included.
        /// </summary>
        private void _chain_createChain(Units.UnitStackBase us, Units.UnitStackBase us1, Units.UnitStackBase us2,
                                        Units.UnitStackBase skillUser, LinkedList<Battle1.TargetData> targets,
                                        BattleLogic1.BattleLogic bl,
                                        Battle1.Neighbors dir1, Battle1.Neighbors dir2)
        {
            // Задаем самые важные цели - команда 1 и команда 2
            if (null != us1)
            {
                // Marking before extending stops the other branch and later steps from selecting
                // the same unit again.
                us1.markForChainAbil = true;

                uint dist;

                if (!bl.arenaBoardBase.getDistanceBetweenCell(us1.cell, skillUser.cell, out dist))
                {
                    _log.Error("Error in '_chain_createChain()'");
                    targets.Clear();
                    return;
                }

                targets.AddLast(new Battle1.TargetData(us1, dist, 1, Battle1.TargetData.ChainQueueNum.Left));
            }

            if (null != us2)
            {
                us2.markForChainAbil = true;

                uint dist;

                if (!bl.arenaBoardBase.getDistanceBetweenCell(us2.cell, skillUser.cell, out dist))
                {
                    _log.Error("Error in '_chain_createChain()'");
                    targets.Clear();
                    return;
                }

                targets.AddLast(new Battle1.TargetData(us2, dist, 1, Battle1.TargetData.ChainQueueNum.Rigth));
            }

            // Затем расширяем расширяем актовую волну дальше
            for (uint i = 2; i < targetCountForChain; ++i)
            {
                // A branch that found no next unit stays null and is skipped for the remaining
                // steps, while the other branch can go on.
                if (null != us1)
                {
                    us1 = _chain_createChain_GetNeighbor(us1, skillUser, dir1, bl);
                    if (null != us1)
                    {
                        us1.markForChainAbil = true;

                        uint dist;

                        if (!bl.arenaBoardBase.getDistanceBetweenCell(us1.cell, skillUser.cell, out dist))
                        {
                            _log.Error("Error in '_chain_createChain()'");
                            targets.Clear();
                            return;
                        }

                        targets.AddLast(new Battle1.TargetData(us1 , dist, i,
                                                                Battle1.TargetData.ChainQueueNum.Left));
                    }
                }

                if (null != us2)
                {
                    us2 = _chain_createChain_GetNeighbor(us2, skillUser, dir2, bl);
                    if (null != us2)
                    {
                        us2.markForChainAbil = true;

                        uint dist;

                        if (!bl.arenaBoardBase.getDistanceBetweenCell(us2.cell, skillUser.cell, out dist))
                        {
                            _log.Error("Error in '_chain_createChain()'");
                            targets.Clear();
                            return;
                        }

                        targets.AddLast(new Battle1.TargetData(us2, dist, i,
                                                                Battle1.TargetData.ChainQueueNum.Rigth));
                    }
                }
            }
        }

        /// <summary>
        /// Picks the next chain link from us in the order startDir, startDir+1, startDir-1,
        /// startDir+2, startDir-2. On the first round both probes look at startDir. Returns the
        /// first neighbour that is alive, unmarked and affectable, or null when none of the five
        /// directions qualifies.
        /// </summary>
        private Units.UnitStackBase _chain_createChain_GetNeighbor(Units.UnitStackBase us, Units.UnitStackBase skillUser,
                                                Battle1.Neighbors startDir, BattleLogic1.BattleLogic bl)
        {
            Units.UnitStackBase nb = null;

            if (null == us) return nb;

            for (int i = 0; i < 3; ++i)
            {
                // Мы ищем варианты, идущие в определенном направлении, лучший из тех, что подходят
                // Лучший вариант выбирается по порядку, так: - * +
                // вычислим порядок проверки тех, что в обратном направлении
                Battle1.Neighbors dir = Battle1.NeighborsMath.inc(startDir, i);
                nb = _chain_createChain_GetNeighbor_helper(us, skillUser, dir, bl);
                if (null != nb)
                    return nb;

                // и вычислим порядок проверки тех, что в прямом направлении
                dir = Battle1.NeighborsMath.inc(startDir, -i);
                nb = _chain_createChain_GetNeighbor_helper(us, skillUser, dir, bl);
                if (null != nb)
                    return nb;
            }

            return nb;
        }

        /// <summary>
        /// Resolves the neighbour cell in dir to a stack. A board edge, an empty cell, a dead or
        /// already marked stack, or one that fails the affected rules all give null.
        /// </summary>
        private Units.UnitStackBase _chain_createChain_GetNeighbor_helper(Units.UnitStackBase us, Units.UnitStackBase skillUser,
                                                    Battle1.Neighbors dir, BattleLogic1.BattleLogic bl)
        {
            Battle1.CellBase nbCell = us.cell.neighbors[(int)dir];
            if (null != nbCell)
            {
                Units.UnitStackBase nb = bl.stackContainer.getStackById(nbCell.stackId);
                if (null != nb)
                {
                    if (!nb.isDead)
                    {
                        if (false == nb.markForChainAbil)
                        {
                            if (_chain_checkUnitAffected(nb, skillUser))
                            {
                                return nb;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Affected test used by chain and cone collection. The caster depends only on
        /// canSelfAffected, without a group test. Other units must pass the affected whitelist and
        /// blacklist and then match availableAffectedTarget by side. SelfOnly is treated as a
        /// configuration error: the relevant values are logged and the unit is refused.
        /// </summary>
        private bool _chain_checkUnitAffected(Units.UnitStackBase us, Units.UnitStackBase caster)
        {
            bool res = false;

            if (null != us)
            {
                if (false == us.isDead)
                {
                    if (caster.id == us.id)
                    {
                        res = canSelfAffected;
                    }
                    else
                    {
                        if (_stackIsTestedGroup(us, availableAffectedGroups, notAvailableAffectedGroups))
                        {
                            switch (availableAffectedTarget)
                            {
                                case AvailableTarget.All:
                                    res = true;
                                    break;

                                case AvailableTarget.Ally:
                                    res = us.realSide == caster.realSide;
                                    break;

                                case AvailableTarget.Enemy:
                                    res = us.realSide != caster.realSide;
                                    break;

                                case AvailableTarget.SelfOnly:
                                    /* проверка возможного неправильного использования этой функции снизу
                                    * из описания enum AvailableTarget.SelfOnly: способность наносится на цель, у которой Id == Id кастующего
                                    */
                                    _showIncorrectVal<uint>(targetCountForChain, "targetCount");
                                    _showIncorrectVal<AvailableTarget>(availableAffectedTarget, "availableAffectedTarget");
                                    _showIncorrectVal<DistribTargetType>(areaType, "areaType");

                                    res = false;
                                    break;

                                default:
                                    _log.ErrorA("Unknown value={0} in enum AvailableTarget, abilityID={1}",
                                                                            availableAffectedTarget, id);
                                    res = false;
                                    break;
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Cone collector for adjacent moved attacks. The target must be a neighbour of the caster,
        /// not the caster's own cell, and its template must exist. Cone1_1 hits the target cell
        /// plus the target cell's own neighbours on either side of the attack direction. Cone3_1
        /// instead takes the side cells around the caster. Each hit carries the template's
        /// coefficient for its position.
        /// </summary>
        private bool _getTarget_cone(Units.UnitStackBase targetCast, Units.UnitStackBase skillUser,
                                    LinkedList<Battle1.TargetData> targets, BattleLogic1.BattleLogic bl, Int32 addVal)
        {
            #region Комментарии
            // сам юнит позиции не имеет

            // по факту в данном случае мы не используем targetcast, т.к. необходимо вычислить положение противников
            // в зависимости от того, куда мы бьем
            #endregion

            if (skillUser.cell.id == targetCast.cell.id)
            {
                _log.Error("Can't caset to self - cone ability.");
                return false;
            }

            if (!skillUser.cell.isNeighbor(targetCast.cell.id))
            {
                _log.Error("Cone ability for only neighbors cells.");
                return false;
            }

            if (!movedAttack)
            {
                _log.Error("Cone ability should be only moved attack.");
                return false;
            }

            ConeTemplate coneTmpl;

            if (!coneTemplates.TryGetValue(areaTemplate, out coneTmpl))
            {
                _log.Error("Cat't get cone template name={0} for abilityId={1}", areaTemplate, id);
                return false;
            }

            // Only the template's cone type, not the ability data, decides which of the two
            // layouts below is used.
            if (ConeTemplate.ConeType.Cone1_1 == coneTmpl.coneType)
            {
                // Кол-во нейтральных существ равно двум
                Battle1.Neighbors dir;

                // Вычисление направления можно и не проводить, т.к. мы знаем, что targetCast - сосед (base.canCast())
                if (!skillUser.cell.getDirectionToNeighbor(targetCast.cell.id, out dir, false))
                {
                    _log.Error("Can't get direction from({0}) to({1}) neighbor cell",
                                                            skillUser.cell.id, targetCast.cell.id);
                    return false;
                }

                // Ячейка, на которую направиили удар
                Units.UnitStackBase us = _cone_getCheckStackHelper(targetCast.cell, bl, skillUser);
                if (null != us)
                {
                    // The centre hit uses the forward coefficient, and the side hits below use
                    // forwardLeftCoeff and forwardRightCoeff.
                    targets.AddLast(new Battle1.TargetData(us, 1, 0, coneTmpl.forwardCoeff));
                }

                // Левая
                int index = (int)dir - 1;
                // Wraps the index into 0..5. Example: attack direction 0 gives left slot 5;
                // direction 3 gives 2.
                int leftDir = index < 0 ? index + 6 : index;
                us = _cone_getCheckStackHelper(targetCast.cell.neighbors[leftDir], bl, skillUser);
                if (null != us)
                {
                    targets.AddLast(new Battle1.TargetData(us, 2, 1, coneTmpl.forwardLeftCoeff));
                }

                // Правая
                index = (int)dir + 1;
                // Wraps past the last slot. Example: direction 5 gives 6 - 6 = 0; direction 4
                // gives 5.
                int rightDir = index > 5 ? 6 - index : index;
                us = _cone_getCheckStackHelper(targetCast.cell.neighbors[rightDir], bl, skillUser);
                if (null != us)
                {
                    targets.AddLast(new Battle1.TargetData(us, 2, 1, coneTmpl.forwardRightCoeff));
                }
            }
            else if (ConeTemplate.ConeType.Cone3_1 == coneTmpl.coneType)
            {
                // Кол-во нейтральных существ равно трем

                Battle1.Neighbors dir;

                // Вычисление направления можно и не проводить, т.к. мы знаем, что targetCast - сосед (base.canCast())
                if (!skillUser.cell.getDirectionToNeighbor(targetCast.cell.id, out dir, false))
                {
                    _log.Error("Can't get direction from({0}) to({1}) neighbor cell",
                                                            skillUser.cell.id, targetCast.cell.id);
                    return false;
                }

                // Ячейка, на которую направиили удар
                Units.UnitStackBase us = _cone_getCheckStackHelper(targetCast.cell, bl, skillUser);
                if (null != us)
                {
                    targets.AddLast(new Battle1.TargetData(us, 1, 0, coneTmpl.forwardCoeff));
                }

                // Левая
                int index = (int)dir - 1;
                int leftDir = index < 0 ? index + 6 : index;
                // In this layout the side cells are neighbours of the caster's cell, not of the
                // target's, so all three hits sit next to the caster.
                us = _cone_getCheckStackHelper(skillUser.cell.neighbors[leftDir], bl, skillUser);
                if (null != us)
                {
                    targets.AddLast(new Battle1.TargetData(us, 1, 1, coneTmpl.forwardLeftCoeff));
                }

                // Правая
                index = (int)dir + 1;
                int rightDir = index > 5 ? 6 - index : index;
                us = _cone_getCheckStackHelper(skillUser.cell.neighbors[rightDir], bl, skillUser);
                if (null != us)
                {
                    targets.AddLast(new Battle1.TargetData(us, 1, 1, coneTmpl.forwardRightCoeff));
                }
            }
            else
            {
                // A template whose type parsed to something other than the two layouts makes the
                // cast collect nothing and fail.
                _log.Error("Unknown cone template, type='{0}'", coneTmpl.coneType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the live, affectable stack on the cell, or null for a missing cell at the board
        /// edge, an empty cell, or a stack refused by _chain_checkUnitAffected.
        /// </summary>
        private Units.UnitStackBase _cone_getCheckStackHelper(Battle1.CellBase cell, BattleLogic1.BattleLogic bl, Units.UnitStackBase caster)
        {
            Units.UnitStackBase us = null;

            if (null != cell)
            {
                us = bl.stackContainer.getStackById(cell.stackId);

                if (null != us)
                {
                    if (us.isDead || false == _chain_checkUnitAffected(us, caster))
                        us = null;
                }
            }

            return us;
        }

        /// <summary>
        /// Radius collector whose reach is the number of coefficients in the ability's template,
        /// measured from the cast target's cell. Example: three coefficients affect units up to
        /// three cells from the target. A missing template fails the collection.
        /// </summary>
        private bool _getTarget_dynamicRadius(Units.UnitStackBase targetCast, Units.UnitStackBase skillUser,
                                        LinkedList<Battle1.TargetData> targets, BattleLogic1.BattleLogic bl, Int32 addVal)
        {
            List<float> damageCoeffForDist;

            if (!dynamicRanges.TryGetValue(areaTemplate, out damageCoeffForDist))
            {
                _log.Error("Can't get area template={0} for dynamic radius abilityId={1}", areaTemplate, id);
                return false;
            }

            return _getTargetByAreaHelper(targets, skillUser, bl,
                (Units.UnitStackBase us, out uint distToCaster, out uint distToCastTarget, out Battle1.TargetData.ChainQueueNum num) =>
                    {
                        distToCaster = 0;
                        distToCastTarget = 0;
                        num = Battle1.TargetData.ChainQueueNum.Primary;

                        _log.Assert(!us.isDead && null != us.cell, "!!! error in logic !!!");

                        // Both distances are stored in the TargetData: from the cast target (used
                        // for the reach test) and from the caster.
                        if (!bl.arenaBoardBase.getDistanceBetweenCell(targetCast.cell, us.cell, out distToCastTarget) ||
                            !bl.arenaBoardBase.getDistanceBetweenCell(skillUser.cell, us.cell, out distToCaster))
                        {
                            _log.ErrorA("Error calc distance");
                            return false;
                        }

                        if (distToCastTarget <= damageCoeffForDist.Count)
                            return true;

                        return false;
                });
        }

        /// <summary>
        /// Same as the dynamic radius collector but with radiusAreaAbility as the reach. Example:
        /// radius 1 affects the target cell and its direct neighbours.
        /// </summary>
        private bool _getTarget_fixedRarius(Units.UnitStackBase targetCast, Units.UnitStackBase skillUser,
                                        LinkedList<Battle1.TargetData> targets, BattleLogic1.BattleLogic bl, Int32 addVal)
        {
            return _getTargetByAreaHelper(targets, skillUser, bl,
            (Units.UnitStackBase us, out uint distToCaster, out uint distToCastTarget, out Battle1.TargetData.ChainQueueNum num) =>
            {
                distToCaster = 0;
                distToCastTarget = 0;
                num = Battle1.TargetData.ChainQueueNum.Primary;

                _log.Assert(!us.isDead && null != us.cell, "!!! error in logic !!!");

                if (!bl.arenaBoardBase.getDistanceBetweenCell(targetCast.cell, us.cell, out distToCastTarget) ||
                    !bl.arenaBoardBase.getDistanceBetweenCell(skillUser.cell, us.cell, out distToCaster))
                {
                    _log.ErrorA("Error calc distance");
                    return false;
                }

                if (distToCastTarget <= radiusAreaAbility)
                    return true;

                return false;
            });
        }

        private delegate bool CheckUnitDelegate(Units.UnitStackBase us, out uint distToCaster,
                                            out uint distToCastTarget, out Battle1.TargetData.ChainQueueNum num);

        /// <summary>
        /// Walks every stack through enumStacks: the predicate keeps units whose side matches
        /// availableAffectedTarget, and the action applies the per-unit check f. Dead units are
        /// skipped, and the caster is skipped unless canSelfAffected. Enemies go to the front of
        /// the list and allies to the back, so opposing units come first. The result is true even
        /// when nothing was added.
        /// </summary>
        private bool _getTargetByAreaHelper(LinkedList<Battle1.TargetData> targets, Units.UnitStackBase skillUser,
                                            BattleLogic1.BattleLogic bl, CheckUnitDelegate f)
        {
            bl.stackContainer.enumStacks(new Predicate<Units.UnitStackBase>(
                (Units.UnitStackBase us) =>
                {
                   switch (availableAffectedTarget)
                   {
                        case AvailableTarget.All:
                            return true;

                        case AvailableTarget.Ally:
                            return us.realSide == skillUser.realSide;

                        case AvailableTarget.Enemy:
                            return us.realSide != skillUser.realSide;

                        // SelfOnly here is a configuration error: the values are logged and every
                        // unit is refused.
                        case AvailableTarget.SelfOnly:
                            /* проверка возможного неправильного использования этой функции снизу
                            * из описания enum AvailableTarget.SelfOnly: способность наносится на цель, у которой Id == Id кастующего
                            */
                            _showIncorrectVal<uint>(targetCountForChain, "targetCount");
                            _showIncorrectVal<AvailableTarget>(availableAffectedTarget, "availableAffectedTarget");
                            _showIncorrectVal<DistribTargetType>(areaType, "areaType");

                            return false;

                        default:
                            _log.ErrorA("Unknown value={0} in enum AvailableTarget, abilityID={1}", availableAffectedTarget, id);
                            break;
                    }

                    return false;
                }),
                new Action<Units.UnitStackBase>(
                (Units.UnitStackBase us) =>
                {
                    if (us.isDead)
                        return;

                    if (us.id == skillUser.id) // исключим? заклинаием самого кастующего
                    {
                        if (!canSelfAffected)
                            return;
                    }

                    uint distToCaster, distToCastTarget;
                    Battle1.TargetData.ChainQueueNum num;
                    // f does the shape-specific reach test and fills the distances and queue tag
                    // stored in TargetData.
                    if (f(us, out distToCaster, out distToCastTarget, out num))
                    {
                        Battle1.TargetData trgData = new Battle1.TargetData(us, distToCaster, distToCastTarget, num);

                        if (us.realSide == skillUser.realSide)
                            targets.AddLast(trgData);
                        else
                            targets.AddFirst(trgData);
                    }

                    return;
                }),
                false);

            return true;
        }

        #endregion

        #endregion

        /// <summary>
        /// Group gate: a non-empty whitelist requires the stack to be in one of its groups, and a
        /// non-empty blacklist rejects a stack in any of its groups. Both lists must be non-null;
        /// the loader and getCopy always assign them.
        /// </summary>
        private bool _stackIsTestedGroup(Units.UnitStackBase stack, List<string> availableGroups, List<string> notAvailableGroups)
        {
            if (0 != availableGroups.Count)
            {
                if (!_isContainsGroup(stack, availableGroups))
                    return false;
            }

            if (0 != notAvailableGroups.Count)
            {
                if (_isContainsGroup(stack, notAvailableGroups))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// BinarySearch finds a name only when the unit's group list is sorted with the default
        /// string comparer. The loader lowercases ability group names, so unit groups must use the
        /// same case to match.
        /// </summary>
        private bool _isContainsGroup(Units.UnitStackBase stack, List<string> groups)
        {
            foreach (string availGroup in groups)
            {
                if (stack.unitBase.groups.BinarySearch(availGroup) >= 0)
                    return true;
            }

            if (_log.IsDebugEnabled)
                _log.Debug("Not equal groups");

            return false;
        }


        public uint id { get; protected set; }

        /// <summary>
        /// Read from "cooldown" for battle abilities or "globalActivity" for adventure ones.
        /// Upgrades through _addCooldown never leave it below 1.
        /// </summary>
        public int  cooldown { get; protected set; }                // Кулдаун способности

        public string iconPath { get; protected set; }

        public string scrollIconInSpellBook { get; protected set; }


        public string name { get; protected set; }

        public bool isPositive { get; protected set; }

        /// <summary>
        /// Часть пути для курсора применения даной способности.
        /// Путь до курсора относительно (от корневой папки игры).
        /// </summary>
        public string cursorName { get; protected set; }

        /// <summary>
        /// Часть пути для курсора применения даной способности при передвижении на дистанционную атаку.
        /// Путь до курсора относительно (от корневой папки игры).
        /// </summary>
        public string penaltyCursorName { get; protected set; }

        /// <summary>
        /// Bitmask of _battleAbility and _adventureAbility, set by the loader from abilityScope. 0
        /// means neither, and the loader skips such entries.
        /// </summary>
        protected int _abilityScope;

        public bool isBattleAbility { get { return 0 != (_abilityScope & _battleAbility); } }

        public bool isAdventureAbility { get { return 0 != (_abilityScope & _adventureAbility); } }

        public AbilityAttackType abilityAttackType { get; private set; }

        /// <summary>
        /// UInt32.MaxValue when the data gave 0 or nothing, and forced to 1 for moved attacks.
        /// setEnemyChanged can temporarily lower it to 1.
        /// </summary>
        public uint maxRange { get; protected set; }

        public uint minRange { get; protected set; }

        /// <summary>
        /// The loader keeps it within [minRange, maxRange], while _correctRange after an upgrade
        /// raises it to at least maxRange.
        /// </summary>
        public uint maxWithoutPenalty { get; protected set; }

        public bool movedAttack { get; protected set; }

        public bool castOnlyBeforeMove { get; protected set; }

        public AvailableTarget availableCastTarget { get; protected set; }

        public bool canSelfCast { get; protected set; }

        public List<string> availableCastGroups { get; protected set; }

        public List<string> notAvailableCastGroups { get; protected set; }

        public AvailableTarget availableAffectedTarget { get; protected set; }

        public bool canSelfAffected { get; protected set; }

        public List<string> availableAffectedGroups { get; protected set; }

        public List<string> notAvailableAffectedGroups { get; protected set; }

        /// <summary>
        /// NaN when the data omits hateModifer; _addHateMod leaves NaN as NaN.
        /// </summary>
        public float hateMod { get; protected set; }

        public string animAttack { get; protected set; }

        public string recieverEffect { get; protected set; }

        public PointPlayRecieverEffect pointEffectTarg { get; protected set; }

        public bool isActive { get; protected set; }

        public PassiveAbilityType passiveAbilityType { get; protected set; }

        public DistribTargetType areaType { get; protected set; }


        /// <summary>
        /// Reach of fixed-radius abilities; defaults to 1 and upgrades never take it below 1.
        /// </summary>
        public uint radiusAreaAbility { get; protected set; }

        public ClassAbility classAbility { get; protected set; }

        public SpellbookCategory spellbookCategory { get; protected set; }

        public int spellbookPosition { get; protected set; }

        /// <summary>
        /// Key into dynamicRanges or coneTemplates, looked up at cast time for those area types.
        /// </summary>
        public string areaTemplate { get; protected set; } // Str name and it use ONLY for conic and dynamic radius ability

        public float conicalAngle { get; protected set; }

        /// <summary>
        /// Null when the data names no post-ability; otherwise up to five entries with uid and
        /// chance, in data order.
        /// </summary>
        public List<PostAbility> postAbilities { get; protected set; }

        public bool withoutNextStep { get; protected set; }

        public float attenuateForChain { get; protected set; }

        /// <summary>
        /// Always 1 after loading; the chain collector handles only that value.
        /// </summary>
        public uint maxDistForChain { get; protected set; }

        /// <summary>
        /// Defaults to 1. In the chain collector it bounds the extension steps, and with 1 only the
        /// two first-ring neighbours join the primary target.
        /// </summary>
        public uint targetCountForChain { get; protected set; }

        public string effectBetweenTargetForChain { get; protected set; }

        // Эффект в режиме ожидания, действует только на одного юнита.
        public string effectForHotSpeel { get; protected set; }

        public bool notActivateCounterattack { get; protected set; }

        /// <summary>
        /// Ability by default, wichs apply stack for damage (no attack action detected)
        /// </summary>
        public static AbilityBase defaultDefenceAbility { get; protected set; }

        /// <summary>
        /// Registry entries start as templates. merge attaches upgrade parameters and turns an
        /// object into an instance, which is what allows setUpgradeLevel.
        /// </summary>
        public bool isTemplate { get { return null == upgradeAbilityParams; } }

        public bool isInstance { get { return !isTemplate; } }

        public UpgradeAbilityParams upgradeAbilityParams { get; protected set; }

        public uint currentUpgradeLevel { get { return isTemplate ? (uint)0 : _currentUpgradeLevel; } }

        /// <summary>
        /// Ignored on templates after the assertion, so a template's stored level only changes
        /// through getCopy.
        /// </summary>
        public void setUpgradeLevel(uint upgradeLevel)
        {
            _log.Assert(isInstance, "Attempt to set upgrade level in template.");
            if (isInstance)
                this._currentUpgradeLevel = upgradeLevel;
        }

        private uint _currentUpgradeLevel;

        public bool isSpell { get; protected set; }

        public bool changedEnemy { get; protected set; }

        public uint startCooldown { get; protected set; }
        /// <summary>
        /// Int32.MaxValue means unlimited. The loader maps missing, zero or negative values and
        /// every spell to unlimited, so only non-spells with a positive count are limited.
        /// </summary>
        public int  shotCount = Int32.MaxValue;
        public bool isUnlimitedShotCount { get { return Int32.MaxValue == shotCount; } }

        #region Принцип фабрики для создания способностей
        private delegate AbilityBase abilityByClass();

        /// <summary>
        /// Static table of constructors indexed by ClassAbility. The Control slot stays _invalid;
        /// Control abilities are built by _createControlAbility from their control type instead.
        /// </summary>
        private static abilityByClass[] _listCreationAbilityByClass = new abilityByClass[(int)ClassAbility.MAX_VAL];

        private static void _createAbilityFactoryDelegates()
        {
            // Every slot first gets _invalid, so a class without a constructor yields a logged
            // null instead of a null delegate call.
            for (ClassAbility ca = 0; ca < ClassAbility.MAX_VAL; ++ca)
            {
                _listCreationAbilityByClass[(int)ca] = _invalid;
            }

            _listCreationAbilityByClass[(int)ClassAbility.Damage] = _createDamageAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Healing] = _createHealAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Buff] = _createBuffAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Debuff] = _createDebuffAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Hate] = _createHateAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Dispel] = _createDissolveAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Absorb] = _createAbsorbAbility;
            _listCreationAbilityByClass[(int)ClassAbility.CounterAttack] = _createCounterattackAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Defence] = _createDefenceAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Vampiric] = _createVampiricAbility;
            _listCreationAbilityByClass[(int)ClassAbility.ControlRemove] = _createControlRemoveAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Hot] = _createHotAbility;
            _listCreationAbilityByClass[(int)ClassAbility.Dot] = _createDotAbility;
            _listCreationAbilityByClass[(int)ClassAbility.PassiveAttack] = _createPassiveAttackAbility;
            _listCreationAbilityByClass[(int)ClassAbility.PassiveDefence] = _createPassiveDefenceAbility;
            _listCreationAbilityByClass[(int)ClassAbility.PassivePermanent] = _createPassivePermanentAbility;
        }

        /// <summary>
        /// Out-of-range classes, and slots bound to _invalid, produce null, which the loader and
        /// getCopy both treat as a failure for that ability.
        /// </summary>
        private static AbilityBase _createAbilityByClass(ClassAbility abilityClass)
        {
            if (abilityClass >= 0 && abilityClass < ClassAbility.MAX_VAL)
            {
                return _listCreationAbilityByClass[(int)abilityClass]();
            }

            _log.Error("Incorrect 'abilityClass' ({0})", abilityClass);
            return null;
        }

        private static AbilityBase _invalid()
        {
            _log.Error("Can't find delegate for create ability.");
            return null;
        }

        #region Methods for capacity _listCreationAbilityByClass.
        private static AbilityBase _createDamageAbility()
        {
            return new DamageAbility();
        }

        private static AbilityBase _createHealAbility()
        {
            return new HealAbility();
        }

        private static AbilityBase _createBuffAbility()
        {
            return new BuffAbility();
        }

        private static AbilityBase _createDebuffAbility()
        {
            return new DebuffAbility();
        }

        private static AbilityBase _createHateAbility()
        {
            return new HateAbility();
        }

        private static AbilityBase _createDissolveAbility()
        {
            return new DispelAbility();
        }

        private static AbilityBase _createAbsorbAbility()
        {
            return new AbsorbAbility();
        }

        private static AbilityBase _createCounterattackAbility()
        {
            return new CounterattackAbility();
        }

        /// <summary>
        /// Builds the concrete class for a control type. Types without a class here return null,
        /// and the loader then logs the entry and skips it.
        /// </summary>
        private static AbilityBase _createControlAbility(ControlType type)
        {
            switch (type)
            {
                case ControlType.Agression:
                    return null;

                case ControlType.AttackRange:
                    return null;

                case ControlType.Cooldown:
                    return null;

                case ControlType.DistanceStackMove:
                    return new ControlDistanceMove();

                case ControlType.Root:
                    return new ControlRoot();

                case ControlType.Shock:
                    return new ControlShock();

                case ControlType.Side:
                    return null;

                case ControlType.Stun:
                    return new ControlStun();

                case ControlType.UseAbility:
                    return null;

                default:
                    break;
            }

            _log.Error("Unknown control ability type = {0}", type);
            return null;
        }

        private static AbilityBase _createDefenceAbility()
        {
            return new DefenceAbility();
        }

        private static AbilityBase _createVampiricAbility()
        {
            return new VampiricAbility();
        }

        private static AbilityBase _createControlRemoveAbility()
        {
            return new ControlRemoveAbility();
        }

        private static AbilityBase _createHotAbility()
        {
            return new HotAbility();
        }

        private static AbilityBase _createDotAbility()
        {
            return new DotAbility();
        }

        private static AbilityBase _createPassiveAttackAbility()
        {
            return new PassiveAttackAbility();
        }

        private static AbilityBase _createPassiveDefenceAbility()
        {
            return new PassiveDefenceAbility();
        }

        private static AbilityBase _createPassivePermanentAbility()
        {
            return new PassivePermanentAbility();
        }
        #endregion
        #endregion

        /// <summary>
        /// Null until a load runs; entries are the shared registry objects, not copies.
        /// </summary>
        public static Dictionary<uint, AbilityBase> listAllAbilities { get { return _listAllAbilities; } }
        private static Dictionary<uint, AbilityBase> _listAllAbilities = null;    // во время игры не должно быть никаких изменений

        /// <summary>
        /// Set only after a load that stored at least one ability and found the default defence
        /// ability.
        /// </summary>
        private static bool _isInit = false;

        /// <summary>
        /// Reads every ability entry into the registry, in this order: area templates, the factory
        /// table, then one pass per entry. Each entry is created by class, filled with common
        /// fields, validated, loaded by its subclass, checked for a duplicate id and by
        /// _checkCorrectData, given upgrade data, then added. A bad field skips that entry with a
        /// log rather than aborting the load.
        /// </summary>
        private static bool _createListAllAbilities(CStorageFolder folderData, CStorageFolder placeTemplFld)
        {
            // Can't initialized twice
            if (_isInit)
            {
                // A finished load is not repeated. A failed one leaves _isInit false, so a later
                // call runs again, and the template dictionaries then log duplicates and keep
                // their first entries.
                return true;
            }

            // Первым шагом мы инициализируем Templates, что бы, если вдруг шаблоны нарушают работу,
            // мы могли пресечь работу способностей
            if (!_loadPlaceTemplateData(placeTemplFld))
            {
                // Templates must load first so DynamicRadius entries below can be checked against
                // dynamicRanges.
                _log.Error("Error loading data for cone and dynamic attack.");
                return false;
            }

            // Второй шагом - читаем способности.
            _createAbilityFactoryDelegates();

            // An empty ability folder fails the load, but the templates read above stay in the
            // static dictionaries.
            if (null == folderData || 0 == folderData.Count)
                return false;

            int itemCount = folderData.Count;
            _listAllAbilities = new Dictionary<uint,AbilityBase>(itemCount);

            // Collects spell upgrade data by ability id during the loop; _tryLoadUpgradeSpellData
            // adds to it.
            Dictionary<uint, UpgradeSpellData> listAllSpellUpgrade = UpgradeSpellManager.create(itemCount);        // uid spell для которых уже созданы заклинания прокачки

            for (int i = 0; i < itemCount; ++i)
            {
                CStorageItem item = folderData.GetItem(i);
                if (null == item)
                {
                    _log.Error("Can't get next folder number={0}", i);
                    continue;
                }

                CStorageFolder entry = (CStorageFolder)item;

                string classAbility = entry.GetItemAsString(STR_CLASS_ABILITY_TYPE, String.Empty);
                UInt32 uid = entry.GetItemAsUInt(STR_ABILITY_UID, 0);
                // With includeMaxVal false, unknown strings including "Any" are logged, and the
                // entry is skipped.
                ClassAbility classAbilityEnumVal = strToClassAbility(classAbility, false);
                if (ClassAbility.MAX_VAL == classAbilityEnumVal)
                {
                    _log.Error("Incorrect class ability, folder number={0}, class='{1}', abilityId={2}",
                                                                                i, classAbility, uid);
                    continue;
                }

                AbilityBase ai = null;

                if (ClassAbility.Control == classAbilityEnumVal)
                {
                    // A control ability's concrete class depends on the "controlWhat" value inside
                    // its "control" subfolder.
                    ControlType ct = strToControlType(entry.GetFolder(STR_CONTROL).GetItemAsString(STR_CONTROL_CONTROL_WHAT));
                    ai = _createControlAbility(ct);
                }
                else
                {
                    ai = _createAbilityByClass(classAbilityEnumVal);
                }

                if (null == ai)
                {
                    _log.Error("Can't create ability by class, folder number={0}, classAbility={1}, abilityId={2}",
                                                                            i, classAbilityEnumVal, uid);
                    continue;
                }

                // Читаем данные) которые есть у способности
                string spellbookCategoryStr = entry.GetItemAsString(STR_ABILITY_SPELLBOOK_CATEGORY, null);
                // A missing category falls back to Order, and so does an unknown one, through
                // strToSpellbookCategory.
                SpellbookCategory spellbookCatEnumVal = SpellbookCategory.Order;
                if (!String.IsNullOrEmpty(spellbookCategoryStr))
                {
                    spellbookCatEnumVal = strToSpellbookCategory(spellbookCategoryStr);
                }
                ai.spellbookCategory = spellbookCatEnumVal;
                ai.spellbookPosition = entry.GetItemAsInt(STR_ABILITY_SPEELBOOK_ORDER, 0);
                ai.classAbility = classAbilityEnumVal;
                ai.id = uid;
                ai.name = entry.GetItemAsString(STR_ABILITY_NAME, String.Empty);
                // Lowercased before matching, so "InBattle" and "inbattle" give the same scope.
                ai._abilityScope = strToAbilityScope(entry.GetItemAsString(STR_ABILITY_SCOPE, String.Empty).ToLower());
                // When both bits are set, the battle cooldown key wins. An entry with neither bit
                // is skipped.
                if (ai.isBattleAbility)
                    ai.cooldown = entry.GetItemAsInt(STR_COOLDOWN_FOR_BATTLE, 0);
                else if (ai.isAdventureAbility)
                    ai.cooldown = entry.GetItemAsInt(STR_COOLDOWN_FOR_ADVENTURE, 0);
                else
                {
                    _log.Error("Unknown ability scope abilityId={0}", ai.id);
                    _errorGetAbilityId(ai.id);
                    continue;
                }
                ai.withoutNextStep = entry.GetItemAsBool(STR_WITHOUT_NEXT_STEP);
                // A missing or unknown side is logged but not fatal; it leaves the ability
                // non-positive.
                ai.isPositive = _strToAbilitySide(entry.GetItemAsString(STR_ABILITY_SIDE, String.Empty), ai.id);
                ai.cursorName = entry.GetItemAsString(STR_CURSOR, String.Empty);
                ai.penaltyCursorName = entry.GetItemAsString(STR_PENALTY_CURSOR, String.Empty);
                // Unresolvable cursor names are cleared here, not rejected.
                _checkCursorName(ai);
                // The mode must be exactly "Active" or "Passive"; anything else skips the entry.
                string active = entry.GetItemAsString(STR_ABILITY_MODE, String.Empty);
                if (STR_ACTIVE == active)
                {
                    ai.isActive = true;
                }
                else if (STR_PASSIVE == active)
                {
                    ai.isActive = false;
                }
                else
                {
                    _log.Error("Unknown value in entry '{0}' = {1}", STR_ABILITY_MODE, active);
                    _errorGetAbilityId(ai.id);
                    continue;
                }

                // Passive abilities need a passive type. "Other" is accepted and stored as
                // MAX_VAL, while any other unknown string skips the entry.
                if (!ai.isActive)
                {
                    string passiveTypeStr = entry.GetItemAsString(STR_ABIL_PASSIVE_MODE, String.Empty);
                    if (STR_PASSIVE_TYPE_OTHER == passiveTypeStr)
                    {
                        ai.passiveAbilityType = PassiveAbilityType.MAX_VAL;
                    }
                    else
                    {
                        ai.passiveAbilityType = _strToPassiveAbilityType(passiveTypeStr);
                        if (ai.passiveAbilityType == PassiveAbilityType.MAX_VAL)
                        {
                            _log.Error("Unknown value in entry '{0}' = {1}", STR_ABIL_PASSIVE_MODE, passiveTypeStr);
                            _errorGetAbilityId(ai.id);
                            continue;
                        }
                    }
                }
                ai.movedAttack = entry.GetItemAsBool(STR_MOVED_ATTACK);
                ai.isSpell = entry.GetItemAsBool(STR_SPEEL);
                ai.iconPath = entry.GetItemAsString(STR_ICON, String.Empty);
                // isSpell is set on the line above because _createIconPath chooses the scroll icon
                // from it.
                _createIconPath(ai);
                // The attack type is required; MAX_VAL from an unknown or missing string skips the
                // entry.
                ai.abilityAttackType = strToAttackType(entry.GetItemAsString(STR_ABILITY_ATTACK_TYPE));
                if (ai.abilityAttackType == AbilityAttackType.MAX_VAL)
                {
                    _errorGetAbilityId(ai.id);
                    continue;
                }
                ai.castOnlyBeforeMove = entry.GetItemAsBool(STR_ONLY_BEFORE_MOVE);
                ai.canSelfCast = entry.GetItemAsBool(STR_CAN_SELF_CAST);
                ai.canSelfAffected = entry.GetItemAsBool(STR_CAN_SELF_AFFECTED);

                // Both target kinds are required; an unknown or missing value skips the entry.
                ai.availableCastTarget = strToAvailableTarget(entry.GetItemAsString(STR_AVAILABLE_CAST_TARGET));
                if (ai.availableCastTarget == AvailableTarget.MAX_VAL)
                {
                    _errorGetAbilityId(ai.id);
                    continue;
                }
                ai.availableAffectedTarget = strToAvailableTarget(entry.GetItemAsString(STR_AVAILABLE_AFFECTED_TARGET));
                if (ai.availableAffectedTarget == AvailableTarget.MAX_VAL)
                {
                    _errorGetAbilityId(ai.id);
                    continue;
                }

                // The whitelist keys take one group name each, the whole lowercased string, while
                // the blacklist keys below are split on ';'.
                ai.availableCastGroups = new List<string>();
                {
                    var tempStr = entry.GetItemAsString(STR_AVAILABLE_CAST_GROUP, String.Empty);
                    if (!String.IsNullOrEmpty(tempStr))
                        ai.availableCastGroups.Add(tempStr.ToLower());
                }

                ai.availableAffectedGroups = new List<string>();
                {
                    var tempStr = entry.GetItemAsString(STR_AVAILABLE_AFFECTED_GROUP, String.Empty);
                    if (!String.IsNullOrEmpty(tempStr))
                        ai.availableAffectedGroups.Add(tempStr.ToLower());
                }

                // Example: "Undead; Dragons" becomes ["undead", "dragons"]; empty pieces are
                // dropped.
                ai.notAvailableCastGroups = new List<string>();
                {
                    var tempStr = entry.GetItemAsString(STR_NOT_AVAILABLE_CAST_GROUP, String.Empty).Trim();
                    if (!String.IsNullOrEmpty(tempStr))
                        _parseAndAddGroups(ai.notAvailableCastGroups, tempStr.ToLower());
                }

                ai.notAvailableAffectedGroups = new List<string>();
                {
                    var tempStr = entry.GetItemAsString(STR_NOT_AVAILABLE_AFFECTED_GROUP, String.Empty).Trim();
                    if (!String.IsNullOrEmpty(tempStr))
                        _parseAndAddGroups(ai.notAvailableAffectedGroups, tempStr.ToLower());
                }

                ai.hateMod = entry.GetItemAsFloat(STR_HATE_MODIFICATOR, float.NaN);
                // 0, or a missing key, means no upper limit: UInt32.MaxValue.
                ai.maxRange = entry.GetItemAsUInt(STR_MAX_RANGE, 0);
                if (ai.maxRange == 0)
                    ai.maxRange = UInt32.MaxValue;

                // A missing minRange defaults to 0, which means no lower limit.
                ai.minRange = entry.GetItemAsUInt(STR_MIN_RANGE, 0);
                // Missing gives UInt32.MaxValue and 0 gives maxRange. A value outside [minRange,
                // maxRange] is reset to maxRange. Example: max 5, min 2: 0 becomes 5, 1 becomes 5,
                // 9 becomes 5, 3 stays 3, and a missing key becomes 5.
                ai.maxWithoutPenalty = entry.GetItemAsUInt(STR_MAX_WITHOUT_PENALTY_RANGE, UInt32.MaxValue);
                if (ai.maxWithoutPenalty == 0)
                    ai.maxWithoutPenalty = ai.maxRange;

                if (ai.maxWithoutPenalty < ai.minRange)
                {
                    if(ClassAbility.Damage == ai.classAbility
                        && DistribTargetType.Point == ai.areaType)
                    {
                        _log.Error("maxWithoutPenalty({0}) < minRange({1}), abilityId={2}",
                                                ai.maxWithoutPenalty, ai.minRange, ai.id);
                    }
                    
                    ai.maxWithoutPenalty = ai.maxRange;
                }

                if (ai.maxWithoutPenalty > ai.maxRange)
                {
                    if (ClassAbility.Damage == ai.classAbility
                        && DistribTargetType.Point == ai.areaType)
                    {
                        _log.Error("maxWithoutPenalty({0}) > maxRange({1}), abilityId={2}",
                                                ai.maxWithoutPenalty, ai.maxRange, ai.id);
                    }
                    
                    ai.maxWithoutPenalty = ai.maxRange;
                }

                // Moved attacks ignore the range data and are pinned to adjacent cells.
                if (ai.movedAttack)
                {
                    ai.maxRange = 1;
                    ai.minRange = 1;
                    ai.maxWithoutPenalty = 1;
                }


                // это будет выполняться только для тех способностей, у которых это актуально,
                // но делается единожды при инициализации

                ai.targetCountForChain = entry.GetItemAsUInt(STR_TARGETS_COUNT, 1);
                // targetsDecrease is a percentage. The factor is 1 - percent/100, so 30 gives 0.7
                // and 0 gives 1. 100 or more would give 0 or less and is clamped to Single.Epsilon
                // with a logged error.
                uint itemAsUInt = entry.GetItemAsUInt(STR_ATTENUATE_DMG_FORCHAIN, 0);
                ai.attenuateForChain = 1f - (float)itemAsUInt / 100f;
                if (ai.attenuateForChain < Single.Epsilon)
                {
                    ai.attenuateForChain = Single.Epsilon;
                    ai._showIncorrectVal<uint>(itemAsUInt, STR_ATTENUATE_DMG_FORCHAIN);
                }
                else if(ai.attenuateForChain > 1f)
                {
                    ai.attenuateForChain = 1f;
                    ai._showIncorrectVal<uint>(itemAsUInt, STR_ATTENUATE_DMG_FORCHAIN);
                }

                // The chain collector handles only a step of one cell, so this is fixed here
                // rather than read from data.
                ai.maxDistForChain = 1; // пока что мы учитываем только одно значение
                ai.effectBetweenTargetForChain = entry.GetItemAsString(STR_EFFECT_BETWEEN_TARGET_DMG_FORCHAIN, String.Empty);

                string areaTypeStr = entry.GetItemAsString(STR_AREA_TYPE, String.Empty);
                // The area type is required. Because the dispatch table is indexed by it, MAX_VAL
                // must never reach canCast, and such entries are skipped.
                ai.areaType = strToAreaType(areaTypeStr);
                if (ai.areaType == DistribTargetType.MAX_VAL)
                {
                    _log.Error("Unknown value in entry '{0}' = {1}", STR_AREA_TYPE, areaTypeStr);
                    _errorGetAbilityId(ai.id);
                    continue;
                }

                ai.areaTemplate = entry.GetItemAsString(STR_AREA_TEMPLATE, String.Empty);
                // Dynamic-radius entries must name a template loaded earlier. Cone templates are
                // not checked here and are looked up only at cast time.
                if (DistribTargetType.DynamicRadius == ai.areaType)
                {
                    if (!dynamicRanges.ContainsKey(ai.areaTemplate))
                    {
                        _log.Error("Unknown template = '{0}' in abiltyID={1}.", ai.areaTemplate, ai.id);
                        _errorGetAbilityId(ai.id);
                        continue;
                    }
                }
                else if (DistribTargetType.Conical == ai.areaType)
                {
                    // Нет необходимости делать проверку, т.к. на данный момент трафарет для конуса в ДАННЫХ отсутствует и предусмотренно всего два варианта
                }

                ai.animAttack = entry.GetItemAsString(STR_ANIM_ATTACK, String.Empty);
                ai.recieverEffect = entry.GetItemAsString(STR_RECIEVER_EFFECT, String.Empty);

                string pointEffectStr = entry.GetItemAsString(STR_RECIEVER_EFFECT_POINT, String.Empty);
                // The effect point must be head, body or feet; anything else, including empty,
                // skips the entry.
                ai.pointEffectTarg = _strToPointPlayRecieverEffect(pointEffectStr);
                if (ai.pointEffectTarg == PointPlayRecieverEffect.MAX_VAL)
                {
                    _log.Error("Unknown value in entry '{0}' = {1}", STR_RECIEVER_EFFECT_POINT, pointEffectStr);
                    _errorGetAbilityId(ai.id);
                    continue;
                }

                ai.effectForHotSpeel = entry.GetItemAsString(STR_HOTSPEEL_EFFECT, String.Empty);

                // Radius defaults to 1 when absent.
                ai.radiusAreaAbility = entry.GetItemAsUInt(STR_RADIUS, 1);

                // Reads post-abilities 0 to 4. An index with uid 0 or a chance of 0 or less is
                // skipped, and the later indices are still read. Instances are not attached here.
                for (int j = 0; j < 5; ++j)
                {
                    uint postAbUid = entry.GetItemAsUInt(String.Format(STR_POSTABIL_UID, j), 0);
                    if (0 == postAbUid)
                        continue;

                    int chance = entry.GetItemAsInt(String.Format(STR_POSTABIL_CHANCE, j), 0);
                    if (chance <= 0)
                        continue;

                    if (null == ai.postAbilities)
                        ai.postAbilities = new List<PostAbility>();

                    ai.postAbilities.Add(new PostAbility(postAbUid, chance));
                }

                ai.notActivateCounterattack = entry.GetItemAsBool(STR_NOTACTIVATE_COUNTERATTACK);

                ai.conicalAngle = 2.0943952f;    // значение  по умолчанию. для расширения можно переопределить

                ai.changedEnemy = entry.GetItemAsBool(STR_CHANGED_ENEMY);
                ai.startCooldown = entry.GetItemAsUInt(STR_START_COOLDOWN);
                // Spells and non-positive counts become unlimited; see the shotCount field.
                ai.shotCount = entry.GetItemAsInt(STR_SHOT_COUNT, Int32.MaxValue);
                if (ai.shotCount <= 0 || ai.isSpell)
                    ai.shotCount = Int32.MaxValue;
                // The subclass reads its own section last, so it can rely on every common field
                // above.
                if (!ai.loadAbilityData(entry))
                {
                    _errorGetAbilityId(ai.id);
                    continue;
                }

                // On a duplicate id the first entry is kept; this one was fully built and is
                // dropped.
                if (_listAllAbilities.ContainsKey(ai.id))
                {
                    _log.Error("AbilityId={0} already exist.", ai.id);
                    continue;
                }

                if (!ai._checkCorrectData())
                {
                    _log.Error("Incorrect data for AbilityId={0}", ai.id);
                    continue;
                }

                // Spells store upgrade data in the spell dictionary; other abilities register
                // theirs with UpgradeAbilityManager.
                if (ai.isSpell)
                {
                    _tryLoadUpgradeSpellData(entry, ai, listAllSpellUpgrade);
                }
                else
                {
                    _tryLoadUpgradeAbilityData(entry, ai);
                }

                // The default defence ability is found by its name. A second entry with that name
                // is logged, the first is kept, and both stay in the registry.
                if ("DefaultDefence" == ai.name)
                {
                    if (null != defaultDefenceAbility)
                    {
                        _log.Error("Default defence-ability already exist, id={0}", defaultDefenceAbility.id);
                    }
                    else
                    {
                        defaultDefenceAbility = ai;
                    }
                }

                _listAllAbilities.Add(ai.id, ai);
            }

            // Without the default defence ability the load fails and _isInit stays false, although
            // the registry is already filled.
            if (null == defaultDefenceAbility)
            {
                _log.Fatal("Default 'defence-ability' not loaded.");
                return false;
            }

            // Fails when every entry was skipped.
            _isInit = _listAllAbilities.Count > 0;
            if (!_isInit)
            {
                _log.Fatal("Failed to load abilities");
            }

            // Runs even when _isInit is false.
            UpgradeSpellManager.setAsInit();

            // Для контроля нужны одни и теже объекты. Что бы избежать повторного выравнивания
            _createControlImmunes();

            #region Поиск ошибок

            // Reports visible spells sharing a spellbook position. Hidden spells are excluded, and
            // duplicates are only logged, not removed.
            HashSet<int> positions = new HashSet<int>();
            foreach (var item in _listAllAbilities)
            {
                if (item.Value.isSpell)
                {
                    if (SpellbookCategory.Hide == item.Value.spellbookCategory)
                        continue;

                    if (positions.Contains(item.Value.spellbookPosition))
                    {
                        _log.Error("Spellbook' ability id={0} has the same position is spellbook as another one", item.Value.id);
                        continue;
                    }

                    positions.Add(item.Value.spellbookPosition);
                }
            }

            #endregion

            return _isInit;
        }

        /// <summary>
        /// Splits on ';', trims and lowercases each piece and appends the non-empty ones. A null
        /// list or empty string adds nothing.
        /// </summary>
        private static void _parseAndAddGroups(List<string> list, string str)
        {
            if (!String.IsNullOrEmpty(str) && null != list)
            {
                string[] groups = str.Split(';');

                if (null != groups && 0 < groups.Length)
                {
                    for (int i = 0; i < groups.Length; ++i)
                    {
                        string val = groups[i].Trim().ToLower();
                        if (!String.IsNullOrEmpty(val))
                            list.Add(val);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a spell's "upgrades" folder into the shared dictionary under its id. A missing
        /// folder or failed load adds nothing, and a second entry for the same id is logged and
        /// ignored.
        /// </summary>
        private static void _tryLoadUpgradeSpellData(CStorageFolder entry, AbilityBase ability,
                                                     Dictionary<uint, UpgradeSpellData> listAllSpellUpgrade)
        {
            if (null != entry && null != ability)
            {
                UpgradeSpellData usd = new UpgradeSpellData();

                var ds = entry.GetItem(STR_UPGRADE_DATA_FOLDER) as CStorageFolder;
                if (null != ds && usd.load(ds))
                {
                    if(listAllSpellUpgrade.ContainsKey(ability.id))
                    {
                        _log.Error("UpgradeSpellData for abilityId={0} already exist.", ability.id);
                        return;
                    }

                    listAllSpellUpgrade.Add(ability.id, usd);
                }
            }
        }

        /// <summary>
        /// Загружает обновления для способности.
        /// </summary>
        private static void _tryLoadUpgradeAbilityData(CStorageFolder entry, AbilityBase ability)
        {
            // Same for non-spell abilities, but a successfully deserialized upgrade set is handed
            // to UpgradeAbilityManager instead of a dictionary.
            if (null != entry && null != ability)
            {
                UpgradeAbilityData usd = new UpgradeAbilityData();

                var ds = entry.GetItem(STR_UPGRADE_DATA_FOLDER) as CStorageFolder;
                if (null != ds && usd.deserialize(ds))
                    UpgradeAbilityManager._tryAddNewUpgradeData(usd, ability.id);
            }
        }

        /// <summary>
        /// Fills dynamicRanges and coneTemplates from the template folder. An unreadable item
        /// aborts with false. A nameless, malformed, unknown-type or duplicate template is logged
        /// and skipped. It succeeds only when at least one template of each kind was loaded.
        /// </summary>
        private static bool _loadPlaceTemplateData(CStorageFolder placeTemplFld)
        {
            if (null == placeTemplFld || 0 == placeTemplFld.Count)
                return false;

            for (int i = 0; i < placeTemplFld.Count; ++i)
            {
                CStorageItem item = placeTemplFld.GetItem(i);
                if (null == item)
                {
                    _log.Error("Can't get next folder (template) number={0}", i);
                    return false;
                }


                CStorageFolder template = (CStorageFolder)item;
                string type = template.GetItemAsString(STR_TEMPLATE_TYPE, String.Empty);
                string name = template.GetItemAsString(STR_TEMPLATE_NAME, String.Empty);
                if (String.IsNullOrEmpty(name))
                {
                    _log.Error("Can't get template name, folder number={0}", i);
                    continue;
                }

                if (STR_TEMPLATE_DYNRADIUS_TYPE == type)
                {
                    CStorageFolder damageCoeffFld = template.GetFolder(STR_ATTENUATIONS_FORDER);
                    if (null == damageCoeffFld)
                    {
                        _log.Error("Can't get folder '{0}' for template '{1}'",
                                                            STR_ATTENUATIONS_FORDER, name);
                        continue;
                    }

                    List<float> damageCoeffForDist = new List<float>(damageCoeffFld.Count);

                    for (int j = 0; j < damageCoeffFld.Count; ++j)
                    {
                        CStorageItem coeff = damageCoeffFld.GetItem(j);
                        if (null == coeff)
                        {
                            _log.Error("Can't get next item (attenuation) number={0} for template '{1}'", j, name);
                            return false;
                        }

                        // Coefficients are percentages clamped to 0..100 and stored as fractions.
                        // Example: 150 becomes 1.0, -5 becomes 0, 40 becomes 0.4.
                        int dmgCoeff = coeff.asInt();
                        if (dmgCoeff < 0)
                        {
                            _log.Error("Negative value for attenuation damage = {0}, folder number={1}", dmgCoeff, j);
                            dmgCoeff = 0;
                        }
                        else if (dmgCoeff > 100)
                        {
                            _log.Error("Very big value for attenuation damage = {0}, folder number={1}", dmgCoeff, j);
                            dmgCoeff = 100;
                        }

                        damageCoeffForDist.Add((float)dmgCoeff / 100);
                    }

                    // A template with no coefficients would have zero reach, so it is skipped.
                    if (0 == damageCoeffForDist.Count)
                    {
                        _log.Error("Dynamyc ranges template name={0} not have entryes.", name);
                        continue;
                    }

                    if (dynamicRanges.ContainsKey(name))
                    {
                        _log.Error("Dynamyc ranges template name={0} already exist.", name);
                        continue;
                    }

                    dynamicRanges.Add(name, damageCoeffForDist);
                }
                else if (STR_TEMPLATE_CONE_TYPE == type)
                {
                    CStorageFolder damageCoeffFld = template.GetFolder(STR_ATTENUATIONS_FORDER);
                    if (null == damageCoeffFld)
                    {
                        _log.Error("Can't get folder '{0}' for template '{1}'",
                                                            STR_ATTENUATIONS_FORDER, name);
                        continue;
                    }

                    ConeTemplate coneTmpl = new ConeTemplate();

                    // Типа нужно какое расширение
                    string val = damageCoeffFld.GetItemAsString(STR_CONE_TYPE, String.Empty);
                    // Only "cone1_1" and "cone3_1" are accepted; other values skip the template.
                    coneTmpl.coneType = _str2ConeType(val);
                    if (coneTmpl.coneType == ConeTemplate.ConeType.None)
                    {
                        _log.Error("Incorrect param (name='{0}' val='{1}') for cone template name - '{2}'",
                                        STR_CONE_TYPE, val, name);
                        continue;
                    }

                    // Нанесенный урон на удалении от.. (forward - вперед, forward_left - впередлево, etc..)
                    float dmgCoeff = damageCoeffFld.GetItemAsInt(STR_CONE_FORWARD, 0);
                    // Cone coefficients are percent values divided by 100 without clamping; a
                    // missing key gives 0.
                    coneTmpl.forwardCoeff = (float)dmgCoeff / 100f;

                    dmgCoeff = damageCoeffFld.GetItemAsInt(STR_CONE_FORWARD_LEFT, 0);
                    coneTmpl.forwardLeftCoeff = (float)dmgCoeff / 100f;

                    dmgCoeff = damageCoeffFld.GetItemAsInt(STR_CONE_FORWARD_RIGHT, 0);
                    coneTmpl.forwardRightCoeff = (float)dmgCoeff / 100f;

                    if (coneTemplates.ContainsKey(name))
                    {
                        _log.Error("Cone template name={0} already exist.", name);
                        continue;
                    }

                    coneTemplates.Add(name, coneTmpl);
                }
                else
                {
                    _log.Error("Unknown template type='{0}', folder number={1}", type, i);
                    continue;
                }
            }

            _log.Info("Loaded dynamic ranges template count={0}", dynamicRanges.Count);
            _log.Info("Loaded cone templates count={0}", coneTemplates.Count);
            // Both kinds are required, so a data set without cone templates fails the whole
            // ability load.
            return (dynamicRanges.Count > 0) && (coneTemplates.Count > 0);
        }

        /// <summary>
        /// Unknown, null or empty strings give ConeType.None, which the caller treats as invalid.
        /// </summary>
        private static ConeTemplate.ConeType _str2ConeType(string str)
        {
            ConeTemplate.ConeType res = ConeTemplate.ConeType.None;
            if (!String.IsNullOrEmpty(str))
            {
                switch(str)
                {
                    case STR_CONE_TYPE_11: res = ConeTemplate.ConeType.Cone1_1; break;
                    case STR_CONE_TYPE_31: res = ConeTemplate.ConeType.Cone3_1; break;
                }
            }

            return res;
        }

        /// <summary>
        /// Registers one placeholder immunity ability per control type under fixed ids 1 to 9, all
        /// sharing one icon path. It runs after the data loop, so these ids must not be used by
        /// data entries.
        /// </summary>
        private static void _createControlImmunes()
        {
            string iconPath = "textures/abilities/" + "Immune_Control";
            _listAllAbilities.Add(1, new FakeControlImmune(1, ControlType.Agression, iconPath));
            _listAllAbilities.Add(2, new FakeControlImmune(2, ControlType.AttackRange, iconPath));
            _listAllAbilities.Add(3, new FakeControlImmune(3, ControlType.Cooldown, iconPath));
            _listAllAbilities.Add(4, new FakeControlImmune(4, ControlType.DistanceStackMove, iconPath));
            _listAllAbilities.Add(5, new FakeControlImmune(5, ControlType.Root, iconPath));
            _listAllAbilities.Add(6, new FakeControlImmune(6, ControlType.Shock, iconPath));
            _listAllAbilities.Add(7, new FakeControlImmune(7, ControlType.Side, iconPath));
            _listAllAbilities.Add(8, new FakeControlImmune(8, ControlType.Stun, iconPath));
            _listAllAbilities.Add(9, new FakeControlImmune(9, ControlType.UseAbility, iconPath));
        }

        #region Aux Str->Enum (defaultVal possible for non-visual error, if default value we push to console smthing)
        /// <summary>
        /// Each str-to-enum helper returns MAX_VAL (or another sentinel) on an unknown or empty
        /// string after logging it; the loader checks for that sentinel to skip entries.
        /// </summary>
        private static PointPlayRecieverEffect _strToPointPlayRecieverEffect(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case STR_RECIEVER_EFFECT_POINT_HEAD:
                        return PointPlayRecieverEffect.Head;

                    case STR_RECIEVER_EFFECT_POINT_BODY:
                        return PointPlayRecieverEffect.Body;

                    case STR_RECIEVER_EFFECT_POINT_FEET:
                        return PointPlayRecieverEffect.Feet;

                    default:
                        _log.Error("Unknown value='{0}' for enum PointPlayRecieverEffect", str);
                        return PointPlayRecieverEffect.MAX_VAL;
                }
            }

            _log.Error("NUll or empty value for enum PointPlayRecieverEffect", str);
            return PointPlayRecieverEffect.MAX_VAL;
        }

        private static PassiveAbilityType _strToPassiveAbilityType(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case STR_PASSIVE_TYPE_ATTACK:
                        return PassiveAbilityType.Attack;
                    case STR_PASSIVE_TYPE_DEFENCE:
                        return PassiveAbilityType.Defence;
                    case STR_PASSIVE_TYPE_PERMANENT:
                        return PassiveAbilityType.Permanent;
                    default:
                        _log.Error("Uncnown value='{0}' for passive ability type", str);
                        return PassiveAbilityType.MAX_VAL;
                }
            }

            _log.Error("Null or empty value for passive ability type");
            return PassiveAbilityType.MAX_VAL;
        }

        /// <summary>
        /// Returns false for "negative", true for "positive", and false with a logged error for
        /// anything else.
        /// </summary>
        private static bool _strToAbilitySide(string str, uint abilId)
        {
            if (!String.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case STR_ABILITY_SIDE_NEGATIVE:
                        return false;

                    case STR_ABILITY_SIDE_POSITIVE:
                        return true;
                }

                _log.Error("Unknown value='{0}' for 'ability side', abilityId={1}", str, abilId);
            }
            else
            {
                _log.Error("Null or empty value for 'ability side', abilityId={0}", abilId);
            }

            return false;
        }

        // добавлена поддержка строки "Chain" (более полный список в DistribTargetType)
        public static DistribTargetType strToAreaType(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                switch (str)
                {
                    case STR_POINT:
                        return DistribTargetType.Point;

                    case STR_CHAIN:
                        return DistribTargetType.Chain;

                    case STR_CONE:
                        return DistribTargetType.Conical;

                    case STR_DYNAMIC_RADIUS:
                        return DistribTargetType.DynamicRadius;

                    case STR_FIXED_RADIUS:
                        return DistribTargetType.FixedRarius;

                    default:
                        _log.Error("Unknown value='{0}' for enum DistribTargetType.", str);
                        return DistribTargetType.MAX_VAL;
                }
            }

            _log.Error("Null or empty value for enum DistribTargetType.");
            return DistribTargetType.MAX_VAL;
        }

        /// <summary>
        /// Null is rejected up front, while an empty string reaches the default case; both give
        /// MAX_VAL.
        /// </summary>
        public static AvailableTarget strToAvailableTarget(string str)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_ANY:
                        return AvailableTarget.All;

                    case STR_FRIENDS:
                        return AvailableTarget.Ally;

                    case STR_FOES:
                        return AvailableTarget.Enemy;

                    case STR_SELF_ONLY:
                        return AvailableTarget.SelfOnly;

                    default:
                        _log.Error("Unknown value from enum 'AvailableTarget' ({0})", str);
                        return AvailableTarget.MAX_VAL;
                }
            }

            _log.Error("Incomming params can't be null.");
            return AvailableTarget.MAX_VAL;
        }

        public static Units.UnitClass strToUnitClass(string str)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_WARRIOR:
                        return Units.UnitClass.Warrior;

                    case STR_DEFENDER:
                        return Units.UnitClass.Defender;

                    case STR_GUNNER:
                        return Units.UnitClass.Gunner;

                    case STR_MAGE:
                        return Units.UnitClass.Mage;

                    case STR_SUPPORT:
                        return Units.UnitClass.Support;

                    default:
                        _log.Error("Unknown value from enum 'UnitClass' ({0})", str);
                        return Units.UnitClass.MAX_VAL;
                }
            }

            _log.Error("Incomming params can't be null.");
            return Units.UnitClass.MAX_VAL;
        }

        private static void _errorGetAbilityId(uint i)
        {
            _log.Error("Can't get data for abilityId={0}", i);
        }

        public static ControlType strToControlType(string str)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_CONTROL_AGRESSION:
                        return ControlType.Agression;

                    case STR_CONTROL_ATTACKRANGE:
                        return ControlType.AttackRange;

                    case STR_CONTROL_COOLDOWN:
                        return ControlType.Cooldown;

                    case STR_CONTROL_DISTMOVE:
                        return ControlType.DistanceStackMove;

                    case STR_CONTROL_ROOT:
                        return ControlType.Root;

                    case STR_CONTROL_SHOCK:
                        return ControlType.Shock;

                    case STR_CONTROL_SIDE:
                        return ControlType.Side;

                    case STR_CONTROL_STUN:
                        return ControlType.Stun;

                    case STR_CONTROL_USEABILITY:
                        return ControlType.UseAbility;

                    default:
                        _log.Error("Unknown value from enum 'ControlType' ({0})", str);
                        return ControlType.MAX_VAL;
                }
            }

            _log.Error("Incomming params can't be null.");
            return ControlType.MAX_VAL;
        }

        /// <summary>
        /// With includeMaxVal true, "Any" returns MAX_VAL without logging, so callers can use
        /// MAX_VAL as "any class". Other unknown strings are always logged.
        /// </summary>
        public static ClassAbility strToClassAbility(string str, bool includeMaxVal)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_ABSORB:
                        return ClassAbility.Absorb;

                    case STR_BUFF:
                        return ClassAbility.Buff;

                    case STR_CONTROL:
                        return ClassAbility.Control;

                    case STR_COUNTERATTACK:
                        return ClassAbility.CounterAttack;

                    case STR_DAMAGE:
                        return ClassAbility.Damage;

                    case STR_DEBUFF:
                        return ClassAbility.Debuff;

                    case STR_DISPEL:
                        return ClassAbility.Dispel;

                    case STR_HATE:
                        return ClassAbility.Hate;

                    case STR_HEAL:
                        return ClassAbility.Healing;

                    case STR_DEFENCE:
                        return ClassAbility.Defence;

                    case STR_HOT:
                        return ClassAbility.Hot;

                    case STR_VAMPIRIC:
                        return ClassAbility.Vampiric;

                    case STR_DOT:
                        return ClassAbility.Dot;

                    case STR_CONTROLREMOVE:
                        return ClassAbility.ControlRemove;

                    case STR_PASSIVE_ATTACK:
                        return ClassAbility.PassiveAttack;
                    case STR_PASSIVE_DEFENCE:
                        return ClassAbility.PassiveDefence;
                    case STR_PASSIVE_PERMANENT:
                        return ClassAbility.PassivePermanent;

                    default:
                        if (!includeMaxVal || STR_ANY != str)
                            _log.Error("Unknown value from enum 'ClassAbility' ({0})", str);

                        return ClassAbility.MAX_VAL;
                }
            }

            _log.Error("Incomming params can't be null.");
            return ClassAbility.MAX_VAL;
        }

        /// <summary>
        /// Unlike the other helpers, unknown or null input falls back to Order instead of a
        /// sentinel, so the loader cannot detect it.
        /// </summary>
        public static SpellbookCategory strToSpellbookCategory(string str)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_SPELLBOOK_CATEGORY_ORDER:
                        return SpellbookCategory.Order;

                    case STR_SPELLBOOK_CATEGORY_DISTORTION:
                        return SpellbookCategory.Distortion;

                    case STR_SPELLBOOK_CATEGORY_CHAOS:
                        return SpellbookCategory.Chaos;

                    case STR_SPELLBOOK_CATEGORY_HIDE:
                        return SpellbookCategory.Hide;

                    default:
                        _log.Error("Unknown value from enum 'SpellbookCategory' ({0})", str);
                        return SpellbookCategory.Order;
                }
            }

            _log.Error("Incomming params 'SpellbookCategory' can't be null.");
            return SpellbookCategory.Order;
        }

        /// <summary>
        /// Inverse of strToAttackType; MAX_VAL or unknown values give an empty string with an
        /// error.
        /// </summary>
        public static string attackTypeToStr(AbilityAttackType attackType)
        {
            switch (attackType)
            {
                case AbilityAttackType.Physical:
                    return STR_PHYSICAL;

                case AbilityAttackType.Magical:
                    return STR_MAGICAL;

                case AbilityAttackType.Alchemical:
                    return STR_ALCHEMICAL;
            }

            _log.ErrorA("Unknown attack type - {0}", attackType);
            return string.Empty;
        }

        public static AbilityAttackType strToAttackType(string str)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_PHYSICAL:
                        return AbilityAttackType.Physical;

                    case STR_MAGICAL:
                        return AbilityAttackType.Magical;

                    case STR_ALCHEMICAL:
                        return AbilityAttackType.Alchemical;
                        
                    default:
                        _log.Error("Unknown value from enum 'AbilityAttackType' ({0})", str);
                        return AbilityAttackType.MAX_VAL;
                }
            }

            _log.Error("Incomming params can't be null.");
            return AbilityAttackType.MAX_VAL;
        }

        public static TimerType strToTimerType(string str)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_DELAY:
                        return TimerType.Delay;

                    case STR_STANDARD:   
                        return TimerType.Standard;

                    default:
                        _log.Error("Unknown value from enum 'TimerType' ({0})", str);
                        return TimerType.MAX_VAL;
                }
            }

            _log.Error("Incomming params can't be null.");
            return TimerType.MAX_VAL;
        }

        /// <summary>
        /// showError false lets callers probe a string for a parameter name without filling the
        /// log.
        /// </summary>
        public static RpgParams strToRpgParams(string str, bool showError)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_RPGPRM_ATTACK:
                        return RpgParams.Attack;

                    case STR_RPGPRM_CRITCHANCE:
                        return RpgParams.CriticalChance;

                    case STR_RPGPRM_DEFENCE:
                        return RpgParams.Defence;

                    case STR_RPGPRM_MAXHEALTH:
                        return RpgParams.MaxHealth;

                    case STR_RPGPRM_INITIATIVE:
                        return RpgParams.Initiative;

                    case STR_RPGPRM_MISSCHANCE:
                        return RpgParams.MissChance;

                    case STR_RPGPRM_PHYSICRESIST:
                        return RpgParams.PhysicResist;

                    case STR_RPGPRM_MAGICRESIST:
                        return RpgParams.MagicResist;

                    case STR_RPGPRM_ALCHEMICRESIST:
                        return RpgParams.AlchmicResist;

                    default:
                        if (showError)
                            _log.Error("Unknown value from enum 'RPG.RpgParams' ({0})", str);

                        return RpgParams.MAX_VAL;
                }
            }

            _log.Error("Incomming params can't be null.");
            return RpgParams.MAX_VAL;
        }

        /// <summary>
        /// Returns a scope bit, or 0 for unknown or null, which makes both isBattleAbility and
        /// isAdventureAbility false.
        /// </summary>
        public static int strToAbilityScope(string str)
        {
            if (null != str)
            {
                switch (str)
                {
                    case STR_IN_BATTLE:
                        return _battleAbility;

                    case STR_IN_ADVENTURE:
                        return _adventureAbility;

                    default:
                        _log.Error("Unknown value from 'AbilityScope description' ({0})", str);
                        return 0;
                }
            }

            _log.Error("Incomming params can't be null.");
            return 0;
        }
        #endregion

        /// <summary>
        /// Logs the ability id, its name or a placeholder, the parameter name and its value, then
        /// the calling method's file, line and name. StackTrace(1, true) skips this method, so
        /// frame 0 is the caller. File and line are available only where debug symbols exist.
        /// </summary>
        protected void _showIncorrectVal<T>(T val, string name)
        {
            _log.Assert(null != val && null != name, "Invalid incoming data");

            string ability_name = string.Empty;
            if (string.IsNullOrEmpty(this.name))
                ability_name = "<ability name not found>";
            else
                ability_name = this.name;

            _log.Error("AbilityId={0}({1}): incorrect value parameter ({2}={3})", id, ability_name, name, val);

            StackTrace stackTraceCheckedEngine = new StackTrace(1, true);
            if(stackTraceCheckedEngine.FrameCount > 0)
            {
                var frame = stackTraceCheckedEngine.GetFrame(0);
                _log.Error("\t{0}[{1}]:{2}()", Path.GetFileName(frame.GetFileName()),
                                                frame.GetFileLineNumber(), frame.GetMethod().Name);
            }
        }

        /// <summary>
        /// Returns the shared registry object, or null with a log when loading has not finished
        /// successfully or the id is absent. Changes made to the result are seen by every caller;
        /// getCopy gives an independent object.
        /// </summary>
        public static AbilityBase getAbilityById(uint id)
        {
            AbilityBase retVal = null;

            if (!_isInit)
            {
                _log.Error("List all abilities not inited");
            }
            else if (!_listAllAbilities.TryGetValue(id, out retVal))
            {
                _log.Error("Ability id = {0} not found, has {1} abilities loaded",
                                            id, _listAllAbilities.Count);
            }

            return retVal;
        }

        /// <summary>
        /// Saved state for setEnemyChanged: the last applied flag and the ranges it replaced, so
        /// turning the flag off can restore them.
        /// </summary>
        private bool _prevState;
        private uint _prevMaxRange;
        private uint _prevMaxWithoutPenalty;

        /// <summary>
        /// Example: id 42 gives "abilityName_42"; getDescriptionTag gives "abilityDesc_42".
        /// </summary>
        public string getNameTag()
        {
            return "abilityName_" + id;
        }

        public string getDescriptionTag()
        {
            return "abilityDesc_" + id;
        }

        /// <summary>
        /// Reacts only when the flag changes. For abilities with minRange 1, turning it on saves
        /// the ranges and pins maxRange and maxWithoutPenalty to 1; damage abilities also have min
        /// and max damage cut to 70%. Turning it off restores the saved values. The new flag is
        /// stored whatever minRange is.
        /// </summary>
        public virtual void setEnemyChanged(bool state)
        {
            if (_prevState != state)
            {
                if (1 == minRange)
                {
                    DamageAbility da = null;

                    if (ClassAbility.Damage == classAbility)
                        da = this as DamageAbility;

                    if (state)
                    {
                        _prevMaxRange = maxRange;
                        maxRange = 1;
                        _prevMaxWithoutPenalty = maxWithoutPenalty;
                        maxWithoutPenalty = 1;


                        if (null != da)
                        {
                            da._baseDamageMin = da.damageMin;
                            // Example: damageMin 10 becomes 7. The floor uses Convert.ToInt32,
                            // which rounds to nearest, so 1.0 becomes 0.7, rounds to 1 and is kept
                            // as 0.7, while 0.6 becomes 0.42, rounds to 0 and is set to 1.
                            da.damageMin *= 0.7f;

                            if (System.Convert.ToInt32(da.damageMin) < 1)
                                da.damageMin = 1;

                            da._baseDamageMax = da.damageMax;
                            da.damageMax *= 0.7f;

                            if (System.Convert.ToInt32(da.damageMax) < 1)
                                da.damageMax = 1;
                        }
                    }
                    else
                    {
                        // Restores the saved ranges and zeroes the save slots, so the next
                        // on-transition saves fresh values.
                        maxRange = _prevMaxRange;
                        _prevMaxRange = 0;
                        maxWithoutPenalty = _prevMaxWithoutPenalty;
                        _prevMaxWithoutPenalty = 0;


                        if (null != da)
                        {
                            da.damageMin = da._baseDamageMin;
                            // Epsilon marks the saved damage as consumed after restoring it.
                            da._baseDamageMin = float.Epsilon;
                            da.damageMax = da._baseDamageMax;
                            da._baseDamageMax = float.Epsilon;
                        }
                    }
                }

                _prevState = state;
            }
        }

        /// <summary>
        /// Default validation accepts everything. Overrides returning false make the loader drop
        /// the entry after it was fully loaded.
        /// </summary>
        protected virtual bool _checkCorrectData()
        {
            return true;
        }

        /// <summary>
        /// Возвращает цели спелла доступного Caster в настоящий момент времени
        /// </summary>
        public bool getAbilityTargets(Units.UnitStackBase caster, LinkedList<Units.UnitStackBase> targets, BattleLogic1.BattleLogic bl)
        {
            // NOTE: (RU) не будет использоватся пока что (но сразу не удаляем, на данный момент все норм, но могут быть корректировки)
            _allAbilityTargets.Clear();
            bl.stackContainer.enumStacks(null ,
                new Action<Units.UnitStackBase>(
                (Units.UnitStackBase us) =>
                {
                    return;
                }), false);

            return (_allAbilityTargets.Count > 0);
        }
        private LinkedList<Units.UnitStackBase> _allAbilityTargets = new LinkedList<Units.UnitStackBase>();

        #region Upgradeble methods

        /// <summary>
        /// Applies one spell upgrade level. It first attaches upgrade parameters, turning a
        /// template into an instance, then applies and records each listed parameter in order. A
        /// null or empty level still converts the object.
        /// </summary>
        public void merge(UpgradeSpellData.OneLevel data)
        {
            if (null == upgradeAbilityParams)
                upgradeAbilityParams = new UpgradeAbilityParams(this);

            if (null != data && null != data.listParams && 0 != data.listParams.Count)
            {
                for (int i = data.listParams.Count, j = 0; j < i; ++j)
                {
                    _merge(data.listParams[j]);
                }
            }
        }

        /// <summary>
        /// Same as the spell overload, for ability upgrade levels.
        /// </summary>
        public void merge(UpgradeAbilityData.OneLevel data)
        {
            if (null == upgradeAbilityParams)
                upgradeAbilityParams = new UpgradeAbilityParams(this);

            if (null != data && null != data.listParams && 0 != data.listParams.Count)
            {
                for (int i = data.listParams.Count, j = 0; j < i; ++j)
                {
                    _merge(data.listParams[j]);
                }
            }
        }

        /// <summary>
        /// возвращает копию текущей способности.
        /// </summary>
        public AbilityBase getCopy()
        {
            // Создаем копию
            AbilityBase copy = null;
            if (ClassAbility.Control == this.classAbility)
            {
                ControlAbility ca = this as ControlAbility;

                // Мы уже проверяли на существование данных параметров, поэтому секция структуризации отсутствует
                copy = _createControlAbility(ca.type);
            }
            else
            {
                copy = _createAbilityByClass(this.classAbility);
            }

            if (null == copy)
            {
                _log.Error("Error created copy abilityId={0}", this.id);
                return null;
            }


            copy.abilityAttackType = this.abilityAttackType;
            copy.animAttack = this.animAttack;
            copy.areaTemplate = this.areaTemplate;

            copy.areaType = this.areaType;

            copy.attenuateForChain = this.attenuateForChain;

            // Способности доступные к использованию либо на всей карте, либо на определенной стороне
            copy.availableCastTarget = this.availableCastTarget;
            copy.availableAffectedTarget = this.availableAffectedTarget;

            copy.availableCastGroups = Copy.Copy.getListStringCopy(this.availableCastGroups);
            copy.notAvailableCastGroups = Copy.Copy.getListStringCopy(this.notAvailableCastGroups);
            copy.availableAffectedGroups = Copy.Copy.getListStringCopy(this.availableAffectedGroups);
            copy.notAvailableAffectedGroups = Copy.Copy.getListStringCopy(this.notAvailableAffectedGroups);

            copy.canSelfAffected = this.canSelfAffected;
            copy.canSelfCast= this.canSelfCast;

            copy.castOnlyBeforeMove = this.castOnlyBeforeMove;

            // Класс способности (к примеру - Debuff, Headl, Dot,..)
            copy.classAbility = this.classAbility;

            copy.conicalAngle = this.conicalAngle;
            copy.cooldown = this.cooldown;
            copy.cursorName = this.cursorName;

            copy.effectBetweenTargetForChain = this.effectBetweenTargetForChain;
            copy.effectForHotSpeel = this.effectForHotSpeel;

            copy.hateMod = this.hateMod;
            copy.iconPath = this.iconPath;
            copy.scrollIconInSpellBook = this.scrollIconInSpellBook;
            copy.id = this.id;
            copy.isActive = this.isActive;
            copy._abilityScope = this._abilityScope;
            copy.isPositive = this.isPositive;
            copy.isSpell = this.isSpell;
            copy.maxDistForChain = this.maxDistForChain;
            copy.maxRange = this.maxRange;
            copy.maxWithoutPenalty = this.maxWithoutPenalty;
            copy.minRange = this.minRange;
            copy.movedAttack = this.movedAttack;
            copy.name = this.name;
            copy.notActivateCounterattack = this.notActivateCounterattack;
            copy.passiveAbilityType = this.passiveAbilityType;
            copy.penaltyCursorName = this.penaltyCursorName;
            copy.pointEffectTarg = this.pointEffectTarg;
            copy.postAbilities = Copy.Copy.getListCopy<PostAbility>(this.postAbilities);
            copy.radiusAreaAbility = this.radiusAreaAbility;
            copy.recieverEffect = this.recieverEffect;
            copy.spellbookCategory = this.spellbookCategory;
            copy.targetCountForChain = this.targetCountForChain;

            // A template's copy is also a template. An instance's parameters are given the copy
            // through their own getCopy.
            if (null == this.upgradeAbilityParams)
                copy.upgradeAbilityParams = null;
            else
                this.upgradeAbilityParams.getCopy(copy);

            copy.withoutNextStep = this.withoutNextStep;

            copy.changedEnemy = this.changedEnemy;

            // The enemy-change state is copied so the copy can undo a change made while the flag
            // was set on the source.
            copy._prevState = this._prevState;
            copy._prevMaxRange = this._prevMaxRange;
            copy._prevMaxWithoutPenalty = this._prevMaxWithoutPenalty;

            copy._currentUpgradeLevel = this._currentUpgradeLevel;
            copy.startCooldown = this.startCooldown;
            copy.shotCount = this.shotCount;

            // Параметры для каждой способности копируются по-своему
            _fillParamsForCopy(copy);

            return copy;
        }

        /// <summary>
        /// Each subclass copies its class-specific fields onto the new object, which getCopy
        /// already filled with the common ones.
        /// </summary>
        protected abstract void _fillParamsForCopy(AbilityBase ab);

        /// <summary>
        /// Ignores a null parameter or one outside UpgradedParams. Otherwise it applies the value
        /// through the delegate table, then records the parameter in upgradeAbilityParams.
        /// </summary>
        private void _merge(UpgradeAbilityParams.Param prm)
        {
            if (null != prm && prm.param >= 0 && prm.param < UpgradedParams.MAX_VAL)
            {
                // NOTE: (RU) выполнять operator+=(val) напрямую - что бы избежать лишнего приведения, лени и т.п.
                _add[(int)prm.param](prm.value);
                _addOrIncrementParams(prm);
            }
        }

        private void _addOrIncrementParams(UpgradeAbilityParams.Param prm)
        {
            // merge attaches the parameters first, so reaching this branch is logged and the
            // parameters are created on the spot.
            if (null == upgradeAbilityParams)
            {
                _log.Error("_addOrIncrementParams(): 'upgradeAbilityData' is null, abilityId={0}, ", id, this.name);
                upgradeAbilityParams = new UpgradeAbilityParams(this);
            }

            this.upgradeAbilityParams.addOrIncrementParams(prm);
        }

        /// <summary>
        /// One adder per UpgradedParams value, indexed by its integer value and filled in
        /// _initdelegatesForUpgaradeAbility.
        /// </summary>
        private Action<Int32>[] _add = new Action<Int32>[(int)UpgradedParams.MAX_VAL];

        // NOTE: (RU) делегаты созданы для того, что бы избежать разбора свича при каждом увеличении параметра
        private void _initdelegatesForUpgaradeAbility()
        {
            // Предварительно, для избежания ошибок
            for (UpgradedParams param = UpgradedParams.Cooldown; param < UpgradedParams.MAX_VAL; ++param)
            {
                // Every slot first gets the error adder, so a parameter without a handler logs
                // instead of calling null.
                _add[(int)param] = _uncnownUpgradedParams;
            }

            // Adders for fields of another class cast this and do nothing when the cast fails, so
            // an upgrade parameter that does not fit the ability's class is silently ignored.
            _add[(int)UpgradedParams.Buf_Attack]            = _addBuf_Attack;
            _add[(int)UpgradedParams.Buf_Crit]              = _addBuf_Crit;
            _add[(int)UpgradedParams.Buf_Defence]           = _addBuf_Defence;
            _add[(int)UpgradedParams.Buf_Duration]          = _addBuf_Duration;
            _add[(int)UpgradedParams.Buf_ResistAlchemic]    = _addBuf_ResistAlchemic;
            _add[(int)UpgradedParams.Buf_ResistMagic]       = _addBuf_ResistMagic;
            _add[(int)UpgradedParams.Buf_ResistPhysic]      = _addBuf_ResistPhysic;
            _add[(int)UpgradedParams.Control_DistanceMove]  = _addControl_DistanceMove;
            _add[(int)UpgradedParams.Control_Duration]     = _addControl_Duration;
            _add[(int)UpgradedParams.Cooldown]              = _addCooldown;
            _add[(int)UpgradedParams.Debuf_Attack]          = _addDebuf_Attack;
            _add[(int)UpgradedParams.Debuf_Crit]            = _addDebuf_Crit;
            _add[(int)UpgradedParams.Debuf_Defence]         = _addDebuf_Defence;
            _add[(int)UpgradedParams.Debuf_Duration]        = _addDebuf_Duration;
            _add[(int)UpgradedParams.Debuf_ResistAlchemic]  = _addDebuf_ResistAlchemic;
            _add[(int)UpgradedParams.Debuf_ResistMagic]     = _addDebuf_ResistMagic;
            _add[(int)UpgradedParams.Debuf_ResistPhysic]    = _addDebuf_ResistPhysic;
            _add[(int)UpgradedParams.Dmg_DamageMin]         = _addDmg_DamageMin;
            _add[(int)UpgradedParams.Dmg_DamageMax]         = _addDmg_DamageMax;
            _add[(int)UpgradedParams.Dmg_MaxWithoutPenalty] = _addDmg_MaxWithoutPenalty;
            _add[(int)UpgradedParams.HateMod]               = _addHateMod;
            _add[(int)UpgradedParams.MaxRange]              = _addMaxRange;
            _add[(int)UpgradedParams.MinRange]              = _addMinRange;
            _add[(int)UpgradedParams.RadiusArea]            = _addRadiusArea;

            _add[(int)UpgradedParams.Heal_Heal]             = _addHeal_Heal;
            _add[(int)UpgradedParams.Hot_Heal]              = _addHot_Heal;
            _add[(int)UpgradedParams.Hot_HealAdd]           = _addHot_AddHeal;
            _add[(int)UpgradedParams.Dot_DmgMin]            = _addDot_DmgMin;
            _add[(int)UpgradedParams.Dot_DmgMax]            = _addDot_DmgMax;
            _add[(int)UpgradedParams.Dot_DmgAdd]            = _addDot_DmgAdd;
            _add[(int)UpgradedParams.Vampire_Value]         = _addVampire_Value;
            _add[(int)UpgradedParams.Vampire_ValueAdd]      = _addVampire_ValueAdd;
            _add[(int)UpgradedParams.Vampire_ConvertCoeff]  = _addVampire_ConvertCoeff;
            _add[(int)UpgradedParams.ShotCount]             = _addShotCount;
        }

        private void _uncnownUpgradedParams(Int32 val)
        {
            _log.Error("_uncnownUpgradedParams(): try upgrade uncnown param.");
        }

        /// <summary>
        /// Adds val to the delta of the first buff entry for the given parameter and stops; later
        /// entries for the same parameter are untouched. Non-buff abilities are ignored.
        /// </summary>
        private void _addBuffHelper_rpgParams(Int32 val, RpgParams changedParam)
        {
            BuffAbility ba = this as BuffAbility;
            if (null == ba)
                return;

            for (int i = ba.buffEntryes.Length, j = 0; j < i; ++j)
            {
                BuffData bd = ba.buffEntryes[j];
                if (null == bd)
                    continue;

                if (bd.unitParam != changedParam)
                    continue;

                bd.delta += val;

                return;
            }
        }

        private void _addBuf_Attack(Int32 val)
        {
            _addBuffHelper_rpgParams(val, RpgParams.Attack);
        }

        private void _addBuf_Crit(Int32 val)
        {
            _addBuffHelper_rpgParams(val, RpgParams.CriticalChance);
        }

        private void _addBuf_Defence(Int32 val)
        {
            _addBuffHelper_rpgParams(val, RpgParams.Defence);
        }

        /// <summary>
        /// Duration is raised by val and kept at least 1. Example: duration 2 with val -5 gives -3,
        /// clamped to 1.
        /// </summary>
        private void _addBuf_Duration(Int32 val)
        {
            BuffAbility ba = this as BuffAbility;
            if (null != ba)
            {
                Int32 curVal = (Int32)ba.duration;
                curVal += val;

                if (curVal < 1)
                    curVal = 1;

                ba.duration = (uint)curVal;
            }
        }

        private void _addBuf_ResistAlchemic(Int32 val)
        {
            _addBuffHelper_rpgParams(val, RpgParams.AlchmicResist);
        }

        private void _addBuf_ResistMagic(Int32 val)
        {
            _addBuffHelper_rpgParams(val, RpgParams.MagicResist);
        }

        private void _addBuf_ResistPhysic(Int32 val)
        {
            _addBuffHelper_rpgParams(val, RpgParams.PhysicResist);
        }

        private void _addControl_DistanceMove(Int32 val)
        {
            ControlDistanceMove cdm = this as ControlDistanceMove;
            if (null != cdm)
            {
                cdm.deltaDistMove += val;
            }
        }

        /// <summary>
        /// Control duration is kept at least 1 after the change.
        /// </summary>
        private void _addControl_Duration(Int32 val)
        {
            ControlAbility ca = this as ControlAbility;

            if (null != ca)
            {
                ca.duration += val;

                if (ca.duration < 1)
                    ca.duration = 1;
            }
        }

        /// <summary>
        /// Kept at least 1 after any upgrade. Example: a base cooldown of 0 with val 0 becomes 1.
        /// </summary>
        private void _addCooldown(Int32 val)
        {
            cooldown += val;

            if (cooldown < 1)
                cooldown = 1;
        }

        /// <summary>
        /// Mirror of the buff helper for debuff entries; only the first match changes.
        /// </summary>
        private void _addDebuffHelper_rpgParams(Int32 val, RpgParams changedParam)
        {
            DebuffAbility da = this as DebuffAbility;
            if (null == da)
                return;

            for (int i = da.buffEntryes.Length, j = 0; j < i; ++j)
            {
                BuffData bd = da.buffEntryes[j];
                if (null == bd)
                    continue;

                if (bd.unitParam != changedParam)
                    continue;

                bd.delta += val;

                return;
            }
        }

        private void _addDebuf_Attack(Int32 val)
        {
            _addDebuffHelper_rpgParams(val, RpgParams.Attack);
        }

        private void _addDebuf_Crit(Int32 val)
        {
            _addDebuffHelper_rpgParams(val, RpgParams.CriticalChance);
        }

        private void _addDebuf_Defence(Int32 val)
        {
            _addDebuffHelper_rpgParams(val, RpgParams.Defence);
        }

        private void _addDebuf_Duration(Int32 val)
        {
            DebuffAbility ba = this as DebuffAbility;
            if (null != ba)
            {
                Int32 curVal = (Int32)ba.duration;
                curVal += val;

                if (curVal < 1)
                    curVal = 1;

                ba.duration = (uint)curVal;
            }
        }

        private void _addDebuf_ResistAlchemic(Int32 val)
        {
            _addDebuffHelper_rpgParams(val, RpgParams.AlchmicResist);
        }

        private void _addDebuf_ResistMagic(Int32 val)
        {
            _addDebuffHelper_rpgParams(val, RpgParams.MagicResist);
        }

        private void _addDebuf_ResistPhysic(Int32 val)
        {
            _addDebuffHelper_rpgParams(val, RpgParams.PhysicResist);
        }

        /// <summary>
        /// Damage bounds are raised by val and kept at least 1. Min and max are adjusted separately
        /// and are not compared with each other here.
        /// </summary>
        private void _addDmg_DamageMin(Int32 val)
        {
            DamageAbility da = this as DamageAbility;
            if (null != da)
            {
                da.damageMin += val;

                if (da.damageMin < 1)
                    da.damageMin = 1;
            }
        }

        private void _addDmg_DamageMax(Int32 val)
        {
            DamageAbility da = this as DamageAbility;
            if (null != da)
            {
                da.damageMax += val;

                if (da.damageMax < 1)
                    da.damageMax = 1;
            }
        }

        /// <summary>
        /// Applies only to damage abilities. The value is kept at 0 or more, then _correctRange
        /// restores the order of the three range values.
        /// </summary>
        private void _addDmg_MaxWithoutPenalty(Int32 val)
        {
            DamageAbility da = this as DamageAbility;
            if (null != da)
            {
                Int32 curVal = (Int32)this.maxWithoutPenalty;
                curVal += val;

                if (curVal < 0)
                    curVal = 0;

                this.maxWithoutPenalty = (uint)curVal;
                _correctRange();
            }
        }

        /// <summary>
        /// Values are per mille. Example: 250 adds 0.25.
        /// </summary>
        private void _addHateMod(Int32 val)
        {
            hateMod += (float)val / 1000f;
        }

        /// <summary>
        /// Clamped at 0, then _correctRange keeps maxRange at least minRange and maxWithoutPenalty
        /// at least maxRange.
        /// </summary>
        private void _addMaxRange(Int32 val)
        {
            Int32 curVal = (Int32)this.maxRange;
            curVal += val;

            if (curVal < 0)
                curVal = 0;

            this.maxRange = (uint)curVal;
            _correctRange();
        }

        private void _addMinRange(Int32 val)
        {
            Int32 curVal = (Int32)this.minRange;
            curVal += val;

            if (curVal < 0)
                curVal = 0;

            this.minRange = (uint)curVal;
            _correctRange();
        }

        /// <summary>
        /// Radius stays at least 1 after any upgrade.
        /// </summary>
        private void _addRadiusArea(Int32 val)
        {
            Int32 curVal = (Int32)this.radiusAreaAbility;
            curVal += val;

            if (curVal < 1)
                curVal = 1;

            this.radiusAreaAbility = (uint)curVal;
        }

        /// <summary>
        /// Restores the range order after an upgrade by raising values. Example: min 3, max 2,
        /// without 2 gives max 3, then without 3. Unlike the loader, it raises maxWithoutPenalty to
        /// maxRange instead of lowering it.
        /// </summary>
        private void _correctRange()
        {
            if(this.maxRange < this.minRange)
            {
                this.maxRange = this.minRange;
            }

            if (this.maxWithoutPenalty < this.maxRange)
            {
                this.maxWithoutPenalty = this.maxRange;
            }
        }

        /// <summary>
        /// Heal, heal-over-time and damage-over-time values are each kept at least 1 after the
        /// change.
        /// </summary>
        private void _addHeal_Heal(Int32 val)
        {
            HealAbility ha = this as HealAbility;
            if(null != ha)
            {
                ha.healVal += val;
                if (ha.healVal < 1)
                    ha.healVal = 1;
            }
        }

        private void _addHot_Heal(Int32 val)
        {
            HotAbility ha = this as HotAbility;
            if (null != ha)
            {
                ha.singleVal += val;
                if (ha.singleVal < 1)
                    ha.singleVal = 1;
            }
        }

        private void _addHot_AddHeal(Int32 val)
        {
            HotAbility ha = this as HotAbility;
            if (null != ha)
            {
                ha.permanentVal += val;
                if (ha.permanentVal < 1)
                    ha.permanentVal = 1;
            }
        }

        private void _addDot_DmgMin(Int32 val)
        {
            DotAbility da = this as DotAbility;
            if(null != da)
            {
                da.singleValMin += val;
                if (da.singleValMin < 1)
                    da.singleValMin = 1;
            }
        }

        private void _addDot_DmgMax(Int32 val)
        {
            DotAbility da = this as DotAbility;
            if (null != da)
            {
                da.singleValMax += val;
                if (da.singleValMax < 1)
                    da.singleValMax = 1;
            }
        }

        private void _addDot_DmgAdd(Int32 val)
        {
            DotAbility da = this as DotAbility;
            if(null != da)
            {
                da.permanentVal += val;
                if (da.permanentVal < 1)
                    da.permanentVal = 1;
            }
        }

        /// <summary>
        /// Vampiric values are adjusted and then passed to the subclass's checkCorrectValues for
        /// its own limits.
        /// </summary>
        private void _addVampire_Value(Int32 val)
        {
            VampiricAbility va = this as VampiricAbility;
            if (null != va)
            {
                va.singleVal += val;
                va.checkCorrectValues();
            }
        }

        private void _addVampire_ValueAdd(Int32 val)
        {
            VampiricAbility va = this as VampiricAbility;
            if (null != va)
            {
                va.permanentVal += val;
                va.checkCorrectValues();
            }
        }

        private void _addVampire_ConvertCoeff(Int32 val)
        {
            VampiricAbility va = this as VampiricAbility;
            if (null != va)
            {
                // The conversion coefficient is in percent. Example: 10 adds 0.1.
                va.vampiricCoeff += (float)val / 100f;
                va.checkCorrectValues();
            }
        }

        /// <summary>
        /// The result is never below 1, so an upgrade cannot use up an ability. An unlimited
        /// ability stays unlimited.
        /// </summary>
        private void _addShotCount(Int32 val)
        {
            if (isUnlimitedShotCount)
                return;

            Int32 newShotCount = this.shotCount;
            newShotCount += val;

            // Example: 3 shots with val -5 gives -2, clamped to 1.
            if (newShotCount < 1)
                newShotCount = 1;

            this.shotCount = newShotCount;
        }

        /// <summary>
        /// Fast check for whether the ability could be used on a target now. It needs both units
        /// alive, an active battle ability and no running cooldown; spells check the army's
        /// hot-spell cooldowns, and other abilities the unit's own. It then runs the cast-target
        /// checks with casterAlreadyMoved true, so castOnlyBeforeMove abilities fail here.
        /// </summary>
        public virtual bool canUseLite_notMoved(Units.UnitStackBase target, Units.UnitStackBase caster)
        {
            if (null == target || target.isDead)
                return false;

            if (null == caster || caster.isDead)
                return false;

            if (!isActive || !isBattleAbility)
                return false;

            if (isSpell)
            {
                if (caster.armyOwner.hotSpells.isInCooldown(this.id))
                    return false;
            }
            else 
            {
                BattleClientProtocol.AbilCooldownData cd = null;
                if (caster.unitBase.cooldownsChecker.isInCooldown(this.id, out cd))
                    return false;

            }

            bool canUse = _checkTargetCast(target, caster, caster.bl, true);
            if (canUse)
            {
                // SelfOnly abilities also need an affected target to exist, checked without a
                // target list.
                if (AvailableTarget.SelfOnly == availableCastTarget)
                    canUse = _checkAdditionalSelfOnly(caster);
            }


            return canUse;
        }

        /// <summary>
        /// Stack-based counterpart of _getTargetAdditionalSelfOnly. It reports whether any live
        /// unit would be affected when the caster casts on itself. Unlike the arena version, it
        /// applies both the affected whitelist and blacklist through _stackIsTestedGroup.
        /// </summary>
        private bool _checkAdditionalSelfOnly(Units.UnitStackBase caster)
        {
            if (AvailableTarget.SelfOnly == availableAffectedTarget)
                return _stackIsTestedGroup(caster, availableAffectedGroups, notAvailableAffectedGroups);

            // Временное решение
            bool isFoundTarget = false;

            // The predicate sets the captured isFoundTarget and returns true on the first match.
            // The result depends on that flag, not on what enumStacks returns.
            caster.bl.stackContainer.enumStacks(
                new Predicate<Units.UnitStackBase>((Units.UnitStackBase us) =>
                {
                    if (us.isDead)
                        return false;

                    if (us.id == caster.id)
                    {
                        if (AvailableTarget.SelfOnly == availableAffectedTarget)
                            return false;

                        if (!canSelfAffected)
                            return false;

                        if (_stackIsTestedGroup(us, availableAffectedGroups, notAvailableAffectedGroups))
                        {
                            isFoundTarget = true;
                            return true;
                        }
                        return false;
                    }

                    bool sideIsOk = false;
                    switch (availableAffectedTarget)
                    {
                        case AvailableTarget.All:
                            sideIsOk = true;
                            break;

                        case AvailableTarget.Ally:
                            sideIsOk = caster.realSide == us.realSide;
                            break;

                        case AvailableTarget.Enemy:
                            sideIsOk = caster.realSide != us.realSide;
                            break;
                    }

                    if (!sideIsOk)
                        return false;

                    // Same reach rules as the arena version: Chain needs adjacency to the caster,
                    // Fixed and Dynamic radius need distance from the caster within the radius or
                    // coefficient count, and Point never qualifies. Cone is logged as a
                    // configuration error.
                    switch (areaType)
                    {
                        case DistribTargetType.Chain:
                            if (caster.cell.isNeighbor(us.cell.id) &&
                                    _stackIsTestedGroup(us, availableAffectedGroups, notAvailableAffectedGroups))
                            {
                                isFoundTarget = true;
                                return true;
                            }
                            return false;

                        case DistribTargetType.Conical:
                            _log.Error("Conical ability can'y be 'SelfOnly', abilityId={0}", id);
                            return false;

                        case DistribTargetType.FixedRarius:
                        case DistribTargetType.DynamicRadius:
                            uint dist;
                            if (!caster.bl.arenaBoardBase.getDistanceBetweenCell(caster.cell, us.cell, out dist))
                            {
                                _log.Error("Can't get distance between cell ({0}, {1})", caster.cell.id, us.cell.id);
                                return false;
                            }

                            if (areaType == DistribTargetType.DynamicRadius)
                            {
                                List<float> damageCoeffForDist;

                                if (!dynamicRanges.TryGetValue(areaTemplate, out damageCoeffForDist))
                                {
                                    _log.Error("Can't get area template={0} for dynamic radius abilityId={1}",
                                                        areaTemplate, id);
                                    return false;
                                }

                                if (dist > damageCoeffForDist.Count)
                                    return false;
                            }
                            else if (areaType == DistribTargetType.FixedRarius)
                            {
                                if (dist > radiusAreaAbility)
                                    return false;
                            }

                            if (_stackIsTestedGroup(us, availableAffectedGroups, notAvailableAffectedGroups))
                            {
                                isFoundTarget = true;
                                return true;
                            }
                            return false;

                        case DistribTargetType.Point:
                           return false;
                    }

                    return false;
                }), null, true);

            return isFoundTarget;
        }

        /// <summary>
        /// A post-ability reference read from data: the ability id, its chance and an optional
        /// attached instance that the "sub" parameter lookups query.
        /// </summary>
        public class PostAbility : Copy.ICopy
        {
            public PostAbility(uint abilityId, int chance)
            {
                this.abilityId = abilityId;
                this.chance = chance;
                // The loader never attaches an instance, so until other code sets it, "sub"
                // queries for this entry return false.
                instance = null;
            }

            public AbilityBase instance;
            public uint abilityId;
            public int chance;

            #region Микро-функции для работы с полем таланта

            /// <summary>
            /// Builds a new entry with the same id and chance. An attached instance is cloned
            /// through AbilityBase.getCopy, so the copy does not share it with the source.
            /// </summary>
            public Copy.ICopy getCopy()
            {
                PostAbility res = new PostAbility(abilityId, chance);

                if (null != instance)
                {
                    res.instance = this.instance.getCopy();
                }

                return res;
            }

            #endregion
        }

        #endregion
    }
}
