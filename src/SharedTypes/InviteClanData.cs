using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// An invitation into a clan, sent by the hero heroId. Field order is the wire format.
    /// </summary>
    public class InviteClanData : IDataStruct
    {
        public ulong clanId;
        public string shortClanName;
        public string fullClanName;
        public ulong heroId;
        public string heroName;

        public InviteClanData()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref clanId);
            saver.Add(ref shortClanName);
            saver.Add(ref fullClanName);
            saver.Add(ref heroId);
            saver.Add(ref heroName);
        }
    }
}
