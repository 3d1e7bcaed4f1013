using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using Logic;
using Network.Core;
using Network.Core.RClasses;
using Network.Types;
using Protocol;
using SharedTypes;
using Xunit;
using EventData = ExitGames.Client.Photon.EventData;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;

namespace Game.Tests
{
    // The client's RPC stack (NetworkClient, ClientNetwork, RelayClient, LILocationClient, R-proxies, BinSaver)
    // over the Photon replacement on 127.0.0.1, against a relay + lobby node made of Network.Core as a server is.
    public class NetworkTests
    {
        const string SERVER_VERSION_HASH = "b6e79d1ff793b5610d309c8a52a0e437";   // network.md §3: md5 of the 9 interface md5s

        [Fact]
        public void ClientLogsInTakesServerCallsAndCallsTheServerBack()
        {
            // The session GameCore makes after sign-in (GameCore._onAuth); the connection is the test's own.
            var session = new LogicSession();
            FieldInfo sessionField = typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static);
            sessionField.SetValue(null, session);

            var server = new LobbyServer();
            var listener = new PhotonListener(server.relay);
            listener.Start(0);
            NetworkClient client = null;
            try
            {
                var ratings = new RatingsManagerData { legionRatingNeed = new List<double>(), titleWinCounts = new List<uint>() };
                for (int i = 0; i < 100; i++)
                {
                    ratings.legionRatingNeed.Add(1000 + 10 * (i % 5));
                    ratings.titleWinCounts.Add((uint)(i / 10));
                }

                // The lobby does what a server does once the client has asked for it: it asks the client for its
                // LocationClient by name and calls it through RILocationClient.
                server.onLobbyRequested = node => node.getRInterface("LocationClient", (robj, status) =>
                {
                    var location = (RILocationClient)robj;
                    location.onSetRatingsManagerData(ratings);
                    location.setManagers(
                        (RINeighbourManager)server.hostObject(RINeighbourManager._typeId),
                        (RIArmyManager)server.hostObject(RIArmyManager._typeId),
                        (RICastleManager)server.hostObject(RICastleManager._typeId),
                        (AI.RICustomSettings)server.hostObject(AI.RICustomSettings._typeId),
                        (RIChatService)server.hostObject(RIChatService._typeId),
                        SERVER_VERSION_HASH);
                });

                client = new NetworkClient(77);
                client.connectToFrontServer("127.0.0.1:" + listener.Port, "127.0.0.1:" + listener.Port, "", "TestApp", "secret");
                Pump(server, listener, client, () => session.neighbourManager != null && session.ratingsManagerData != null);

                // acknowledge and node request as the relay received them
                Dictionary<byte, object> ack = server.relay.received.Find(r => r.Key == 14).Value;
                Assert.Equal(77, ack[64]);
                Assert.Equal("secret", ack[65]);
                Assert.Equal(VersionNumber.getProtocolVersionInt(), ack[66]);
                Assert.Equal("TestApp", ack[68]);
                Assert.Equal("LobbySrv", server.relay.received.Find(r => r.Key == 13).Value[63]);
                Assert.Equal(LobbyServer.CLIENT_NODE, client.clientNetwork.thisServerNodeId);

                // the struct argument went out zlib-packed and reached the session whole
                byte[] sentRatings = (byte[])server.relay.sentCalls.Find(c => (byte)c[61] == 11)[0];
                Assert.Equal(new byte[] { 0x9D, 0x9D }, new[] { sentRatings[0], sentRatings[1] });
                Assert.Equal(ratings.legionRatingNeed, session.ratingsManagerData.legionRatingNeed);
                Assert.Equal(ratings.titleWinCounts, session.ratingsManagerData.titleWinCounts);
                Assert.Equal(LobbyServer.SERVER_NODE, session.chatService.nodeId);

                // The client calls the server back through the manager it was given; both payloads are big enough
                // to be packed.
                var socIds = new List<string>();
                for (int i = 0; i < 60; i++)
                    socIds.Add("fb_" + (1000 + i));
                List<SimpleHeroDescription> heroes = null;
                int callbackStatus = -100;
                session.neighbourManager.getInfoBySocNetworkIds(socIds, (result, st) => { heroes = result; callbackStatus = st; });
                Pump(server, listener, client, () => heroes != null || callbackStatus != -100);

                Assert.Equal(0, callbackStatus);
                Assert.Equal(new byte[] { 0x9D, 0x9D }, new[] { server.neighbours.receivedPayload[0], server.neighbours.receivedPayload[1] });
                Assert.Equal(new byte[] { 0x9D, 0x9D }, new[] { server.neighbours.sentPayload[0], server.neighbours.sentPayload[1] });
                Assert.Equal(socIds.Count, heroes.Count);
                Assert.Equal("fb_1059", heroes[59].socNetworkId);
                Assert.Equal("Hero 59", heroes[59].name);
                Assert.Equal(59u, heroes[59].level);
                Assert.Null(heroes[59].title);
                Assert.True(client.clientNetwork.connected);
            }
            finally
            {
                if (client != null)
                    client.closeConnection();
                listener.Stop();
                sessionField.SetValue(null, null);
            }
        }

