/*
 * Ties one quest counter to its quest uid; the counter starts as a new, empty object rather than
 * null and is serialized after the uid.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class RemoteQuestsCounterDesc : IDataStruct
    {
        public uint questUID;
        public RemoteQuestCounter counter = new RemoteQuestCounter();

        public RemoteQuestsCounterDesc() {}

        public void serialize (ISaver saver)
        {
            saver.Add(ref questUID);
            saver.Add(ref counter);
        }
    }
}
