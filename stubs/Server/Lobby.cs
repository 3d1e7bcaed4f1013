// The server stand-in's one node, "LobbySrv", on the project's own Network.Core: it hosts every object the client is
// given (managers, RAILocation, battles, chat rooms) and calls the client's objects through the server-to-client
// encoders that src holds (RILocationClient, RIBattleClient, RIChatClient).
using System;
using System.Collections.Generic;
using AI;
using Network.Core;
using Network.Core.RClasses;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.Battle;
using ZENRAVIA.Server.ChatServer;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;

namespace GameServer
{
    public class Lobby : NetworkBase, ILocalEntityFactory
    {
        public const int NODE_ID = 5;
        public const string SERVICE_NAME = "LobbySrv";

        private static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(Lobby));
        private readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();

        public Lobby(Hero hero)
        {
            this.hero = hero;
            world = new World();
            thisServerNodeId = NODE_ID;
            // The client's objects, called through their server-to-client encoders.
            registerRType(RILocationClient._typeId, RILocationClient.remoteEntityFactoryFunc);
            registerRType(RIBattleClient._typeId, RIBattleClient.remoteEntityFactoryFunc);
            registerRType(RIChatClient._typeId, RIChatClient.remoteEntityFactoryFunc);
            // This node's objects: the client gets R-pointers to them (the client's proxies are the contract).
            _registerServerType(RAILocation._typeId, RAILocation.remoteEntityFactoryFunc);
            _registerServerType(RINeighbourManager._typeId, RINeighbourManager.remoteEntityFactoryFunc);
            _registerServerType(RIArmyManager._typeId, RIArmyManager.remoteEntityFactoryFunc);
            _registerServerType(RICastleManager._typeId, RICastleManager.remoteEntityFactoryFunc);
            _registerServerType(RICustomSettings._typeId, RICustomSettings.remoteEntityFactoryFunc);
            _registerServerType(RIChatService._typeId, RIChatService.remoteEntityFactoryFunc);
            _registerServerType(RBattleInstance._typeId, RBattleInstance.remoteEntityFactoryFunc);
            _registerServerType(RIChatRoomForClient._typeId, RIChatRoomForClient.remoteEntityFactoryFunc);
        }

        private void _registerServerType(int typeId, RemoteEntityFactory factory)
        {
            registerRType(typeId, factory);
            registerType(typeId, this);
        }

        public Hero hero { get; private set; }
        public World world { get; private set; }

        private readonly List<KeyValuePair<double, Action>> _timers = new List<KeyValuePair<double, Action>>();
        private double _time;

        /// <summary>Runs the action in a service tick once the seconds have passed (a move's arrival...).</summary>
        public void after(double seconds, Action action)
        {
            _timers.Add(new KeyValuePair<double, Action>(_time + seconds, action));
        }

        public override void service(double dt, double time)
        {
            _time = time;
            base.service(dt, time);
            foreach (KeyValuePair<double, Action> timer in _timers.FindAll(t => t.Key <= time))
            {
                _timers.Remove(timer);
                timer.Value();
            }
        }

        public IEnumerable<Player> players
        {
            get { return _players.Values; }
        }

        protected override Common.Logger.Logger _log { get { return _logger; } }

        public void addClientNode(Node node)
        {
            _nodes.Add(node.remoteNodeId, node);
        }

        /// <summary>The client asked for LobbySrv: it is a player now, and its login begins.</summary>
        public void onLobbyRequested(Node node)
        {
            if (_players.ContainsKey(node.remoteNodeId))
                return;
            Player player = new Player(this, node, hero);
            _players.Add(node.remoteNodeId, player);
            player.login();
        }

        public void onClientClosed(Node node)
        {
            ServerHost.Log("client " + node.clientId + " disconnected");
            _players.Remove(node.remoteNodeId);
            // The calls the client sent before it closed (its UNLINKs) are still queued: the node goes after them.
            _enqueueTask(new Network.Core.Shared.ThreadTask(node.destroy));
        }

        /// <summary>The R-pointer the client gets for one of this node's objects; each object is one entity for good.</summary>
        public REntityBase ptr(ServerEntity entity)
        {
            if (entity.id.isInvalidId)
                holdObject(entity, entity.typeId);
            return getRemotePtr(entity.typeId, entity);
        }

        public override bool requestNode(string serviceName, onGetNode callback) { return false; }
        protected override NodeRequest _requestNodeByNumber(int nodeId) { return null; }
        public override void onBadLCall(int clientNodeId, int clientId) { _log.Error("bad call from client {0}", clientId); }
        public override void onBadRCallProcessResponse(Node responsedNode) { _log.Error("bad response from {0}", responsedNode); }

        public LEntityBase create(int typeId, Dictionary<byte, object> pars) { return null; }
        public LEntityBase create(object obj, int typeId) { return obj as ServerEntity; }
        public void destroy(LEntityBase entity) { }
    }
}
