/*
 * Keeps a client-side directory of remote nodes reached over a relay connection. Callers ask for a
 * node by service name or by numeric id and get a cached Node at once when one is known. Otherwise
 * one relay request is sent, and the callback is parked in a pending request list until a response
 * or a network announcement arrives. Relay replies come in through the internal on...Response
 * methods, which defer the work to the base task queue. The deferred handler registers the node in
 * both the base id map and the name map, notifies the listener, and fires the callbacks waiting on
 * that id or name. Closing the connection, or a bad call reply, destroys all named nodes and drops
 * pending requests.
 */
using System.Collections.Generic;
using Common.Logger;
using Network.Types;
using Network.Core.Shared;
using ExitGames.Client.Photon;

namespace Network.Client
{
    public class ClientNetwork : Network.Core.NetworkBase
    {
        /// <summary>
        /// One logger shared by all instances; the _log override hands it to the base class so base
        /// logging appears under this type.
        /// </summary>
        static Logger _logger = Logger.get(typeof(ClientNetwork));

        protected override Logger _log
        {
            get { return _logger; }
        }

        /// <summary>
        /// Requests not yet answered. Each entry carries the relay requestId used to match the
        /// reply, a roleName or a nodeId, and a multicast callback that gathers every caller
        /// waiting on it.
        /// </summary>
        private List<Core.NodeRequest> _nodeRequests = new List<Core.NodeRequest>(3);

        /// <summary>
        /// Set to the most recently constructed instance; a second construction replaces it.
        /// </summary>
        public static ClientNetwork the { get; private set; }

        public ClientNetwork(IPeerStateUser stateUser)
        {
            ClientNetwork.the = this;
            // Holds only until connect, which overwrites it from the chosen protocol.
            realibility = true;
            _relayClient = new Network.Client.Relay.RelayClient(this, stateUser);
        }

        private Relay.RelayClient _relayClient;

        /// <summary>
        /// Index from service name to node, filled by _addNode alongside the base id map; name
        /// lookups in requestNode and teardown in onDisconnect both go through it.
        /// </summary>
        protected Dictionary<string, Core.Node> _nodeNames = new Dictionary<string, Core.Node>();

        public bool realibility;

        public int roundTripTime
        {
            get
            {
                return _relayClient.roundTripTime;
            }
        }

        public bool connected
        {
            get { return _relayClient.connected; }
        }

        public bool connect(string serverAddress, string appID, ExitGames.Client.Photon.ConnectionProtocol protocolType)
        {
            // True only for Udp; any other protocol sets it to false.
            realibility = (protocolType == ExitGames.Client.Photon.ConnectionProtocol.Udp);
            return _relayClient.connect(serverAddress, appID, protocolType);
        }

        public override void closeConnection()
        {
            // Base shutdown runs first, then reset closes the relay transport, then onDisconnect
            // reports and destroys each named node and drops pending requests.
            base.closeConnection();
            this.reset();
            this.onDisconnect();
        }

        public override void service(double dt, double time)
        {
            // The relay is pumped before the base step on every tick.
            this._relayClient.service();
            base.service(dt, time);
        }

        public override void reset()
        {
            base.reset();
            this._relayClient.closeConnection();
        }

        /// <summary>
        /// When the relay is not connected this only logs an error and returns, so callback is
        /// never invoked.
        /// </summary>
        public void sendAcknowledge(int clientId, string secretKey, int version, string relayAddress, string relayName, onAcknowlede callback)
        {
            if (!this._checkConnection())
            {
                return;
            }
            this._relayClient.sendAcknowledge(clientId, secretKey, version, relayAddress, relayName, callback);
        }

        private bool _checkConnection()
        {
            if (!this._relayClient.connected)
            {
                _log.Error("Relay client not connected");
                return false;
            }
            return true;
        }

        protected Core.Node _getNodeByName(string nodeName)
        {
            Core.Node n = null;
            if (this._nodeNames.TryGetValue(nodeName, out n))
            {
                return n;
            }
            return null;
        }

        /// <summary>
        /// Returns false only when the relay is not connected, and a cached node is delivered
        /// synchronously before the return. Otherwise requests are merged by roleName: three calls
        /// for the same role before a reply send one relay request and later fire three chained
        /// callbacks.
        /// </summary>
        public override bool requestNode(string roleName, Core.onGetNode callback)
        {
            if (_log.IsDebugEnabled) _log.Debug("Got request for node {0}", roleName);

            if (!this._checkConnection())
            {
                return false;
            }
            Core.Node node = this._getNodeByName(roleName);
            if (null != node)
            {
                if (_log.IsDebugEnabled) _log.Debug("Node '{0}' is found in index", roleName);
                callback(node);
                return true;
            }

            if (_log.IsDebugEnabled) _log.Debug("Make request for node {0}", roleName);
            var idx = this._nodeRequests.FindIndex(delegate(Core.NodeRequest n) { return n.roleName == roleName; });
            if (-1 == idx)
            {
                Core.NodeRequest req = new Core.NodeRequest();
                req.callback += callback;
                // This id is what _onNodeRequestResponse matches against the reply's invocId.
                req.requestId = this._relayClient.requestNode(roleName);

                req.roleName = roleName;
                this._nodeRequests.Add(req);
            }
            else
            {
                if (_log.IsDebugEnabled) _log.Debug("Repeating request for {0}", roleName);
                this._nodeRequests[idx].callback += callback;
            }
            return true;
        }

