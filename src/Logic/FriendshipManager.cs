/*
 * Tracks the session's friendship requests and the server's friendship notices, and tells
 * listeners through parameterless events. incomingRequests is synced with the player description
 * in onUpdateHeroDescription, which the constructor hooks to heroDescUpdated. A local accept or
 * reject moves an entry from Incoming to Accepting or Rejecting and sends the server call; the
 * next description update that no longer lists the request sets Accepted or Rejected. Server
 * notices of accepts, rejects and removals go into separate lists that the count methods read and
 * the remove methods clear. waitForServerOperation marks a sent call until an update changes the
 * list.
 */
namespace Logic
{
    using AI;
    using Common;
    using Gui;
    using SharedTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class FriendshipManager
    {
        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(Logic.FriendshipManager));
        /// <summary>
        /// Entries are matched against the server's description with isEqual; Accepted entries stay
        /// until removeAcceptedIncomingRequests drops them.
        /// </summary>
        public List<IncomingFriendshipRequestInfo> incomingRequests = new List<IncomingFriendshipRequestInfo>();
        /// <summary>
        /// These three lists hold server notices and gain an entry only when the notice's client
        /// value is above zero.
        /// </summary>
        public List<AcceptedFriendshipRequest> acceptedRequests = new List<AcceptedFriendshipRequest>();
        public List<RemoveFriendshipRequest> removedRequests = new List<RemoveFriendshipRequest>();
        public List<RejectedFriendshipRequest> rejectedRequests = new List<RejectedFriendshipRequest>();
        private LogicSession _session;
        /// <summary>
        /// _onIncomingFriendshipAccept fires for both server accept notices and local accepts;
        /// _onIncomingFriendshipRejected fires for server reject notices, while
        /// _onIncomingFriendshipReject fires for local rejects.
        /// </summary>
        private event onIncomingFriendshipRequestFunc _onIncomingFriendshipAccept;

        private event onIncomingFriendshipRequestFunc _onIncomingFriendshipRejected;

        private event onIncomingFriendshipRequestFunc _onIncomingFriendshipRemove;

        private event onIncomingFriendshipRequestFunc _onIncomingFriendshipReject;

        private event onIncomingFriendshipRequestFunc _onIncomingFriendshipRequest;

        public FriendshipManager(LogicSession session)
        {
            this._session = session;
            // From here on, every hero description update reconciles incomingRequests.
            this._session.heroDescUpdated += new System.Action(this.onUpdateHeroDescription);
        }

        /// <summary>
        /// Handles the server's notice that a request was accepted: refreshes the friends panel
        /// when a location form exists, records the notice, fires the accept event and refreshes
        /// the mail button. A null notice does nothing.
        /// </summary>
        internal void acceptFriendshipRequest(HeroFriendshipAccepted request)
        {
            if (request != null)
            {
                if ((this._session != null) && (this._session.location != null))
                {
                    if (this._session.location.form != null)
                    {
                        GameCore.getSession().location.form.friendsPanel.RequestUpdateData();
                    }
                }
                // A notice with acceptedClient of zero still fires the event and refreshes the
                // button but is not counted.
                if (request.acceptedClient > 0)
                {
                    AcceptedFriendshipRequest item = new AcceptedFriendshipRequest(request);
                    this.acceptedRequests.Add(item);
                }
                if (this._onIncomingFriendshipAccept != null)
                {
                    this._onIncomingFriendshipAccept();
                }
                if ((this._session != null) && (this._session.location != null))
                {
                    if (this._session.location.form != null)
                    {
                        this._session.location.form.updateMailBtn();
                    }
                }
            }
        }

