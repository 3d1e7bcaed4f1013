/*
 * Records that a count of an equipment item was sold; both values are written to the binary saver.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Данные о продаже экипировки
    /// </summary>
    public class EquipmentItemSoldData : IDataStruct
    {
        /// <summary>
        /// UInt32.MaxValue is the default id when none is given; the parameterless constructor sets
        /// it again along with a zero count.
        /// </summary>
        public UInt32 itemId = UInt32.MaxValue;

        public UInt32 count;

        public EquipmentItemSoldData()
        {
            itemId = UInt32.MaxValue;
            count = 0;
        }
        public EquipmentItemSoldData(UInt32 _id, UInt32 _count)
        {
            itemId = _id;
            count = _count;
        }
        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
        }
    }
}
