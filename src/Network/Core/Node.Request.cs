/*
 * Holds what must happen once a connection to a remote node exists. A NodeRequest collects remote
 * entities, remote calls and client sub-requests while no Node is available. It then replays them
 * onto the Node in onGetNode, or discards them in onFailGetNode. addREntity, makeRCall and
 * addClientRequest only queue; nothing is sent until onGetNode runs. There the callback fires
 * first, then queued entities are attached, then deferred calls are replayed in the order they
 * were made, and last the client sub-requests go into the caller's list and are requested through
 * the relay's endpoint. ResponseWaiter is the record a Node registers per call number when a reply
 * is expected.
 */
using Common.Logger;
using Network.Core.RClasses;
using Network.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Network.Core
{
    /// <summary>
    /// Snapshot of the arguments of one makeRCall made before the node exists; onGetNode passes
    /// them unchanged to Node.makeRCall.
    /// </summary>
    internal class DefferedRCall
    {
        public EntityId rEntityId;
        public byte methodId;
        public Dictionary<byte, object> data;
        public IResponseProcessor responseProc;
        public Delegate userCallback;

        public DefferedRCall(EntityId rEntityId, byte methodId, Dictionary<byte, object> data, IResponseProcessor proc, Delegate userCallback) {
            this.rEntityId = rEntityId;
            this.methodId = methodId;
            this.data = data;
            this.responseProc = proc;
            this.userCallback = userCallback;
        }
    }

        public class NodeRequest : INode
    {
        public short requestId;

        public onGetNode callback;

        public string roleName;

        public EndPoint endPoint = null;

        public object listener = null;

        public bool clientNode = false;
        
        public bool waitForIncommingConnection;

        /// <summary>
        /// Created on the first addREntity; until then removeREntity logs an error and does
        /// nothing.
        /// </summary>
        private List<REntityInfo> _rEntities = null;
        private List<DefferedRCall> _defferedCalls = new List<DefferedRCall>(6);

        public double liveTime { get; private set; }
        public int nodeId { get; private set; }


        /// <summary>
        /// Without a node id, nodeId stays -1; the int overload is the one addClientRequest uses
        /// for client sub-requests.
        /// </summary>
        public NodeRequest()
        {
            nodeId = -1;
            liveTime = 0;
        }

        public NodeRequest(int nodeId)
        {
            liveTime = 0;
            this.nodeId = nodeId;
        }

        public void makeRCall(EntityId entityId, byte methodId, Dictionary<byte, object> data, IResponseProcessor responseProc, Delegate userCallback)
        {
            _defferedCalls.Add(new DefferedRCall(entityId, methodId, data, responseProc, userCallback));                
        }

        private static Logger _log = Logger.get(typeof (NodeRequest));

        public void addREntity(REntityInfo entity)
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Adding REntity {0} to request {1}", entity.entityId, this);
            if (_rEntities == null)
            {
                _rEntities = new List<REntityInfo>();
            }
            // Entities are matched by entityId, so adding the same id twice keeps the first
            // instance and leaves the second one's hostNode untouched.
            var id = _rEntities.FindIndex((ri) =>
            {
                return ri.entityId == entity.entityId;
            });
            if (id != -1)
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Entity {0} was already added.", entity.entityId);
                return;
            }
                _rEntities.Add(entity);
                // hostNode points to this request until _attachREntitiesToNode hands the entity to
                // the real Node, whose addREntity sets hostNode to that node.
                entity.hostNode = this;
            if (_log.IsDebugEnabled)
                _log.Debug("REntity {0} added to NodeRequest ({1},{2})", entity.entityId, this.nodeId, this.roleName);
        }

        public void removeREntity(REntityInfo info)
        {
            removeREntity(info.entityId);
        }

        public void removeREntity(EntityId id)
        {
            if (_rEntities == null)
            {
                _log.ErrorA("_rEntities didn't allocated");
                return;
            }
            var idx = _rEntities.FindIndex((re) =>  {return re.entityId == id;});
            if (idx != -1)
            {
                _rEntities[idx].hostNode = null;
                _rEntities.RemoveAt(idx);
                if (_log.IsDebugEnabled)
                    _log.Debug("REntity {0} removed from NodeRequest", id);
            }
            else
            {
                _log.ErrorA("Can't find entity with id {0} in node Request", id);
            }

        }

        private void _attachREntitiesToNode(Node node)
        {
            if (_log.IsDebugEnabled)
                _log.Debug("Attaching R-entities to node {0}", node);

            if (_rEntities != null)
            {
                foreach (var re in _rEntities)
                {
                    node.addREntity(re);
                }
                // Cleared after the handoff so a second onGetNode does not attach the same
                // entities again.
                _rEntities.Clear();
            }
        }

        public void onGetNode(Node node, List<NodeRequest> nodeRequest)
        {
            if (waitForIncommingConnection && _log.IsDebugEnabled)
                _log.Debug("Got node for Waiting connection request");
            if (callback != null)
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("Call to callback for node {0}", node);
                callback(node);
            }
            else
            {
                if (_log.IsDebugEnabled)
                    _log.Debug("callback == null. Call to callback skiped for node {0}", node);
            }

            _attachREntitiesToNode(node);

            // Replayed in queue order against the node just obtained; each call keeps its original
            // response processor and callback, so replies are handled as if the call had been made
            // directly on the node.
            for (int i = 0; i < _defferedCalls.Count; i++) {
                node.makeRCall(_defferedCalls[i].rEntityId, _defferedCalls[i].methodId, _defferedCalls[i].data, _defferedCalls[i].responseProc, _defferedCalls[i].userCallback);
            }
            _defferedCalls.Clear();

            // Sub-requests are appended to the caller's list so it can track them. Their node ids
            // go out in one request through the endpoint of the node just obtained, cast to the
            // concrete EndPoint.
            if (_requestToClient.Count > 0)
            {
                nodeRequest.AddRange(_requestToClient);
                var arr = new int[_requestToClient.Count];
                for (int i = 0; i < _requestToClient.Count; ++i)
                {
                    arr[i] = _requestToClient[i].nodeId;
                }
                var relayEndpt = (EndPoint)node.endPoint;
                relayEndpt.makeClientsRequest(arr);
                _requestToClient.Clear();
            }
        }

        private List<NodeRequest> _requestToClient = new List<NodeRequest>();
        public NodeRequest addClientRequest(int clientNodeId)
        {
            // Returns the existing sub-request for an id rather than a duplicate, so repeated
            // calls for client node 5 share one NodeRequest.
            int idx = _requestToClient.FindIndex((n) => { return n.nodeId == clientNodeId; });
            NodeRequest res = null;
            if (idx == -1)
            {
                res = new NodeRequest(clientNodeId);
                _requestToClient.Add(res);
            }
            else
            {
                res = _requestToClient[idx];
            }
            return res;
        }

        public void requestClientNodes(Node relayNode)
        {
            // Unlike onGetNode, asks the relay only for this request's own nodeId.
            var ids = new int[] {this.nodeId};
            var relayEndpt = (EndPoint)relayNode.endPoint;
            relayEndpt.makeClientsRequest(ids);
        }

        public void service(double dt)
        {
            // liveTime grows by each dt passed in; nothing here resets it.
            liveTime += dt;
        }

        public override string ToString()
        {
            return string.Format("rid:{0};node:{1};srvc:{2}", requestId, nodeId, roleName);
        }

        public void onFailGetNode()
        {
            // A null node tells the callback that the request failed.
            if (callback != null)
                callback(null);

            _disposeREntities();

            _defferedCalls.Clear();

            // Each client sub-request is failed too, recursively, before the list is emptied; the
            // deferred calls above were dropped without calling their callbacks.
            for (int i = 0; i < _requestToClient.Count; ++i)
            {
                _requestToClient[i].onFailGetNode();
            }
            _requestToClient.Clear();
        }

        private void _disposeREntities()
        {
            if (_log.IsDebugEnabled)
                _log.Debug("NodeRequest {0}: Disposing R-entities", this);
            if (_rEntities != null)
            {
                // Always takes the last entity; the loop ends only once REntityInfo.dispose
                // removes it from _rEntities, since nothing here does.
                while (_rEntities.Count > 0)
                {
                    var re = _rEntities.ElementAt(_rEntities.Count - 1);
                    REntityInfo.dispose(re);
                }
            }
        }
    }

    /// <summary>
    /// Per-call record that Node.makeRCall stores under its call number through
    /// network.addResponseWaiter, keeping the method, the node and the processor that turns the
    /// reply into a callback.
    /// </summary>
    class ResponseWaiter
    {
        public Delegate userCallback;
        public byte methodId;
        public Node node;
        public IResponseProcessor responseProccessor;
        public double liveTime = -1.0;
    }
}