        [Fact]
        public void SerializerPacksOnlyWhenItPaysAndMarksRawDataStartingWith9D()
        {
            // small struct: sent raw; null lists and null/empty strings keep their difference
            var nullLists = new RatingsManagerData();
            byte[] small = StructSerializer.toArray(ref nullLists);
            Assert.Equal(new byte[] { 1, 0xFF, 0xFF, 0xFF, 0xFF }, small);
            bool ok;
            RatingsManagerData backLists = StructDeserializer.fromArray<RatingsManagerData>(null, small, out ok);
            Assert.True(ok);
            Assert.Null(backLists.legionRatingNeed);
            Assert.Null(backLists.titleWinCounts);

            var hero = new SimpleHeroDescription { name = null, title = "", socNetworkId = "id" };
            SimpleHeroDescription backHero = StructDeserializer.fromArray<SimpleHeroDescription>(null, StructSerializer.toArray(ref hero), out ok);
            Assert.True(ok);
            Assert.Null(backHero.name);
            Assert.Equal("", backHero.title);
            Assert.Equal("id", backHero.socNetworkId);
            var strings = new List<string> { null, "", "a" };
            Assert.Equal(strings, ListDeserializer.fromArray_String(null, ListSerializer.toArray(strings)));
            Assert.Empty(ListSerializer.toArray((List<uint>)null));
            Assert.Null(ListDeserializer.fromArray_UInt32(null, new byte[0]));

            // compressible data of 64 bytes or more: 9D 9D + zlib
            var counts = new List<uint>();
            for (int i = 0; i < 200; i++)
                counts.Add((uint)(i % 3));
            byte[] packed = ListSerializer.toArray(counts);
            Assert.Equal(new byte[] { 0x9D, 0x9D }, new[] { packed[0], packed[1] });
            Assert.True(packed.Length < 2 + 4 * 200);
            Assert.Equal(counts, ListDeserializer.fromArray_UInt32(null, packed));

            // raw data that starts with 9D (a count of 157 = 9D 00) and doesn't compress: 9D 00 + raw
            var rnd = new Random(1);
            var bytes = new List<byte>();
            for (int i = 0; i < 157; i++)
                bytes.Add((byte)rnd.Next(256));
            byte[] marked = ListSerializer.toArray(bytes);
            Assert.Equal(2 + 2 + 157, marked.Length);
            Assert.Equal(new byte[] { 0x9D, 0x00, 0x9D, 0x00 }, new[] { marked[0], marked[1], marked[2], marked[3] });
            Assert.Equal(bytes, ListDeserializer.fromArray_Byte(null, marked));

            // incompressible data that doesn't start with 9D goes as it is
            byte[] plain = ListSerializer.toArray(bytes.GetRange(0, 100));
            Assert.Equal(2 + 100, plain.Length);
            Assert.Equal(new byte[] { 100, 0 }, new[] { plain[0], plain[1] });

            // a payload with bytes left over is rejected
            byte[] longer = new byte[small.Length + 1];
            small.CopyTo(longer, 0);
            Assert.Null(StructDeserializer.fromArray<RatingsManagerData>(null, longer, out ok));
            Assert.False(ok);
        }

