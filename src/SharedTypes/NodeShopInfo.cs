/*
 * The stock of one node shop, keyed by a global node id; items starts empty and is written after
 * the id.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class NodeShopInfo : IDataStruct
    {
        public NodeShopInfo()
        {
		}

		public void serialize( ISaver saver )
		{
			saver.Add( ref globalNodeId );
            saver.Add( ref items );
        }
        public UInt32 globalNodeId;
        public List<NodeShopItemDescription> items = new List<NodeShopItemDescription>();
    }
}
