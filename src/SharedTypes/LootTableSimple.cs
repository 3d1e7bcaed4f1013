/*
 * Binary-serialized loot table made of a money amount, a scale setting, a probability flag and a
 * list of chance groups. Each group holds a chance value and a list of items. The nested lists go
 * through the same saver inside each parent's serialize, so the whole tree is written in one pass.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class LootTableSimple : IDataStruct
    {
        public uint money;
        public int countScaleBy;
        public bool isProbability;
        public List<LootTableItemsSimple> chances = new List<LootTableItemsSimple>();
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref money);
            saver.Add(ref countScaleBy);
            saver.Add(ref isProbability);
            saver.Add(ref chances);
        }
    }

    public class LootTableItemsSimple : IDataStruct
    {
        public int chance;
        public List<LootTableRecSimple> items = new List<LootTableRecSimple>();


        public void serialize(ISaver saver)
        {
            saver.Add(ref chance);
            saver.Add(ref items);
        }
    }


}
