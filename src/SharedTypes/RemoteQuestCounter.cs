using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// A named quest counter, tied to a stage unless it is global.
    /// </summary>
    public class RemoteQuestCounter : IDataStruct
    {
        public string name; // name of the counter
        public int stageUID; // stage UID for checking that counter locked on the right stages 
        
        public long value;
        public long checkValue;

        public bool isGlobal; // isGlobal variable means one or stage counter. True - one for all stages in quest

        public RemoteQuestCounter()
        {
            
        }

        public RemoteQuestCounter(RemoteQuestCounter from)
        {
            from.copyTo(this);
        }

        /// <summary>
        /// A shallow copy. The name string reference is shared, which is harmless because strings
        /// are immutable.
        /// </summary>
        public void copyTo(RemoteQuestCounter to)
        {
            to.name         = this.name;
            to.stageUID     = this.stageUID;
            to.value        = this.value;
            to.checkValue   = this.checkValue;
            to.isGlobal     = this.isGlobal;
        }

        /// <summary>
        /// The field order is the binary format and must match the reader.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref name);
            saver.Add(ref stageUID);
            saver.Add(ref value);
            saver.Add(ref checkValue); // Important! global type counter's to-send-check value
            saver.Add(ref isGlobal);
        }
    }
}
