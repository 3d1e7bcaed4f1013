using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// A megaphone message ("/mphone ") that the chat server spreads to every player: who said it
    /// and what. Field order is the wire format.
    /// </summary>
    public class MegaphoneEvent : IDataStruct
    {
        public ulong heroId;
        public string heroName;
        public string message;

        public MegaphoneEvent()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId);
            saver.Add(ref heroName);
            saver.Add(ref message);
        }
    }
}
