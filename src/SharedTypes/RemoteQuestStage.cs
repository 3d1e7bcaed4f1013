/*
 * Pairs a stage uid with its state number; it is copied by value and serialized uid first.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class RemoteQuestStage : IDataStruct
    {
        public uint uid;
        public uint state;

        public RemoteQuestStage()
        {

        }

        public RemoteQuestStage(RemoteQuestStage from)
        {
            from.copyTo(this);
        }

        /// <summary>
        /// Both fields are plain values, so this copy is complete.
        /// </summary>
        public void copyTo(RemoteQuestStage to)
        {
            to.uid = uid;
            to.state = state;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref uid);
            saver.Add(ref state);
        }
    }
}