        static void Pump(LobbyServer server, PhotonListener listener, NetworkClient client, Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                Assert.True(clock.ElapsedMilliseconds < 10000, "timed out; ops the relay got: " + string.Join(",", server.relay.received.ConvertAll(r => r.Key.ToString())));
                double now = clock.Elapsed.TotalSeconds;
                listener.Service();
                server.service(now - last, now);
                client.service(now - last, now);
                last = now;
                Thread.Sleep(5);
            }
        }

        // The lobby node: a server NetworkBase with its relay end point. Every object it hosts is a ServerObject.
        sealed class LobbyServer : NetworkBase, ILocalEntityFactory
        {
            public const int SERVER_NODE = 5;
            public const int CLIENT_NODE = (1 << 16) | SERVER_NODE;
            static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(LobbyServer));

            public readonly Relay relay;
            public readonly NeighbourManager neighbours = new NeighbourManager();
            public Action<Node> onLobbyRequested;

            public LobbyServer()
            {
                thisServerNodeId = SERVER_NODE;
                relay = new Relay(this);
                registerRType(RILocationClient._typeId, RILocationClient.remoteEntityFactoryFunc);
                registerRType(RINeighbourManager._typeId, RINeighbourManager.remoteEntityFactoryFunc);
                registerRType(RIArmyManager._typeId, RIArmyManager.remoteEntityFactoryFunc);
                registerRType(RICastleManager._typeId, RICastleManager.remoteEntityFactoryFunc);
                registerRType(AI.RICustomSettings._typeId, AI.RICustomSettings.remoteEntityFactoryFunc);
                registerRType(RIChatService._typeId, RIChatService.remoteEntityFactoryFunc);
                foreach (int type in new[] { RINeighbourManager._typeId, RIArmyManager._typeId, RICastleManager._typeId, AI.RICustomSettings._typeId, RIChatService._typeId })
                    registerType(type, this);
            }

            protected override Common.Logger.Logger _log { get { return _logger; } }

            public REntityBase hostObject(int typeId)
            {
                return getRemotePtr(typeId, typeId == RINeighbourManager._typeId ? (object)neighbours : typeId);
            }

            public void addClientNode(Node node)
            {
                _nodes.Add(node.remoteNodeId, node);
            }

            public override bool requestNode(string serviceName, onGetNode callback) { return false; }
            protected override NodeRequest _requestNodeByNumber(int nodeId) { return null; }
            public override void onBadLCall(int clientNodeId, int clientId) { throw new InvalidOperationException("bad call from client"); }
            public override void onBadRCallProcessResponse(Node responsedNode) { throw new InvalidOperationException("bad response from client"); }

            public LEntityBase create(int typeId, Dictionary<byte, object> pars) { return null; }
            public LEntityBase create(object obj, int typeId) { return new ServerObject(typeId, obj as NeighbourManager); }
            public void destroy(LEntityBase entity) { }
        }

        // The relay between the Photon listener and the lobby node, on the wire format of network.md §2.
        sealed class Relay : EndPoint, IPhotonServerListener
        {
            static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(Relay));
            readonly LobbyServer _network;
            PhotonServerPeer _peer;
            public readonly List<KeyValuePair<byte, Dictionary<byte, object>>> received = new List<KeyValuePair<byte, Dictionary<byte, object>>>();
            public readonly List<Dictionary<byte, object>> sentCalls = new List<Dictionary<byte, object>>();

            public Relay(LobbyServer network) : base(0) { _network = network; }

            public void OnConnect(PhotonServerPeer peer) { _peer = peer; }
            public void OnDisconnect(PhotonServerPeer peer) { _peer = null; }

            public void OnOperationRequest(PhotonServerPeer peer, OperationRequest request)
            {
                Dictionary<byte, object> p = request.Parameters;
                received.Add(new KeyValuePair<byte, Dictionary<byte, object>>(request.OperationCode, p));
                switch (request.OperationCode)
                {
                    case 14:
                        var clientNode = new Node(this, LobbyServer.CLIENT_NODE, (int)p[64]);
                        addNode(clientNode);
                        _network.addClientNode(clientNode);
                        _respond(14, new Dictionary<byte, object> { { 61, LobbyServer.CLIENT_NODE } });
                        break;
                    case 13:
                        _respond(13, new Dictionary<byte, object> { { 62, p[62] }, { 70, LobbyServer.SERVER_NODE }, { 71, (string)p[63] } });
                        if ((string)p[63] == "LobbySrv")
                            _network.onLobbyRequested(getNodeById(LobbyServer.CLIENT_NODE));
                        break;
                    case 10:
                        _network.onRCall(this, new EntityId(p, (byte)ParameterKey.rcallee_local_id), (byte)p[(byte)ParameterKey.rcallee_method_Id],
                            (Dictionary<byte, object>)p[(byte)ParameterKey.rpc_data], (int)p[(byte)ParameterKey.target_endpoint_id], LobbyServer.CLIENT_NODE,
                            (int)p[(byte)ParameterKey.call_number]);
                        break;
                    case 11:
                        _network.onRCallResponse(LobbyServer.CLIENT_NODE, (int)p[64], p[65]);   // 66 names the target (this node)
                        break;
                }
            }

            void _respond(byte op, Dictionary<byte, object> p)
            {
                _peer.SendOperationResponse(new OperationResponse { OperationCode = op, ReturnCode = 0, Parameters = p });
            }

            public override void makeRCall(Dictionary<byte, object> data)
            {
                var args = (Dictionary<byte, object>)data[(byte)ParameterKey.rpc_data];
                var call = new Dictionary<byte, object> { { 61, data[(byte)ParameterKey.rcallee_method_Id] }, { 63, data[(byte)ParameterKey.rcallee_local_id] },
                    { 64, data[(byte)ParameterKey.call_number] }, { 65, args }, { 66, LobbyServer.SERVER_NODE } };
                if ((long)data[(byte)ParameterKey.rcallee_local_id] != 0)
                    sentCalls.Add(new Dictionary<byte, object>(args) { { 61, data[(byte)ParameterKey.rcallee_method_Id] } });
                _peer.SendEvent(new EventData { Code = 0, Parameters = new Dictionary<byte, object> { { 61, call } } });
            }

            public override void makeRCallResponse(Dictionary<byte, object> data)
            {
                var response = new Dictionary<byte, object> { { 64, data[64] }, { 65, data[65] } };
                _peer.SendEvent(new EventData { Code = 1, Parameters = new Dictionary<byte, object> { { 61, response } } });
            }

            public override Common.Logger.Logger _log { get { return _logger; } }
            public override bool connected { get { return _peer != null && _peer.Connected; } }
            public override bool isMasterEndPoint { get { return false; } }
            public override void sendOperation(byte opCode, Dictionary<byte, object> t) { }
            public override void closeConnection() { if (_peer != null) _peer.Disconnect(); }
            public override void service() { }
            public override NetworkBase getNetwork() { return _network; }
            public override void makeClientsRequest(int[] nodes) { }
            public override void kickClient(int clientNodeId, int reason, string data) { }
            public override int getLocalPort() { return 0; }
            public override string getRemoteIP() { return "127.0.0.1"; }
        }

        // INeighbourManager as the server implements it: method 1 getInfoBySocNetworkIds {1 List<string>} -> List<SimpleHeroDescription>.
        sealed class NeighbourManager
        {
            public byte[] receivedPayload, sentPayload;

            public byte[] getInfoBySocNetworkIds(NetworkBase network, byte[] payload)
            {
                receivedPayload = payload;
                bool ok;
                List<string> ids = ListDeserializer.fromArray_String(network, payload, out ok);
                var heroes = new List<SimpleHeroDescription>();
                for (int i = 0; i < ids.Count; i++)
                    heroes.Add(new SimpleHeroDescription { socNetworkId = ids[i], name = "Hero " + i, title = null, level = (uint)i });
                sentPayload = ListSerializer.toArray(heroes);
                return sentPayload;
            }
        }

        sealed class ServerObject : LEntityBase
        {
            readonly int _typeId;
            readonly NeighbourManager _neighbours;
            EntityId _id = EntityId.invalidId;

            public ServerObject(int typeId, NeighbourManager neighbours) { _typeId = typeId; _neighbours = neighbours; }

            public override EntityId id { get { return _id; } set { _id = value; } }
            public override int typeId { get { return _typeId; } }
            public override Type localObjType { get { return typeof(object); } }
            public override void setLocalObject(object obj) { }

            public override object call(NetworkBase network, Dictionary<byte, object> data, ref CallCtx callCtx)
            {
                if (_neighbours != null && callCtx.methodId == 1)
                    return _neighbours.getInfoBySocNetworkIds(network, (byte[])data[1]);
                throw new InvalidOperationException("unexpected call " + callCtx.methodId + " on type " + _typeId);
            }
        }
    }
}
