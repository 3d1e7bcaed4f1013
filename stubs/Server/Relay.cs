// Stand-in for the game's relay (the front server the client connects to): it takes the clients' Photon operations
// on the relay address and passes them on to the one LobbySrv node, on the wire format of shared/notes/network.md §2:
// op 14 acknowledge (the client's node id), 13/12 node requests ("LobbySrv" only), 10 RCALL and 11 RCALL_RESPONSE;
// to the client it sends RCALL (event 0), RCALL_RESPONSE (event 1) and KICK (event 9).
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Network.Core;
using Network.Types;

namespace GameServer
{
    public class Relay : IPhotonServerListener
    {
        /// <summary>The relay's own node number: client node ids are (clientNo &lt;&lt; 16) | RELAY_ID.</summary>
        public const int RELAY_ID = 1;

        private readonly Lobby _lobby;
        private readonly PhotonListener _listener;
        private readonly Dictionary<PhotonServerPeer, ClientEndPoint> _clients = new Dictionary<PhotonServerPeer, ClientEndPoint>();
        private int _clientNo;

        public Relay(Lobby lobby)
        {
            _lobby = lobby;
            _listener = new PhotonListener(this);
        }

        public int port
        {
            get { return _listener.Port; }
        }

        public void Start(int port)
        {
            _listener.Start(port);
        }

        public void Stop()
        {
            _listener.Stop();
        }

        /// <summary>Delivers what the connections received, on the caller's (the lobby's) thread.</summary>
        public void Service()
        {
            _listener.Service();
        }

        public void OnConnect(PhotonServerPeer peer)
        {
            _clients[peer] = new ClientEndPoint(_lobby, peer);
        }

        public void OnDisconnect(PhotonServerPeer peer)
        {
            ClientEndPoint client;
            if (!_clients.TryGetValue(peer, out client))
                return;
            _clients.Remove(peer);
            if (client.remoteNode != null)
                _lobby.onClientClosed(client.remoteNode);
        }

        public void OnOperationRequest(PhotonServerPeer peer, OperationRequest request)
        {
            ClientEndPoint client;
            if (!_clients.TryGetValue(peer, out client))
                return;
            Dictionary<byte, object> p = request.Parameters;
            switch (request.OperationCode)
            {
                case 14:
                    {
                        int clientId = (int)p[64];
                        int nodeId = Node.makeClientNodeId(++_clientNo, RELAY_ID);
                        Node node = new Node(client, nodeId, clientId);
                        client.addNode(node);
                        _lobby.addClientNode(node);
                        ServerHost.Log("client " + clientId + " acknowledged, node " + nodeId + ", protocol " + p[66]);
                        client.respond(14, 0, new Dictionary<byte, object> { { 61, nodeId } });
                        break;
                    }
                case 12:
                case 13:
                    {
                        bool byName = request.OperationCode == 13;
                        bool found = byName ? (string)p[63] == Lobby.SERVICE_NAME : (int)p[61] == Lobby.NODE_ID;
                        ServerHost.Log("node request " + (byName ? p[63] : p[61]) + (found ? "" : ": unknown"));
                        if (!found)
                        {
                            client.respond(request.OperationCode, 1, new Dictionary<byte, object> { { 62, p[62] }, { 1, "no such node" } });
                            break;
                        }
                        client.respond(request.OperationCode, 0, new Dictionary<byte, object> { { 62, p[62] }, { 70, Lobby.NODE_ID }, { 71, Lobby.SERVICE_NAME } });
                        if (byName && client.remoteNode != null)
                            _lobby.onLobbyRequested(client.remoteNode);
                        break;
                    }
                case 10:
                    if (client.remoteNode != null)
                        _lobby.onRCall(client, new EntityId(p, (byte)ParameterKey.rcallee_local_id), (byte)p[(byte)ParameterKey.rcallee_method_Id],
                            (Dictionary<byte, object>)p[(byte)ParameterKey.rpc_data], (int)p[(byte)ParameterKey.target_endpoint_id],
                            client.remoteNode.remoteNodeId, (int)p[(byte)ParameterKey.call_number]);
                    break;
                case 11:
                    if (client.remoteNode != null)
                        _lobby.onRCallResponse(client.remoteNode.remoteNodeId, (int)p[64], p[65]);
                    break;
            }
        }

        /// <summary>The relay's end point towards one client: the lobby's calls and answers go out on its connection.</summary>
        public class ClientEndPoint : EndPoint
        {
            private static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(ClientEndPoint));
            private readonly Lobby _lobby;
            private readonly PhotonServerPeer _peer;

            public ClientEndPoint(Lobby lobby, PhotonServerPeer peer) : base(0)
            {
                _lobby = lobby;
                _peer = peer;
            }

            public void respond(byte op, short returnCode, Dictionary<byte, object> parameters)
            {
                _peer.SendOperationResponse(new OperationResponse { OperationCode = op, ReturnCode = returnCode, Parameters = parameters });
            }

            public override void makeRCall(Dictionary<byte, object> data)
            {
                Dictionary<byte, object> call = new Dictionary<byte, object>
                {
                    { 61, data[(byte)ParameterKey.rcallee_method_Id] }, { 63, data[(byte)ParameterKey.rcallee_local_id] },
                    { 64, data[(byte)ParameterKey.call_number] }, { 65, data[(byte)ParameterKey.rpc_data] }, { 66, Lobby.NODE_ID }
                };
                _peer.SendEvent(new EventData { Code = 0, Parameters = new Dictionary<byte, object> { { 61, call } } });
            }

            public override void makeRCallResponse(Dictionary<byte, object> data)
            {
                Dictionary<byte, object> response = new Dictionary<byte, object> { { 64, data[64] }, { 65, data[65] } };
                _peer.SendEvent(new EventData { Code = 1, Parameters = new Dictionary<byte, object> { { 61, response } } });
            }

            public override void kickClient(int clientNodeId, int reason, string data)
            {
                _peer.SendEvent(new EventData { Code = 9, Parameters = new Dictionary<byte, object> { { 61, (byte)CloseReason.KICK_CLIENT }, { 62, reason }, { 63, data } } });
                _peer.Disconnect();
            }

            public override Common.Logger.Logger _log { get { return _logger; } }
            public override bool connected { get { return _peer.Connected; } }
            public override bool isMasterEndPoint { get { return false; } }
            public override void sendOperation(byte opCode, Dictionary<byte, object> t) { }
            public override void closeConnection() { _peer.Disconnect(); }
            public override void service() { }
            public override NetworkBase getNetwork() { return _lobby; }
            public override void makeClientsRequest(int[] nodes) { }
            public override int getLocalPort() { return 0; }
            public override string getRemoteIP() { return "127.0.0.1"; }
        }
    }
}
