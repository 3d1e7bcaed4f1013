/*
 * Handler delegate that receives the sender and a NotifyCollectionChangedEventArgs for a
 * collection change.
 */
namespace Newtonsoft.Json.ObservableSupport
{
    public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
