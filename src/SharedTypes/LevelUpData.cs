/*
 * The outcome of a level-up: the new level and the changes in level, leadership and stamina, plus
 * a reward uid and count. It is written to the binary saver in that order.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class LevelUpData : IDataStruct
    {
        public LevelUpData()
        {
            leadershipDiff = 0;
            // The chained assignment sets both levelDiff and level to zero.
            levelDiff = level = 0;
            staminaDiff = 0;
            rewardUid = 0;
            rewardCount = 0;
        }

        /// <summary>
        /// Parameters are assigned by name to the matching fields, so their order matters only to
        /// callers.
        /// </summary>
        public LevelUpData(Int32 level, Int32 levelDiff, Int32 leadershipDiff, Int32 staminaDiff, UInt32 rewardUid, UInt32 rewardCount)
        {
            this.level = level;
            this.levelDiff = levelDiff;
            this.leadershipDiff = leadershipDiff;
            this.staminaDiff = staminaDiff;
            this.rewardUid = rewardUid;
            this.rewardCount = rewardCount;
        }

        public Int32 level;
        public Int32 levelDiff;
        public Int32 leadershipDiff;
        public Int32 staminaDiff;
        public UInt32 rewardUid;
        public UInt32 rewardCount;


        public void serialize(ISaver saver)
        {
            saver.Add(ref level);
            saver.Add(ref levelDiff);
            saver.Add(ref leadershipDiff);
            saver.Add(ref staminaDiff);
            saver.Add(ref rewardUid);
            saver.Add(ref rewardCount);
        }
    }
}
