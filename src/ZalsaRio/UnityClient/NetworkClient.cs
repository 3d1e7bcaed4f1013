/*
 * Holds one client's networking. The constructor builds the battle, location and chat client
 * objects and registers local and remote entity types with ClientNetwork. connectToFrontServer
 * tries TCP first and falls back to HTTP through the _onCantConnect delegate. A Connect status
 * sends an acknowledge; its callback registers the local objects and requests the lobby node.
 * Disconnects and reasoned closes become GameCore dialogs, and service must be called every tick
 * to drive both the network and the connect watchdog timer.
 */
using System;
using System.Collections.Generic;

using ExitGames.Client.Photon;

using UnityEngine;

using Common.Logger;

using Protocol;
using Network.Client;

using ZENRAVIA.Server.Location.ArmyManager;


using ZENRAVIA.Server.Battle;

namespace ZalsaRio.UnityClient
{
  /// <summary>
  /// Acts as the local entity factory for its own three client types and as the peer-state listener
  /// for ClientNetwork.
  /// </summary>
  public class NetworkClient: Network.Core.ILocalEntityFactory, Network.Client.IPeerStateUser
  {
    public NetworkClient(int clientId)
    {
      clientNetwork = new ClientNetwork(this);

			_clientId = clientId;
			// The object id is built from the numeric client id, so _clientId has to be assigned
			// first.
			_objectId = new ObjectId((UInt64)_clientId);
			
			_battleClient = new BattleClient();
			_locationClient = new LocationClient(this);
			_chatClient = new ChatClient(this);

			// Passing this makes create(object, int) the factory for these ids, so each id
			// registered here needs a matching branch there or create returns null.
			clientNetwork.registerType(BattleClient.typeId, this);
      clientNetwork.registerType(LocationClient.typeId, this);
      clientNetwork.registerType(ChatClient.typeId, this);

			// Each remote type id is paired with the factory that builds its proxy when the server
			// refers to that type.
			clientNetwork.registerRType(RIBattleClient._typeId, new Network.Core.RClasses.RemoteEntityFactory(RIBattleClient.remoteEntityFactoryFunc));
      clientNetwork.registerRType(RIChatClient._typeId, new Network.Core.RClasses.RemoteEntityFactory(RIChatClient.remoteEntityFactoryFunc));
      clientNetwork.registerRType(ZENRAVIA.Server.ChatServer.RIChatRoomForClient._typeId, new Network.Core.RClasses.RemoteEntityFactory(ZENRAVIA.Server.ChatServer.RIChatRoomForClient.remoteEntityFactoryFunc));
			clientNetwork.registerRType(AI.RAILocation._typeId, new Network.Core.RClasses.RemoteEntityFactory(AI.RAILocation.remoteEntityFactoryFunc));
      clientNetwork.registerRType(RBattleInstance._typeId, new Network.Core.RClasses.RemoteEntityFactory(RBattleInstance.remoteEntityFactoryFunc));
      clientNetwork.registerRType(ZENRAVIA.Server.Location.Neighbours.RINeighbourManager._typeId, new Network.Core.RClasses.RemoteEntityFactory(ZENRAVIA.Server.Location.Neighbours.RINeighbourManager.remoteEntityFactoryFunc));
      clientNetwork.registerRType(RIArmyManager._typeId, new Network.Core.RClasses.RemoteEntityFactory(RIArmyManager.remoteEntityFactoryFunc));
      clientNetwork.registerRType(ZENRAVIA.Server.Location.CastleManager.RICastleManager._typeId, new Network.Core.RClasses.RemoteEntityFactory(ZENRAVIA.Server.Location.CastleManager.RICastleManager.remoteEntityFactoryFunc));
      clientNetwork.registerRType(AI.RICustomSettings._typeId, new Network.Core.RClasses.RemoteEntityFactory(AI.RICustomSettings.remoteEntityFactoryFunc));
      clientNetwork.registerRType(ZENRAVIA.Server.Location.RIChatService._typeId, new Network.Core.RClasses.RemoteEntityFactory(ZENRAVIA.Server.Location.RIChatService.remoteEntityFactoryFunc));
    }
    

    #region public properties
    public ClientNetwork clientNetwork { get; private set; }
    
    public int clientId
    {
      get { return _clientId; }
    }
    
    public ObjectId objectId
    {
    	get { return _objectId; }
    }

		public RIBattleClient rBattleClient
		{
			// Looked up on every access through ClientNetwork using the battle type id and the
			// local instance, not cached here.
			get { return (RIBattleClient)clientNetwork.getRemotePtr(BattleClient.typeId, _battleClient); }
		}
		
