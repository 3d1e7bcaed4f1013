/*
 * Pair of chat participants, each with a client id, nick and chevron, serialized through ISaver.
 */
namespace ZalsaRio.UnityClient
{
    using Network.Core.BinSaver;

    public struct PrivateChatParams : IDataStruct
    {
        public long id;
        public int firstClientId;
        public string firstNick;
        public string firstChevron;
        public int secondClientId;
        public string secondNick;
        public string secondChevron;

        public void serialize(ISaver saver)
        {
            // The write order is id, then the first participant, then the second, and a reader
            // must use the same order.
            saver.Add(ref id);
            saver.Add(ref firstClientId);
            saver.Add(ref firstNick);
            saver.Add(ref firstChevron);
            saver.Add(ref secondClientId);
            saver.Add(ref secondNick);
            saver.Add(ref secondChevron);
        }
    }
}
