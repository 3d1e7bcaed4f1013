/*
 * Builds the parameter dictionary for a remote call, keyed by ParameterKey bytes.
 * getRCallDataShort stores the payload, callee entity id, method id and call number. getRCallData
 * adds the source and target node ids on top of these, skipping any id passed as -1.
 */
using System.Collections.Generic;

namespace Network.Core
{
	public static class CommonAlgs
	{
        public static Dictionary<byte, object> getRCallData(byte methodId, int sourceNodeId, int targetNodeId,
            Types.EntityId entityId, int callNumber, Dictionary<byte, object> data)
        {
            Dictionary<byte, object> rc = getRCallDataShort(methodId, entityId, callNumber, data);

            // -1 means the id is left out, so it is written only when a real node id was passed.
            if (sourceNodeId != -1)
            {
                rc.AddByteKey((byte)ParameterKey.source_endpoint_id, sourceNodeId);
            }
            if (targetNodeId != -1)
            {
                rc.AddByteKey((byte)ParameterKey.target_endpoint_id, targetNodeId);
            }
            return rc;
        }

        public static Dictionary<byte, object> getRCallDataShort(byte methodId, Types.EntityId entityId, int callNumber, Dictionary<byte, object> data)
    	{
            Dictionary<byte, object> rc = new Dictionary<byte, object>();
            rc.AddByteKey((byte)ParameterKey.rpc_data, data);
            rc.AddByteKey((byte)ParameterKey.rcallee_local_id, entityId);
            rc.AddByteKey((byte)ParameterKey.rcallee_method_Id, methodId);
            rc.AddByteKey((byte)ParameterKey.call_number, callNumber );

    		return rc;
		}
    }
}
