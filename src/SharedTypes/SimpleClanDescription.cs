using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// A clan's name and chevron, as a new clan is described before it gets an id. Field order is
    /// the wire format.
    /// </summary>
    public class SimpleClanDescription : IDataStruct
    {
        public string name;
        public string chevron;

        public SimpleClanDescription()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref name);
            saver.Add(ref chevron);
        }
    }
}
