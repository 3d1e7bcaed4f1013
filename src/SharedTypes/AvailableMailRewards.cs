using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Остатки средств которые можно запросить на текущий момент
    /// </summary>
    public class AvailableMailRewards : IDataStruct
    {
        public int updateTime;

        public List<uint> rewardIds = new List<uint>(); // содержит uid

        /// <summary>
        /// The list is written before the time; reading must follow the same order.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref rewardIds);
            saver.Add(ref updateTime);
        }
    }
}
