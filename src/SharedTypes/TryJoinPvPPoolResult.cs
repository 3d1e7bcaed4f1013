/*
 * Binary-serialized answer to a request to join the PvP pool: a result code, plus the average seek
 * time and the number of players on the server.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class TryJoinPvPPoolResult : IDataStruct
    {
        /// <summary>
        /// Sent as its int position, so reordering or inserting members changes what the received
        /// numbers mean.
        /// </summary>
        public enum JoinPoolResult 
        {
            Ok,
            Error_Unknown,
            Error_TutorialActive,
            Error_NotEnoughStamina,
            Error_Cooldown,
            Error_ArmyTooSmall,
            PlayerLevelTooSmallForBattle,
            // Clan challenge and PvP competition conditions (ClanChallengeHelper, PvpCompetition).
            RatingLessAllowable,
            RatingAboveAllowable,
            PlayerLevelLessAllowable,
            PlayerLevelAboveAllowable,
            ClanLevelLessAllowable,
            ClanLevelAboveAllowable,
            NotFoundNecessaryUnits,
            FoundNotAvailableUnits,
            InsufficientLeadershipPercent,
            InsufficientStack,
            InsufficientUnitLevel
        }

        public TryJoinPvPPoolResult() { }
        public TryJoinPvPPoolResult(JoinPoolResult result)
        {
            this.result = result;
        }

        /// <summary>
        /// Starts as Error_Unknown, so a reply built with the parameterless constructor reports an
        /// error unless result is set.
        /// </summary>
        int _result = (int)JoinPoolResult.Error_Unknown;

        public JoinPoolResult result
        {
            get
            {
                return (JoinPoolResult)_result;
            }

            set
            {
                _result = (int)value;
            }
        }

        public float avrSeekTime; // в милисекундах
        public int playersOnServer;

        public void serialize(ISaver saver)
        {
            // The wire order is result, seek time, then player count; the reading side must use
            // the same order.
            saver.Add(ref _result);

            saver.Add(ref avrSeekTime);

            saver.Add(ref playersOnServer);
        }
    }
}
