/*
 * Carries one client connection to a relay server over a Photon peer, and passes what arrives on
 * to ClientNetwork. connect creates and configures the peer, and service must then be called
 * repeatedly: it pumps the peer and drops the link after a long silence. Outgoing operations go
 * through _sendOp, which stamps each one with a wrapping invocation id. Incoming events are picked
 * apart by code from nested parameter dictionaries and forwarded to the network object.
 * Node-request and acknowledge responses come back through OnOperationResponse. Status changes and
 * kicks are reported to the optional state user.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Common.Logger;
using ExitGames.Client.Photon;
using Network.Core;
using Network.Core.Operations;
using Network.Relay.Operations;
using Network.Types;
namespace Network.Client.Relay {
public class RelayClient : IPhotonPeerListener, IEndPoint {
	private ClientNetwork	_network = null;
	private PhotonPeer		_peer = null;
	private IPeerStateUser	_stateUser = null;
	private Logger			_log = Logger.@get(typeof(RelayClient));

	//--------------------------------------------------------------------------------------------------
	public RelayClient(	ClientNetwork net, IPeerStateUser stateUser) {
		_network = net;
		_peer = null;
		_stateUser = stateUser;
	}

	//--------------------------------------------------------------------------------------------------
	public int roundTripTime {
		// Reads _peer directly, so it requires connect to have been called first.
		get { return _peer.RoundTripTime; }
	}

	//--------------------------------------------------------------------------------------------------
	public bool connected {
		get { return	_peer!=null && _peer.PeerState==PeerStateValue.Connected;}
	}

	//--------------------------------------------------------------------------------------------------
	public bool connect(string serverAddress, string appID, ConnectionProtocol protocolType) {
		// Each call builds a new peer and replaces the previous reference. DisconnectTimeout is in
		// milliseconds and is also used by the silence check in service.
		_peer = new PhotonPeer(this, protocolType);
		_peer.CommandBufferSize = 1000;
		_peer.WarningSize = 1000;
		_peer.DisconnectTimeout = 50000;
		return _peer.Connect(serverAddress, appID);
	}

	//--------------------------------------------------------------------------------------------------
	public void closeConnection() {
		// Any exception from Disconnect is swallowed. The peer reference is kept afterwards.
		if(_peer != null) {
			try {
				_peer.Disconnect();
			}
			catch(Exception) {
			}
		}
	}

	//--------------------------------------------------------------------------------------------------
	public void service() {
		if(_peer != null) {
			// Photon does its sending and its callbacks (OnEvent, OnStatusChanged and so on)
			// inside Service, on the calling thread.
			_peer.Service();
			
			// Only applies once something has been received (timestamp above 0). With the last
			// receive at 10000 and local time 60001, the gap of 50001 exceeds the 50000 timeout,
			// so the peer disconnects.
			if(_peer.TimestampOfLastSocketReceive > 0 && _peer.LocalTimeInMilliSeconds-_peer.TimestampOfLastSocketReceive> _peer.DisconnectTimeout) {
				_peer.Disconnect();
			}
		}
	}

	//--------------------------------------------------------------------------------------------------
	private short _sendOp(RelayToClientOps code, Dictionary<byte, object> t) {
		short invocationId = GetNextInvocationId();
		// Dictionary.Add throws if key 62 is already present, so callers must not put their own
		// value under 62. The returned id lets callers match a later response.
		t.Add((byte)62, invocationId);
		_peer.OpCustom((byte)code, t, _network.realibility);
		return invocationId;
	}

	//--------------------------------------------------------------------------------------------------
	public void DebugReturn(DebugLevel level, string message) {
		// Both the forwarding and the console output happen only while a state user is set. After
		// a kick clears it, debug messages are dropped.
		if(_stateUser != null) {
			_stateUser.DebugReturn(level, message);
			Console.WriteLine(message);
		}

	}

	//--------------------------------------------------------------------------------------------------
	public void OnEvent(EventData photonEventData) {
		switch (photonEventData.Code) {
		case (byte)OperationCode.RCALL:// ACTION: 			event to make method call

			// Every case except KICK_CLIENT reads a nested dictionary stored under parameter 61.
			// Inside RCALL's nested dictionary, 61 is reused for the method id. A missing key or a
			// mismatched type makes these casts throw.
			Dictionary<byte, object> Ecargs = (Dictionary<byte, object>)((Dictionary<byte, object>)photonEventData.Parameters)[(byte)61];
			EntityId entityId = new EntityId(Ecargs, 63);
			byte methodid = (byte)Ecargs[(byte)61];
			int callNumber = (int)Ecargs[(byte)64];
			int invokerNId = (int)Ecargs[(byte)66];
			Dictionary<byte, object> args = (Dictionary<byte, object>)Ecargs[(byte)65];

			if(_log.IsDebugEnabled) {
				_log.Debug("Got RCALL. EntityId {0}, MethodId {1},callNumber {2}", entityId, methodid, callNumber);
			}

			// The local node id set by the acknowledge response is passed along as the call
			// target.
			_network.onRCall(this, entityId, methodid, args, _network.thisServerNodeId, invokerNId, callNumber);
			break;
		case (byte)OperationCode.RCALL_RESPONSE:// ACTION: 		          response from RCALL

			Dictionary<byte, object> RCargs = (Dictionary<byte, object>)((Dictionary<byte, object>)photonEventData.Parameters)[(byte)61];
			int callNumber2 = (int)RCargs[(byte)64];
			object returnValue = RCargs[(byte)65];

			if(_log.IsDebugEnabled) {
				_log.Debug("Got RCALL_RESPONSE. callNumber {0}", (object)callNumber2);
			}
			// The response is forwarded with -1 as its first argument, and the call number is used
			// to match it.
			_network.onRCallResponse(-1, callNumber2, returnValue);

			break;
		case (byte)OperationCode.NODE_CONNECTED_BY_NETWORK:
			
			Dictionary<byte, object> NCargs = (Dictionary<byte, object>)((Dictionary<byte, object>)photonEventData.Parameters)[(byte)61];
			int connectedNodeId = (int)NCargs[(byte)70];
			string connectedNodeSvcName = (string) NCargs[(byte)71];
			
			if(_log.IsDebugEnabled) {
				_log.Debug("Got node connected by network. NodeId {0},SrvcName {1}", connectedNodeId,connectedNodeSvcName);
			}
			_network.handleNodeConnectedByNetwork(connectedNodeId, connectedNodeSvcName);
			
			break;
		case (byte)OperationCode.NODE_DISCONNECTED_BY_NETWORK:
			
			Dictionary<byte, object> NDCargs = (Dictionary<byte, object>)((Dictionary<byte, object>)photonEventData.Parameters)[(byte)61];
			int disconnectedNodeId = (int)NDCargs[(byte)70];
			
			if(_log.IsDebugEnabled) {
				_log.Debug("Got node disconnected by network. NodeId {0}", disconnectedNodeId);
			}
			_network.removeNode(disconnectedNodeId);
			
			break;
		case (byte)OperationCode.KICK_CLIENT://'kick client'
			// Kick values are read from the event's top-level parameters, not from a nested
			// dictionary.
			CloseReason reasonCode = (CloseReason)((byte)photonEventData[(byte)61]);
			int reason = (int)photonEventData[(byte)62];
			string data = (string)photonEventData[(byte)63];

			if(_log.IsDebugEnabled) {
				_log.Debug("Got close reason - {0}", reasonCode);
			}
			_onKickClient(reasonCode, reason, data);

			break;

		default:
			_log.ErrorA("Unknown event code {0}", new object[]{(OperationCode) photonEventData.Code});
			break;

		}
	}

	//--------------------------------------------------------------------------------------------------
	public void OnOperationResponse(OperationResponse operationResponse) {
		// The by-id and by-name requests share one handler. Other operation codes are ignored, and
		// the return code is passed on without being checked here.
		switch(operationResponse.OperationCode) {
		case (byte)RelayToClientOps.REQUEST_NODE_BY_ID:
		case (byte)RelayToClientOps.REQUEST_NODE_BY_NAME:
			_handleNodeRequestResponse(operationResponse.ReturnCode, (Dictionary<byte, object>) operationResponse.Parameters);
			break;

		case (byte)RelayToClientOps.CLIENT_ACKNOWLEDGE:
			_handleAcknoledgeResponse(operationResponse.ReturnCode, (Dictionary<byte, object>) operationResponse.Parameters);
			break;
		}
	}

	//--------------------------------------------------------------------------------------------------
	public void OnStatusChanged(StatusCode statusCode) {
		// Only these four statuses notify the network of a disconnect. Every status, handled or
		// not, is still passed to the state user below.
		switch(statusCode) {
		case StatusCode.Disconnect:
		case StatusCode.DisconnectByServer:
		case StatusCode.DisconnectByServerUserLimit:
		case StatusCode.DisconnectByServerLogic:
			if(_log.IsDebugEnabled) {
				_log.Debug("Connection closed by network protocol");
			}
			_network.onDisconnect();
			break;
		default:
			_log.Debug(string.Format("Not processed status: {0}",statusCode));
			break;
		}
		
		if(_stateUser != null) {
			_stateUser.PeerStatusCallback(statusCode);
		}
	}

	//--------------------------------------------------------------------------------------------------
	public NetworkBase getNetwork() {
		return _network;
	}

	//--------------------------------------------------------------------------------------------------
	public void makeRCall(Dictionary<byte, object> data) {

		// Outgoing remote calls use the BEGIN operation code, not an RCALL code.
		_sendOp(RelayToClientOps.BEGIN, data);
	}

	//--------------------------------------------------------------------------------------------------
	public void makeRCallResponse(Dictionary<byte, object> data) {
		_sendOp(RelayToClientOps.RCALL_RESPONSE, data);
	}

	//--------------------------------------------------------------------------------------------------
	public int getLocalPort() {
		// Always throws; this endpoint exposes no local port.
		throw new NotSupportedException();
	}

	//--------------------------------------------------------------------------------------------------
	public string getRemoteIP() {
		if(_peer != null) {
			return _peer.ServerAddress;
		}
		return String.Empty;
	}

	//--------------------------------------------------------------------------------------------------
	private void _onKickClient(CloseReason reason, int reasonCode, string data) {
		// Acts only on the first kick, because the state user is cleared right after reporting it.
		// The CloseReason and the int code are passed in the order the state user's method takes
		// them.
		if(_stateUser != null)
		{
			_stateUser.onReasonedDisconnect(reason, reasonCode, data);
			_stateUser = null;
			_network.closeConnection();
		}
	}

	//--------------------------------------------------------------------------------------------------
	internal short requestNode(string roleName) {
		Dictionary<byte,object> data = new Dictionary<byte, object>();
		// Role name under key 63; the by-id overload below uses key 61 instead.
		data.Add((byte)63, roleName);
		return _sendOp(RelayToClientOps.REQUEST_NODE_BY_NAME, data);
	}

	//--------------------------------------------------------------------------------------------------
	internal short requestNode(int nodeId) {
		Dictionary<byte,object> data = new Dictionary<byte, object>();
		data.Add((byte)61, nodeId);
		return _sendOp(RelayToClientOps.REQUEST_NODE_BY_ID, data);
	}

	//--------------------------------------------------------------------------------------------------
	public void sendAcknowledge(int clientId, string secretKey, int version, string relayAddress, string relayName, onAcknowlede callback) {
		// The callback is added to a multicast delegate and never removed here, so each call adds
		// one more handler to the acknowledge reply.
		cbAck += callback;
		Dictionary<byte,object> data = new Dictionary<byte, object>();
		data.Add((byte)64, clientId);
		// A null secret key is sent as an empty string.
		data.Add((byte)65, secretKey == null ? string.Empty : secretKey);
		data.Add((byte)66, version);
		data.Add((byte)67, relayAddress);
		data.Add((byte)68, relayName);
		_sendOp(RelayToClientOps.CLIENT_ACKNOWLEDGE, data);
	}

	//--------------------------------------------------------------------------------------------------
	private void _handleNodeRequestResponse(short returnCode, Dictionary<byte, object> returnValues) {
		NodeRequestResponse nrr = new NodeRequestResponse(returnCode, returnValues);
		_network.onNodeRequestResponse(nrr);
	}

	//--------------------------------------------------------------------------------------------------
	private onAcknowlede cbAck = null;
	private void _handleAcknoledgeResponse(int returnCode, Dictionary<byte,object> returnValues) {
		// Reads the assigned node id from key 61 whatever the return code is. It is stored before
		// the network is notified, so the callbacks already see it.
		int myNodeId = (int)returnValues[(byte)61];

		if(_log.IsDebugEnabled) {
			_log.Debug("Handle Acknoledge. My node id {0}", myNodeId);
		}
		
		_network.thisServerNodeId = myNodeId;
		_network.onAcknowledeResponse(cbAck);
	}

	//--------------------------------------------------------------------------------------------------
	public Dictionary<byte, object> prepareRCallData(byte methodId, int remoteNodeId, EntityId entityId, int callNumber, Dictionary<byte, object> data) {
		// Passes -1 as the second argument to the shared builder.
		Dictionary<byte, object> rdata = CommonAlgs.getRCallData(methodId, -1, remoteNodeId, entityId, callNumber, data);
		return rdata;
	}

	public Node getNodeById(int nodeId) {
		return _network.getNodeById(nodeId);
	}

	//--------------------------------------------------------------------------------------------------
	internal PhotonPeer getPhotonPeer() {
		return _peer;
	}

	//--------------------------------------------------------------------------------------------------
	short invocationId = 0;

	/// <summary>
	/// Pre-increments, so the first id is 1. After 32767 it moves explicitly to -32768 and keeps
	/// climbing: 32767, -32768, -32767.
	/// </summary>
	short GetNextInvocationId() {
		if(invocationId == short.MaxValue) {
			invocationId = short.MinValue;
		}
		else {
			invocationId++;
		}
		return invocationId;
	}

}
}
