/*
 * Holds a per-level table for levels 1 to 40, loaded from exp_level.xml or from an already parsed
 * storage folder. It answers lookups of the experience needed, the stamina cap, leadership,
 * monster leadership and its gold ratios, the OTO flag and level-up rewards. All the level getters
 * go through _getParamByLvl, which returns a caller-chosen fallback until a load succeeds or when
 * the level is outside 1..40. Loading writes each record by its level field. A second pass then
 * fills gaps and makes leadership, stamina and monster leadership non-decreasing, which the binary
 * search in getLevelByMonsterLeadership relies on.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Experience
{
    public class ExperienceTable
    {
        /// <summary>
        /// Set only at the end of a successful loadFromStorageFolder; every getter checks it and
        /// falls back while it is false.
        /// </summary>
        bool _init;
        /// <summary>
        /// Indexed directly by level. Slot 0 is a placeholder with all fields zero. Slots 1..40
        /// stay null until loaded, and the post-load pass fills any still missing.
        /// </summary>
        List<LevelDescription> _levelByExp;
        /// <summary>
        /// Probe reused by getLevelByMonsterLeadership; only its monsterLeadership is set before
        /// each search, overwriting the previous call's value.
        /// </summary>
        private LevelDescription _comp = new LevelDescription();
        private ComparerMonsterLeadership _comparerMonsterLeadership = new ComparerMonsterLeadership();
        /// <summary>
        /// Cleared after the first post-load message, so at most one such error is logged for the
        /// life of this instance, even across reloads.
        /// </summary>
        bool _showPostLoadErrors = true;

        public ExperienceTable()
        {
            // Loaders write by index, so Count must already be 41 before any load for index to
            // equal level.
            _levelByExp = new List<LevelDescription>(41);
            // New list is initialized with None item for zero level
            for(int i = 0; i < 1; ++i)
                _levelByExp.Add(new LevelDescription());
            // Fill to number 40 because items in list starts from one
            for(int i = 1; i <= 40; ++i)
                _levelByExp.Add(null);
        }

        private static readonly Logger _log = Logger.get(typeof(ExperienceTable));

        public class LevelDescription
        {
            public class ItemReward
            {
                public uint itemId;
                public uint count;

                public ItemReward(uint itemId, uint count)
                {
                    this.itemId = itemId;
                    this.count = count;
                }
            }

            /// <summary>
            /// Experience needed to go from this level to the next; reCalcExperience subtracts it
            /// when promoting.
            /// </summary>
            public uint exp;
            public uint staminaMax;
            public uint leadership;
            /// <summary>
            /// Compared against one fifth of the value passed to getLevelByMonsterLeadership.
            /// </summary>
            public ulong monsterLeadership;
            public double monsterLeadershipToGoldFoes;
            public double monsterLeadershipToGoldAllies;
            public bool showOTO;
            public List<ItemReward> levelUpReward = new List<ItemReward>();
        }

        public bool getLevelUpReward(int lvl, out LevelDescription.ItemReward reward)
        {
            reward = null;
            var desc = _getParamByLvl(lvl, default(LevelDescription), 
                (LevelDescription d) => { return d; });
            // The fallback is default(LevelDescription), so desc is null before a load or for a
            // level outside 1..40; both report no reward.
            if(desc == null || desc.levelUpReward.Count == 0)
                return false;
            // Only the first configured reward is handed out, even if the level lists several.
            reward = desc.levelUpReward[0];
            return true;
        }

        public uint getNextExpByLvl(int lvl)
        {
            // Gives uint.MaxValue instead of a real requirement before a load or for a bad level;
            // the getters below use the same fallback, except getNeedShowOTO, which falls back to
            // false.
            return _getParamByLvl(lvl, uint.MaxValue,
                (LevelDescription desc) => { return desc.exp; });
        }

        public uint getStaminaMaxByLvl(int lvl)
        {
            return _getParamByLvl(lvl, uint.MaxValue,
                (LevelDescription desc) => { return desc.staminaMax; });
        }

        public uint getLeadershipByLvl(int lvl)
        {
            return _getParamByLvl(lvl, uint.MaxValue,
                (LevelDescription desc) => { return desc.leadership; });
        }

        public ulong getMonsterLeadershipByLvl(int lvl)
        {
            return _getParamByLvl(lvl, (ulong)uint.MaxValue,
                (LevelDescription desc) => { return desc.monsterLeadership; });
        }

        public double getMonsterLeadershipToGoldFoes(int lvl)
        {
            return _getParamByLvl(lvl, (double)uint.MaxValue,
                (LevelDescription desc) => { return desc.monsterLeadershipToGoldFoes; });
        }

        public double getMonsterLeadershipToGoldAllies(int lvl)
        {
            return _getParamByLvl(lvl, (double)uint.MaxValue,
                (LevelDescription desc) => { return desc.monsterLeadershipToGoldAllies; });
        }

        public bool getNeedShowOTO(int lvl)
        {
            return _getParamByLvl(lvl, false,
                (LevelDescription desc) => { return desc.showOTO; });
        }

        public uint getLevelByMonsterLeadership(ulong monsterLeadership) {
            // Before a load the answer is level 1, with an error logged.
            if (!_init)
            {
                _log.Error("Experience table not init.");
                return 1;
            }
            // Table values are one fifth of the caller's units; integer division drops the
            // remainder, e.g. 1004 becomes 200.
            monsterLeadership /= 5;
            _comp.monsterLeadership = monsterLeadership;
            // The search also covers slot 0, whose value is 0, and needs the ascending order
            // enforced after load. A miss returns the complement of the index of the first larger
            // element.
            int i = _levelByExp.BinarySearch(_comp, _comparerMonsterLeadership);
            if (i < 0)
                i = ~i;
            // Example: 200, with level 3 at 150 and level 4 at 250, gives ~4, so level 4. A match
            // on slot 0 is raised to 1. A value above every level gives 41, capped to 40. With
            // equal values on several levels, any of them may be returned.
            return (uint)Math.Min(Math.Max(1, i), 40);
        }

        private delegate object GetParamFunc( LevelDescription desc );

        //Param must have struct or class in return type
        private T _getParamByLvl<T>(int lvl, T defValue, GetParamFunc func)
        {
            // T is inferred from defValue, which is why callers cast the fallback to the
            // accessor's type: unboxing a boxed ulong as uint would throw InvalidCastException.
            if(!_init)
                _log.Error("Experience table not init.");
            else
            {
                if(1 <= lvl && lvl <= 40)
                    return (T)func(_levelByExp[lvl]);
                else
                    _log.Error("Incorrect level value - {0}", lvl);
            }
            return defValue;
        }

        public bool init( string _dataPath )
        {
            _log.Info("Experience table loading start");

            CStorageFolder expLevelTable = new CStorageFolder();
            // _dataPath is concatenated directly, so it must end with a path separator. A failed
            // load or a file with no entries aborts with a fatal log and leaves the table
            // unloaded.
            if (!CStorageSerializer.loadFromFile(_dataPath + "exp_level.xml", expLevelTable, false, true) || expLevelTable.Count == 0)
            {
                _log.Fatal("Failed to load exp_level.xml data");
                return false;
            }

            return loadFromStorageFolder(expLevelTable);
        }

        public bool loadFromStorageFolder(CStorageFolder _expLevelTable)
        {
            for(int i = 0; i < _expLevelTable.Count; ++i)
            {
                // The cast is outside the try block, so a non-folder child throws out of this
                // method.
                CStorageFolder git = (CStorageFolder)(_expLevelTable.Items.Items[i]);

                try 
                {
                    // The level picks the slot. Above 40 it is logged and skipped. A negative
                    // level makes the indexer throw, caught below as a parse failure. Level 0
                    // overwrites the placeholder slot, and a repeated level replaces the earlier
                    // record.
                    int level = git.GetItemAsInt("level");
                    if(level > 40)
                    {
                        _log.Fatal("Experience level {0} greater than maxumum player level {1}", level, 40);
                        continue;
                    }
                    LevelDescription desc = new LevelDescription();
                    desc.exp = git.GetItemAsUInt("exp");
                    // Optional fields default to 0 when absent; exp and showOTO are read without a
                    // default.
                    desc.leadership = git.GetItemAsUInt("leadership", 0);
                    desc.monsterLeadership = git.GetItemAsUInt64("monster_leadership", 0);
                    desc.monsterLeadershipToGoldFoes = git.GetItemAsDouble("monster_leadershipToGoldFoes", 0.0);
                    desc.monsterLeadershipToGoldAllies = git.GetItemAsDouble("monster_leadershipToGoldAllies", 0.0);
                    desc.showOTO = git.GetItemAsBool("showOTO");
                    desc.staminaMax = git.GetItemAsUInt("stamina_max", 0);

                    CStorageFolder levelUpRewardFolder = git.GetFolder("reward");
                    // Each reward child must be a folder with a uid and an optional count
                    // defaulting to 1. Any other child type ends the load with false, leaving
                    // _init false and earlier levels already written.
                    if (levelUpRewardFolder != null && levelUpRewardFolder.Count > 0)
                    {
                        foreach (var it in levelUpRewardFolder.Items)
                        {
                            if (it.Type != eStags.eSTAG_FOLDER)
                            {
                                _log.Fatal("Failed to parse exp_level.xml");
                                return false;
                            }
                            var itFolder = it as CStorageFolder;
                            uint itemId = itFolder.GetItemAsUInt("uid");
                            uint itemCount = itFolder.GetItemAsUInt("count", 1);
                            desc.levelUpReward.Add(new LevelDescription.ItemReward(itemId, itemCount));
                        }
                    }
                    
                    _levelByExp[level] = desc;
                }
                catch(Exception e)
                {
                    // Any exception while reading a record ends the load; records written before
                    // it stay in the list, but _init stays false.
                    _log.Fatal("Failed to parse exp_level.xml, error={0}", e.Message);
                    return false;
                }
            }

            // last starts with all fields zero, so level 1 is never adjusted; each level is
            // compared with the already corrected previous one.
            LevelDescription last = new LevelDescription();
            for (int i = 1; i <= 40; ++i)
            {
                // Gaps become zero entries with exp 0, so reCalcExperience passes through them
                // without spending experience.
                if (_levelByExp[i] == null)
                {
                    _logPostLoadCheck(string.Format("ExpTable: record is missed for level={0}", i));
                    // Put dummy pointer, player can level up only to 40th level
                    _levelByExp[i] = new LevelDescription();
                }

                LevelDescription desc = _levelByExp[i];
                // Lower leadership or stamina is raised to the previous level's value, e.g. 10, 8,
                // 12 becomes 10, 10, 12.
                if (desc.leadership < last.leadership) {
                    _logPostLoadCheck(string.Format("ExpTable: leadership for level={0} is less than for level={1}", i, i-1));
                    desc.leadership = last.leadership;
                }

                // A drop is set to ulong.MaxValue, and every later level then compares lower and
                // is set to the maximum too. E.g. 10, 20, 30, 25, 40 becomes 10, 20, 30, max, max:
                // the column stays ascending, and getLevelByMonsterLeadership never returns more
                // than 4.
                if (desc.monsterLeadership < last.monsterLeadership)
                {
                    _logPostLoadCheck(string.Format("ExpTable: monster_leadership for level={0} is less than for level={1}", i, i - 1));
                    desc.monsterLeadership = ulong.MaxValue;
                }

                if (desc.staminaMax < last.staminaMax) {
                    _logPostLoadCheck(string.Format("ExpTable: stamina_max for level={0} is less than for level={1}", i, i-1));
                    desc.staminaMax = last.staminaMax;
                }
                
                // Update last level desc
                last = desc;
            }

            _init = true;
            return _init;
        }

        // Re calculate experience and level because data can be incorrectly,
        // especially this method is going to be used from boost mode without client 
        // control. I have questions about overflow in int and uint.
        public void reCalcExperience(ref int lvl, ref ulong exp)
        {
            // Before a load, lvl and exp are left unchanged and only an error is logged.
            if(!_init)
                _log.Error("Experience table not init.");
            else
            {
                // Out-of-range levels are clamped: below 1 gives level 1 with no experience, above
                // 40 gives level 40 with experience equal to its requirement.
                if(lvl < 1)
                {
                    lvl = 1;
                    exp = 0;
                    _log.Error("Unit had a level of less than {0}. Level value normalized.", 1);
                    return;
                }
                else if(lvl > 40)
                {
                    lvl = 40;
                    exp = getNextExpByLvl(lvl);
                    _log.Error("Unit had a very high level. Level value normalized.");
                    return;
                }

                // Nothing changes while exp is below the current requirement; at level 40 any
                // surplus is cut back to the requirement.
                uint sum_exp = getNextExpByLvl(lvl);
                if(exp < sum_exp)
                    return;

                // Level is maximal, exp is data trash, reset
                if (lvl == 40)
                {
                    exp = sum_exp;
                    return;
                }

                // Each pass spends one level's requirement and moves up. E.g. level 3 needs 100,
                // level 4 needs 150, level 5 needs 200: exp 280 gives 180 at level 4, then 30 at
                // level 5, and stops. Reaching 40 with experience left caps exp to that level's
                // requirement.
                for(;;)
                {
                    exp -= sum_exp;
                    ++lvl;
                    sum_exp = getNextExpByLvl(lvl);
                    if(exp < sum_exp)
                        break;

                    // Level is maximal, exp is data trash, reset
                    if (lvl == 40)
                    {
                        exp = sum_exp;
                        break;
                    }
                }
            }
        }

        void _logPostLoadCheck(string message)
        {
            if (_showPostLoadErrors)
                _log.Error(message);

            _showPostLoadErrors = false;
        }

        class ComparerMonsterLeadership : IComparer<LevelDescription>
        {
            public int Compare(LevelDescription lhs, LevelDescription rhs)
            {
                // Orders by monsterLeadership alone, so BinarySearch finds entries only by that
                // value.
                return lhs.monsterLeadership.CompareTo(rhs.monsterLeadership);
            }
        }
    }
}
