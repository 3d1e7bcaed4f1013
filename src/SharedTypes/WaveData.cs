/*
 * Describes one wave by its round and wave numbers and a list of stacks. Each stack has a creature
 * id, a count, a stack id and optional loot. The stack list and the loot lists start as null and
 * are serialized as they are.
 */
using System;
using System.Collections.Generic;
using BattleClientProtocol;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class WaveData : IDataStruct
    {
        public class WaveStackDescription: IDataStruct
        {
            public uint creatureId = UInt32.MaxValue;
            public uint count = 0;
            public uint stackId = 0;
            public List<BattleLootInfo.Item> lootItems = null;

            /// <summary>
            /// count is written before creatureId, which differs from the field order, and the
            /// reading side has to use this same order.
            /// </summary>
            public void serialize(ISaver saver)
            {
                saver.Add(ref count);
                saver.Add(ref creatureId);
                saver.Add(ref stackId);
                saver.Add(ref lootItems);
            }

            public WaveStackDescription()
            {
                lootItems = null;
            }

            /// <summary>
            /// stackId starts at 0 and lootItems stays null until the caller sets them.
            /// </summary>
            public WaveStackDescription(uint creatureId, uint count)
            {
                this.count = count;
                this.creatureId = creatureId;
                this.stackId = 0;
                this.lootItems = null;
            }
        }
        public List<WaveStackDescription> army = null;
        public int roundNum = 0;
        public int waveNum = 0;
       
        /// <summary>
        /// The wire order is army, roundNum, waveNum.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref army);
            saver.Add(ref roundNum);
            saver.Add(ref waveNum);
        }
    }
}
