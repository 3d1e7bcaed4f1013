/*
 * Represents one connection to a remote node over an endpoint and drives the remote-call protocol
 * across it. Each outgoing call gets a call number from the shared network and is serialized by
 * the endpoint. When a reply is wanted, the call leaves a ResponseWaiter with the network under
 * that number. Two entity tables are kept: remote-entity proxies hosted here, linked or unlinked
 * on the peer by control calls to the zero entity, and local entities used by the peer, kept
 * sorted by id. destroy empties both and clears the endpoint, which is what isDestroyed reports,
 * and node ids above 65535 encode a client number plus its relay node id.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics;
using Common.Logger;
using Network.Core.RClasses;
using Network.Types;
using Network.Core;
using Network.Core.BinSaver;

namespace Network.Core
{
    [DebuggerDisplay("N: {remoteNodeId}; S: {serviceName}")]
       public class Node : IResponseProcessor, INode
    {
        /// <summary>
        /// Set only by the service-name constructor, from the name's prefix; nodes built with the
        /// client constructor are never relays.
        /// </summary>
        public bool isRelay { get; private set; }
        private static readonly Logger _log = Logger.get(typeof (Node));
        private static LEntityComparer _leComparer = new LEntityComparer();
        /// <summary>
        /// Null after destroy; isDestroyed and network both read it.
        /// </summary>
        private IEndPoint _endPoint;
        private int _remoteNodeId = -1;
        private int _clientId = -1;
        private string _remoteServiceName = string.Empty;
        private Dictionary<EntityId, REntityInfo> _remoteEntities = new Dictionary<EntityId, REntityInfo>();
        private List<LEntityBase> _localEntities = new List<LEntityBase>();

        public Node(IEndPoint endPoint, int nodeId, int clientId)
        {
            _log.Assert(endPoint != null, "endPoint can't be null");
            _endPoint = endPoint;
            _remoteNodeId = nodeId;
            _clientId = clientId;
        }

        public Node(IEndPoint endPoint, int nodeId, string remoteServiceName)
        {
            _log.Assert(endPoint != null, "endPoint can't be null");
            _endPoint = endPoint;
            _remoteNodeId = nodeId;
            _remoteServiceName = remoteServiceName;
            isRelay = remoteServiceName.StartsWith("RelaySrv");
        }

        public int remoteNodeId
        {
            get { return _remoteNodeId; }
        }

        public string serviceName
        {
            get { return _remoteServiceName; }
        }

        public IEndPoint endPoint
        {
            get { return _endPoint; }
        }

        public NetworkBase network
        {
            get { return _endPoint == null ? null : _endPoint.getNetwork(); }
        }

        public bool isClient
        {
            get { return isClientNode(_remoteNodeId); }
        }

        public int clientId
        {
            get { return _clientId; }
        }

        public override bool isDestroyed
        {
            get { return _endPoint == null; }
        }

        public static bool isClientNode(int nodeId)
        {
            return (nodeId > 65535);
        }

        public static int getRelayNodeId(int clientNodeId)
        {
            return clientNodeId & 65535;
        }

        /// <summary>
        /// Packs the client number into the high bits and the relay id into the low 16. For
        /// example, clientNo 3 with relay 7 gives 3&lt;&lt;16 | 7 = 196615; isClientNode(196615) is
        /// true and getRelayNodeId(196615) returns 7. A relay id wider than 16 bits would spill
        /// into the client number.
        /// </summary>
        public static int makeClientNodeId(int clientNo, int relayNodeId)
        {
            return (clientNo << 16) | relayNodeId;
        }

        /// <summary>
        /// Only the first call does any work. network.destroyNode runs first, then both entity
        /// tables are emptied, and _endPoint is cleared last because network, used by the detach
        /// step, is reached through it.
        /// </summary>
        public void destroy()
        {
            if (_endPoint != null)
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Destroing node {0}", this);

                network.destroyNode(this);
                _invalidateREntities();
                _detachLEntities();
                _endPoint = null;
            }
            else
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Node {0} is already destroed", this);
            }
        }

        private void _invalidateREntities()
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Invalidating R-objects for node {0}", remoteNodeId);

            // Always takes the first value and relies on REntityInfo.dispose to remove it from
            // _remoteEntities; otherwise the loop would not end.
            while (_remoteEntities.Values.Count > 0)
            {
                var e = _remoteEntities.Values.ElementAt(0);
                REntityInfo.dispose(e);
            }
        }

        /// <summary>
        /// Sends method 0 to the zero entity with the name and passes this node as response
        /// processor. The reply therefore comes back through processResponse, which turns the
        /// returned array into a proxy for the callback.
        /// </summary>
        public void getRInterface(string name, onGetRInterface callback)
        {
            var data = new Dictionary<byte, object>();
            data.AddByteKey((byte) 0, name);
            makeRCall(EntityId.zeroEntity, (byte) 0, data, this, callback);
            if (_log.IsDebugEnabled)
                _log.Debug("getRInterface: name={0}, callback={1}", name, callback);
        }

        public REntityBase createRObject(int type, Dictionary<byte, object> args)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Node is alredy destroyed");
                return null;
            }
            if (_log.IsDebugEnabled)
                _log.Debug("Creating RObject of type {0} on node {1}", type, network.thisServerNodeId);

            // The proxy and its entityId are made locally first; the id travels with the creation
            // call so the peer can create the object under the same id.
            var re = network.createREntity(type, this);
            if (re == null)
            {
                _log.ErrorA("Can't create REntityBase of type {0}", type);
                return null;
            }

            var data = new Dictionary<byte, object>();
            data.AddByteKey((byte) 0, (int) type);
            data.AddByteKey((byte) 1, re.entityId);
            if (args != null)
                data.AddByteKey((byte) 2, args);

            // No ResponseWaiter is registered, so creation expects no reply and the proxy is
            // returned at once.
            _makeRCall(EntityId.zeroEntity, (byte)1, data);

            if (_log.IsDebugEnabled)
                _log.Debug("Creating RObject: adding REntityNoLink");
            // Added without a LINK because the creation call already tells the peer about the
            // entity; addREntity would send a LINK as well.
            _addREntityNoLink(re.rInfo);

            return re;
        }

        /// <summary>
        /// Every outgoing call takes the next network-wide call number, whether or not a reply is
        /// awaited; the number is returned so makeRCall can key the waiter on it.
        /// </summary>
        private int _makeRCall(EntityId entityId, byte methodId, Dictionary<byte, object> data)
        {
            var callNumber = network.getNextCallNumber();
            var sendData = _endPoint.prepareRCallData(methodId, remoteNodeId, entityId, callNumber, data);
            _endPoint.makeRCall(sendData);

            return callNumber;
        }

        public void makeRCall(EntityId entityId, byte methodId, Dictionary<byte, object> data, IResponseProcessor responseProc,
            Delegate userCallback)
        {
            var callNumber = _makeRCall(entityId, methodId, data);

            // A processor without a callback sends the call but registers nothing, so its reply
            // has no waiter; a null processor, as REntityBase.rCall passes, skips the waiter
            // without a warning.
            if (responseProc != null)
            {
                if (userCallback == null)
                {
                    _log.Warn("Perfomance warning. Ignoring return value for method {0}", methodId);
                    return;
                }
                var rWaiter = new ResponseWaiter();
                rWaiter.responseProccessor = responseProc;
                rWaiter.userCallback = userCallback;
                rWaiter.methodId = methodId;
                rWaiter.node = this;
                network.addResponseWaiter(callNumber, rWaiter);
            }
        }

        public void sendResponse(object retData, int nodeId, int callNumber)
        {
            if (isDestroyed)
            {
                _log.Warn("Node is destroed. response sending failed.");
                return;
            }

            var d = new Dictionary<byte, object>();
            d.AddByteKeyObj((byte)65, retData);
            // The target node id is included only when this side or the destination is a client
            // node: a response for node 196615 carries it, one between two server nodes does not.
            if (isClientNode(nodeId) || isClientNode(network.thisServerNodeId))
            {
                d.AddByteKey((byte)66, nodeId);
            }
            d.AddByteKey((byte)64, callNumber);
            _endPoint.makeRCallResponse(d);
        }

        public void sendAddClient(int clientNodeId, int clientId)
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Sending client request response ({0}, {1}) to server {2}", clientNodeId, clientId, this);
            var par = new Dictionary<byte, object>();
            par.AddByteKey((byte)70, clientNodeId);
            par.AddByteKey((byte)72, clientId);
            ((EndPoint)_endPoint).sendOperation((byte)3, par);
        }

        public void sendRemoveClient(int clientNodeId)
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Sending remove client {0} to server {1}", clientNodeId, this);
            var par = new Dictionary<byte, object>();
            par.AddByteKey((byte)70, clientNodeId);
            ((EndPoint)_endPoint).sendOperation((byte)4, par);
        }

        /// <summary>
        /// Expects retValue to be an int array describing a remote object. It builds the proxy
        /// through the network and calls the onGetRInterface callback with it and 0. A null value
        /// only logs an error and leaves the callback uncalled, and a value that is not an int
        /// array makes the casts throw.
        /// </summary>
        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
        {
            if (_log.IsDebugEnabled)
                _log.Debug("processResponse");

            var iret = (Array)retValue;
            if (iret != null)
            {
                var ret = (int[])iret;
                var robj = network.createREntity(ret);
                var cb = (onGetRInterface)callback;
                cb(robj, 0);
            }
            else
            {
                _log.ErrorA("getInterfaceResponseProc can't get array for robj");
            }
        }

        public override string ToString()
        {
            if (isClient)
                return string.Format("[clientId:{0};nodeId:{1}]", clientId, remoteNodeId);
            return string.Format("[nodeId:{0}:service:{1}]", remoteNodeId, serviceName);
        }

        /// <summary>
        /// Returns false and changes nothing when the id is already present, which lets addREntity
        /// skip a second LINK for the same entity.
        /// </summary>
        private bool _addREntityNoLink(REntityInfo einfo)
        {
            var ret = true;
            if (_remoteEntities.ContainsKey(einfo.entityId))
            {
                _log.Warn("entity {0} of type {1} is already added to node {2}", einfo.entityId, einfo.entity.typeId,
                    remoteNodeId);
                ret = false;
            }
            else
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("entity {0} added to node {1}", einfo.entityId, remoteNodeId);
                _remoteEntities.Add(einfo.entityId, einfo);
                einfo.hostNode = this;
            }

            return ret;
        }

        internal REntityInfo getREntity(EntityId eid)
        {
            REntityInfo def = null;
            _remoteEntities.TryGetValue(eid, out def);
            return def;
        }

        public void addREntity(REntityInfo einfo)
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Adding REntity {0} to node {1}", einfo.entityId, this);
            if (_addREntityNoLink(einfo))
            {
                _sendLink(einfo);
            }
            else
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("REntity {0} is already added to node {1}. Sending LINK command skiped", einfo.entityId, this);
            }
        }

        /// <summary>
        /// UNLINK is sent only for an entity that was actually in the table, and hostNode is
        /// cleared after sending.
        /// </summary>
        public void removeREntity(REntityInfo ei)
        {
            if (_remoteEntities.Remove(ei.entityId))
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Entity {0} is removed from node {1}", ei.entityId, remoteNodeId);
                _sendUnlink(ei);
                ei.hostNode = null;
            }
            else
            {
                _log.ErrorA("Can't find entity {0} in node {1}", ei.entityId, remoteNodeId);
            }
        }

        private void _sendLink(REntityInfo ei)
        {
            var d = new Dictionary<byte, object>();
            d.AddByteKey(0, ei.entityId);
            d.AddByteKey(1, network.thisServerNodeId);
            _makeRCall(EntityId.zeroEntity, (byte)2, d);
            if (_log.IsDebugEnabled)
                _log.Debug("LINK command for entity {0} sent from node {1}", ei.entityId, network.thisServerNodeId);
        }

        private void _sendUnlink(REntityInfo ei)
        {
            // After disconnection the UNLINK is skipped, while the entity has already been removed
            // from the table by removeREntity.
            if (endPoint != null && endPoint.connected)
            {
                var d = new Dictionary<byte, object>();
                d.AddByteKey(0, ei.entityId);
                d.AddByteKey(1, network.thisServerNodeId);
                _makeRCall(EntityId.zeroEntity, (byte)3, d);
                if (_log.IsDebugEnabled)
                    _log.Debug("UNLINK command for entity {0} sent from node {1}", ei.entityId, network.thisServerNodeId);
            }
            else
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("EndPoint disconnected. UNLINK command for entity {0} skiped", ei.entityId);
            }
        }

        class LEntityComparer : IComparer<LEntityBase>
        {
            public int Compare(LEntityBase lhs,LEntityBase rhs)
            {
                // Orders by id alone, so two entities with the same id count as one in
                // _localEntities.
                if (lhs.id == rhs.id)
                    return 0;
                if (lhs.id < rhs.id)
                    return -1;
                return 1;
            }
        }

        internal void addLEntity(LEntityBase le)
        {
            // _localEntities stays sorted by id. A miss returns the bitwise complement of the
            // insertion point: with ids 2, 5, 9 and a new id 7, BinarySearch returns ~2, and
            // Insert(~idx) places it at index 2, giving 2, 5, 7, 9.
            int idx = _localEntities.BinarySearch(le, _leComparer);
            if (idx >= 0)
            {
                _log.ErrorA("_localEntities of node {0} already contains LEntity {1}", remoteNodeId, le.id);
                return;
            }
            _localEntities.Insert(~idx, le);

            if (_log.IsDebugEnabled)
                _log.Debug("LEntity {0} added to node {1}", le.id, remoteNodeId);
        }

        internal void removeLEntity(LEntityBase le)
        {
            // Removal finds the entry by id with the same comparer, so this depends on the list
            // still being sorted.
            int idx = _localEntities.BinarySearch(le, _leComparer);
            if (idx < 0)
            {
                _log.ErrorA("_localEntities of node {0} does not contain LEntity {1}", this.remoteNodeId, le.id);
                return;
            }
            _localEntities.RemoveAt(idx);
            if (_log.IsDebugEnabled)
                _log.Debug("LEntity {0} removed from node {1}", le.id, remoteNodeId);
        }

        private void _detachLEntities()
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Detaching L-objects for node {0}", this.remoteNodeId);

            if (_localEntities.Count == 0)
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("No L-objects on node {0}", remoteNodeId);
                return;
            }
            // Each local entity is unlinked on the network side for this node's id, then the list
            // is cleared in one step.
            foreach (var le in _localEntities)
            {
                network.unlinkLEntity(le, remoteNodeId);
            }
            _localEntities.Clear();
        }

        public void sendBatch(byte methodId, List<int> clientNodes, List<long> eids, Dictionary<byte, object> data)
        {
            // One operation addressed to several client nodes and entity ids at once, with its own
            // call number and the sender's node id; no waiter is registered for it.
            var number = network.getNextCallNumber();
            var d = new Dictionary<byte, object>();
            d.AddByteKey((byte)74, clientNodes.ToArray());
            d.AddByteKey((byte)78, eids.ToArray());
            d.AddByteKey((byte)65, data);
            d.AddByteKey((byte)61, methodId);
            d.AddByteKey((byte)64, number);
            d.AddByteKey((byte)66, network.thisServerNodeId);
            ((EndPoint)_endPoint).sendOperation((byte)5, d);
        }
    }
}
