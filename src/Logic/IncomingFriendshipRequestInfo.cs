/*
 * Small holder classes that wrap friendship protocol messages, each keeping the message it was
 * built from in a public info field.
 */
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Pairs an incoming request with the manager's state for it, and both fields stay writable
    /// after construction.
    /// </summary>
    public class IncomingFriendshipRequestInfo
    {
        public FriendshipRequestInfo info;
        public FriendshipManager.RequestState requestState;

        public IncomingFriendshipRequestInfo(FriendshipRequestInfo info, FriendshipManager.RequestState requestState)
        {
            this.info = info;
            this.requestState = requestState;
        }
    }
    
    public class AcceptedFriendshipRequest
    {
        public HeroFriendshipAccepted info;

        public AcceptedFriendshipRequest(HeroFriendshipAccepted info)
        {
            this.info = info;
        }
    }

    public class RemoveFriendshipRequest
    {
        public HeroFriendshipRemoved info;

        public RemoveFriendshipRequest(HeroFriendshipRemoved info)
        {
            this.info = info;
        }
    }

    public class RejectedFriendshipRequest
    {
        public HeroFriendshipRejected info;

        public RejectedFriendshipRequest(HeroFriendshipRejected info)
        {
            this.info = info;
        }
    }
}
