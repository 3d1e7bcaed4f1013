/*
 * Registry and builder for upgraded non-spell abilities. A static dictionary maps ability ids to
 * UpgradeAbilityData; it is filled through _tryAddNewUpgradeData, where the first registration for
 * an id is kept. getInstanceAbilityFromTemplate copies a template ability, merges every upgrade
 * level up to the unit's level for that ability, then builds each post-ability the same way and
 * attaches it. getUpgradeParamDescr turns a parameter list into display strings, folding min/max
 * damage pairs into one line and leaving the final layout to a caller-supplied FormatMethod.
 */
namespace RPG
{
    using System;
    using System.Collections.Generic;

    using Common;
    using Common.Logger;

    using Storage;

    // **************************************************************************
    public static class UpgradeAbilityManager
    {
        #region Constants

        /// <summary>
        /// Receives the sign ("+" or "-"), the absolute value as text and the localized parameter
        /// name, and returns one display line.
        /// </summary>
        public delegate string FormatMethod(string sign, string value, string name);

        #endregion
        
        #region Fields

        private static readonly Logger _log;

        private static Dictionary<uint, UpgradeAbilityData> _listAllAbilityUpgrade;

        #endregion

        #region Constructor

        static UpgradeAbilityManager()
        {
            _log = Logger.get(typeof(UpgradeAbilityManager));
            _listAllAbilityUpgrade = null;

            // Created eagerly, so lookups need no null check; nothing here removes entries.
            _listAllAbilityUpgrade = new Dictionary<uint, UpgradeAbilityData>();
        }

        #endregion

        // **************************************************************************
        #region Methods

        // **************************************************************************
        public static UpgradeAbilityData getDataForAbility(uint abilityId)
        {
            UpgradeAbilityData result;
            // An unknown id leaves result at its default, so the method returns null rather than
            // throwing.
            _listAllAbilityUpgrade.TryGetValue(abilityId, out result);
            return result;
        }

        internal static void _tryAddNewUpgradeData(UpgradeAbilityData data, uint abilityId)
        {
            // An id already present keeps its existing data; later data for the same id is
            // silently ignored.
            if (!_listAllAbilityUpgrade.ContainsKey(abilityId))
            {
                _listAllAbilityUpgrade.Add(abilityId, data);
            }
        }

        #endregion

        
        #region Methods

        /// <summary>
        ///  Makes a copy of ability from template and combine param upgrades.
        /// 
        ///  During this call 'Instance' is Copy, but it name need be same!
        /// </summary>
        /// <param name="abilityTemplate">Template. Reference to template NOT COPIED.</param>
        /// <returns></returns>
        public static AbilityBase getInstanceAbilityFromTemplate(AbilityBase abilityTemplate, DataStructs.ArmyUnit creatureDescription)
        {
            if (null == creatureDescription)
            {
                _log.Error("UpgradeAbilityManager.getInstanceAbilityFromTemplate(): Null reference for 'creatureDescription'");
                return null;
            }
            if (null == abilityTemplate)
            {
                _log.Error("UpgradeAbilityManager.getInstanceAbilityFromTemplate(): Null reference for 'abilityTemplate'");
                return null;
            }
            // Spells are upgraded through UpgradeSpellManager; this path accepts only non-spell
            // abilities.
            if (abilityTemplate.isSpell)
            {
                _log.Error("UpgradeAbilityManager.getInstanceAbilityFromTemplate(): Try upgrade ability for 'spell' ability id={0}", abilityTemplate.id);
                return null;
            }

            // Получаем ссылку AbilityBase
            UpgradeAbilityData abilityData = getDataForAbility(abilityTemplate.id);
            // The template is never modified; all merging happens on the copy.
            AbilityBase instance = abilityTemplate.getCopy();

            uint upgradeLevel = creatureDescription.getUpgradeAbilityLevel(abilityTemplate.id);

            // Level 0 or no registered data falls through to merge(null). With level 3 and levels
            // 1 to 5 registered, merge runs for levels 1, 2 and 3 in ascending order; if level 3
            // has no exact entry, enumUpgrades does nothing and merge is not called at all.
            if (0 < upgradeLevel && null != abilityData)
            {
                abilityData.enumUpgrades(d =>
                {
                    instance.merge(d);
                },
                upgradeLevel);
            }
            else
            {
                instance.merge((UpgradeAbilityData.OneLevel)null);
            }

            // Merge to postAbility only params
            if (null != instance.postAbilities && 0 != instance.postAbilities.Count)
            {
                // Each post-ability is resolved by id and built recursively for the same creature,
                // so it gets that creature's own upgrade level for that id; on failure the error
                // is logged and p.instance keeps whatever it held.
                instance.postAbilities.ForEach(p =>
                {
                    upgradeLevel = creatureDescription.getUpgradeAbilityLevel(p.abilityId);
                    AbilityBase postAbilityInst = getInstanceAbilityFromTemplate(p.abilityId, creatureDescription);
                    if (null == postAbilityInst)
                    {
                        _log.Error("UpgradeAbilityManager.getInstanceAbilityFromTemplate(): Can't create instance for post-ability templateId={0}, parent abilityId={1}", p.abilityId, instance.id);
                    }
                    else
                    {
                        p.instance = postAbilityInst;
                    }
                });
            }

            return instance;
        }

