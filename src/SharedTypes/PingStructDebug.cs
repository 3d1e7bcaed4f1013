using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The payload of the debug ping (__debugPing): the server hands it back, so the sender can
    /// measure the round trip from the time it put in. Field order is the wire format.
    /// </summary>
    public class PingStructDebug : IDataStruct
    {
        public long time;

        public PingStructDebug()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref time);
        }
    }
}
