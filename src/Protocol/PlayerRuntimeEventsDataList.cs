/*
 * Bundles a client id with a list of events and serializes the id, then the whole list; the list
 * starts empty rather than null.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace Protocol
{
	public class PlayerRuntimeEventsDataList: IDataStruct
	{
		public int client_id;
		public List<PlayerRuntimeEventsData> events = new List<PlayerRuntimeEventsData>();

		public PlayerRuntimeEventsDataList() 
		{
			
		}

		public void serialize (ISaver saver) 
		{
			saver.Add (ref client_id);
			saver.Add (ref events);
		}
	}
}