		public BattleClient battleClient
		{
			get { return _battleClient; }
		}
    
    public ChatClient chatClient
    {
    	get { return _chatClient; }
    }

	  public RIChatClient getRChatClient()
	  {
	    return (RIChatClient)clientNetwork.getRemotePtr(ChatClient.typeId, _chatClient);
    }
    #endregion

    #region EventListener callbacks
    public void DebugReturn(DebugLevel level, string message)
    {
        // ERROR maps to Error and WARNING to Warn; every other level, including informational
        // ones, is logged at Debug.
        switch (level)
        {
            case DebugLevel.ERROR:
            {
                _log.Error(message);
                break;
            }
            case DebugLevel.WARNING:
            {
                _log.Warn(message);
                break;
            }
            default:
            {
                _log.Debug(message);
                break;
            }
        }
    }

    public void PeerStatusCallback(StatusCode statusCode)
    {
      switch (statusCode)
      {
        case StatusCode.Connect:
        {
          _connecting = false;
          _log.Info("Client connected to server");
          // Starts the handshake; _onAcknowledge continues it once the server answers.
          _sendAcknowledge();
       		// Dropping the pending HTTP fallback after a successful connect means a later
       		// disconnect shows a dialog instead of silently retrying over HTTP.
       		if (_onCantConnect != null)
				  {
					  _onCantConnect = null;
				  }
          break;
        }

        case StatusCode.Disconnect:
        case StatusCode.DisconnectByServer:
        case StatusCode.DisconnectByServerLogic:
        {
          _log.Warn("Client connection closed. Reason - {0}", statusCode);
          _finishConnectTimer();
          _log.Warn("Client connection closed");
					// While a fallback is still pending, a disconnect runs it instead of showing a
					// dialog.
					if (_onCantConnect != null)
					{
						_connecting = false;
						_onCantConnect();
					}
					else
					{
						string mapKey = "MT_DisconnectedFromServer_Tablet";
						
						// A disconnect that arrives before the Connect status counts as a failed
						// connection attempt, not a lost session.
						if (_connecting)
						{
							mapKey = "MT_CantConnectToServer";
							_connecting = false;
						}
						
  						GameCore.ShowDisconnectDialog(false, mapKey);
					}
          break;
        }

        case StatusCode.DisconnectByServerUserLimit:
        {
          GameCore.ShowDisconnectDialog(false, "MT_ReceiveAuthFull_Tablet");
          break;
        }

        // Only stops the watchdog and clears the connecting flag; no dialog or fallback is
        // triggered from this status.
        case StatusCode.ExceptionOnConnect:
        {
          _log.Warn("Client connection closed. Reason - {0}", statusCode);
          _finishConnectTimer();
          _connecting = false;
          break;
        }

        default:
        {
          _log.Error(string.Format("Not processed status: {0}", statusCode));
          break;
        }
      }
    }

    public void onReasonedDisconnect(Network.Core.CloseReason reason, int code, string data)
    {
      _log.Error("Client connection closed. Reason - {0}", reason);
      _finishConnectTimer();

			// A version mismatch shows its own dialog and skips the generic disconnect dialog.
			if (reason == Network.Core.CloseReason.INVALID_CLIENT_VERSION)
			{
        GameCore.ShowWrongVersionDialog();
        return;
      }

      if (reason == Network.Core.CloseReason.KICK_CLIENT)
      {
        var kickCode = (Network.Core.ServerKick) code;
        _log.Error("Client kick code - {0}, data - {1}", kickCode, data);

        if (kickCode == Network.Core.ServerKick.SERVER_PLAYER_BANNED)
        {
          // shows modal
          if (!string.IsNullOrEmpty(data))
          {
	     	 	  // data is expected as "banType:unixUnbanTime". For example "2:0" gives a
	     	 	  // permanent-ban message with subtype MESSAGE_SUBTYPE_BAN_2, while "0:…" gives
	     	 	  // the plain disconnected message. Any other shape falls through to the generic
	     	 	  // dialog, and int.Parse throws on non-numeric parts.
	     	 	  var split = data.Split(':');
          	if (split.Length == 2)
          	{
          	  var banType = int.Parse(split[0]);
          	  var unixUnbanTime = int.Parse(split[1]); 
							var localTime = ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(unixUnbanTime);
              string mess = Common.TextManager.Singleton.ParseAndFormat("MESSAGE_SUBTYPE_BAN_" + banType);
              string banMessage = banType > 0
                                    ? (unixUnbanTime > 0)
                                        ? Common.TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_BAN_SET", ZENRAVIA.Server.Times.TimeManager.getDateTimeString(localTime), mess)
                                        : Common.TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PERMANENT_BAN_SET", mess)
                                    : Common.TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DISCONNECTED", mess);
              GameCore.ShowDisconnectDialog(false, "MT_Template", banMessage);
						  return;
            } // if (split.Length == 2)
          } // if (!string.IsNullOrEmpty(data))
        } // if (kickCode == Network.Core.ServerKick.SERVER_PLAYER_BANNED)
      } // if (reason == Network.Core.CloseReason.KICK_CLIENT)

      // Reached for every reason not handled above, including kicks that are not a well-formed
      // ban.
      GameCore.ShowDisconnectDialog(false, "MT_DisconnectedFromServer_Tablet");
    }
    #endregion

