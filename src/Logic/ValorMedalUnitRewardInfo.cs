/*
 * Holds one unit reward: a unit id and an unsigned count, loaded and saved under the "unit" and
 * "count" keys. NodeValorMedalInfo loads a list of these and copies each pair into a SharedTypes
 * reward unit.
 */
using System;

namespace Logic
{
    using Storage;

    public class ValorMedalUnitRewardInfo : IDeserialisable
    {
        private const string VMURI_UNIT = "unit";
        private const string VMURI_COUNT = "count";
        public UInt32 unitId { get; private set; }
        public UInt32 count { get; private set; }
        public ValorMedalUnitRewardInfo() { }
        public ValorMedalUnitRewardInfo(CStorageFolder from)
        {
            Deserialize(from);
        }
        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            unitId = from.GetItemAsUInt(VMURI_UNIT);
            count = from.GetItemAsUInt(VMURI_COUNT);
        }
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageUInt(VMURI_UNIT, unitId));
            to.AddItem(new CStorageUInt(VMURI_COUNT, count));
        }
    }
}
