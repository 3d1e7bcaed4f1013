/*
 * Byte codes for network operations and the numeric keys of their parameters.
 */
namespace Network.Core.Operations
{
    public enum OperationCode : byte
    {
        RCALL = 0,
        RCALL_RESPONSE = 1,
        NODE_ACKNOWLEDGE = 2,
        ADD_CLIENT_FROM_RELAY = 3,
        REMOVE_CLIENT_FROM_RELAY = 4,
        BATCH_RCALL = 5,
        REQUEST_CLIENT_FROM_RELAY = 6,
        NODE_CONNECTED_BY_NETWORK = 7,
        NODE_DISCONNECTED_BY_NETWORK = 8,
    
        // Server when detected errors in clients messages
        KICK_CLIENT = 9,

        /// <summary>
        /// COUNT takes the next implicit value, 10, which equals the number of operation codes
        /// above it.
        /// </summary>
        COUNT
    }

    public enum ParametersCode : byte
    {
        /// <summary>
        /// Parameter keys start at 61 rather than 0.
        /// </summary>
        RCALL_METHOD = 61,
        INVOCATION_ID = 62,
        RCALL_ENTITY = 63,
        RCALL_NUMBER = 64,
        RCALL_DATA = 65,
        RCALL_NODE_ID = 66,
        REPEAT_CMD_NUMBER_ID = 67,
        RCALL_TARGET_NODE_ID = 68,

        //event data for specified operations
        RCALL_EVENT_DATA = 69,
        /// <summary>
        /// RCALL_EVENT_DATA and these three names all equal 69, so they denote one parameter key
        /// and cannot be separate switch cases.
        /// </summary>
        RCALL_RESPONSE_EVENT_DATA = 69,
        ADD_CLIENT_EVENT_DATA = 69,
        REMOVE_CLIENT_EVENT_DATA = 69,

        NODE_ID = 70,
        NODE_SERVICE_NAME = 71,
        CLIENT_ID = 72,
        CLIENT_REQUEST_RESULT = 73,
        CLIENT_NODES = 74,

        // Additional parameters for CloseReason
        CLOSE_REASON = 75,
        CLOSE_REASON_CODE = 76,
        CLOSE_REASON_DATA = 77,

        CLIENT_EIDS = 78,
    }
}
