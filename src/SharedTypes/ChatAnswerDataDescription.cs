/*
 * One answer option of a chat, written to the binary saver as chat id, answer id, label and state
 * in that fixed order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ChatAnswerDataDescription : IDataStruct
    {
        public ChatAnswerDataDescription()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref chatId);
            saver.Add(ref answerId);
            saver.Add(ref answerLabel);
            saver.Add(ref answerState);
        }
        
        public uint chatId;
        public uint answerId;
        public string answerLabel;
        public int answerState;
    }
}
