/*
 * Contract that exposes a CollectionChanged event typed by NotifyCollectionChangedEventHandler.
 */
namespace Newtonsoft.Json.ObservableSupport
{
    public interface INotifyCollectionChanged
    {
        event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
