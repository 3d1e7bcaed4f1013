using System;
using System.Collections.Generic;

using Network.Types;
using NetworkRpcClass = Network.Core.RClasses.REntityBase;

namespace Network.Core
{
    static public class RMethodIds
    {
        /// <summary>
        /// Method ids above this are reserved; COMMIT_CHANGES reuses the maximum itself and
        /// APPLY_CHANGES takes the next byte.
        /// </summary>
        public const byte REGULAR_METHOD_ID_MAX = 225;
        public const byte APPLY_CHANGES = 226;
        /// <summary>
        /// Shares value 225 with REGULAR_METHOD_ID_MAX, so a regular method must not use id 225.
        /// </summary>
        public const byte COMMIT_CHANGES = REGULAR_METHOD_ID_MAX; 
    };

    public enum MethodIds : short
    {
        GET_RINTERFACE = 0,
        CREATE_ROBJ,
        LINK,
        UNLINK,
    }

    /// <summary>
    /// Positions in the object data array; COUNT gives its length, 4.
    /// </summary>
    public enum RObjectDataIndexes
    {
        ENTITY_ID_LOW = 0,
        ENTITY_ID_HI = 1,
        HOST_NODE_ID = 2,
        TYPE = 3,
        COUNT = 4
    }

    /// <summary>
    /// A field that can send only its changes: check isHasChanges, write with makeChanges, and read
    /// back with applyChanges, which reports success.
    /// </summary>
    public interface IRFieldOfType
    {
        bool isHasChanges { get; }
        void makeChanges(BinSaver.ManagedWriter writer);
        bool applyChanges(BinSaver.Reader reader);
    }

    public delegate void onGetNode(Node node);
    /// <summary>
    /// Every result callback carries a status next to the value; see S_CALLBACK and the E_CALLBACK
    /// codes.
    /// </summary>
    public delegate void onGetRInterface(NetworkRpcClass iterf, int status);

    public delegate void cbResultDictionary(Dictionary<Byte, Object> result, int status);
    public delegate void cbResultBool(bool result, int status);
    public delegate void cbResultString(string result, int status);
    public delegate void cbResultShort(short result, int status);
    public delegate void cbResultByte(byte result, int status);
    public delegate void cbResultInt(int result, int status);
    public delegate void cbResultLong(long result, int status);
    public delegate void cbResultFloat(float result, int status);
    public delegate void cbResultDouble(double result, int status);

    public interface INode
    {
        /// <summary>
        /// userCallback is a plain Delegate, so its signature must match what the response
        /// processor invokes.
        /// </summary>
        void makeRCall(
                EntityId entityId,
                byte methodId,
                Dictionary<byte, object> data,
                IResponseProcessor responseProc,
                Delegate userCallback
            );
        void addREntity(Core.RClasses.REntityInfo einfo);
        void removeREntity(Core.RClasses.REntityInfo einfo);
    }

    // CloseReason
    public enum CloseReason : byte
	{
		ACKNOWLEDGE_TIMEOUT = 0, //! < node can't receive ping call.
		FORCE_MAJOR = 1, //!< some error
		BAD_CLIENT_ACKNOWLEDGE = 2,
		BAD_SERVER_ACKNOWLEDGE = 3,
		INACTIVE_TIMEOUT = 4, //!< node is inactive.
		KICK_CLIENT = 5,
		REQUEST_UNKNOWN_NODE = 6, //!< user requested unknown node + some error probably.
		DOUBLE_ACKNOWLEDGE = 7, //!< need to kick this node.
		INVALID_OPERATION = 8,
		INCORRECT_NODE_BY_ID_REQUEST = 9, //!< RELAY specific in case of an incorrect node client requested by id.
		RELAY_AUTHORIZATION_FAILED = 10, //!< RELAY specific in case of bad client connects.
		INVALID_CLIENT_VERSION = 11, //!< RELAY specific in case of invalid client version is specified in client-to-relay connection steps.
		RELIABILITY_FAILURE = 12,
		EXECUTE_OPERATION_EXCEPTION = 13, //!< Some exception occured on server while executing operation
        SERVER_FAILURE = 14, // Internal error or other fault where connection is not required
        TOO_MUCH_OPERATIONS = 15, // Client is sending too much operations during small amount of time
        /// <summary>
        /// Any operation code at or above OperationCode.COUNT is rejected with this reason.
        /// </summary>
        UNKNOWN_OPERATION = 16, // For opCode > OperationCode::COUNT
	};

    public enum ServerKick
    {
        /// <summary>
        /// The only negative value; other kick reasons start at 0.
        /// </summary>
        SERVER_UNKNOWN_REASON = -1, // unknown reason
        SERVER_PLAYER_BANNED = 0,
        SERVER_NO_FREE_LOCATION_SRV = 1,
        SERVER_CONNECTED_FROM_OTHER_PLACE = 2,
	};

    public interface INetworkListener
    {
        // Поступил запрос на создание новго узла.
        void onNewNode(Node node);

        // Узел закрыт. Имеем полное право обращаться к Node объекту, пока не выйдем из метода. После обращений к node объект уничтожается.
        // Состояние объекта соответствует NodeState::CLOSED. После выхода из метода объект уничтожается.
		void onNodeClosed(Node node);

        // Потерян связанный с клиентом node (например разорвано соединение с транспортным сервером (релей)).
        // В зависимости от клиента, можно продолжать пытаться востановить узел или требовать ручного востановления, либо считать node закрытым.
        void onLostNode(int nodeId);
    }

    public enum Batching
    {
        /// <summary>
        /// Zero means batching is on, so a default value enables it.
        /// </summary>
        BATCH_ENABLED = 0,
        NO_BATCH = 1
    }

    public interface IEndPoint
    {
        NetworkBase getNetwork();

        bool connected { get; }

        void makeRCall(Dictionary<byte, object> data);
        void makeRCallResponse(Dictionary<byte, object> data);

        /// <summary>
        /// Builds the parameter map for a call; the result is then passed to makeRCall.
        /// </summary>
        Dictionary<byte, object> prepareRCallData(
                byte methodId,
                int remoteNodeId,
                EntityId entityId,
                int callNumber,
                Dictionary<byte, object> data
            );

        void service();

		int getLocalPort();
		string getRemoteIP();

        void closeConnection();

        Node getNodeById(int nodeId);
    }

    public interface ILocalEntityFactory
    {
        LEntityBase create(int typeId, Dictionary<byte, object> pars);
        LEntityBase create(object obj, int typeId);
        void destroy(LEntityBase entity);
    }

    /// <summary>
    /// Lets a callback say it has been cancelled so its result can be dropped.
    /// </summary>
    public interface IMayCancelCallback
    {
        bool isCancelCallback { get; }
    }
}

namespace Network.Client
{
    public delegate void onAcknowlede();

    public interface IPeerStateUser
    {
        void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message);
        void PeerStatusCallback(ExitGames.Client.Photon.StatusCode statusCode);
        /// <summary>
        /// Carries the CloseReason with its extra code and data from the disconnect.
        /// </summary>
        void onReasonedDisconnect(Network.Core.CloseReason reason, int code, string data);
    }
}
