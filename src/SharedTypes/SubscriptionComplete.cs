/*
 * Binary-serialized reward granted on subscription: item id, money and experience, sent in that
 * order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class SubscriptionComplete : IDataStruct
    {
        public uint itemId;
        public uint money;
        public uint experience;

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref money);
            saver.Add(ref experience);
        }
    }
}
