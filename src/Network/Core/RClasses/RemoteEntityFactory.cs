/*
 * Delegate that builds an REntityBase from a network and an int array.
 */
namespace Network.Core.RClasses
{
    public delegate REntityBase RemoteEntityFactory(NetworkBase network, int[] pars);
}
