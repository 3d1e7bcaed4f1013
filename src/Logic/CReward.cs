/*
 * Holds quest reward entries and moves them to and from storage folders. Each CReward keeps a
 * counter name, a raw value, a selectable flag and an optional base-parameter name, stored under
 * short keys. CRewardsContainer writes each reward into its own child folder and reads back only
 * folder children. GetRewardValue turns the stored value into the amount actually granted, using
 * the game session.
 */
using UnityEngine;
using Storage;

using Common.Logger;

namespace Logic
{
	/// <summary>
	/// Container for one reward part
	/// </summary>
    public class CReward
    {
        private static Logger _log = Logger.get(typeof(CReward));
        //STORAGE NAMES
        private static string QR_NAME = "n";
        private static string QR_VALUE = "rv";
        private static string QR_SELECTABLE = "sel";
        private static string QR_BASE_PARAM_NAME = "bpn";
        // KNOWN REWARD [[quest property]]
        public string Name { get; set; }
        public long Value { get; set; }
        public bool Selectable { get; set; }
        /// <summary>
        /// Only Deserialize or the copy constructor can set this.
        /// </summary>
        public string BaseParamName { get; private set; }

        public CReward() 
        {
            Name = string.Empty;
            Value = 0;
            Selectable = false;
            BaseParamName = string.Empty;
        }

        public CReward(CReward from)
        {
            Name = from.Name;
            Value = from.Value;
            Selectable = from.Selectable;
            BaseParamName = from.BaseParamName;
        }

        public void Deserialize(CStorageFolder from)
        {
            Name = from.GetItemAsString(QR_NAME);
            Value = from.GetItemAsInt64(QR_VALUE);
            // The flag is stored as an int, 1 for true and 0 for false; any nonzero value reads
            // back as true.
            Selectable = (from.GetItemAsInt(QR_SELECTABLE) != 0);
            BaseParamName = from.GetItemAsString(QR_BASE_PARAM_NAME);
        }

        public void Serialize(CStorageFolder to)
        {
            to.AddItem(new CStorageString(QR_NAME, Name));
            to.AddItem(new CStorageInt64(QR_VALUE, Value));
            to.AddItem(new CStorageInt(QR_SELECTABLE, Selectable ? 1 : 0));
            to.AddItem(new CStorageString(QR_BASE_PARAM_NAME, BaseParamName));
        }

        public string getReadableName(bool bFull)
        {
            return CCounter.getReadableCounterName(Name, bFull);
        }

        /// <summary>
        /// Returns 0 for an experience reward when the session holds the null-experience license.
        /// When BaseParamName is set and the session's quest coefficient tables exist, Value is
        /// narrowed to uint and handed to questsParams.getRewardValue as an input. Otherwise Value
        /// is returned unchanged.
        /// </summary>
        public long GetRewardValue(uint questLevel, uint startPlayerLevel)
        {
            _log.Assert(questLevel != 0, "questLevel must be more then 0");
            _log.Assert(startPlayerLevel != 0, "startPlayerLevel must be more then 0");
            if ((Name == CCounter.getParam(ePlayerParamType.Experience)) && GameCore.getSession().playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseNullExperience))
            {
                return 0;
            }
            long value = Value;
            if (!string.IsNullOrEmpty(BaseParamName) 
                && (GameCore.getSession() != null) 
                && (GameCore.getSession().baseCoefficients != null)
                && (GameCore.getSession().baseCoefficients.questsParams != null))
            {
                value = GameCore.getSession().baseCoefficients.questsParams.getRewardValue(questLevel, BaseParamName, (uint)Value, startPlayerLevel);
            }

            return value;
        }
    }

    /// <summary>
    /// Container for class CReward
    /// </summary>
    public class CRewardsContainer : CObjectList<CReward>
    {
        public CRewardsContainer()
        {
        }
        public bool isEmpty()
        {
            return Count == 0;
        }

        /// <summary>
        /// Children that are not folders are skipped, so the count can be lower than from.Count.
        /// </summary>
        public void Deserialize(CStorageFolder from)
        {
            Clear();
            if (from.Count == 0)
                return;

            foreach (CStorageItem CSStorageItem in from.Items)
            {
                if (CSStorageItem.Type != eStags.eSTAG_FOLDER)
                    continue;

                CStorageFolder item = CSStorageItem as CStorageFolder;
                CReward CReward = new CReward();
                CReward.Deserialize(item);
                Add(CReward);
            };
        }

        public void Serialize(CStorageFolder to)
        {
            // A null target or an empty list writes nothing.
            if (to == null || isEmpty())
                return;

            foreach (CReward item in this)
            {
                CStorageFolder container = new CStorageFolder();
                // The child folder is attached first and filled afterwards; the reward's items
                // land in it either way.
                to.AddItem(container);
                item.Serialize(container);
            }
        }
    }
}
