/*
 * Declares a command handler that takes a sender and data as untyped objects.
 */
namespace Common
{
    public delegate void CommandHandler( object theSender, object theData );
}
