/*
 * Binary-serialized broadcast message with its duration, period, start time and task id, sent in
 * that field order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class MegaphoneMessageData : IDataStruct
    {
        public string message;
        public int duration;
        public int period;
        public int start_time;
        public string task_id;

        public void serialize(ISaver saver)
        {
            saver.Add(ref message);
            saver.Add(ref duration);
            saver.Add(ref period);
            saver.Add(ref start_time);
            saver.Add(ref task_id);
        }
    }
}
