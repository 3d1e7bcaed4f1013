namespace Network.Core
{
	/// <summary>
	/// Keys of the operations a node sends to the relay: an RCALL (CommonAlgs.getRCallData) and a
	/// kick (EndPoint._getKickData). The RCALL keys mirror the RCALL event the relay passes on
	/// (RelayClient.OnEvent: 61 method, 63 entity, 64 call number, 65 args, 66 invoker node) and
	/// the kick keys follow ParametersCode. None of them is 62, the invocation id that
	/// RelayClient adds to every operation.
	/// </summary>
	public enum ParameterKey : byte
	{
		rcallee_method_Id = 61,
		rcallee_local_id = 63,
		call_number = 64,
		rpc_data = 65,
		source_endpoint_id = 66,
		target_endpoint_id = 68,

		KICK_CLIENT_NODE_ID = 72,
		reason = 76,
		KICK_MESSAGE = 77,
	}
}