        /// <summary>
        /// Local accept of one request, ignored while the interface is locked. The entry must be
        /// the same object as requestInfo and still Incoming, so a second click on a request
        /// already Accepting finds nothing and sends no second call.
        /// </summary>
        internal void acceptIncomingFriendshipRequest(FriendshipRequestInfo requestInfo)
        {
            if ((this._session != null) && !this._session.isInterfaceLocked)
            {
                IncomingFriendshipRequestInfo info2 = this.incomingRequests.Find(item => object.ReferenceEquals(item.info, requestInfo) && (RequestState.Incoming == item.requestState));
                Debug.LogWarning("ACCEPTING");
                if (info2 != null)
                {
                    info2.requestState = RequestState.Accepting;
                    this.waitForServerOperation = true;
                    Debug.LogWarning("if (info != null)");
                    // The reply only refreshes the friends panel; result and status are not read,
                    // and the entry becomes Accepted only in onUpdateHeroDescription.
                    this._session.serverLocation.acceptFriendRequest((uint) requestInfo.fromPlayer, (result, status) => {
                        if ((this._session != null) && (this._session.location != null) && (this._session.location.form != null))
                        {
                            this._session.location.form.friendsPanel.RequestUpdateData();
                        }
                        Debug.LogWarning("ACCEPT TRUE!");
                    });
                    // Fires right after sending, before any server reply.
                    if (this._onIncomingFriendshipAccept != null)
                    {
                        this._onIncomingFriendshipAccept();
                    }
                    this._acceptFriendshipStatistic(info2.info);
                }
            }
        }

        /// <summary>
        /// One server call accepts everything; locally every entry is marked Accepting whatever its
        /// current state, and each is passed to the statistic hook. Does nothing when the interface
        /// is locked or the list is empty.
        /// </summary>
        public void acceptAllFriendshipRequests()
        {
            if (((this._session != null) && !this._session.isInterfaceLocked) && (this.incomingRequests.Count != 0))
            {
                this._session.serverLocation.acceptAllFriendRequest(null);
                this.waitForServerOperation = true;
                this.incomingRequests.ForEach(delegate (IncomingFriendshipRequestInfo request) {
                    request.requestState = RequestState.Accepting;
                    this._acceptFriendshipStatistic(request.info);
                });
                if (this._onIncomingFriendshipAccept != null)
                {
                    this._onIncomingFriendshipAccept();
                }
            }
        }

        private void _acceptFriendshipStatistic(FriendshipRequestInfo info)
        {
        }

        public int getAcceptsCount()
        {
            // Null check only; the lists are created with the object.
            return ((this.acceptedRequests == null) ? 0 : this.acceptedRequests.Count);
        }

        /// <summary>
        /// Counts only entries still Incoming: with three entries of which one is Accepting, this
        /// returns 2.
        /// </summary>
        public int getIncomingRequestsCount()
        {
            return ((!ReferenceEquals(this.incomingRequests, null)) ? this.incomingRequests.Count<IncomingFriendshipRequestInfo>(info => info.requestState == RequestState.Incoming) : 0);
        }

        public int getRejectedCount()
        {
            return ((this.rejectedRequests == null) ? 0 : this.rejectedRequests.Count);
        }

        public int getRemovedCount()
        {
            return ((this.removedRequests == null) ? 0 : this.removedRequests.Count);
        }

        internal bool hasIncomingAccepts()
        {
            return (this.getAcceptsCount() != 0);
        }

        internal bool hasIncomingRejecting()
        {
            return (this.getRejectedCount() != 0);
        }

        internal bool hasIncomingRemoves()
        {
            return (this.getRemovedCount() != 0);
        }

        internal bool hasIncomingRequests()
        {
            // True only while at least one entry is still Incoming; Accepting or Accepted entries
            // alone give false.
            return (!ReferenceEquals(this.incomingRequests, null) && (this.getIncomingRequestsCount() > 0));
        }

