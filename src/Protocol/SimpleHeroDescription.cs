using System;
using Network.Core.BinSaver;
using SharedTypes;

namespace Protocol
{
    /// <summary>
    /// The short description of another player that the neighbour manager answers with (friends bar,
    /// mail senders, invites, rating tables). The write order must match the read order on both
    /// ends; heroId travels as its raw value and the device type enum as an int.
    /// </summary>
    public class SimpleHeroDescription : IDataStruct
    {
        public ObjectId heroId = ObjectId.invalidId;
        public int clientId = Consts.INVALID_CLIENT_ID;
        public string name = string.Empty;
        public string title = string.Empty;
        public string avatar = string.Empty;
        public int sex;
        public uint level;
        public double eloRating;
        public string socNetworkId = string.Empty;
        public string clanChevron = string.Empty;
        public bool isOnline;
        public bool isInBattle;
        public bool isInPatrolMode;
        public uint nodeId = uint.MaxValue;
        public ulong activeArmyWeight;
        public ArmyDescription activeArmyDescription;
        public int lastDeviceSubType;

        private int _lastDeviceType = (int)DEVICE_TYPE.UNKNOWN;
        public DEVICE_TYPE lastDeviceType
        {
            get { return (DEVICE_TYPE)_lastDeviceType; }
            set { _lastDeviceType = (int)value; }
        }

        /// <summary>
        /// Hero name with angle brackets swapped for underscores, so it is not read as markup in
        /// the UI. Null stays null.
        /// </summary>
        public string SaferHeroName
        {
            get
            {
                string safeHeroName = null;
                if (name != null)
                {
                    safeHeroName = name.Replace('<', '_');
                    safeHeroName = safeHeroName.Replace('>', '_');
                }

                return safeHeroName;
            }
        }

        public SimpleHeroDescription()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId.value);
            saver.Add(ref clientId);
            saver.Add(ref name);
            saver.Add(ref title);
            saver.Add(ref avatar);
            saver.Add(ref sex);
            saver.Add(ref level);
            saver.Add(ref eloRating);
            saver.Add(ref socNetworkId);
            saver.Add(ref clanChevron);
            saver.Add(ref isOnline);
            saver.Add(ref isInBattle);
            saver.Add(ref isInPatrolMode);
            saver.Add(ref nodeId);
            saver.Add(ref activeArmyWeight);
            saver.Add(ref activeArmyDescription);
            saver.Add(ref lastDeviceSubType);
            saver.Add(ref _lastDeviceType);
        }
    }
}
