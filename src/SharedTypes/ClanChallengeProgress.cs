using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public partial class ClanDescription
    {
        /// <summary>
        /// The clan's points (from donations); the clan level follows from them
        /// (ClanLevelTable.getLevelByPoints).
        /// </summary>
        [BsonElement(Order = 12, ElementName = "points")]
        public long points;

        /// <summary>
        /// The clan's progress in the current clan PvP challenge; null until a challenge starts.
        /// The server sends it with the clan, and the client builds a fresh one for a challenge it
        /// has no progress for yet (ChallengeProgress.create).
        /// </summary>
        [BsonIgnore]
        public ChallengeProgress challengeProgress;

        /// <summary>
        /// The wins of all members in that subchallenge; 0 without progress.
        /// </summary>
        public int getWinsCountForSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
        {
            if (challengeProgress == null)
                return 0;

            ChallengeProgress.Subchallenge subchallenge = challengeProgress.getSubchallenge(indexNumber);
            return subchallenge != null ? subchallenge.countAllWins() : 0;
        }

        /// <summary>
        /// One entry a subchallenge of the challenge id. Field order is the wire format.
        /// </summary>
        public class ChallengeProgress : IDataStruct
        {
            public class Subchallenge : IDataStruct
            {
                /// <summary>
                /// Locked until the subchallenge it starts after is finished; finished once the
                /// clan has the wins it asks for. Stored as a byte.
                /// </summary>
                public enum State : byte
                {
                    Locked,
                    Available,
                    Finished
                }

                /// <summary>
                /// One member's wins in the subchallenge.
                /// </summary>
                public class Wins : IDataStruct
                {
                    public ulong heroId;
                    public ushort count;

                    public Wins()
                    {
                    }

                    public void serialize(ISaver saver)
                    {
                        saver.Add(ref heroId);
                        saver.Add(ref count);
                    }
                }

                private byte _index;
                private byte _state;
                public List<Wins> playerWins = new List<Wins>();

                public Subchallenge()
                {
                }

                public ClanPvPChallenge.Subchallenge.IndexNumber index
                {
                    get { return (ClanPvPChallenge.Subchallenge.IndexNumber)_index; }
                    set { _index = (byte)value; }
                }

                public State state
                {
                    get { return (State)_state; }
                    set { _state = (byte)value; }
                }

                public int countAllWins()
                {
                    int count = 0;
                    if (playerWins != null)
                    {
                        foreach (Wins wins in playerWins)
                            count += wins.count;
                    }
                    return count;
                }

                public void serialize(ISaver saver)
                {
                    saver.Add(ref _index);
                    saver.Add(ref _state);
                    saver.Add(ref playerWins);
                }
            }

            public uint id = uint.MaxValue;
            public List<Subchallenge> subchallenges = new List<Subchallenge>();

            public ChallengeProgress()
            {
            }

            /// <summary>
            /// Progress without wins: a subchallenge that starts after no other is available, the
            /// others are locked.
            /// </summary>
            public static ChallengeProgress create(ClanPvPChallenge challenge)
            {
                ChallengeProgress progress = new ChallengeProgress();
                if (challenge == null)
                    return progress;

                progress.id = challenge._id;
                if (challenge.subchallenges != null)
                {
                    foreach (ClanPvPChallenge.Subchallenge desc in challenge.subchallenges)
                    {
                        Subchallenge subchallenge = new Subchallenge();
                        subchallenge.index = desc.currIndex;
                        subchallenge.state = desc.canStartAfter == ClanPvPChallenge.Subchallenge.IndexNumber.Unknown
                            ? Subchallenge.State.Available
                            : Subchallenge.State.Locked;
                        progress.subchallenges.Add(subchallenge);
                    }
                }
                return progress;
            }

            /// <summary>
            /// Null when the challenge has no such subchallenge.
            /// </summary>
            public Subchallenge getSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
            {
                if (subchallenges == null)
                    return null;
                return subchallenges.Find(s => s.index == indexNumber);
            }

            public bool isAvailableSubchallenge(ClanPvPChallenge.Subchallenge.IndexNumber indexNumber, out Subchallenge subchallenge)
            {
                subchallenge = getSubchallenge(indexNumber);
                return subchallenge != null && subchallenge.state == Subchallenge.State.Available;
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref id);
                saver.Add(ref subchallenges);
            }
        }
    }
}
