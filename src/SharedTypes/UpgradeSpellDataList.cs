/*
 * Tracks a hero's spell upgrade levels as (abilityId, level) pairs and decides whether the next
 * level of a spell can be bought. UpgradeSpellDataList wraps the list for serialization and
 * copying. isCanNextUpgrade combines the hero's list with the level table from UpgradeSpellManager
 * and reports the next level through a Data holder. UpgradeSpellData supplies the list lookups
 * that both use.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using RPG;

namespace SharedTypes
{
    public class UpgradeSpellDataList : IDataStruct
    {
        public List<UpgradeSpellData> listUpgrade = new List<UpgradeSpellData>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref listUpgrade);
        }

        /// <summary>
        /// Deep copy: each element is copied through getCopy so that edits to the copy don't reach
        /// the original. A null list stays null.
        /// </summary>
        public UpgradeSpellDataList getCopy()
        {
            UpgradeSpellDataList retValue = new UpgradeSpellDataList();
            if (null == listUpgrade)
            {
                retValue.listUpgrade = null;
            }
            else
            {
                int count = listUpgrade.Count;
                retValue.listUpgrade = new List<UpgradeSpellData>(count);
                for (int i = 0; i < count; ++i)
                {
                    retValue.listUpgrade.Add(listUpgrade[i].getCopy());
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the level stored for abilityId, or 0 when the list is null or has no entry for
        /// it.
        /// </summary>
        public uint getCurrUpgradeLevel(uint abilityId)
        {
            uint retValue = 0;
            if (null != listUpgrade)
            {
                UpgradeSpellData findValue = listUpgrade.Find(d => abilityId == d.abilityId);
                if (null != findValue)
                {
                    retValue = findValue.level;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Output holder for isCanNextUpgrade; it is filled only when that method returns true.
        /// </summary>
        public class Data
        {
            public RPG.UpgradeSpellData.OneLevel updateAvailable = null;
            public uint updateAvailableLevel = 0;
        }

        /// <summary>
        /// Checks, in this order: a valid hero and ability id, an upgrade table for the ability, a
        /// next level within the table, the cost when checkMoney is set, and the hero's level
        /// against minLevel. A spell with no recorded entry counts as level 0, so its next level is
        /// 1. With a three-level table, current level 2 gives next level 3, and current level 3
        /// returns false.
        /// </summary>
        public static bool isCanNextUpgrade(HeroDescription heroDescription, uint spellAbilityId, bool checkMoney,
            Data updateAvailable)
        {
            if (null == heroDescription || uint.MaxValue == spellAbilityId)
                return false;

            //узнать данные по улучшению спела
            RPG.UpgradeSpellData dataForAbility = UpgradeSpellManager.getDataForAbility(spellAbilityId);

            if (null == dataForAbility || null == dataForAbility.list)
                return false;

            //узнать текущий уровень данного улучшения
            uint levelUpgrade = (uint)1;
            if (null != heroDescription.listUpgradeSpells && null != heroDescription.listUpgradeSpells.listUpgrade)
            {
                UpgradeSpellData currUpgradeData = UpgradeSpellData.findUpgradeByAbilityId(heroDescription.listUpgradeSpells.listUpgrade, spellAbilityId);
                if (null != currUpgradeData)
                {
                    if (currUpgradeData.level >= dataForAbility.list.Count)
                        return false;

                    levelUpgrade = (uint)(currUpgradeData.level + 1);
                }
            }

            RPG.UpgradeSpellData.OneLevel nextDataOneLevel = dataForAbility.getUpgradeDataByLevel(levelUpgrade);

            if (null == nextDataOneLevel)
                return false;

            // Cost is widened to long so it can be compared with GetMoney.
            if(checkMoney && (long)nextDataOneLevel.cost > heroDescription.GetMoney(MoneyType.Money))
                return false;

            if (nextDataOneLevel.minLevel > heroDescription.level)
                return false;

            // Passing null skips the output; the answer is still returned.
            if(null != updateAvailable)
            {
                updateAvailable.updateAvailable = nextDataOneLevel;
                updateAvailable.updateAvailableLevel = levelUpgrade;
            }

            return true;
        }
    }

    public class UpgradeSpellData : IDataStruct
    {
        public uint abilityId;
        public uint level;

        public void serialize(ISaver saver)
        {
            saver.Add(ref abilityId);
            saver.Add(ref level);
        }

        /// <summary>
        /// Field-by-field copy, so the two objects share no state.
        /// </summary>
        public UpgradeSpellData getCopy()
        {
            UpgradeSpellData retValue = new UpgradeSpellData();
            retValue.abilityId = abilityId;
            retValue.level = level;
            return retValue;
        }

        /// <summary>
        /// Skips null entries and returns the first entry with a matching abilityId. It returns
        /// null for a null or empty list or when nothing matches.
        /// </summary>
        public static UpgradeSpellData findUpgradeByAbilityId(List<UpgradeSpellData> list, uint abilityId)
        {
            if(null == list || 0 == list.Count)
                return null;

            return list.Find(u =>
            {
                if (null == u)
                    return false;

                return abilityId == u.abilityId;
            });
        }

        /// <summary>
        /// Returns 0 when no upgrade is recorded for this ability.
        /// </summary>
        public static uint getUpgradeLevel(List<UpgradeSpellData> list, uint abilityId)
        {
            if (null == list || 0 == list.Count)
                return 0;

            UpgradeSpellData data = findUpgradeByAbilityId(list, abilityId);
            if (null != data)
            {
                return data.level;
            }

            return 0;
        }
    }
}
