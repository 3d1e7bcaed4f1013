/*
 * Chat line record that serializes through ISaver.
 */
namespace ZalsaRio.UnityClient
{
    using Network.Core.BinSaver;

    public class ChatCacheEntry : IDataStruct
    {
        public string nick;
        public string chevron;
        public int id;
        public string message;

        public ulong heroId = 0xffffffff;

        public ChatCacheEntry()
        {
        }

        public int size
        {
            // Counts 4 plus two per character. For example, nick "ab", chevron "c" and message
            // "hey" give 4+2*6=16. A null string throws here.
            get { return 4 + 2 * (nick.Length + chevron.Length + message.Length); }
        }

        public void serialize(ISaver saver)
        {
            // The write order differs from the field order, and a reader must match it.
            saver.Add(ref message);
            saver.Add(ref nick);
            saver.Add(ref chevron);
            saver.Add(ref id);
            saver.Add(ref heroId);
        }
    }
}
