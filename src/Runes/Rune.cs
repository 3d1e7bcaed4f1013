/*
 * Holds one rune's settings read from a storage folder: when it fires, the effects it applies, and
 * the names of its visual effects and rune-book image. Activation time and effect action type
 * arrive as text and become enums through two static lookup tables built once from the enum names,
 * with MAX_VAL standing for anything unknown. Instances come only from _createRuneTemplate or
 * _createCopy. deserialize rejects nothing, and isValid does the checking afterwards.
 * getContextParam lets text templates pull effect values by index.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Common.Logger;

using Storage;

namespace Runes
{
    public class Rune
    {
        public const int startRuneEffectSpawnCell = 3;

        static readonly Logger _log = Logger.get(typeof(RuneManager));

        private const string _itemNameName = "name";
        private const string _itemPosInBookName = "position_in_book";
        private const string _itemTimeOfActivationName = "time_of_activation";
        private const string _itemUidName = "uid";
        private const string _itemStartBattleVisibleEffectName = "start_effect";
        private const string _itemActivationVisibleEffectName = "activation_effect";
        private const string _itemRuneBookImageName = "runebook_img";
        private const string _folderEffectListName = "effects";
        private const string _folderEffectName = "effect";
        private const string _itemActionTypeName = "action_type";
        private const string _itemActionAbsValueName = "abs_value";
        private const string _itemActionRelValueName = "rel_value";

        /// <summary>
        /// One effect: a fixed amount, a relative amount in percent and the action it applies;
        /// actionType starts at MAX_VAL, which isValid treats as unknown.
        /// </summary>
        public class Effect
        {
            public Int32 absValue = 0;
            public Int32 relValue = 0;
            public ActionType actionType = ActionType.MAX_VAL;
            public Effect(Int32 absVal, Int32 relVal, ActionType type)
            {
                actionType = type;
                absValue = absVal;
                relValue = relVal;
            }
        }

        public class Pair<T1, T2>
        {
            public T1 first = default (T1);
            public T2 second = default (T2);
            public Pair() {}
            public Pair(T1 first, T2 second)
            {
                this.first = first;
                this.second = second;
            }
        }

        /// <summary>
        /// MAX_VAL is not a real time: it sizes the lookup table, is left out of it, and marks
        /// unrecognised text after parsing.
        /// </summary>
        public enum TimeOfActivation
        {
            BeforeBattle,
            AfterBattle,
            AfterKill,
            MAX_VAL
        }

        private static readonly Dictionary<String, TimeOfActivation> _dictTimeOfActivation;

        public enum ActionType
        {
            AttackBuff,
            DefenceBuff,
            SpeedBuff,
            InitiativeBuff,
            HealthBuff,
            ResurrectAllCreatures,
            ResurrectFirstDeadStack,
            WarpointBuffForWin,
            MAX_VAL
        }

        private static readonly Dictionary<String, ActionType> _dictActionType;

        /// <summary>
        /// Runs once before Rune is first used, so both tables exist before any deserialize call
        /// parses text; each capacity is MAX_VAL's ordinal, the count of real members.
        /// </summary>
        static Rune()
        {
            _fillDictionary(out _dictTimeOfActivation, (int)TimeOfActivation.MAX_VAL);
            _fillDictionary(out _dictActionType, (int)ActionType.MAX_VAL);
        }

        /// <summary>
        /// Returns true only when the uid was present, the activation time is known, and there is
        /// at least one effect, each with a known action type and a relValue of at least -100.
        /// Every failing check logs its reason and stops; e.g. time_of_activation text matching no
        /// enum name becomes MAX_VAL and fails the second check.
        /// </summary>
        public bool isValid()
        {
            bool res = false;

            if (uid == UInt32.MaxValue)
            {
                _log.Error("Rune.isValid(): found invalid rune id");
            }
            else if ((int)timeOfActivation < (int)TimeOfActivation.BeforeBattle || Runes.Rune.TimeOfActivation.MAX_VAL <= timeOfActivation)
            {
                _log.Error("Rune.isValid(): Unknown 'timeOfActivation' value='{0}', runeId='{1}'", timeOfActivation, uid);
            }
            else if (null == effectsList || 0 == effectsList.Count)
            {
                _log.Error("Rune.isValid(): Empty effects list, runeId='{0}'", uid);
            }
            else
            {
                // Starts true and is set false at the first bad effect, which also ends the loop;
                // its final value is the result, so true means every effect passed.
                bool hasEffectProblems = true;
                for (int i = 0; i < effectsList.Count; ++i)
                {
                    Effect effect = effectsList[i];
                    if (null == effect)
                    {
                        _log.Error("Rune.isValid(): Null reference in effect description, runeId='{0}'", uid);
                        hasEffectProblems = false;
                        break;
                    }

                    if ((int)effect.actionType < (int)Rune.ActionType.AttackBuff || Runes.Rune.ActionType.MAX_VAL <= effect.actionType)
                    {
                        _log.Error("Rune.isValid(): Unknown 'effectsList[{2}].actionType' value='{0}', runeId='{1}'", effect.actionType, uid, i);
                        hasEffectProblems = false;
                        break;
                    }

                    // An effect loaded without rel_value gets Int32.MinValue from deserialize and
                    // fails here, so every effect must supply it; e.g. -100 passes and -101 fails.
                    if (effect.relValue < -100)
                    {
                        _log.Error("Rune.isValid(): 'effectsList[{1}].relValue < -100%', runeId='{0}'", uid, i);
                        hasEffectProblems = false;
                        break;
                    }
                }
                res = hasEffectProblems;
            }

            return res;
        }

        public TimeOfActivation timeOfActivation { get; private set; }
        public List<Effect> effectsList{ get; private set; }
        public int posInBook { get; private set; }
        public UInt32 uid { get; private set; }
        public string startBattleVisibleEffectName { get; private set; }
        public float startBattleVisibleEffectLength { get; private set; }
        public string activationVisibleEffectName { get; private set; }
        public string runeBookImageName { get; private set; }
        public string name { get; private set; }

        private Rune() {}

        /// <summary>
        /// With the constructor private, this factory and _createCopy are the only ways to get a
        /// Rune from outside the class; nothing is validated here.
        /// </summary>
        internal static Rune _createRuneTemplate(CStorageFolder folder)
        {
            Rune res = new Rune();
            res.deserialize(folder);
            return res;
        }

        /// <summary>
        /// The converter given to getListCopy builds a new Effect for each non-null entry and keeps
        /// null entries null, so the copy holds its own Effect objects.
        /// </summary>
        internal Rune _createCopy() 
        {
            return new Rune
            {
                activationVisibleEffectName = activationVisibleEffectName,
                effectsList = Copy.Copy.getListCopy(effectsList, (Effect eff)=>(null == eff) ? null : new Effect(eff.absValue, eff.relValue, eff.actionType)),
                posInBook = posInBook,
                runeBookImageName = runeBookImageName,
                startBattleVisibleEffectName = startBattleVisibleEffectName,
                startBattleVisibleEffectLength = startBattleVisibleEffectLength,
                timeOfActivation = timeOfActivation,
                uid = uid
            };
        }

        public void setStartBattleVisibleEffectLength(float length)
        {
            startBattleVisibleEffectLength = length;
        }

        /// <summary>
        /// For a name of the form rune_prm_N, Substring(9) drops the nine-character prefix, so
        /// rune_prm_2 parses to 2. When N indexes a non-null effect, theValue is set and theResult
        /// becomes true. Any other name, a non-number after the prefix or an out-of-range index
        /// leaves both ref arguments untouched.
        /// </summary>
        public void getContextParam(string theName, ref string theValue, ref bool theResult, bool withColor)
        {
            if (String.IsNullOrEmpty(theName))
                return;

            if (theName.StartsWith("rune_prm_"))
            {
                int index = 0;
                if (Int32.TryParse(theName.Substring(9), out index))
                {
                    if (null != effectsList && 0 <= index && effectsList.Count > index)
                    {
                        Effect effect = effectsList[index];
                        if (null != effect)
                        {
                            // The absolute value wins unless it is zero; e.g. abs 0 with rel 15
                            // shows 15 with the relative flag true, while abs 5 with rel 15 shows
                            // 5 with the flag false.
                            int val = effect.absValue;
                            if (0 == val)
                                val = effect.relValue;

                            theValue = Common.ItemTooltipHelper.formatValue(withColor, 0 == effect.absValue, val);
                            theResult = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing uid defaults to UInt32.MaxValue, which isValid rejects, and a missing position
        /// defaults to Int32.MinValue.
        /// </summary>
        public void deserialize(CStorageFolder folder)
        {
            name = folder.GetItemAsString(_itemNameName);
            posInBook = folder.GetItemAsInt(_itemPosInBookName, Int32.MinValue);
            timeOfActivation = _str2TimeOfActivation(folder.GetItemAsString(_itemTimeOfActivationName));
            uid = folder.GetItemAsUInt(_itemUidName, UInt32.MaxValue);
            startBattleVisibleEffectName = folder.GetItemAsString(_itemStartBattleVisibleEffectName);
            activationVisibleEffectName = folder.GetItemAsString(_itemActivationVisibleEffectName);
            runeBookImageName = folder.GetItemAsString(_itemRuneBookImageName);

            CStorageFolder folderEffects = folder.GetFolder(_folderEffectListName);
            // Each child is cast to CStorageFolder, so a child that is not a folder makes the cast
            // throw. The list is created on the first child and later effects are appended, so an
            // empty effects folder leaves a fresh rune's effectsList null, which isValid rejects.
            // A second deserialize call adds to the earlier effects.
            folderEffects.Items.Items.ForEach(it => {
                int value = ((CStorageFolder)it).GetItemAsInt(_itemActionAbsValueName, 0);
                int relativeValue = ((CStorageFolder)it).GetItemAsInt(_itemActionRelValueName, Int32.MinValue);
                ActionType actionType = _str2ActionType(((CStorageFolder)it).GetItemAsString(_itemActionTypeName));
                if (null == effectsList)
                    effectsList = new List<Effect>();
                effectsList.Add(new Effect(value, relativeValue, actionType));
            });
        }

        private TimeOfActivation _str2TimeOfActivation(string str)
        {
            TimeOfActivation res = TimeOfActivation.MAX_VAL;
            if (_str2Type(str, _dictTimeOfActivation, out res))
            {
                return res;
            }

            return TimeOfActivation.MAX_VAL;
        }

        private ActionType _str2ActionType(string str)
        {
            ActionType res = ActionType.MAX_VAL;
            if (_str2Type(str, _dictActionType, out res))
            {
                return res;
            }

            return ActionType.MAX_VAL;
        }

        /// <summary>
        /// Lower-cases the input before lookup, so "SpeedBuff" and "speedbuff" both give SpeedBuff;
        /// null, empty or unknown text returns false with res at default(T), which both callers
        /// replace with MAX_VAL.
        /// </summary>
        private bool _str2Type<T>(string str, Dictionary<String, T> dictionary, out T res)
        {
            res = default(T);
            if (String.IsNullOrEmpty(str) || null == dictionary)
            {
                return false;
            }
            str = str.ToLower();
            if (dictionary.TryGetValue(str, out res))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a table for enum T from lower-cased names to values, leaving out MAX_VAL; names
        /// and values share index i because Enum.GetNames and Enum.GetValues list members in the
        /// same value order.
        /// </summary>
        private static void _fillDictionary<T>(out Dictionary<String, T> dictionary, int maxCount)
        {
            dictionary = new Dictionary<String, T>(maxCount);
            string[] names = Enum.GetNames(typeof(T));
            Array values = Enum.GetValues(typeof(T));
            for (int i = 0; i < names.Length; ++i)
            {
                string key = names[i].ToLower();
                if (0 != string.Compare(key, "MAX_VAL", true))
                {
                    T value = (T)values.GetValue(i);
                    dictionary.Add(key, value);
                }
            }
        }
    }
}
