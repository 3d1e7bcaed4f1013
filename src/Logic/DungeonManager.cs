/*
 * Tracks dungeon invitations for the session's hero: requests received from other players, accepts
 * of the hero's own invitations, and the hero's dungeon list and invite cooldowns. Incoming
 * requests are re-synced from the hero description each time the session raises heroDescUpdated.
 * They move from Incoming to Accepting when the player accepts, and to Accepted once the request
 * drops out of the description. Server-driven methods update the cached HeroDungeons data. Changes
 * are announced through the two subscriber events, the dungeon friends form and the location
 * form's mail button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Logic;
using Common;
using AI;
using Gui;
using ZENRAVIA.Server.Times;

namespace Logic
{
    /// <summary>
    /// Pairs a received request with its local acceptance state.
    /// </summary>
    public class IncomingDungeonRequestInfo
    {
        public SharedTypes.DungeonRequestInfo info;
        public DungeonManager.RequestState requestState;
        public IncomingDungeonRequestInfo(SharedTypes.DungeonRequestInfo info, DungeonManager.RequestState requestState)
        {
            this.info = info;
            this.requestState = requestState;
        }
    }

    /// <summary>
    /// Wraps a server notice that a player accepted one of the hero's dungeon invitations. Entries
    /// stay in acceptedRequests until removeGiftedAcceptedRequests drops them.
    /// </summary>
    public class AcceptedHeroDungeonRequest
    {
        public SharedTypes.HeroDungeonRequest info;
        public AcceptedHeroDungeonRequest(SharedTypes.HeroDungeonRequest info)
        {
            this.info = info;
        }
    }

    public class DungeonManager
    {
        public delegate void onIncomingDungeonRequestFunc();

        private LogicSession _session;
        public List<IncomingDungeonRequestInfo> incomingRequests = new List<IncomingDungeonRequestInfo>();
        public List<AcceptedHeroDungeonRequest> acceptedRequests = new List<AcceptedHeroDungeonRequest>();
        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get( typeof( DungeonManager ) );

        public DungeonManager(LogicSession session)
        {
            _session = session;
            // Incoming requests are re-synced on each hero description update through this
            // subscription.
            _session.heroDescUpdated += new Action(onUpdateHeroDescription);
        }

        private event onIncomingDungeonRequestFunc _onIncomingDungeonRequest;
        private event onIncomingDungeonRequestFunc _onIncomingDungeonAccept;

        public void SubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc callback)
        {
            this._onIncomingDungeonRequest += callback;
        }

        public void UnsubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc callback)
        {
            this._onIncomingDungeonRequest -= callback;
        }

        public void SubscribeOnIncomingDungeonAccept(onIncomingDungeonRequestFunc callback)
        {
            this._onIncomingDungeonAccept += callback;
        }

        public void UnsubscribeOnIncomingDungeonAccept(onIncomingDungeonRequestFunc callback)
        {
            this._onIncomingDungeonAccept -= callback;
        }

        public enum RequestState
        {
            Incoming = 0,
            Accepting = 1,
            Accepted = 2
        }

        /// <summary>
        /// Set when an accept is sent to the server, and cleared by onUpdateHeroDescription once
        /// the tracked request list changes.
        /// </summary>
        public bool waitForServerOperation { get; private set; }

        internal void acceptIncomingDungeonRequest(SharedTypes.DungeonRequestInfo requestInfo)
        {
            if (this._session == null || this._session.isInterfaceLocked)
                return;

            // Matches the same DungeonRequestInfo object by reference, and only while it is still
            // Incoming, so a second accept of the same request does nothing.
            IncomingDungeonRequestInfo info = incomingRequests.Find(delegate(IncomingDungeonRequestInfo idri)
            {
                return (idri.info == requestInfo && RequestState.Incoming == idri.requestState);
            });
            if (info != null)
            {
                // The state changes and listeners are notified right away, before the server
                // replies. The server callback only deletes the social network app request, and
                // only on success.
                info.requestState = RequestState.Accepting;
                waitForServerOperation = true;
                _session.serverLocation.acceptDungeonRequest(requestInfo.fromPlayer, requestInfo.time,
                    delegate(bool result, int status)
                    {
                        if ( result == true )
                        {
                            SocialNetworkApi socNetApi = GameCore.getSocialNetworkApi();
                            if( socNetApi != null )
                            {
                                socNetApi.DeleteAppRequest( info.info.requestId );
                            }
                        }
                    }
                );

                if (this._onIncomingDungeonRequest != null)
                    this._onIncomingDungeonRequest();

                _acceptDungeonStatistics(info.info);
            }
        }

        private void _acceptDungeonStatistics(SharedTypes.DungeonRequestInfo info)
        {
            var api = GameCore.getSocialNetworkApi();
            if (api != null)
            {
                string st2 = string.Empty;
                string st3 = string.Empty;

                // st2 and st3 come from a session-held dictionary keyed by node id, whose values
                // are comma-separated. The first two parts are used, and both stay empty if the
                // entry is missing or has fewer than two parts.
                if (_session != null && _session._kontagent != null)
                {
                    string nodeId = info.nodeId.ToString();
                    if (_session._kontagent.dictionary.ContainsKey(nodeId))
                    {
                        string str = _session._kontagent.dictionary[nodeId];
                        string[] splitStr = str.Split(',');
                        if (splitStr.Length >= 2)
                        {
                            st2 = splitStr[0];
                            st3 = splitStr[1];
                        }
                    }
                }

                // The tag packs the hero id into the high 32 bits and the request time into the
                // low bits, printed as 16 hex digits. For example, hero 5 and time 0x10 give
                // '0000000500000010'.
                ulong tmp = (_session.playerData.description.heroId << 32);
                tmp += info.time;
                string uniqueTag = tmp.ToString("X16");
                List<PostParamPair> pair = new List<PostParamPair>();
                pair.Add(new PostParamPair("sender", info.fromPlayer.ToString()));
                pair.Add(new PostParamPair("st2", st2));
                pair.Add(new PostParamPair("st3", st3));
                pair.Add(new PostParamPair("uniqueTag", uniqueTag));
                api.SendStatisticsInfo("InviteResponse", "Dungeon", pair, null);
            }
        }

        public void acceptAllDungeonRequests()
        {
            if (this._session == null || this._session.isInterfaceLocked)
                return;

            if (incomingRequests.Count == 0)
                return;

            // One accept-all call goes to the server with no callback. The loop then marks every
            // entry in incomingRequests as Accepting, deletes its app request and sends
            // statistics, all without waiting for the server result.
            _session.serverLocation.acceptAllDungeonRequests(null);
            waitForServerOperation = true;

            SocialNetworkApi socNetApi = GameCore.getSocialNetworkApi();

            foreach (var info in incomingRequests)
            {
                info.requestState = RequestState.Accepting;
                if( socNetApi != null )
                {
                    socNetApi.DeleteAppRequest( info.info.requestId );
                }
                _acceptDungeonStatistics(info.info);
            }

            if (this._onIncomingDungeonRequest != null)
                this._onIncomingDungeonRequest();
        }

        private SharedTypes.HeroDungeons _dungeons;
        internal void onSetDungeons(SharedTypes.HeroDungeons dungeons)
        {
            _dungeons = dungeons;
        }

        /// <summary>
        /// Linear search by node and army id. Returns null when no dungeon data is loaded or
        /// nothing matches.
        /// </summary>
        public SharedTypes.HeroDungeonInfo getDungeonInfo(uint nodeId, uint armyId)
        {
            if (_dungeons != null && _dungeons.requests != null && _dungeons.requests.Count > 0)
            {
                foreach (SharedTypes.HeroDungeonInfo hdi in _dungeons.requests)
                {
                    if (hdi.nodeId == nodeId && hdi.armyId == armyId)
                    {
                        return hdi;
                    }
                }
            }
            return null;
        }

        public List<SharedTypes.DungeonRequestCooldown> getDungeonsCooldown()
        {
            // An empty cooldown list is reported as null, the same as missing data.
            if (_dungeons != null && _dungeons.cooldown != null && _dungeons.cooldown.Count > 0)
                return _dungeons.cooldown;

            return null;
        }

        internal void acceptDungeonRequest(SharedTypes.HeroDungeonRequest data)
        {
            if (data == null || _dungeons == null || _dungeons.requests == null)
                return;
            bool addRequest = true;
            // With needClientUpdate, the matching dungeon entry gets the new limit and the
            // accepting client, and the accept is recorded only if such an entry was found.
            // Without it, the accept is recorded directly. Either way, an entry is added only when
            // acceptedClient is positive.
            if (data.needClientUpdate)
            {
                addRequest = false;
                foreach (var hdi in _dungeons.requests)
                {
                    if (hdi.nodeId == data.nodeId && hdi.armyId == data.armyId)
                    {
                        hdi.limitCount = data.limitCount;
                        hdi.addFriend(data.acceptedClient);
                        addRequest = true;
                        break;
                    }
                }
            }
            if (addRequest == true && data.acceptedClient > 0)
            {
                AcceptedHeroDungeonRequest ahdr = new AcceptedHeroDungeonRequest(data);
                acceptedRequests.Add(ahdr);
            }
            // The GUI refresh and listeners run even when nothing was added.
            DungeonFriendsForm.updateData();

            if (this._onIncomingDungeonAccept != null)
                this._onIncomingDungeonAccept();

            if (_session != null && _session.location != null)
            {
                if (_session.location.form != null)
                {
                    _session.location.form.updateMailBtn();                   
                    _session.raiseArmiesChangedEvent();
                }
            }
        }

        internal void _cheat_tryAddFriend(uint armyId)
        {
            if (_dungeons == null || _dungeons.requests == null)
                return;

            // Finds the given army's dungeon at the current location node and sends a debug
            // command with its 1-based position in the request list, since index is incremented
            // before the comparison.
            uint nodeId = Logic.PlayerPersistentData.getGlobalNodeId( _session.location.uid, _session.location.currentNode.uid );
            int index = 0;
            foreach (SharedTypes.HeroDungeonInfo hdi in _dungeons.requests)
            {
                index++;
                if (hdi.nodeId == nodeId && hdi.armyId == armyId)
                {
                    GameCore.getSession().executeCheatCommand("/cmd dungeon " + index);
                    return;
                }
            }
        }

        internal void completeDungeonData(SharedTypes.HeroDungeonSimpleInfo data)
        {
            if (data == null || _dungeons == null || _dungeons.requests == null)
                return;

            int rlength = _dungeons.requests.Count;
            // Only the first matching dungeon entry is reset: its request id is cleared and its
            // accepted clients are emptied.
            for (int i = 0; i < rlength; ++i)
            {
                SharedTypes.HeroDungeonInfo hdi = _dungeons.requests[i];
                if (hdi.armyId == data.armyId && hdi.nodeId == data.nodeId)
                {
                    hdi.requestId = string.Empty;
                    hdi.acceptedClients.Clear();
                    break;
                }
            }

            // The dungeon army's stacks are then cleared on the player's node army and the
            // armies-changed event is raised. A missing army is only logged.
            SharedTypes.NodeArmyDescription node = _session.playerData.getNodeArmy(data.nodeId, data.armyId);
            if (node != null)
            {
                node.army.stacks.Clear();
                _session.raiseArmiesChangedEvent();
            }
            else
            {
                _Log.Error(string.Format("Dungeon army {0} not found in node {1}.", data.armyId, data.nodeId));
            }

        }

        //Own cooldown
        internal void updateDungeonInviteCooldown(SharedTypes.HeroDungeonsCooldown data)
        {
            if (data == null || _dungeons == null)
                return;

            // Replaces the whole cooldown list with the server's, then tells the dungeon friends
            // form to stop waiting and refresh.
            _dungeons.cooldown = data.cooldown;
            DungeonFriendsForm.stopWaitForRequests();
            DungeonFriendsForm.updateGuiState();
        }

        internal void checkExpiredDungeonCooldown(DateTime currTime)
        {
            if (_dungeons == null || _dungeons.cooldown == null || _dungeons.cooldown.Count == 0)
                return;

            // An entry expires once dungeonRequestCooldownHours have passed since its
            // cooldownDate, compared in Unix seconds. For example, 24 hours gives 86400 s, so a
            // date 90000 s ago is removed. The index advances only when nothing is removed, so
            // RemoveAt does not skip the next entry.
            int currentT = TimeManager.convertDateTimeToUnixTime(currTime);
            int expirationPeriod = GameCore.getSession().baseCoefficients.dungeonRequestCooldownHours * 3600;
            int index = 0;
            while (index < _dungeons.cooldown.Count)
            {
                SharedTypes.DungeonRequestCooldown expiredCooldown = _dungeons.cooldown[index];
                int deltaT = currentT - expiredCooldown.cooldownDate;
                if (deltaT >= expirationPeriod)
                    _dungeons.cooldown.RemoveAt(index);
                else
                    index++;
            }
        }

        public void onUpdateHeroDescription()
        {
            if (_session.playerData.description == null)
                return;

            bool changeState= false;
            if (_session.playerData.description.dungeonRequests == null)
                return;

            // The first pass checks tracked requests against the description. An Incoming request
            // no longer listed is dropped, and an Accepting one becomes Accepted and stays until
            // removeAcceptedIncomingRequests. i advances only when nothing is removed.
            for (int i = 0; i < incomingRequests.Count;)
            {   
                IncomingDungeonRequestInfo ir = incomingRequests[i];
                var requestInfo = _session.playerData.description.dungeonRequests.Find(delegate(SharedTypes.DungeonRequestInfo dri)
                {
                    return dri.isEqual(ir.info);
                });
                if (requestInfo == null)
                {
                    if (RequestState.Incoming == ir.requestState)
                    {
                        incomingRequests.RemoveAt(i);
                        changeState = true;
                        continue;
                    }
                    if (RequestState.Accepting == ir.requestState)
                    {
                        ir.requestState = RequestState.Accepted;
                        changeState = true;
                    }
                }

                i++;
            }

            // The second pass adds each described request that is not yet tracked as Incoming,
            // matching by isEqual rather than by reference.
            foreach (SharedTypes.DungeonRequestInfo dri in _session.playerData.description.dungeonRequests)
            {
                if (incomingRequests.Find(delegate(IncomingDungeonRequestInfo ir)
                {
                    return ir.info.isEqual(dri);
                }) == null)
                {
                    incomingRequests.Add(new IncomingDungeonRequestInfo(dri, RequestState.Incoming));
                    changeState = true;
                }
            }

            // Any addition, removal or Accepted transition clears waitForServerOperation and
            // notifies listeners.
            if (changeState == true)
            {
                waitForServerOperation = false;

                if (this._onIncomingDungeonRequest != null)
                    this._onIncomingDungeonRequest();


                if (_session.location != null && _session.location.form != null)
                {
                    _session.location.form.updateMailBtn();
                }
            }
        }

        public void trySendGift(SharedTypes.HeroDungeonRequest hdr)
        {
            if (this._session == null || this._session.isInterfaceLocked)
                return;

            // A gift is sent only when this exact request object, compared by reference, is among
            // the recorded accepts.
            AcceptedHeroDungeonRequest ahdr = acceptedRequests.Find(delegate(AcceptedHeroDungeonRequest ah)
            {
                return ah.info == hdr;
            });
            if (ahdr != null)
                _session.playerData.giftsManager.sendGiftInternal(hdr.acceptedClient);
        }

        internal bool hasIncomingRequests()
        {
            return (incomingRequests != null) ? (getIncomingRequestsCount() > 0) : false;
        }

        internal bool hasIncomingAccepts()
        {
            return getAcceptsCount() != 0;
        }

        public int getIncomingRequestsCount()
        {
            // Counts only requests that are still Incoming; Accepting and Accepted entries are
            // excluded.
            return incomingRequests == null ? 0 : incomingRequests.Count(delegate(IncomingDungeonRequestInfo info) 
            { 
                return info.requestState == RequestState.Incoming; 
            });
        }

        public int getAcceptsCount()
        {
            return acceptedRequests == null ? 0: acceptedRequests.Count;
        }

        public void removeAcceptedIncomingRequests()
        {
            // Accepted entries are kept after the sync that marks them and are cleared only here.
            incomingRequests.RemoveAll(delegate(IncomingDungeonRequestInfo idri)
            {
                return RequestState.Accepted == idri.requestState;
            });
        }

        public void removeGiftedAcceptedRequests()
        {
            // Drops accepts whose client can no longer receive a gift, according to the gifts
            // manager.
            acceptedRequests.RemoveAll(delegate(AcceptedHeroDungeonRequest ahdr)
            {
                return !_session.playerData.giftsManager.canSendGift(ahdr.info.acceptedClient);
            });
        }
    }
}
