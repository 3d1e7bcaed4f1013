/*
 * Loads share rewards from a storage-folder config into a list of id, item and count records.
 * ShareRewardData.Load reads the file, and Deserialize turns each child folder of the root into
 * one ShareRewardInfo, in file order.
 */
using Storage;
using System.Collections.Generic;
using Common.Logger;


namespace SharedTypes
{
    public class ShareRewardInfo
    {
        public uint id;
        public uint itemId;
        public uint count;

        #region Static fields

        /// <summary>
        /// Item names read from each reward node.
        /// </summary>
        static string AD_ID = "id";
        static string AD_ITEM_ID = "itemId";
        static string AD_COUNT = "count";

        #endregion

        /// <summary>
        /// Fills all three fields from the items of one reward node.
        /// </summary>
        public void Deserialize(CStorageFolder node)
        {
            id = node.GetItemAsUInt(AD_ID);
            itemId = node.GetItemAsUInt(AD_ITEM_ID);
            count = node.GetItemAsUInt(AD_COUNT);
        }
    }

    public class ShareRewardData : IDeserialisable
    {
        private static readonly Logger _log = Logger.get(typeof(ShareRewardData));

        public List<ShareRewardInfo> rewards = new List<ShareRewardInfo>();

        /// <summary>
        /// Returns true only when a non-null path was read. A failed read is logged as fatal and a
        /// null path as a warning; both leave rewards untouched.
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

                Deserialize(storage); // создает базу при загрузке

                return true;
            }

            _log.Warn("ShareRewardData Data config path is null.");

            return false;
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            // Writing back is not supported; any call throws NotSupportedException.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Takes every child of the root as a reward, with no section check. Entries are appended,
        /// so calling this again adds duplicates.
        /// </summary>
        public void Deserialize(CStorageFolder prms, params object[] parameters)
        {
            foreach (CStorageFolder level in prms.Items)
            {
                ShareRewardInfo sr = new ShareRewardInfo();
                sr.Deserialize(level);
                rewards.Add(sr);
            }
        }
    }
}
