/*
 * Keeps the upgrade data of every spell by ability id and builds upgraded spell instances from it.
 * Setup needs a fixed order: create allocates the dictionary and hands it to the caller to fill,
 * then setAsInit opens lookups; before that getDataForAbility logs and returns null.
 * getInstanceAbilityByUpgradeData reads the player's upgrade level for a spell, optionally caps it
 * by a level restriction, merges that many levels onto a copy of the template and, in PvP, scales
 * damage of classless spells. The other public entry points take player data and the PvP flag from
 * the current session.
 */
namespace RPG
{
    using System;
    using System.Collections.Generic;

    using Common.Logger;

    using Storage;

    public static class UpgradeSpellManager
    {
        #region Constants

        #endregion
        
        #region Fields

        /// <summary>
        /// Set only by setAsInit, which does not check the dictionary, so create must be called
        /// first.
        /// </summary>
        public static bool isInit { get; private set; }

        private static readonly Logger _log;
        
        /// <summary>
        /// Dictionary: 
        ///     Key - id Ability
        ///     Value - ref to UpgradeSpellData
        /// </summary>
        private static Dictionary<uint, UpgradeSpellData> _listAllSpellUpgrade;

        #endregion

        #region Constructor

        static UpgradeSpellManager()
        {
            _log = Logger.get(typeof(UpgradeSpellManager));
            _listAllSpellUpgrade = null;
            isInit = false;
        }

        public static void setAsInit()
        {
            isInit = true;
        }
        
        #endregion

        // **************************************************************************
        #region Methods

        // **************************************************************************
        public static UpgradeSpellData getDataForAbility(uint abilityId)
        {
            if (!isInit)
            {
                _log.Error("UpgradeSpellManager while not inited.");
                return null;
            }

            UpgradeSpellData result;
            _listAllSpellUpgrade.TryGetValue(abilityId, out result);
            return result;
        }

        /// <summary>
        /// Create dictionary for count.
        /// NOT check count!
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static Dictionary<uint, UpgradeSpellData> create(int count)
        {
            // A second call logs, keeps the existing dictionary and returns it, so callers always
            // fill the same instance.
            if (null != _listAllSpellUpgrade)
            {
                _log.Error("'ListAllSpellUpgrade' already created.");
            }
            else
            {
                _listAllSpellUpgrade = new Dictionary<uint, UpgradeSpellData>(count);
            }
            return _listAllSpellUpgrade;
        }

        /// <summary>
        /// Makes a copy of ability from template and combine param upgrades.
        /// 
        /// During this call 'Instance' is Copy, but it name need be same!
        /// </summary>
        /// <param name="restrictLevel">Level Restricted for upgrade into Ability</param>
        /// <returns></returns>
        public static AbilityBase getInstanceAbilityByUpgradeData(uint abilityTemplateId,
            SharedTypes.UpgradeSpellDataList upgradeSpellData,
            out uint currUpgradeLevel, out uint maxUpgradeLevel, uint restrictLevel, bool isPvp)
        {
            currUpgradeLevel = 0;
            maxUpgradeLevel = 0;

            UpgradeSpellData spellData = getDataForAbility(abilityTemplateId);
            if (null != spellData
                && null != spellData.list && 0 != spellData.list.Count)
            {
                // The maximum is the number of loaded level entries, not the highest upgradeLevel
                // value.
                maxUpgradeLevel = (uint)spellData.list.Count;
                if (null != upgradeSpellData)
                {
                    // Находим уровень улу для скилла.
                    currUpgradeLevel = SharedTypes.UpgradeSpellData.getUpgradeLevel(upgradeSpellData.listUpgrade, abilityTemplateId);

                    // uint.MaxValue switches the restriction off. Otherwise the level becomes the
                    // highest upgradeLevel among entries whose minLevel is allowed and which do
                    // not exceed the owned level; e.g. levels 1, 2, 3 with minLevel 5, 10, 20 and
                    // owned level 3 give 2 for restrictLevel 12 and 0 for restrictLevel 4.
                    if (restrictLevel < uint.MaxValue)
                    {
                        // Copied into a local because a lambda cannot capture an out parameter.
                        uint tmpCurrUpgradeLevel = currUpgradeLevel;
                        List<UpgradeSpellData.OneLevel> listOneLevels =
                            spellData.list.FindAll(
                            x =>
                            x.minLevel <= restrictLevel &&
                            x.upgradeLevel <= tmpCurrUpgradeLevel);
                        // Что-то не то...
                        if (null == listOneLevels || 0 == listOneLevels.Count)
                        {
                            currUpgradeLevel = 0;
                        }
                        else
                        {
                            uint max = 0;
                            for (int index = 0; index < listOneLevels.Count; ++index)
                            {
                                UpgradeSpellData.OneLevel oneLevel = listOneLevels[index];
                                if (oneLevel.upgradeLevel > max)
                                {
                                    max = oneLevel.upgradeLevel;
                                }
                            }
                            currUpgradeLevel = max;
                        }
                    }
                }
            }

            AbilityBase result = _getInstanceAbilityFromTemplate(abilityTemplateId, currUpgradeLevel);

            if (isPvp)
            {
                // Only spells whose classAbility equals NONE are scaled, and the result is cast to
                // DamageAbility; e.g. damageMin 100 with attenuateSpellForPvp 0.5 becomes 50.
                if (null != result && (int)SpellClassCounterReference.NONE == (int)result.classAbility)
                {
                    if (result.isSpell)
                    {
                        DamageAbility tmpDAbility = (DamageAbility)result;
                        tmpDAbility.damageMin = tmpDAbility.damageMin * tmpDAbility.attenuateSpellForPvp;
                        tmpDAbility.damageMax = tmpDAbility.damageMax * tmpDAbility.attenuateSpellForPvp;
                    }
                }
            }
            return result;
        }