    #region ILocalEntityFactory implementation
    public Network.Core.LEntityBase create(int typeId, Dictionary<byte, object> pars)
    {
			// Creation from a parameter dictionary is not supported; callers get null.
			_log.ErrorA("Method not implemented");
      return null;
    }

    /// <summary>
    /// obj is ignored. Location and battle wrappers are new on every call, but the chat wrapper is
    /// cached in _chatClient.L so repeated calls return the same instance.
    /// </summary>
    public Network.Core.LEntityBase create(object obj, int typeId)
		{
			Network.Core.LEntityBase entity = null;

			if (typeId == LocationClient.typeId)
			{
				entity = new LILocationClient(_locationClient);
			}
			else if (typeId == BattleClient.typeId)
			{
				entity = new LIBattleClient(_battleClient);
			}
			else if (typeId == ChatClient.typeId)
			{
				if (_chatClient.L == null)
        {
          _chatClient.L = new LIChatClient(_chatClient);
        }
				entity = _chatClient.L;
			}
			else
			{
				_log.ErrorA("Unknown type");
			}
			
			return entity;
		}

    /// <summary>
    /// Does nothing, so wrappers returned by create are not released here.
    /// </summary>
    public void destroy(Network.Core.LEntityBase entity)
    {
    }
    #endregion
    
    #region networking
    private void _initConnectTimer()
    {
 			_log.Debug("_initConnectTimer");
    	// Stops any earlier timer first, so only one watchdog is ever active.
    	_finishConnectTimer();
      _connectTimer = new Timer(50);
      // If the timer elapses before something stops it, the connection is closed and the attempt
      // counts as failed. This runs the HTTP fallback if one is pending, otherwise it shows
      // "MT_CantConnectUnknownReason_Tablet". A Connect status does not stop the timer; only
      // onKeyServerAction, a disconnect, ExceptionOnConnect or a reasoned disconnect does.
      _connectTimer.elapsed += () =>
      {
      	_log.Debug("_onConnectTimer");
        if (clientNetwork.connected)
        {
          closeConnection();
        }
        _finishConnectTimer();

        if (_onCantConnect != null)
				{
					_onCantConnect();
				}
				else
				{
					string mapKey = "MT_CantConnectUnknownReason";
						
					mapKey += "_Tablet";
  						
  					GameCore.ShowDisconnectDialog(false, mapKey);
				}        
        
      };
      _connectTimer.start();
    }

    private void _finishConnectTimer()
    {
      _log.Debug("_finishConnectTimer");
      if (_connectTimer != null)
      {
        _connectTimer.stop();
        _connectTimer = null;
      }
    }

    public delegate void onCantConnect();

    /// <summary>
    /// Needs at least one of relay and httpRelay. relayInt is stored as the address sent with the
    /// acknowledge. If relay is empty, _tryConnect makes no attempt, treats it as a failure and
    /// moves straight to httpRelay.
    /// </summary>
    public void connectToFrontServer(string relay, string relayInt, string httpRelay, string appName, string secretKey)
    {
      if (string.IsNullOrEmpty(relay) && string.IsNullOrEmpty(httpRelay))
      {
        _log.Error("Relay address is n't set");
        return;
      }

      if (string.IsNullOrEmpty(appName))
      {
        _log.Error("relay appName isn't set");
        return;
      }

      if (string.IsNullOrEmpty(secretKey))
      {
        _log.Error("relay secretKey isn't set");
        return;
      }

      _appAddress = relayInt;
      _appName = appName;
      _secretKey = secretKey;

      // The fallback clears itself before trying HTTP, so a second failure shows a dialog instead
      // of looping.
      _onCantConnect = () =>
      {
        _onCantConnect = null;
        _tryConnect(httpRelay, appName, ConnectionProtocol.Http);
      };
      
      _tryConnect(relay, appName, ConnectionProtocol.Tcp);
    }
    
