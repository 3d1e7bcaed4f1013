/*
 * Carries a creature id and a signed count as a serializable record, built empty, from raw values,
 * or by copying the same two fields out of a stack or army-store description; serialize writes the
 * id before the count.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ArmyChangeDescription : IDataStruct
    {
        public uint creature_id;
        public long count;

        public ArmyChangeDescription()
        {
        }

        public ArmyChangeDescription(uint creatureId, long count)
        {
            creature_id = creatureId;
            this.count = count;
        }

        public ArmyChangeDescription(StackDescription stack)
        {
            creature_id = stack.creature_id;
            count = stack.count;
        }

        public ArmyChangeDescription(ArmyStoreDescription from)
        {
            creature_id = from.creature_id;
            count = from.count;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref creature_id);
            saver.Add(ref count);
        }
    }
}
