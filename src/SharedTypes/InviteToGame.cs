/*
 * Binary-serialized list of social network id strings, which starts empty rather than null.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class InviteToGame : IDataStruct
    {
        public List<string> socNetworkIds = new List< string>();


        public void serialize(ISaver saver)
        {
            saver.Add(ref socNetworkIds);
        }
    }
}
