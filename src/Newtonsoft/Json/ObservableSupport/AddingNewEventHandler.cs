/*
 * Event handler delegate that receives the sender and an AddingNewEventArgs.
 */
namespace Newtonsoft.Json.ObservableSupport
{
    public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
