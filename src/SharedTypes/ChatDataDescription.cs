/*
 * A chat screen for an actor and quest, with header, voice and close strings. The answers list is
 * written as nested ChatAnswerDataDescription records in the middle of the stream. The order of
 * the Add calls fixes the binary layout.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ChatDataDescription : IDataStruct
    {
        public ChatDataDescription()
        { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref actorUid);
            saver.Add(ref questUid);
            saver.Add(ref questState);
            saver.Add(ref header);
            saver.Add(ref voice);
            saver.Add(ref answers);
            saver.Add(ref close);
            saver.Add(ref showDailyQuestsRestartInfo);
            saver.Add(ref seconsToEndDay);
        }

        public uint actorUid;
        public uint questUid;
        public int questState;
        public string header;
        public string voice;
        /// <summary>
        /// Starts empty, so a fresh instance serializes a zero-length list.
        /// </summary>
        public List<ChatAnswerDataDescription> answers = new List<ChatAnswerDataDescription>();
        public string close;
        public bool showDailyQuestsRestartInfo;
        public uint seconsToEndDay;
    }
}
