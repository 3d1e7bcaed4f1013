/*
 * Binary-serialized valor medal reward: a node id, a count, money and a list of rewarded units,
 * each with a unit id and a count.
 */
using System.Collections.Generic;
using Common.Logger;
using Network.Core.BinSaver;
using RPG;

namespace SharedTypes
{
    public class ValorMedalReward : IDataStruct
    {
        /// <summary>
        /// Starts at uint.MaxValue rather than 0 until it is assigned or read.
        /// </summary>
        public uint nodId = uint.MaxValue;
        public uint count;
        public uint money;
        public List<RewardUnit> units;
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref nodId);
            saver.Add(ref count);
            saver.Add(ref money);
            saver.Add(ref units);
        }
        
        public class RewardUnit : IDataStruct 
        {
            public uint uid;
            public uint count;

            public void serialize(ISaver saver)
            {
                saver.Add(ref uid);
                saver.Add(ref count);
            }
        }
    }
}
