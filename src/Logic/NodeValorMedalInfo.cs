/*
 * Holds valor medal settings: a wins count, a money reward and a list of unit rewards, loaded from
 * a storage folder, with the unit list going through InfoListLoader under its own key. The static
 * getNodeValorMedalInfo turns a missing folder into a null result rather than an empty object, so
 * callers must null-check it. getRemoteUnitsReward converts the loaded unit rewards into
 * SharedTypes reward units.
 */
using System;
using System.Collections.Generic;

namespace Logic
{
    using Storage;

    public class NodeValorMedalInfo
    {
        private const string NVMI_WINS_COUNT_FOR_VALOR_MEDAL = "wcfvm";
        private const string NVMI_VALOR_MEDAL_MONEY_REWARDS = "vmmr";
        private const string NVMI_VALOR_MEDAL_UNITS_REWARDS = "vmur";
        public UInt32 winsCountForValorMedal { get; private set; }
        public UInt32 moneyRewardForValorMedal { get; private set; }
        public List<ValorMedalUnitRewardInfo> unitRewards { get; private set; }
        public NodeValorMedalInfo() { }
        /// <summary>
        /// Null in, null out; otherwise a fresh object is filled by Deserialize.
        /// </summary>
        public static NodeValorMedalInfo getNodeValorMedalInfo(CStorageFolder from)
        {
            if (from == null) return null;

            NodeValorMedalInfo result = new NodeValorMedalInfo();
            result.Deserialize(from);
            return result;
        }
        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            winsCountForValorMedal = from.GetItemAsUInt(NVMI_WINS_COUNT_FOR_VALOR_MEDAL);
            moneyRewardForValorMedal = from.GetItemAsUInt(NVMI_VALOR_MEDAL_MONEY_REWARDS);

            unitRewards = InfoListLoader<ValorMedalUnitRewardInfo>.Load(from.GetFolder(NVMI_VALOR_MEDAL_UNITS_REWARDS));
        }
        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageUInt(NVMI_WINS_COUNT_FOR_VALOR_MEDAL, winsCountForValorMedal));
            to.AddItem(new CStorageUInt(NVMI_VALOR_MEDAL_MONEY_REWARDS, moneyRewardForValorMedal));

            InfoListLoader<ValorMedalUnitRewardInfo>.Save(unitRewards, NVMI_VALOR_MEDAL_UNITS_REWARDS, String.Empty, to);
        }

        public bool hasUnits()
        {
            // True only when the list exists and holds at least one reward, so a missing list and
            // an empty list both count as no units.
            return (null != unitRewards) && (0 < unitRewards.Count);
        }

        /// <summary>
        /// Returns null, not an empty list, when hasUnits is false; e.g. two loaded rewards give a
        /// two-element list with each unitId copied to uid and each count copied over.
        /// </summary>
        public List<SharedTypes.ValorMedalReward.RewardUnit> getRemoteUnitsReward()
        {
            if (false == hasUnits())
            {
                return null;
            }

            List<SharedTypes.ValorMedalReward.RewardUnit> result = new List<SharedTypes.ValorMedalReward.RewardUnit>(unitRewards.Count);
            foreach (ValorMedalUnitRewardInfo valorMedal in unitRewards)
            {
                SharedTypes.ValorMedalReward.RewardUnit val = new SharedTypes.ValorMedalReward.RewardUnit();
                val.uid = valorMedal.unitId;
                val.count = valorMedal.count;
                result.Add(val);
            }
            return result;
        }
    }
}
