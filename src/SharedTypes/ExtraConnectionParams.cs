/*
 * Carries a language, a device token, three enum-typed codes and a device subtype, serialized in
 * one fixed order.
 */
using System.Xml.Serialization;
using Network.Core.BinSaver;
using Protocol;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using UnityEngine;

namespace SharedTypes
{
    public class ExtraConnectionParams : IDataStruct
    {
        public string lng;
        public string deviceToken;
        /// <summary>
        /// The three codes are stored as ints that start at -1 and are exposed through properties
        /// that cast them to their enums.
        /// </summary>
        int _moneyType = -1;
        int _snOrPlatformId = -1;//или социалная сеть или id платформы
        int _deviceType = -1;//тип девайса - should be in DEVICE_TYPE
        public int deviceSubType = -1;

        public ExtraConnectionParams()
        {
        }

        public MoneyType moneyType
        {
            get { return (MoneyType)_moneyType; }
            set { _moneyType = (int)value; }
        }

        public SocialNetworkOrPlatformIDs socNetOrPlatform
        {
            get { return (SocialNetworkOrPlatformIDs)_snOrPlatformId; }
            set { _snOrPlatformId = (int)value; }
        }

        public DEVICE_TYPE deviceType
        {
            get { return (DEVICE_TYPE)_deviceType; }
            set { _deviceType = (int)value; }
        }

        /// <summary>
        /// The device type is written before the network-or-platform code, which is not the
        /// declaration order; a reader must use this same order.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref lng);
            saver.Add(ref deviceToken);
            saver.Add(ref _moneyType);
            saver.Add(ref _deviceType);
            saver.Add(ref _snOrPlatformId);
            saver.Add(ref deviceSubType);
        }
    }
}
