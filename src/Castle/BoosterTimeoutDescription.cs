/*
 * Holds a timeout and a count, read from and written to a storage folder as the int items
 * "timeout" and "count". Serialize writes back exactly the two items that Deserialize reads.
 */
using Common.Logger;
using Storage;

namespace Castle
{
    public class BoosterTimeoutDescription : IDeserialisable
    {
        public BoosterTimeoutDescription()
        {
        }

        private static readonly Logger _log = Logger.get(typeof(BoosterTimeoutDescription));

        public int timeout { get; private set; }
        public int count { get; private set; }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            timeout = from.GetItemAsInt(BTD_TIMEOUT);
            count = from.GetItemAsInt(BTD_COUNT);
        }

        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(BTD_TIMEOUT, timeout));
            to.AddItem(new CStorageInt(BTD_COUNT, count));
        }

        const string BTD_TIMEOUT = "timeout";
        const string BTD_COUNT = "count";
    }
}