        private static AbilityBase _getInstanceAbilityFromTemplate(AbilityBase abilityTemplate, uint upgradeLevel)
        {
            if (null == abilityTemplate)
            {
                _log.Error("Null reference for 'abilityTemplate'");
                return null;
            }
            if (!abilityTemplate.isSpell)
            {
                _log.Error("Try upgrade spell for not spell ability id={0}, abylity class = {1}",
                    abilityTemplate.id,
                    abilityTemplate.classAbility);
                return null;
            }

            // Получаем ссылку AbilityBase
            UpgradeSpellData spellData = getDataForAbility(abilityTemplate.id);
            // The template stays untouched; the copy receives every merge.
            AbilityBase instance = abilityTemplate.getCopy();

            if (0 < upgradeLevel && null != spellData
                && null != spellData.list && 0 != spellData.list.Count)
            {
                // Levels merge in list order from the first, stopping after upgradeLevel entries:
                // level 2 merges list[0] and list[1], and a level above the entry count merges all
                // of them.
                uint useCount = upgradeLevel;
                int count = spellData.list.Count;
                --useCount;
                for (int index = 0; index < count; ++index)
                {
                    instance.merge(spellData.list[index]);

                    if (index >= useCount)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Level 0 or missing data still runs merge, with null.
                instance.merge((UpgradeSpellData.OneLevel)null);
            }

            // The requested level is stored as given, even when fewer entries existed to merge.
            instance.setUpgradeLevel(upgradeLevel);

            return instance;
        }

        private static AbilityBase _getInstanceAbilityFromTemplate(uint abilityTemplateId, uint level)
        {
            AbilityBase abilityTemplate = AbilityBase.getAbilityById(abilityTemplateId);
            return _getInstanceAbilityFromTemplate(abilityTemplate, level);
        }


        /// <summary>
        /// Same as the public overload but with no level restriction and no PvP scaling.
        /// </summary>
        private static AbilityBase _getInstanceAbilityByUpgradeData(uint abilityTemplateId,
            SharedTypes.UpgradeSpellDataList upgradeSpellData,
            out uint currUpgradeLevel, out uint maxUpgradeLevel)
        {
            currUpgradeLevel = 0;
            maxUpgradeLevel = 0;

            UpgradeSpellData spellData = UpgradeSpellManager.getDataForAbility(abilityTemplateId);
            if (null != spellData
                && null != spellData.list && 0 != spellData.list.Count)
            {
                maxUpgradeLevel = (uint)spellData.list.Count;
                if (null != upgradeSpellData)
                {
                    // Находим уровень улу для скилла.
                    currUpgradeLevel = SharedTypes.UpgradeSpellData.getUpgradeLevel(upgradeSpellData.listUpgrade, abilityTemplateId);
                }
            }

            return _getInstanceAbilityFromTemplate(abilityTemplateId, currUpgradeLevel);
        }

        public static AbilityBase getInstanceAbilityByCurrentPlayerData(uint abilityTemplateId)
        {
            Logic.LogicSession session = GameCore.getSession();
            if (null != session && null != session.playerData && null != session.playerData.description
                && null != session.playerData.description.listUpgradeSpells)
            {
                uint currUpgradeLevel, maxUpgradeLevel;
                // uint.MaxValue disables the level restriction and the level outputs are
                // discarded; a missing session, player data or description gives null.
                return  getInstanceAbilityByUpgradeData(abilityTemplateId, session.playerData.description.listUpgradeSpells,
                                                        out currUpgradeLevel, out maxUpgradeLevel, uint.MaxValue);
            }
            return null;
        }

        public static AbilityBase getInstanceAbilityByUpgradeData(uint abilityTemplateId,
            SharedTypes.UpgradeSpellDataList upgradeSpellData,
            out uint currUpgradeLevel, out uint maxUpgradeLevel, uint restrictLevel)
        {
            bool isPvp = false;
            Logic.LogicSession session = GameCore.getSession();
            if (null != session && null != session.arena)
            {
                // PvP scaling applies to rated or friendly arena matches; without a session or
                // arena it stays off.
                isPvp = session.arena.bl.isRatedPvp || session.arena.bl.isFriendPvp;
                
            }
        	return getInstanceAbilityByUpgradeData(abilityTemplateId, upgradeSpellData, out currUpgradeLevel, out maxUpgradeLevel, restrictLevel, isPvp);
        }

        #endregion Methods
    }
}
