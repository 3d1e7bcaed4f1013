using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using Shared.GlobalImpacts;
using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    /// <summary>
    /// The global impacts (buffs and licences) and achievements a hero holds, as they travel in his
    /// description. The catalogue of impact kinds is Shared.GlobalImpacts.GlobalImpactsCollection.
    /// </summary>
    public static class GlobalImpacts
    {
        /// <summary>
        /// One impact held by a hero. impactId is the impact uid: kind in the high 16 bits, level in
        /// the low 16. Times are unix time; expDateTime is -1 for an impact without a time limit.
        /// </summary>
        public class GlobalImpactDescription : IDataStruct
        {
            public uint impactId;
            public int startTime;
            public int expDateTime = -1;

            public GlobalImpactDescription()
            {
            }

            public static GlobalImpactsIds getImpactType(uint impactId)
            {
                return (GlobalImpactsIds)(short)(impactId >> 16);
            }

            public GlobalImpactsIds impactType
            {
                get { return getImpactType(impactId); }
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref impactId);
                saver.Add(ref startTime);
                saver.Add(ref expDateTime);
            }
        }

        /// <summary>
        /// An achievement type is its id rounded down to hundreds (see AchievementId); the order
        /// follows the sections of achievements.xml, and id 1001 is the apvp entry of ACHIEVEMENT_PVP.
        /// </summary>
        public enum AchievementIds
        {
            Unknown = 0,
            ACHIEVEMENT_ON_WALL = 100,
            ACHIEVEMENT_NEW_CREATURE_DECK_ADDED = 200,
            ACHIEVEMENT_QUEST_END = 300,
            ACHIEVEMENT_LEVELUP = 400,
            ACHIEVEMENT_NODE = 500,
            ACHIEVEMENT_PVP_TITLE = 600,
            ACHIEVEMENT_STARTED_GAME = 700,
            ACHIEVEMENT_TUTORIAL_END = 800,
            ACHIEVEMENT_TEXT_EVENTS = 900,
            ACHIEVEMENT_PVP = 1000,
        }

        public class Achievement : IDataStruct
        {
            public short achievementId;

            public Achievement()
            {
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref achievementId);
            }
        }

        public class AchievementList : IDataStruct
        {
            public List<Achievement> achievements = new List<Achievement>();

            public AchievementList()
            {
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref achievements);
            }
        }

        /// <summary>
        /// True when the list holds an impact of this kind that has not expired; impact is the first
        /// such one, or null.
        /// </summary>
        public static bool licenseIsPresent(List<GlobalImpactDescription> licenses, GlobalImpactsIds licenseType, out GlobalImpactDescription impact)
        {
            impact = null;
            if (licenses == null)
                return false;

            int now = TimeManager.getUnixTime();
            foreach (GlobalImpactDescription license in licenses)
            {
                if (license != null && license.impactType == licenseType &&
                    (license.expDateTime < 0 || license.expDateTime > now))
                {
                    impact = license;
                    return true;
                }
            }
            return false;
        }
    }
}