        /// <summary>
        /// Resolves the template by id; an unknown id reaches the other overload as null and is
        /// reported there.
        /// </summary>
        public static AbilityBase getInstanceAbilityFromTemplate(uint abilityTemplateId, DataStructs.ArmyUnit creatureDescription)
        {
            AbilityBase abilityTemplate = AbilityBase.getAbilityById(abilityTemplateId);
            return getInstanceAbilityFromTemplate(abilityTemplate, creatureDescription);
        }

        /// <summary>
        /// Makes a list of param upgrade, at format:
        ///    +1 Base Attack
        /// 
        /// But over param formatEvent is changable.
        /// </summary>
        /// <param name="listParams"></param>
        /// <param name="formatMethod"></param>
        /// <returns></returns>
        public static List<string> getUpgradeParamDescr(List<UpgradeAbilityParams.Param> listParams, FormatMethod formatMethod)
        {
            List<string> result = null;

            // Null or empty input returns null, not an empty list.
            if (null != listParams && 0 != listParams.Count)
            {
                // These keep the latest min and max text of each pair across iterations; a pair
                // yields a line only when its second half arrives, in either order.
                string minDmg = null;
                string maxDmg = null;

                string minDot = null;
                string maxDot = null;

                int count = listParams.Count;
                result = new List<string>(count);

                for (int index = 0; index < count; ++index)
                {
                    string upgradeName = string.Empty;
                    string upgrativeValue = string.Empty;

                    UpgradeAbilityParams.Param item = listParams[index];

                    // Унифицируем параметры. 
                    // ******* Min/Max Dmg/Dot
                    if (UpgradedParams.Dmg_DamageMin == item.param)
                    {
                        // Example: Dmg_DamageMin 5 followed by Dmg_DamageMax 8 gives no line for
                        // the first item and "(5-8)" for the second; equal halves such as 5 and 5
                        // give just "5".
                        minDmg = Math.Abs(item.value).ToString();
                        if (null == maxDmg)
                        {
                            continue;
                        }
                        upgradeName = TextManager.Singleton.ParseAndFormat("USP_Dmg");
                        if (minDmg == maxDmg)
                        {
                            upgrativeValue = minDmg;
                        }
                        else
                        {
                            upgrativeValue = string.Format("({0}-{1})", minDmg, maxDmg);
                        }
                    }
                    else if (UpgradedParams.Dmg_DamageMax == item.param)
                    {
                        maxDmg = Math.Abs(item.value).ToString();
                        if (null == minDmg)
                        {
                            continue;
                        }
                        upgradeName = TextManager.Singleton.ParseAndFormat("USP_Dmg");
                        if (minDmg == maxDmg)
                        {
                            upgrativeValue = maxDmg;
                        }
                        else
                        {
                            upgrativeValue = string.Format("({0}-{1})", minDmg, maxDmg);
                        }
                    }

                    else if (UpgradedParams.Dot_DmgMin == item.param)
                    {
                        minDot = Math.Abs(item.value).ToString();
                        if (null == maxDot)
                        {
                            continue;
                        }
                        // Damage-over-time pairs use the same USP_Dmg text key as direct damage.
                        upgradeName = TextManager.Singleton.ParseAndFormat("USP_Dmg");
                        if (minDot == maxDot)
                        {
                            upgrativeValue = minDot;
                        }
                        else
                        {
                            upgrativeValue = string.Format("({0}-{1})", minDot, maxDot);
                        }
                    } 
                    else if (UpgradedParams.Dot_DmgMax == item.param)
                    {
                        maxDot = Math.Abs(item.value).ToString();
                        if (null == minDot)
                        {
                            continue;
                        }

                        upgradeName = TextManager.Singleton.ParseAndFormat("USP_Dmg");
                        if (minDot == maxDot)
                        {
                            upgrativeValue = maxDot;
                        }
                        else
                        {
                            upgrativeValue = string.Format("({0}-{1})", minDot, maxDot);
                        }
                    } 
                    // *******
                    else
                    {
                        // Other parameters use the localization key "USP_" plus the enum member
                        // name, e.g. "USP_Cooldown".
                        upgradeName = TextManager.Singleton.ParseAndFormat("USP_" + item.param);
                        upgrativeValue = Math.Abs(item.value).ToString();
                    }

                    // The sign comes from the current item only; for a merged pair that is the
                    // half which completed it, and zero counts as "+".
                    string sign = string.Empty;
                    // Sign
                    if (0 > item.value)
                    {
                        sign = "-";
                    }
                    else
                    {
                        sign = "+";
                    }
                    result.Add(formatMethod(sign, upgrativeValue, upgradeName));
                }
            }

            return result;
        }

        #endregion Methods
    }
}
