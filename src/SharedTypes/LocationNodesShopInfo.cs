/*
 * Groups the node shops of one location; nodesShop starts empty and is written after locationId.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class LocationNodesShopInfo : IDataStruct
    {
        public LocationNodesShopInfo()
        {
		}

		public void serialize( ISaver saver )
		{
			saver.Add( ref locationId );
			saver.Add( ref nodesShop );
		}
        public int locationId;
        public List<NodeShopInfo> nodesShop = new List<NodeShopInfo>();
    }
}