        /// <summary>
        /// Reconciles incomingRequests with the server's friendshipRequests list; does nothing when
        /// the description or that list is null.
        /// </summary>
        public void onUpdateHeroDescription()
        {
            if (this._session.playerData.description != null)
            {
                bool flag = false;
                if (this._session.playerData.description.friendshipRequests != null)
                {
                    // First pass handles local entries the server no longer lists; entries already
                    // Accepted, Rejected or Removed are left as they are.
                    for (int i = 0; i < this.incomingRequests.Count; i++)
                    {
                        IncomingFriendshipRequestInfo info = this.incomingRequests[i];
                        // Matched with isEqual on the server's entries, not by reference.
                        if (this._session.playerData.description.friendshipRequests.Find(r => r.isEqual(info.info)) == null)
                        {
                            // An Incoming entry that the server no longer lists is dropped here.
                            if (info.requestState == RequestState.Incoming)
                            {
                                this.incomingRequests.RemoveAt(i);
                                // Steps back after RemoveAt so the element shifted into slot i is
                                // checked: with [A, B] and only B listed, A is removed at i = 0, i
                                // becomes -1, and the loop checks B at 0.
                                i--;
                                flag = true;
                            }
                            else if (info.requestState == RequestState.Accepting)
                            {
                                // A pending local accept or reject is marked final once the
                                // server's description no longer lists the request.
                                info.requestState = RequestState.Accepted;
                                flag = true;
                            }
                            else if (info.requestState == RequestState.Rejecting)
                            {
                                info.requestState = RequestState.Rejected;
                                flag = true;
                            }
                        }
                    }
                    // Second pass adds every listed request with no local match as a new Incoming
                    // entry; one still matching an Accepting or Rejecting entry is not added
                    // again.
                    foreach (FriendshipRequestInfo info2 in this._session.playerData.description.friendshipRequests)
                    {
                        if (this.incomingRequests.Find(request => request.info.isEqual(info2)) == null)
                        {
                            this.incomingRequests.Add(new IncomingFriendshipRequestInfo(info2, RequestState.Incoming));
                            flag = true;
                        }
                    }
                    if (flag)
                    {
                        // Cleared only when the update changed something, so an update identical
                        // to the local list leaves a pending wait set.
                        this.waitForServerOperation = false;
                        if (this._onIncomingFriendshipRequest != null)
                        {
                            this._onIncomingFriendshipRequest();
                        }
                        if ((this._session != null) && (this._session.location != null))
                        {
                            if (this._session.location.form != null)
                            {
                                this._session.location.form.updateMailBtn();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the per-request reject, entries are removed at once rather than marked Rejecting,
        /// so a later description that still lists them adds them back as Incoming. Fires the
        /// request event, then the local reject event.
        /// </summary>
        public void rejectAllFriendshipRequests()
        {
            if (((this._session != null) && !this._session.isInterfaceLocked) && (this.incomingRequests.Count != 0))
            {
                this._session.serverLocation.rejectAllFriendRequest(null);
                this.waitForServerOperation = true;
                this.incomingRequests.Clear();
                if (this._onIncomingFriendshipRequest != null)
                {
                    this._onIncomingFriendshipRequest();
                }
                if (this._onIncomingFriendshipReject != null)
                {
                    this._onIncomingFriendshipReject();
                }
            }
        }

        /// <summary>
        /// Server notice that a request was rejected; it is counted only when rejectedClient is
        /// above zero, and unlike the accept and remove notices it does not refresh the friends
        /// panel.
        /// </summary>
        internal void rejectFriendshipRequest(HeroFriendshipRejected request)
        {
            if (request != null)
            {
                if (request.rejectedClient > 0)
                {
                    RejectedFriendshipRequest item = new RejectedFriendshipRequest(request);
                    this.rejectedRequests.Add(item);
                }
                if (this._onIncomingFriendshipRejected != null)
                {
                    this._onIncomingFriendshipRejected();
                }
                if ((this._session != null) && (this._session.location != null))
                {
                    if (this._session.location.form != null)
                    {
                        this._session.location.form.updateMailBtn();
                    }
                }
            }
        }

        /// <summary>
        /// Local reject of one request, with the same locking and same-object lookup as the accept.
        /// The server call passes no callback, and the entry becomes Rejected when a later
        /// description update no longer lists it.
        /// </summary>
        internal void rejectIncomingFriendshipRequest(FriendshipRequestInfo requestInfo)
        {
            if ((this._session != null) && !this._session.isInterfaceLocked)
            {
                IncomingFriendshipRequestInfo info = this.incomingRequests.Find(item => object.ReferenceEquals(item.info, requestInfo) && (RequestState.Incoming == item.requestState));
                if (info != null)
                {
                    info.requestState = RequestState.Rejecting;
                    this.waitForServerOperation = true;
                    this._session.serverLocation.rejectFriendRequest((uint) requestInfo.fromPlayer, null);
                    if (this._onIncomingFriendshipReject != null)
                    {
                        this._onIncomingFriendshipReject();
                    }
                }
            }
        }

        /// <summary>
        /// Server notice that a friendship was removed: refreshes the friends panel, counts the
        /// notice when removedClient is above zero, fires the remove event and refreshes the mail
        /// button.
        /// </summary>
        internal void removeFriendshipRequest(HeroFriendshipRemoved request)
        {
            if (request != null)
            {
                if ((this._session != null) && (this._session.location != null))
                {
                    if (this._session.location.form != null)
                    {
                        GameCore.getSession().location.form.friendsPanel.RequestUpdateData();
                    }
                }
                if (request.removedClient > 0)
                {
                    RemoveFriendshipRequest item = new RemoveFriendshipRequest(request);
                    this.removedRequests.Add(item);
                }
                if (this._onIncomingFriendshipRemove != null)
                {
                    this._onIncomingFriendshipRemove();
                }
                if ((this._session != null) && (this._session.location != null))
                {
                    if (this._session.location.form != null)
                    {
                        this._session.location.form.updateMailBtn();
                    }
                }
            }
        }

        /// <summary>
        /// Drops only Accepted entries; Rejected ones stay in the list.
        /// </summary>
        public void removeAcceptedIncomingRequests()
        {
            this.incomingRequests.RemoveAll(request => request.requestState == RequestState.Accepted);
        }

        public void removeAcceptedRequests()
        {
            this.acceptedRequests.Clear();
        }

        public void removeRejects()
        {
            this.rejectedRequests.Clear();
        }

        public void removeRemoveRequests()
        {
            this.removedRequests.Clear();
        }

        /// <summary>
        /// Drops every entry from the same player, matched by fromPlayer whatever its state, then
        /// fires the request event.
        /// </summary>
        public void removeRequest(FriendshipRequestInfo request)
        {
            if (request != null)
            {
                this.incomingRequests.RemoveAll(req => req.info.fromPlayer == request.fromPlayer);
                if (this._onIncomingFriendshipRequest != null)
                {
                    this._onIncomingFriendshipRequest();
                }
            }
        }

        /// <summary>
        /// The events are private, so listeners attach and detach through these Subscribe and
        /// Unsubscribe methods.
        /// </summary>
        public void SubscribeOnIncomingFriendshipAccept(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipAccept += callback;
        }

        public void SubscribeOnIncomingFriendshipRejected(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipRejected += callback;
        }

        public void SubscribeOnIncomingFriendshipRemove(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipRemove += callback;
        }

        public void SubscribeOnIncomingFriendshipRequest(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipRequest += callback;
        }

        public void UnsubscribeOnIncomingFriendshipAccept(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipAccept -= callback;
        }

        public void UnsubscribeOnIncomingFriendshipRejected(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipRejected -= callback;
        }

        public void UnsubscribeOnIncomingFriendshipRemove(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipRemove -= callback;
        }

        public void UnsubscribeOnIncomingFriendshipRequest(onIncomingFriendshipRequestFunc callback)
        {
            this._onIncomingFriendshipRequest -= callback;
        }

        /// <summary>
        /// Set when a server call is sent and cleared by onUpdateHeroDescription; only this class
        /// can change it.
        /// </summary>
        public bool waitForServerOperation { get; private set; }

        public delegate void onIncomingFriendshipRequestFunc();

        /// <summary>
        /// An entry moves from Incoming to Accepting to Accepted, or from Incoming to Rejecting to
        /// Rejected.
        /// </summary>
        public enum RequestState
        {
            Incoming,
            Accepting,
            Accepted,
            Rejecting,
            Rejected,
            Removed
        }
    }
}
