/*
 * Numeric keys and byte op codes used between the relay and its clients.
 */
namespace Network.Relay.Operations
{
    public enum RelayToClientEventParams
    {
        DATA = 61,
        REASON_CODE = 62,
        REASON_DATA = 63,
        NUMBER = 64,
    }

    public enum RelayToClientOps : byte
    {
        BEGIN = 10,
        RCALL = BEGIN,
        RCALL_RESPONSE = 11,
        REQUEST_NODE_BY_ID = 12,
        REQUEST_NODE_BY_NAME = 13,
        CLIENT_ACKNOWLEDGE = 14,
        LAST = 15,
        /// <summary>
        /// COUNT = LAST - BEGIN = 15 - 10 = 5, the number of ops from RCALL (10) to
        /// CLIENT_ACKNOWLEDGE (14), because LAST sits one past the final op.
        /// </summary>
        COUNT = LAST - BEGIN,
    }

    public enum RelaytoClientParameters : byte
    {
        NODE_ID = 61,
        INVOCATION_ID = 62,
        NODE_NAME = 63,
        CLIENT_ID = 64,
        RELAY_SECRET_KEY = 65,
        PROTOCOL_VERSION = 66,
        RELAY_ADDRESS = 67,
        RELAY_NAME = 68,
    }
}
