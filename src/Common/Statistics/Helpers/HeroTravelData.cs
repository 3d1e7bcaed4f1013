/*
 * Immutable record of one hero move: start and destination node ids plus the total move time in
 * seconds, with a millisecond view.
 */
namespace Common.Statistics.Helpers
{
    public class HeroTravelData
    {
        public readonly uint StartNodeUid;
        public readonly uint DestNodeUid;
        public readonly float TotalMoveTime;

        public HeroTravelData(uint startNodeUid, uint destNodeUid, float totalMoveTime)
        {
            StartNodeUid = startNodeUid;
            DestNodeUid = destNodeUid;
            TotalMoveTime = totalMoveTime;
        }

        public int TotalMoveTimeMilliseconds
        {
            // Truncates toward zero, so 1.2345 s becomes 1234 ms.
            get { return (int)(TotalMoveTime * 1000f); }
        }
    }
}
