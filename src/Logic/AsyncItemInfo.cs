/*
 * Holds a single item name, read from and written back to the "name" key of a storage folder; the
 * parameters passed to Deserialize and Serialize are not used.
 */
namespace Logic
{
    using Storage;

    public class AsyncItemInfo : IDeserialisable
    {
        private const string AII_ITEM = "name";
        public string item { get; private set; }

        public AsyncItemInfo()
        {
        }

        public AsyncItemInfo(CStorageFolder from)
        {
            Deserialize(from);
        }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            item = from.GetItemAsString(AII_ITEM);
        }

        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageString(AII_ITEM, item));
        }

    }
}
