/*
 * Abstract base for a connection to one remote computer. It tracks the main node reached over the
 * connection and further nodes behind it, keyed by their remoteNodeId. The first node added
 * becomes remoteNode; removing that node closes the connection, while removing any other node only
 * drops its dictionary entry. Subclasses supply the transport: calls, responses, operations, kicks
 * and connection state.
 */
using System.Collections.Generic;
using Network.Types;
using Common.Logger;

namespace Network.Core
{
	/// <summary>
	/// Class remote endpoint that contains client and server nodes
	/// </summary>
	public abstract class EndPoint : IEndPoint
	{
		Dictionary<int, Node> _nodes = new Dictionary<int, Node>();

		/// <summary> id of computer where this endpoint is deployed </summary>
		public int remoteNodeId { get; protected set; }

		/// <summary> name of remote nodeservice to connect. each server service can contain only services with unique name. </summary>
		public string remoteServiceName { get; protected set; }

		public EndPoint(int remoteNodeId, string remoteServiceName)
		{
			this.remoteNodeId = remoteNodeId;
			this.remoteServiceName = remoteServiceName;
		}

		public EndPoint(int remoteNodeId)
		{
			this.remoteNodeId = remoteNodeId;
		}

		public Dictionary<byte, object> prepareRCallData(byte methodId, int remoteNodeId, EntityId entityId, int callNumber, Dictionary<byte, object> data)
		{
			Dictionary<byte, object> rc = null;
			// Calls to a client node carry the target node id in the call data; calls to any other
			// node use the short form without source or target.
			if (Node.isClientNode(remoteNodeId))
			{
				rc = CommonAlgs.getRCallData(methodId, -1, remoteNodeId, entityId, callNumber, data);
			}
			else
			{
				rc = CommonAlgs.getRCallDataShort( methodId, entityId, callNumber, data);
			}
			return rc;
		}

		//тут будет трабл - ноды до конца не очистятся, так как из других релейных нод на них еще остались ссылки
		public void addNode(Node node)
		{
			// The first node added becomes the main node, and later ones go into the dictionary.
			// Adding a second node with the same remoteNodeId throws ArgumentException.
			if (remoteNode == null)
			{
				remoteNode = node;
			}
			else
			{
				_nodes.Add(node.remoteNodeId, node);
			}
		}

		public void removeNode(Node node)
		{
			// close connection if main node
			if (node.remoteNodeId == remoteNode.remoteNodeId)
			{
				if (_log.IsDebugEnabled)
					_log.Debug("Main node removing. close connection");
				closeConnection();
				remoteNode = null;
			}
			else
			{
				if (!_nodes.Remove(node.remoteNodeId))
				{
					_log.Error("Can't find node with id {0} in EndPoint remoteNode {1}, removeServiceName {2}"
						, node.remoteNodeId, remoteNodeId, remoteServiceName);
				}
			}
		}

		public Node remoteNode { get; private set; }

		public Node getNodeById(int nodeId)
		{
			// The main node is checked first, then the dictionary. A miss logs a warning and
			// returns null.
			if (remoteNode != null)
			{
				if (remoteNode.remoteNodeId == nodeId)
				{
					return remoteNode;
				}
			}

			Node rc = null;
			if (!_nodes.TryGetValue(nodeId, out rc))
			{
				_log.Warn("Server with node {0} can't find node with id {1}", getNetwork().thisServerNodeId, nodeId);
			}
			return rc;
		}

		protected Dictionary<byte, object> _getKickData(int clientNodeId, int reason, string data)
		{
			Dictionary<byte, object> rv = new Dictionary<byte, object>();
			rv.AddByteKey((byte)ParameterKey.KICK_CLIENT_NODE_ID, clientNodeId);
			rv.AddByteKey((byte) ParameterKey.reason, reason);
			rv.AddByteKey((byte)ParameterKey.KICK_MESSAGE, data);
			return rv;
		}

		/// <summary>
		/// nodes with id <= 0 - relay nodes.
		/// </summary>
		public void closeRelayClientNodes(INetworkListener networkListener)
		{
			// Only dictionary nodes are processed, not remoteNode. The listener is notified about
			// each node before that node is destroyed.
			if (_nodes.Count == 0)
			{
				if (_log.IsDebugEnabled)
					_log.Debug("Relay end point does not contain client nodes");
				return;
			}
			if (_log.IsDebugEnabled)
				_log.Debug("Relay end point contains client nodes");
			foreach (var n in _nodes)
			{
				if (networkListener != null)
				{
					networkListener.onNodeClosed(n.Value);
				}
				n.Value.destroy();
			}
		}

		public abstract Logger _log { get; }
		public abstract bool connected { get; }
		public abstract bool isMasterEndPoint { get; }

		public abstract void makeRCall(Dictionary<byte, object> data);
		public abstract void makeRCallResponse(Dictionary<byte, object> data);
		public abstract void sendOperation(byte opCode, Dictionary<byte, object> t);
		public abstract void closeConnection();
		public abstract void service();
		public abstract NetworkBase getNetwork();
		public abstract void makeClientsRequest(int[] nodes);
		public abstract void kickClient(int clientNodeId, int reason, string data);
		public abstract int getLocalPort();
		public abstract string getRemoteIP();
	}
}
