/*
 * A hero's equipped items as a list of EquipmentItemDescription, starting empty and serialized as
 * a single list.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroEquipment : IDataStruct
    {
        public List<EquipmentItemDescription> items = new List<EquipmentItemDescription>();

        public HeroEquipment()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
        }
    }
}