    private void _tryConnect(string relay, string appName, ConnectionProtocol protocolType)
    {

      _log.Debug("Connecting to {0} {1} {2}", relay, appName, protocolType);

      bool isConnectionSuccessful = false;
      string mapKey = "MT_CantConnectUnknownReason";
      try
      {
        if (!string.IsNullOrEmpty(relay))
        {
          _connecting = true;
          // A true result only means the attempt started. The watchdog then bounds how long the
          // connect may take, and failures after this arrive through PeerStatusCallback.
          isConnectionSuccessful = clientNetwork.connect(relay, appName, protocolType);
          if (isConnectionSuccessful)
          {
            _initConnectTimer();
          }
        }
      }
      catch(Exception exception)
      {
        _log.Error("Connecting error {0}", exception.Message);
        isConnectionSuccessful = false;
        // A socket policy failure gets its own message key; every other exception keeps the
        // unknown-reason key.
        if (exception.Message.Contains("policy was found"))
        {
        	mapKey = "MT_CantConnectPolicyNotAccessible";
        }
        _connecting = false;
      }

      if (isConnectionSuccessful == false)
      {
				if (_onCantConnect != null)
				{
					_onCantConnect();
				}
				else
				{
					// For example "MT_CantConnectPolicyNotAccessible" becomes
					// "MT_CantConnectPolicyNotAccessible_Tablet".
					mapKey += "_Tablet";
  						
  					GameCore.ShowDisconnectDialog(false, mapKey);
				}
      }
    }
    
    public void closeConnection()
    {
      _log.Debug("Closing connection. Initiated by user");
      clientNetwork.closeConnection();
    }

    /// <summary>
    /// Must be pumped every tick. The watchdog only advances through this call, so it cannot fire
    /// if service stops being called.
    /// </summary>
    public void service(double dt, double time)
    {
      clientNetwork.service(dt, time);
      if (_connectTimer != null)
      {
        _connectTimer.service(dt, time);
      }
    }

    private void _sendAcknowledge()
    {
      _log.Debug("Sending acknoledge");
      // Sends the client id, secret key, protocol version, app address and app name stored by
      // connectToFrontServer, with _onAcknowledge as the reply callback.
      clientNetwork.sendAcknowledge(_clientId, _secretKey, VersionNumber.getProtocolVersionInt(), _appAddress, _appName, _onAcknowledge);
    }

    private void _onAcknowledge()
    {
      _log.Info("Client acknoledged. Register local objects");
		  // Battle and location clients are registered under names, while the chat client is only
		  // held with its type id.
		  clientNetwork.registerObject(_battleClient, BattleClient.typeId, "BattleClient");
      clientNetwork.registerObject(_locationClient, LocationClient.typeId, "LocationClient");
		  clientNetwork.holdObject(_chatClient, ChatClient.typeId);

      _log.Info("Sending connect to Lobby");
      // The lobby node reply is only logged by _onGetLobbyServer.
      sendConnectToServer("LobbySrv", _onGetLobbyServer);
    }

    public void sendConnectToServer(string serverName, Network.Core.onGetNode callback)
    {
      clientNetwork.requestNode(serverName, callback);
    }

    private void _onGetLobbyServer(Network.Core.Node node)
    {
      _log.Info("got lobby server");
    }

    /// <summary>
    /// This is the signal that ends the connect watchdog after a successful login path.
    /// </summary>
    public void onKeyServerAction()
    {
      _finishConnectTimer();
    }
    #endregion

    public void startChatWithFriend(int clientId)
    {
      _log.Debug("Starting chat with friend {0}", clientId);
      _locationClient.startChatWithFriend(clientId);
    }
  	
    private static Logger _log = Logger.get(typeof (NetworkClient));
    private BattleClient _battleClient;
    private LocationClient _locationClient;
    private ChatClient _chatClient;

    private const bool USE_TCP = true;
    
    private string _appAddress = string.Empty;
    private string _appName = string.Empty;
    private int _clientId = -1;
    private string _secretKey;
    private Timer _connectTimer;
    private bool _connecting;
		/// <summary>
		/// Non-null only from connectToFrontServer until a successful Connect or until the fallback
		/// runs.
		/// </summary>
		private onCantConnect _onCantConnect;
    /// <summary>
    /// Replaced in the constructor by an id derived from the client id.
    /// </summary>
    private ObjectId _objectId = ObjectId.invalidId;
  }
}
