/*
 * Bundles the active and archived quest lists, both starting empty, and serializes the active list
 * before the history.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class QuestsInitData:    IDataStruct
    {
        public List<ActiveQuestDescription> questsActive    = new List<ActiveQuestDescription>();
        public List<ArchiveQuest> questsHistory             = new List<ArchiveQuest>();

        public QuestsInitData(){}

        public void serialize(ISaver saver)
        {
            saver.Add(ref questsActive);
            saver.Add(ref questsHistory);
        }
    }
}
