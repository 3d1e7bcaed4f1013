// The session area's part of a connected client: the server's kick (the relay's KICK event with the reason of
// Network.Core.ServerKick and its data; the connection closes after it).
using Network.Core;

namespace GameServer
{
    public partial class Player
    {
        public void kick(ServerKick reason, string data)
        {
            ServerHost.Log("kick client " + hero.clientId + ": " + reason + (string.IsNullOrEmpty(data) ? "" : " (" + data + ")"));
            ((EndPoint)node.endPoint).kickClient(node.remoteNodeId, (int)reason, data ?? string.Empty);
        }
    }
}
