/*
 * Holds a license id with start and finish times for serialization; the parameterless constructor
 * zeroes all three, and the other stores the given values unchanged.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ClanAuraActivateDataStruct : IDataStruct
    {
        public uint licenseId;
        public int startTime;
        public int finishTime;

        public ClanAuraActivateDataStruct()
        {
            licenseId = 0;
            startTime = 0;
            finishTime = 0;
        }

        public ClanAuraActivateDataStruct(uint licenseId, int startTime, int finishTime)
        {
            this.licenseId = licenseId;
            this.startTime = startTime;
            this.finishTime = finishTime;
        }

        /// <summary>
        /// Field order here fixes the binary layout, so a reader must take the same three values in
        /// the same order.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref licenseId);
            saver.Add(ref startTime);
            saver.Add(ref finishTime);
        }
    }
}
