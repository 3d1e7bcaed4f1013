/*
 * Provides plain creature/count records and two list holders built from them, all serialized
 * through ISaver. ArmyStoreDescription can copy creature_id and count from a StackDescription or
 * from another record. ArmyStoreDescriptionList wraps a list of these records, and
 * ArmySetDescription looks up a creature's count in its reserve by a linear scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logger;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ArmyStoreDescriptionList : IDataStruct
    {
        public List<ArmyStoreDescription> armyStore = new List<ArmyStoreDescription>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref armyStore);
        }
    }


    public class ArmyStoreDescription : IDataStruct
    {
        public uint creature_id;
        public uint count;
        
        /// <summary>
        /// The wire order is creature_id, then count.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref creature_id);
            saver.Add(ref count);
        }
        
        public ArmyStoreDescription() { }
        
        public ArmyStoreDescription(uint creatureId, uint count)
        {
            creature_id = creatureId;
            this.count = count;
        }

        public ArmyStoreDescription(StackDescription stack)
        {
            creature_id = stack.creature_id;
            count = stack.count;
        }

        public ArmyStoreDescription(ArmyStoreDescription from)
        {
            creature_id = from.creature_id;
            count = from.count;
        }

    
    }

    public class ArmySetDescription : IDataStruct
    {
        public List<ArmyStoreDescription> reserve = new List<ArmyStoreDescription>();

        /// <summary>
        /// Returns the count of the first reserve entry with this creature, or 0 when none matches
        /// or the list is null or empty. A stored count of 0 therefore looks the same as a missing
        /// creature.
        /// </summary>
        public uint getCreatureCountByCreatureId(uint creatureId)
        {
            if (reserve == null || 0 == reserve.Count)
                return 0;

            foreach (var i in reserve)
                if (i.creature_id == creatureId)
                    return i.count;

            return 0;
        }

        /// <summary>
        /// Uses the same scan, but the bool separates a missing creature (false) from an entry
        /// whose count is 0 (true with creatureCount 0).
        /// </summary>
        public bool getCreatureCountWithCheck(uint creatureId, out uint creatureCount)
        {
            creatureCount = 0;
            if (reserve == null || 0 == reserve.Count)
                return false;

            foreach (var i in reserve)
                if (i.creature_id == creatureId)
                {
                    creatureCount = i.count;
                    return true;
                }

            return false;
        }
        

        public void serialize(ISaver saver)
        {
            saver.Add(ref reserve);
        }
    }
}
