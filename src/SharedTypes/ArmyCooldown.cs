/*
 * Binary-serialized pair of an army id and its cooldown time, written and read as armyId, then
 * cooldownTime.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ArmyCooldown : IDataStruct
    {
        public uint armyId;
        public long cooldownTime;

        public void serialize(ISaver saver)
        {
            saver.Add(ref armyId);
            saver.Add(ref cooldownTime);
        }
    }
}