        /// <summary>
        /// A cached node is delivered at once. Otherwise the callback is chained onto the pending
        /// request from _requestNodeByNumber, and when that returns null because the relay is not
        /// connected, the callback is not stored and never called.
        /// </summary>
        public void requestNode(int nodeId, Core.onGetNode callback)
        {
            var node = this.getNodeById(nodeId);
            if (null != node)
            {
                if (_log.IsDebugEnabled) _log.Debug("Node with id '{0}' found", nodeId);
                callback(node);
                return;
            }
            if (_log.IsDebugEnabled) _log.Debug("Make request for Node with id '{0}'", nodeId);
            var nodeRequestByNumber = this._requestNodeByNumber(nodeId);
            if (null != nodeRequestByNumber)
            {
                nodeRequestByNumber.callback += callback;
            }
        }

        /// <summary>
        /// Returns the existing pending request for nodeId when there is one, so repeated lookups
        /// share a single relay request. Returns null when disconnected or when the node is already
        /// cached.
        /// </summary>
        protected override Core.NodeRequest _requestNodeByNumber(int nodeId)
        {
            if (_log.IsDebugEnabled) _log.Debug("Got request for node id {0}", nodeId);

            if (!this._checkConnection())
            {
                return null;
            }

            Core.Node node = this.getNodeById(nodeId);
            if (null != node)
            {
                if (_log.IsDebugEnabled) _log.Debug("Node '{0}' already exists in cache", nodeId);
                return null;
            }

            if (_log.IsDebugEnabled) _log.Debug("Make request for node {0}", nodeId);

            var idx = this._nodeRequests.FindIndex(delegate(Core.NodeRequest n) { return n.nodeId == nodeId; });

            Core.NodeRequest nodeRequest = null;
            if (-1 == idx)
            {
                nodeRequest = new Core.NodeRequest(nodeId);
                nodeRequest.requestId = this._relayClient.requestNode(nodeId);

                this._nodeRequests.Add(nodeRequest);
                return nodeRequest;
            }
            if (_log.IsDebugEnabled) _log.Debug("Repeating request for {0}", nodeId);
            nodeRequest = this._nodeRequests[idx];
            return nodeRequest;
        }

        internal void onNodeRequestResponse(Client.NodeRequestResponse response)
        {
            // Called from the relay side; the handling is deferred into the task queue rather than
            // touching _nodeRequests and the node maps in the caller's context.
            this._enqueueTask(() => { this._onNodeRequestResponse(response); });
        }

        internal void onAcknowledeResponse(onAcknowlede callback)
        {
            // The same deferral for acknowledge replies; a null callback makes the queued task do
            // nothing.
            this._enqueueTask(() =>
            {
                if (null != callback)
                {
                    callback();
                }
            });
        }

        private void _onNodeRequestResponse(Client.NodeRequestResponse response)
        {
            _log.Debug("_onNodeRequestResponse {0} NodeId {1}, ServiceName {2}", response.invocId, response.nodeId, response.serviceName);

            // Replies are matched to requests only by requestId. An unmatched reply, for example
            // one arriving after onDisconnect cleared the list, is logged and dropped.
            var idx = this._nodeRequests.FindIndex(delegate(Core.NodeRequest nr) { return nr.requestId == response.invocId; });
            if (-1 == idx)
            {
                _log.Error("Can't find request with index {0}", response.invocId);
                return;
            }

            Core.NodeRequest nRequest = this._nodeRequests[idx];

            // An invalid or failed reply removes the request and calls every chained callback with
            // null, so callers must handle a null node.
            if (!response.isValid || !response.succeded)
            {
                if (!response.isValid)
                {
                    if (-1 == nRequest.nodeId)
                    {
                        _log.ErrorA("NodeRequestResponse for server {0} is invalid", nRequest.nodeId);
                    }
                    else if (null != nRequest.roleName)
                    {
                        _log.ErrorA("NodeRequestResponse for server {0} is invalid", nRequest.roleName);
                    }
                    else
                    {
                        _log.ErrorA("Unknown case");
                    }
                }
                else
                {
                    _log.Warn("Node request failed. debug message {0}", response.getDebugMessage());
                }
                this._nodeRequests.RemoveAt(idx);

                if (nRequest.callback != null)
                {
                    nRequest.callback(null);
                }
                return;
            }
            if (response.succeded)
            {
                // The request is removed before its callbacks run, so the _checkWaitingRequests
                // pass below cannot pick it up again. That pass then resolves other requests for
                // the same node, for example an id request made while this one was pending by
                // name.
                Core.Node node = this._addNode(response.nodeId, response.serviceName);
                this._nodeRequests.RemoveAt(idx);
                if (null != this._networkListener)
                {
                    this._networkListener.onNewNode(node);
                }
                nRequest.onGetNode(node, this._nodeRequests);
                this._checkWaitingRequests(node);
                return;
            }
            _log.ErrorA("Unknown case");
        }

