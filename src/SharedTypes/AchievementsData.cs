/*
 * Holds achievement descriptions read from a storage-folder config and answers lookups by
 * achievement id. Load reads the file into a CStorageFolder and hands it to Deserialize.
 * Deserialize fills one list per section (creature types, decks, quests, levels, nodes, ratings,
 * events) and four single entries (start game, tutorial, pvp, apvp). GetAchievementInfoByID picks
 * a collection by achievement type and, for most types, indexes it by idByType. The lists are
 * public and shared by all callers of an instance, so lookups only see what Deserialize has
 * already added.
 */
using static SharedTypes.GlobalImpacts;
using Storage;
using System.Collections.Generic;
using Common.Logger;

/// <summary>
/// this class contains data loaded from "achievements.xml" cfg
/// </summary>
namespace SharedTypes
{
    public class AchievementsData : IDeserialisable
    {
        /// <summary>
        /// Shared by all instances and used for the load and config-structure messages below.
        /// </summary>
        private static readonly Common.Logger.Logger _log = Logger.get(typeof(AchievementsData));

        /// <summary>
        /// this method loads setting from 'fileName'-file
        /// </summary>
        public bool Load(string fileName)
        {
            // Returns true only when a non-null path was read and passed to Deserialize. A failed
            // read is logged as fatal and a null path as a warning; both return false with nothing
            // loaded. A true result does not mean every section was present, because Deserialize
            // reports missing sections only through the log.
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

            _log.Warn("Achievements Data config path is null.");

            return false;
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            // Writing back is not supported: the type is only filled from storage, so any call
            // throws NotSupportedException.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Picks the collection from achievementType and returns the entry at idByType. It returns
        /// null when the type is not handled or the index is at or past the end of its list. For
        /// example, with three levels loaded, idByType 2 returns levels[2] and 3 falls through to
        /// return null.
        /// </summary>
        public AchievementInfo GetAchievementInfoByID(AchievementId id)
        {
            switch (id.achievementType)
            {
                case AchievementIds.ACHIEVEMENT_ON_WALL:
                    int wall_id = id.idByType;
                    if (wall_id < creaturesTypes.Count)
                    {
                        return creaturesTypes[wall_id];
                    }
                    break;
                // Deck entries are AchievementDeckInfo objects returned through the
                // AchievementInfo result type.
                case AchievementIds.ACHIEVEMENT_NEW_CREATURE_DECK_ADDED:
                    int deck_id = id.idByType;
                    if (deck_id < creaturesDecks.Count)
                    {
                        return creaturesDecks[deck_id];
                    }
                    break;
                case AchievementIds.ACHIEVEMENT_LEVELUP:
                    int level_id = id.idByType;
                    if (level_id < levels.Count)
                    {
                        return levels[level_id];
                    }
                    break;
                case AchievementIds.ACHIEVEMENT_PVP_TITLE:
                    int rating_id = id.idByType;
                    if (rating_id < ratings.Count)
                    {
                        return ratings[rating_id];
                    }
                    break;
                case AchievementIds.ACHIEVEMENT_QUEST_END:
                    int quest_id = id.idByType;
                    if (quest_id < quests.Count)
                    {
                        return quests[quest_id];
                    }
                    break;
                // Tutorial, start-game and pvp entries ignore idByType and return the single
                // instance. That is the default-constructed one if its section was missing.
                case AchievementIds.ACHIEVEMENT_TUTORIAL_END:
                    return tutorial;
                case AchievementIds.ACHIEVEMENT_NODE:
                    int node_index = id.idByType;
                    if (node_index < nodes.Count)
                    {
                        return nodes[node_index];
                    }
                    break;
                case AchievementIds.ACHIEVEMENT_STARTED_GAME:
                    return startGame;
                case AchievementIds.ACHIEVEMENT_PVP:
                    // Chooses between the two pvp entries by the id field, not idByType: 1001
                    // gives apvp, any other value gives pvp.
                    if (id.id == 1001)
                    {
                        return apvp;
                    }
                    return pvp;
                case AchievementIds.ACHIEVEMENT_TEXT_EVENTS:
                    // Events are matched by each entry's own id rather than by position, so gaps
                    // or reordering in the config don't affect the lookup. Find yields null when
                    // no entry matches.
                    int achievementIndex = id.idByType;
                    return events.Find(achievement => achievement.id == achievementIndex);
            }

            return null;
        }

        /// <summary>
        /// Reads sections in a fixed order: creature types, decks, quests, levels, nodes, ratings,
        /// optional start and tutorial, events, then optional pvp and apvp. A missing required
        /// section logs an error and returns at once, so every section after it stays unloaded
        /// while those before it are kept. Entries are appended to the existing lists, so a second
        /// call adds the same entries again.
        /// </summary>
        public void Deserialize(CStorageFolder prms, params object[] parameters)
        {
            CStorageFolder creaturesTypesFolder = prms.GetFolder(AD_CREATURES_TYPES);
            if (creaturesTypesFolder == null)
            {
                _log.Error("Invalid description in achievements.xml");
                return;
            }

            // Each child folder of the section becomes one entry, and its position in the list is
            // the idByType that GetAchievementInfoByID uses for it.
            foreach (CStorageFolder wallNode in creaturesTypesFolder.Items)
            {
                AchievementInfo aInfo = new AchievementInfo();
                aInfo.Deserialize(wallNode);

                // add to list
                creaturesTypes.Add(aInfo);
            }

            CStorageFolder creaturesDecksFolder = prms.GetFolder(AD_DECKS);
            if (creaturesDecksFolder == null)
            {
				_log.Error("Invalid description in achievements.xml");
                return;
            }

            foreach (CStorageFolder deckNode in creaturesDecksFolder.Items)
            {
                AchievementDeckInfo aInfo = new AchievementDeckInfo();
                aInfo.Deserialize(deckNode);

                // add to list
                creaturesDecks.Add(aInfo);
            }

            CStorageFolder questsFolder = prms.GetFolder(AD_QUESTS);
            if (questsFolder == null)
            {
				_log.Error("Invalid description in achievements.xml");
                return;
            }

            foreach (CStorageFolder qNode in questsFolder.Items)
            {
                AchievementInfo aInfo = new AchievementInfo();
                aInfo.Deserialize(qNode);

                // add to list
                quests.Add(aInfo);
            }

            CStorageFolder levelsFolder = prms.GetFolder(AD_LEVELS);
            if (levelsFolder == null)
            {
				_log.Error("Invalid description in achievements.xml");
                return;
            }
            foreach (CStorageFolder qNode in levelsFolder.Items)
            {
                AchievementInfo aInfo = new AchievementInfo();
                aInfo.Deserialize(qNode);

                // add to list
                levels.Add(aInfo);
            }

            CStorageFolder nodesFolder = prms.GetFolder(AD_NODES);
            if (nodesFolder == null)
            {
				_log.Error("Invalid description in achievements.xml");
                return;
            }
            foreach (CStorageFolder qNode in nodesFolder.Items)
            {
                AchievementInfo aInfo = new AchievementInfo();
                aInfo.Deserialize(qNode);

                // add to list
                nodes.Add(aInfo);
            }

            CStorageFolder ratingsFolder = prms.GetFolder(AD_RATINGS);
            if (ratingsFolder == null)
            {
				_log.Error("Invalid description in achievements.xml");
                return;
            }
            foreach (CStorageFolder qNode in ratingsFolder.Items)
            {
                AchievementInfo aInfo = new AchievementInfo();
                aInfo.Deserialize(qNode);

                // add to list
                ratings.Add(aInfo);
            }

            // Start and tutorial are optional: when absent, the field keeps its
            // default-constructed AchievementInfo and no error is logged.
            CStorageFolder sgFolder = prms.GetFolder(AD_START_GAME);
            if(sgFolder != null)
                startGame.Deserialize(sgFolder);

            CStorageFolder tFolder = prms.GetFolder(AD_TUTORIAL);
            if(tFolder != null)
                tutorial.Deserialize(tFolder);

            // Events are required even though the start and tutorial sections before them are not.
            // A missing events folder also leaves pvp and apvp unread.
            CStorageFolder eventFolder = prms.GetFolder(AD_EVENTS);
            if (eventFolder == null)
            {
				_log.Error("Invalid description in achievements.xml");
                return;
            }

            // Event order does not matter for lookup, because GetAchievementInfoByID matches
            // events by id.
            foreach (CStorageFolder evNode in eventFolder.Items)
            {
                AchievementInfo aInfo = new AchievementInfo();
                aInfo.Deserialize(evNode);
                events.Add(aInfo);
            }

            // Like start and tutorial, pvp and apvp keep their default instances when their
            // folders are absent.
            CStorageFolder pvpFolder = prms.GetFolder(AD_PVP);
            if (pvpFolder != null)
                pvp.Deserialize(pvpFolder);

            CStorageFolder apvpFolder = prms.GetFolder(AD_APVP);
            if (apvpFolder != null)
                apvp.Deserialize(apvpFolder);
        }

        #region Fields
        /// <summary>
        /// Filled by Deserialize. List indices are the idByType values used by
        /// GetAchievementInfoByID, so reordering the config changes which entry an id maps to.
        /// </summary>
        public List<AchievementInfo> creaturesTypes = new List<AchievementInfo>();
        public List<AchievementDeckInfo> creaturesDecks = new List<AchievementDeckInfo>();
        public List<AchievementInfo> quests = new List<AchievementInfo>();
        public List<AchievementInfo> levels = new List<AchievementInfo>();
        public List<AchievementInfo> nodes = new List<AchievementInfo>();
        public List<AchievementInfo> ratings = new List<AchievementInfo>();
        /// <summary>
        /// Created at construction, so while they are not reassigned, a lookup returns a
        /// default-constructed object rather than null when the section was missing.
        /// </summary>
        public AchievementInfo startGame = new AchievementInfo();
        public AchievementInfo tutorial = new AchievementInfo();
        public AchievementInfo pvp = new AchievementInfo();
        public AchievementInfo apvp = new AchievementInfo();
        public List<AchievementInfo> events = new List<AchievementInfo>();
        #endregion


        #region Static fields

        /// <summary>
        /// Folder names looked up in the root of the config; each must match the name used in the
        /// file.
        /// </summary>
        private static string AD_CREATURES_TYPES = "creaturesTypes";
        private static string AD_DECKS = "creaturesDecks";
        private static string AD_QUESTS = "quests";
        private static string AD_LEVELS = "levels";
        private static string AD_NODES = "nodes";
        private static string AD_RATINGS = "ratings";
        private static string AD_START_GAME = "start";
        private static string AD_TUTORIAL = "tutorial";
        private static string AD_EVENTS = "events";
        private static string AD_PVP = "pvp";
        private static string AD_APVP = "apvp";

        #endregion
    }
}
