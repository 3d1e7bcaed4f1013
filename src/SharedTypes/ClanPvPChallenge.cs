/*
 * Describes a clan PvP challenge: a time window and a list of stages. Each stage has conditions,
 * unit limits, bot units and per-tier awards. Members map to MongoDB by their BsonElement names
 * and are written to the binary saver by serialize. Enum values are held in private byte fields
 * behind properties, and serialize passes those bytes. getChallengeByIndex finds a stage by its
 * tier, and checkIntersectionTime tests whether another challenge's window overlaps this one.
 */
namespace SharedTypes
{
    using System.Collections.Generic;
    using MongoDB.Bson.Serialization.Attributes;
    using Network.Core.BinSaver;

    /// <summary>
    /// Extra elements in a stored document are ignored when it is loaded.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ClanPvPChallenge : IDataStruct
    {
        /// <summary>
        /// Window bounds are plain ints compared by checkIntersectionTime, which counts both ends
        /// as inside.
        /// </summary>
        [BsonElement("startTime")] public int startTime;
        [BsonElement("endTime")] public int endTime;

        [BsonElement("subchallenges")] public List<Subchallenge> subchallenges;

        /// <summary>
        /// Defaults to uint.MaxValue until an id is assigned.
        /// </summary>
        [BsonId] public uint _id = uint.MaxValue;

        /// <summary>
        /// The fields pass to the saver in this fixed order, with _id first.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _id);
            saver.Add(ref startTime);
            saver.Add(ref endTime);
            saver.Add(ref subchallenges);
        }

        /// <summary>
        /// One stage of the challenge, identified by currIndex.
        /// </summary>
        public class Subchallenge : IDataStruct
        {
            /// <summary>
            /// Stage tiers; serialize writes these numeric values as bytes.
            /// </summary>
            public enum IndexNumber : byte
            {
                Unknown, // 0
                Bronze,  // 1
                Silver,  // 2
                Gold     // 3
            }

            public enum BattleResult : byte
            {
                Loose, // проигрыш каким-либо образом
                WinFail, // победа, но по-другому  критерии не выполнены
                WinDone  // победа. пре-требования выполнены
            }

            /// <summary>
            /// The setter casts to byte and the getter casts back, with no range check.
            /// </summary>
            [BsonElement("currIndex")]
            public IndexNumber currIndex
            {
                get { return (IndexNumber)_currIndex; }
                set { _currIndex = (byte)value; }
            }

            [BsonElement("descriptions")] public List<Description> descriptions;

            [BsonElement("eloRating")] public short eloRating;
            [BsonElement("maxEloRating")] public short maxEloRating;

            [BsonElement("win")] public ushort win;

            /// <summary>
            /// Held in _canStartAfter the same way currIndex is held in _currIndex.
            /// </summary>
            [BsonElement("canStartAfter")]
            public IndexNumber canStartAfter
            {
                get { return (IndexNumber)_canStartAfter; }
                set { _canStartAfter = (byte)value; }
            }

            [BsonElement("killPercentCondition")] public byte killPercentCondition; // % 0-100

            // требуемый 
            [BsonElement("minClanLevel")] public int minClanLevel;     // 0 - без ограничений
            [BsonElement("maxClanLevel")] public int maxClanLevel;     // 0 - без ограничений
            [BsonElement("minPlayerLevel")] public int minPlayerLevel; // 0 - без ограничений
            [BsonElement("maxPlayerLevel")] public int maxPlayerLevel; // 0 - без ограничений
            [BsonElement("minBotLeadership")] public ulong minBotLeadership;

            [BsonElement("necessaryUnits")] public List<UnitDescription> necessaryUnits; // обязательные юниты
            [BsonElement("availableUnits")] public List<UnitDescription> availableUnits; // доступные юниты

            // то, что имеет бот
            [BsonElement("botUnits")] public List<UnitDescription> botUnits; // юниты бота

            // Наград за прохождение фазы
            [BsonElement("goldAward")] public List<AwardDescription> goldAward;
            [BsonElement("silverAward")] public List<AwardDescription> silverAward;
            [BsonElement("bronzeAward")] public List<AwardDescription> bronzeAward;

