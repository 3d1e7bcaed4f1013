/*
 * Keeps the loaded PvE challenge infos in a single instance that reads the "pve_challenges"
 * resource on first access, and finds a challenge by army id. Load and Deserialize both append to
 * the same list, so entries from every call accumulate.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Logger;
using Logic;

namespace SharedTypes
{
    public class PveChallengesData : Storage.IDeserialisable
    {
        private static PveChallengesData _instance;

        /// <summary>
        /// The first access creates and fills the instance; later accesses return the same object
        /// without reloading.
        /// </summary>
        public static PveChallengesData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PveChallengesData();
                    Storage.CStorageFolder fromLoad = ResourceLoader.loadData("pve_challenges");
                    if (fromLoad == null)
                    {
                        _log.ErrorA("Feature pve challenge data are empty");
                    }

                    _instance.Deserialize(fromLoad);
                }

                return _instance;
            }
        }



        private static readonly Logger _log = Logger.get(typeof (PveChallengesData));

        private PveChallengesData()
        {
        }

        /// <summary>
        /// List of loaded pve challenges
        /// </summary>
        private List<PveChallengeInfo> pveChallenges = new List<PveChallengeInfo>();

        /// <summary>
        /// Returns the first challenge with that army id, or null if none matches.
        /// </summary>
        public PveChallengeInfo GetPveChallengeInfoByArmyId(uint armyId)
        {
            return pveChallenges.FirstOrDefault(x => x.armyId == armyId);
        }

        /// <summary>
        /// Appends challenges only after a successful read; a null path or a failed read returns
        /// false and leaves the list unchanged.
        /// </summary>
        public bool Load(string fileName)
        {
            bool isSuccess = false;
            Storage.CStorageFolder fromLoad = new Storage.CStorageFolder();
            if(null != fileName)
            {
                if(!Storage.CStorageSerializer.loadFromFile(fileName, fromLoad))
                {
                    _log.Fatal("Error loading file - '{0}'", fileName);
                }
                else
                    isSuccess = true;
            }else _log.Warn("Pve challenges Data config path is null.");

            if (!isSuccess) return false;
            Deserialize(fromLoad);
            return true;
        }

        public void Serialize(Storage.CStorageFolder to, params object[] parameters)
        {
        }

        /// <summary>
        /// Each child item is cast to a storage folder and becomes one PveChallengeInfo, appended
        /// in folder order without clearing earlier entries.
        /// </summary>
        public void Deserialize(Storage.CStorageFolder prms, params object[] parameters)
        {
            foreach (Storage.CStorageItem data_count in prms.Items)
            {
                Storage.CStorageFolder pve = (Storage.CStorageFolder) data_count;
                PveChallengeInfo pveChallengeInfo = new PveChallengeInfo();
                pveChallengeInfo.Deserialize(pve);
                pveChallenges.Add(pveChallengeInfo);
            }
        }
    }
}
