/*
 * Declares the serializable friendship messages: a request record with sender and time, a hero
 * request carrying the sender id, and accept, accepted, reject, rejected, remove and removed
 * records that each carry one int client id. Each type writes its fields through ISaver in
 * declaration order. Only the request record offers an equality check.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class FriendshipRequestInfo : IDataStruct
	{
		public ulong fromPlayer;
		public uint time;

		public FriendshipRequestInfo() 
		{}

		/// <summary>
		/// Compares both sender and time, so two requests from one player at different times count
		/// as different; other must not be null.
		/// </summary>
		public bool isEqual(FriendshipRequestInfo other) 
		{
			return (fromPlayer == other.fromPlayer) && (time == other.time);
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref fromPlayer);
			saver.Add(ref time);
		}
	}

	public class HeroFriendshipRequest : IDataStruct
	{
		public ulong fromPlayer;

		public HeroFriendshipRequest() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref fromPlayer);
		}
	}

	public class HeroFriendshipAccept : IDataStruct
	{
		public int acceptedClient;

		public HeroFriendshipAccept() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref acceptedClient);
		}	
	}
	
	public class HeroFriendshipAccepted : IDataStruct
	{
		public int acceptedClient;

		public HeroFriendshipAccepted() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref acceptedClient);
		}
	}

	public class HeroFriendshipReject : IDataStruct
	{
		public int rejectedClient;

		public HeroFriendshipReject() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref rejectedClient);
		}
	}

	public class HeroFriendshipRejected : IDataStruct
	{
		public int rejectedClient;

		public HeroFriendshipRejected() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref rejectedClient);
		}
	}

	public class HeroFriendshipRemove : IDataStruct
	{
		public int removedClient;

		public HeroFriendshipRemove() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref removedClient);
		}
	}
	
	public class HeroFriendshipRemoved : IDataStruct
	{
		public int removedClient;

		public HeroFriendshipRemoved() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref removedClient);
		}
	}
}