            /// <summary>
            /// Writes the private bytes _currIndex and _canStartAfter instead of the enum
            /// properties; the calls run in this fixed order.
            /// </summary>
            public void serialize(ISaver saver)
            {
                saver.Add(ref _currIndex);
                saver.Add(ref descriptions);
                saver.Add(ref eloRating);
                saver.Add(ref maxEloRating);
                saver.Add(ref win);
                saver.Add(ref _canStartAfter);
                saver.Add(ref killPercentCondition);
                saver.Add(ref minClanLevel);
                saver.Add(ref maxClanLevel);
                saver.Add(ref minPlayerLevel);
                saver.Add(ref maxPlayerLevel);
                saver.Add(ref minBotLeadership);
                saver.Add(ref necessaryUnits);
                saver.Add(ref availableUnits);
                saver.Add(ref botUnits);
                saver.Add(ref goldAward);
                saver.Add(ref silverAward);
                saver.Add(ref bronzeAward);
            }

            /// <summary>
            /// Stage text for one language.
            /// </summary>
            public class Description : IDataStruct
            {
                [BsonElement("language")] public string language;
                [BsonElement("description")] public string description;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref language);
                    saver.Add(ref description);
                }
            }

            /// <summary>
            /// Limits for one unit type; unitId defaults to uint.MaxValue.
            /// </summary>
            public class UnitDescription : IDataStruct
            {
                [BsonElement("unitId")] public uint unitId = uint.MaxValue;

                [BsonElement("minUpgradeLevel")] public byte minUpgradeLevel;

                [BsonElement("minStack")] public uint minStack;
                [BsonElement("maxStack")] public uint maxStack;
                [BsonElement("maxStacksInArmy")] public uint maxStacksInArmy;
                [BsonElement("minLeadershipPercent")] public byte minLeadershipPercent;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref unitId);
                    saver.Add(ref minUpgradeLevel);
                    saver.Add(ref minStack);
                    saver.Add(ref maxStack);
                    saver.Add(ref maxStacksInArmy);
                    saver.Add(ref minLeadershipPercent);
                }
            }

            /// <summary>
            /// One awarded item and its count.
            /// </summary>
            public class AwardDescription : IDataStruct
            {
                /// <summary>
                /// The numbering differs from IndexNumber: Bronze is 0 here but 1 there. Casting
                /// one enum to the other therefore shifts the tier by one, so IndexNumber.Silver
                /// (2) would read as Gold.
                /// </summary>
                public enum Type : byte
                {
                    Bronze, // 0
                    Silver, // 1
                    Gold    // 2
                }

                [BsonElement("itemId")] public uint itemId = uint.MaxValue;
                [BsonElement("count")] public uint count;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref itemId);
                    saver.Add(ref count);
                }
            }

            /// <summary>
            /// Backing bytes for currIndex and canStartAfter; both start at 0, which is
            /// IndexNumber.Unknown.
            /// </summary>
            private byte _currIndex;
            private byte _canStartAfter;
        }

        /// <summary>
        /// Returns the first stage whose currIndex equals indexNumber. With a null list or no match
        /// it returns false and subchallenge stays null.
        /// </summary>
        public bool getChallengeByIndex(Subchallenge.IndexNumber indexNumber, out Subchallenge subchallenge)
        {
            var res = false;
            subchallenge = null;
            if (null != subchallenges)
            {
                subchallenge = subchallenges.Find((ch) => { return indexNumber == ch.currIndex; });
                res = null != subchallenge;
            }

            return res;
        }

        /// <summary>
        /// True when data's start or end falls inside this window, bounds included, or when data
        /// starts before it and ends after it. With a window of 10 to 20: 5 to 12 and 20 to 30 both
        /// intersect, 5 to 25 covers it, and 21 to 30 does not.
        /// </summary>
        public bool checkIntersectionTime(ClanPvPChallenge data)
        {
            return !((data.startTime < startTime || data.startTime > endTime)
                     && (data.endTime < startTime || data.endTime > endTime))
                   || (data.startTime < startTime && data.endTime > endTime);
        }
    }
}
