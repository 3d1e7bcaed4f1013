/*
 * Groups target client entities by the relay node that serves them, so one payload goes out once
 * per relay along with that relay's lists of client node ids and entity ids. Call addClient for
 * every target before sendData. sendData resolves each collected relay id through the network and
 * logs an error for any relay it cannot find.
 */
using System.Collections.Generic;
using Common.Logger;
using Network.Types;
using Network.Core.RClasses;

namespace Network.Core.Batch
{
    public class BatchSender
    {
        struct ClientInfo
        {
            public List<long> eids;
            public List<int> clientNodeIds;
        }

        Dictionary<int, ClientInfo> _relays = new Dictionary<int, ClientInfo>(16);

        NetworkBase _network;

        static Logger _log = Logger.get(typeof(BatchSender));

        public BatchSender(NetworkBase network)
        {
            _network = network;
        }

        public long addedClients
        {
            get { return _relays.Count; }
        }

        public void addClient(REntityBase re)
        {
            _log.Assert(Node.isClientNode(re.nodeId), "Only client nodes can be used for batch");
            // calling client identifier
            int relayNodeId = Node.getRelayNodeId(re.nodeId);

            ClientInfo ci;
            // ClientInfo is a struct, but its fields are list references. The copy stored in the
            // dictionary therefore shares the same lists, and the Adds below still reach the
            // stored entry, both on first creation and on later lookups.
            if (!_relays.TryGetValue(relayNodeId, out ci))
            {
                ci.clientNodeIds = new List<int>(256);
                ci.eids = new List<long>(256);
                _relays.Add(relayNodeId, ci);
            }

            // The two lists stay parallel: index i in eids and in clientNodeIds describes the same
            // entity and client.
            ci.eids.Add(re.entityId.value);
            ci.clientNodeIds.Add(re.nodeId);
        }

        public void sendData(byte methodId, Dictionary<byte, object> data)
        {
            foreach (var relay in _relays)
            {
                Node node = _network.getNodeById(relay.Key);
                if (node != null)
                {
                    node.sendBatch(methodId, relay.Value.clientNodeIds, relay.Value.eids, data);
                }
                else
                {
                    _log.Error("can't find relay node {0}", relay.Key);
                }
            }
        }
    }
}
