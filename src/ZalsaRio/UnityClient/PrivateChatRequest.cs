namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// One request for a private chat with another client: its onRequestResult is the chat
	/// service's callback, and it hands the result to the LocationClient that asked.
	/// </summary>
	public class PrivateChatRequest
	{
		private LocationClient _owner;

		public PrivateChatRequest(LocationClient owner, int clientId)
		{
			_owner = owner;
			this.clientId = clientId;
		}

		public int clientId { get; private set; }

		/// <summary>
		/// result 0 means the chat was granted.
		/// </summary>
		public void onRequestResult(byte result, int status)
		{
			_owner.onRequestResult(this, result);
		}

		/// <summary>
		/// The text key of a refusal code: "MT_PrivateChatError_" followed by the code.
		/// </summary>
		public static string errorCodeToString(byte result)
		{
			return "MT_PrivateChatError_" + result;
		}
	}
}
