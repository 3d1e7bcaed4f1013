/*
 * Records one push target: a device or account id plus the platform it belongs to, stored as a bit
 * flag in a single byte. updateDevice keeps a per-user list with at most one entry per exact
 * platform value. It either adds a checked entry through _create or rewrites the id of the entry
 * already there, and it reports whether the list changed. The platform getters test bits with
 * hasTargetType, the Bson attributes let the class be stored in MongoDB, serialize writes the
 * binary form, and Model converts to and from a plain-field shape.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace ParsePush
{
    [BsonIgnoreExtraElements]
    public class PushDeviceDescription : IDataStruct
    {
        public string targetId;
        public PushDeviceDescription()
        { }

        PushDeviceDescription(string deviceId, TargetType targetType)
        {
            targetId = deviceId;
            this.targetType = targetType;
        }

        public bool isAndroid
        {
            get { return hasTargetType(TargetType.Android, (int)targetType); }
        }

        public bool isIos
        {
            get { return hasTargetType(TargetType.Ios, (int)targetType); }
        }

        public bool isFacebook
        {
            get { return hasTargetType(TargetType.Facebook, (int)targetType); }
        }

        public bool isWindowsPhone
        {
            get { return hasTargetType(TargetType.WindowsPhone, (int)targetType); }
        }

        public bool isWindowsRT
        {
            get { return hasTargetType(TargetType.WindowsRT, (int)targetType); }
        }

        /// <summary>
        /// True when any bit of mask is set in type. For type 3 (Ios | Android) both isIos and
        /// isAndroid are true, while NotSet (0) matches nothing.
        /// </summary>
        public static bool hasTargetType(TargetType mask, int type)
        {
            return (type & (int)mask) > 0;
        }

        /// <summary>
        /// Held as a byte, so only values up to 255 survive the setter cast; all five flags
        /// together give 31.
        /// </summary>
        private byte _targetType;
        public TargetType targetType
        {
            get { return (TargetType)_targetType; }
            set { _targetType = (byte)value; }
        }

        /// <summary>
        /// Returns null for a null or empty id. It also returns null for any type that is not
        /// exactly one of the five single platform flags, so NotSet and combined values are
        /// refused.
        /// </summary>
        static PushDeviceDescription _create(string deviceId, TargetType deviceType)
        {
            PushDeviceDescription result = null;
            if (string.IsNullOrEmpty(deviceId))
            {
            }
            else
            {
                if (deviceType == TargetType.Android
                    || deviceType == TargetType.Ios
                    || deviceType == TargetType.Facebook
                    || deviceType == TargetType.WindowsPhone
                    || deviceType == TargetType.WindowsRT)
                {
                    result = new PushDeviceDescription(deviceId, deviceType);
                }
            }
            return result;
        }

        /// <summary>
        /// The list is passed by ref because a null list is replaced with a new one when the first
        /// entry is added. Matching uses exact equality of targetType, so an entry stored with
        /// combined flags is not found for a single-flag request. Returns true only when an entry
        /// was added or an id changed; a refused _create leaves the list untouched.
        /// </summary>
        public static bool updateDevice(ref List<PushDeviceDescription> list, string targetId, TargetType deviceType)
        {
            bool result = false;
            PushDeviceDescription newOne = null;

            if (list == null || list.Count == 0)
            {
                newOne = _create(targetId, deviceType);
                if (newOne != null)
                {
                    if (list == null)
                        list = new List<PushDeviceDescription>(1);
                    list.Add(newOne);
                    result = true;
                }
            }
            else
            {
                var descr = list.Find(d => d != null && deviceType == d.targetType);
                if (descr == null)
                {
                    newOne = _create(targetId, deviceType);
                    if (newOne != null)
                    {
                        list.Add(newOne);
                        result = true;
                    }
                }
                else if (targetId != descr.targetId)
                {
                    // The new id is written as given, without the null or empty check that _create
                    // applies.
                    descr.targetId = targetId;
                    result = true;
                }
                else
                {
                    // всё подходит - nothing to do
                }
            }
            return result;
        }

        public enum TargetType : int
        {
            NotSet = 0
            , Ios = 1
            , Android = 2
            , Facebook = 4
            , WindowsPhone = 8
            , WindowsRT = 16
        }

        /// <summary>
        /// Writes targetId and then the raw byte; the order of these calls is the binary layout.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref targetId);
            saver.Add(ref _targetType);
        }

        /// <summary>
        /// Plain copy of the two fields; both explicit conversions map null to null.
        /// </summary>
        internal class Model
        {
            public TargetType targetType;
            public string targetId;

            public static explicit operator PushDeviceDescription(Model model)
            {
                return model == null ? null : new PushDeviceDescription {
                    targetType = model.targetType
                    , targetId = model.targetId,
                };
            }

            public static explicit operator Model(PushDeviceDescription description)
            {
                return description == null ? null : new Model
                {
                    targetType = description.targetType
                    , targetId = description.targetId,
                };
            }
        }
    }
}