        private Core.Node _addNode(int nodeId, string serviceName)
        {
            if (_log.IsDebugEnabled) _log.Debug("Adding node {0} serviceName {1}", nodeId, serviceName);
            // Dictionary.Add throws ArgumentException if nodeId or serviceName is already
            // registered, so a node added twice fails here.
            Core.Node node = new Core.Node(this._relayClient, (int)nodeId, serviceName);
            this._nodes.Add(nodeId, node);
            this._nodeNames.Add(serviceName, node);
            _log.Info("Added node {0}", node);
            return node;
        }

        /// <summary>
        /// Handles nodes that appear without a matching reply; any pending request for the same id
        /// or name is still resolved.
        /// </summary>
        internal void handleNodeConnectedByNetwork(int nodeId, string nodeServiceName)
        {
            Core.Node node = this._addNode(nodeId, nodeServiceName);
            if (null != this._networkListener)
            {
                this._networkListener.onNewNode(node);
            }
            else
            {
                if (_log.IsDebugEnabled) _log.Debug("_networklistener is null");
            }
            this._checkWaitingRequests(node);
        }

        /// <summary>
        /// Resolves at most one pending request by id and then at most one by service name. Each
        /// matched entry's callbacks receive the node, and the entry is removed.
        /// </summary>
        private void _checkWaitingRequests(Core.Node node)
        {
            if (_log.IsDebugEnabled) _log.Debug("Check waiting requests for node {0}", node);
            var idx = this._nodeRequests.FindIndex(delegate(Core.NodeRequest nr) { return nr.nodeId == node.remoteNodeId; });
            if (-1 != idx)
            {
                if (_log.IsDebugEnabled) _log.Debug("Found request by number for node {0}", node);
                Core.NodeRequest nRequest = this._nodeRequests[idx];
                nRequest.onGetNode(node, this._nodeRequests);
                this._nodeRequests.RemoveAt(idx);
            }

            idx = this._nodeRequests.FindIndex(delegate(Core.NodeRequest nr) { return nr.roleName == node.serviceName; });
            if (-1 != idx)
            {
                if (_log.IsDebugEnabled) _log.Debug("Found request by service name for node {0}", node);
                Core.NodeRequest nRequest = this._nodeRequests[idx];
                nRequest.onGetNode(node, this._nodeRequests);
                this._nodeRequests.RemoveAt(idx);
            }
        }

        /// <summary>
        /// Drops the name entry, tells the listener and destroys the node; an unknown id only logs
        /// a warning.
        /// </summary>
        internal void removeNode(int nodeId)
        {
            if (_log.IsDebugEnabled) _log.Debug("Trying to remove node {0}", nodeId);

            var node = this.getNodeById(nodeId);
            if (null == node)
            {
                _log.Warn("Node with id '{0}' not found", nodeId);
                return;
            }
            else
            {
                if (_log.IsDebugEnabled) _log.Debug("Node {0} found. Remove it", node);
            }

            this._nodeNames.Remove(node.serviceName);
            if (null != this._networkListener)
            {
                this._networkListener.onNodeClosed(node);
            }
            node.destroy();
        }

        /// <summary>
        /// Every named node is reported closed and destroyed, then both the name index and the
        /// pending requests are cleared. Callbacks of pending requests are discarded without being
        /// called.
        /// </summary>
        internal void onDisconnect()
        {
            if (_log.IsDebugEnabled) _log.Debug("Got disconnect. Removing all nodes");
            foreach (var n in this._nodeNames.Values)
            {
                if (null != this._networkListener)
                {
                    this._networkListener.onNodeClosed(n);
                }
                n.destroy();
            }
            this._nodeNames.Clear();
            this._nodeRequests.Clear();

            _log.Info("Client connection closed");
        }

        /// <summary>
        /// A bad call notification of either kind ends the whole connection through
        /// closeConnection.
        /// </summary>
        public override void onBadLCall(int clientNodeId, int clientId)
        {
            this.closeConnection();
        }

        public override void onBadRCallProcessResponse(Core.Node responsedNode)
        {
            _log.Info("Bad r-call response from server {0}", responsedNode);
            this.closeConnection();
        }

        /// <summary>
        /// Exposes the relay client's underlying Photon peer.
        /// </summary>
        public PhotonPeer getPhotonPeer()
        {
            return _relayClient.getPhotonPeer();
        }
    }
}
