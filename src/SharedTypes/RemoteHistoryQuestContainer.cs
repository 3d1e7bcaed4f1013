/*
 * Wraps a list of archived quests, starting empty, for binary transfer as a single value.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class RemoteHistoryQuestContainer:    IDataStruct
    {
        public List<ArchiveQuest> quests    = new List<ArchiveQuest>();

        public RemoteHistoryQuestContainer(){}

        public void serialize(ISaver saver)
        {
            saver.Add(ref quests);
        }
    }
}
