/*
 * Reads the subscription reward (money, experience and item) from the common folder of a
 * storage-folder config. Load reads the file and passes it to Deserialize.
 */
using Storage;
using Common.Logger;

namespace SharedTypes
{
    public class SubscriptionRewardDescription : IDeserialisable
    {
        private static readonly Logger _log = Logger.get(typeof(SubscriptionRewardDescription));

        public uint money;
        public uint experience;
        public uint itemId;

        /// <summary>
        /// Returns true once the file is read, even if Deserialize then finds no common folder and
        /// leaves the fields as they were.
        /// </summary>
        public bool Load(string fileName)
        {
            CStorageFolder storage = new CStorageFolder();

            if (fileName != null)
            {
                if (CStorageSerializer.loadFromFile(fileName, storage) == false)
                {
                    _log.Fatal("Error loading file - '{0}'", fileName);
                    return false;
                }

                Deserialize(storage); 

                return true;
            }

            _log.Warn("Subscription reward config path is null.");

            return false;
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            throw new System.NotSupportedException();
        }

        public void Deserialize(CStorageFolder prms, params object[] parameters)
        {
           // Without a common folder, the error is logged and money, experience and itemId keep
           // their current values, which are 0 on a new instance.
           CStorageFolder commonFolder = prms.GetFolder(SR_COMMON);
            if (commonFolder == null)
            {
                _log.Error("Invalid description in subscription_reward.xml");
                return;
            }

            // The second argument is the value used when the item is absent: 1000 money, 100
            // experience and item 0.
            money = commonFolder.GetItemAsUInt(SR_MONEY, 1000);
            experience = commonFolder.GetItemAsUInt(SR_EXPERIENCE, 100);
            itemId = commonFolder.GetItemAsUInt(SR_ITEM, 0);
        }

        #region Fields

        static string SR_MONEY = "money";
        static string SR_EXPERIENCE = "exp";
        static string SR_ITEM = "item";
        static string SR_COMMON = "common";
        #endregion
    }
}
