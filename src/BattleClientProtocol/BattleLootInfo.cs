/*
 * Describes battle loot as a list of item id and count pairs plus an amount of money. Item and the
 * loot itself implement ICopy, and getCopy builds the new list through Copy.getListCopy.
 */
using System.Collections.Generic;
using UnityEngine;
using Copy;
using Network.Core.BinSaver;
using Protocol;

namespace BattleClientProtocol
{
    public class BattleLootInfo : ICopy, IDataStruct
    {
        public class Item : ICopy, IDataStruct
        {
            public uint id;
            public uint count;

            public Item()
            {
                // The default id is uint.MaxValue, not 0.
                this.id = uint.MaxValue;
                this.count = 0;
            }

            public Item(uint id, uint count)
            {
                this.id = id;
                this.count = count;
            }
            public void serialize(ISaver saver)
            {
                saver.Add(ref id);
                saver.Add(ref count);
            }
            public ICopy getCopy()
            {
                Item out_ = new Item(this.id, this.count);
                return out_;
            }
        }
        
        public List<Item> loot;
        public uint money;

        public BattleLootInfo()
        {
            this.loot = new List<Item>();
            this.money = 0;
        }

        /// <summary>
        /// Capacity 1 fits the single item added next.
        /// </summary>
        public BattleLootInfo(Item item)
        {   
            this.loot = new List<Item>(1);
            this.loot.Add(item);
            this.money = 0;
        }
		
        /// <summary>
        /// Leaves loot null; getCopy uses this constructor and then sets loot itself.
        /// </summary>
        public BattleLootInfo(uint money)
        {   
            this.loot = null;
            this.money = money;
        }
        
        public void serialize(ISaver saver)
        {
            // Wire order is loot then money.
            saver.Add(ref loot);
            saver.Add(ref money);
        }
        public ICopy getCopy()
        {
            BattleLootInfo out_ = new BattleLootInfo(this.money);
            out_.loot = Copy.Copy.getListCopy(this.loot);
            return out_;
        }
    }
}
