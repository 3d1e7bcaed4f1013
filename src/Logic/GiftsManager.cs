/*
 * Mirrors the server's list of gifts received by the player and tracks the player's outgoing gift
 * limit and recipients. A gift moves from Incoming to Accepting when the player accepts it, and to
 * Accepted once a hero description update no longer lists it. An accepted entry can trigger a gift
 * back to its sender and stays until removeAcceptedGifts drops it. onUpdateHeroDescription,
 * subscribed to the session in the constructor, reconciles the local list with the server list,
 * while setGiftsState records a send result, the limit and the recipients. waitForServerOperation
 * is set by accept and send calls and cleared by reconciles or send results; subscribers are
 * notified after each change.
 */
using System.Collections.Generic;
using System.Linq;

namespace Logic
{
    public class GiftsManager
    {
        public enum GiftState
        {
            Incoming,
            Accepting,
            Accepted
        }

        /// <summary>
        /// Pairs a server gift record with its local acceptance state; tryAcceptGift and
        /// trySendGift match info by reference.
        /// </summary>
        public class IncomingGiftInfo
        {
            public SharedTypes.PlayerGiftInfo info;
            public GiftState giftState = GiftState.Incoming;

            public IncomingGiftInfo(SharedTypes.PlayerGiftInfo info, GiftState giftState)
            {
                this.info = info;
                this.giftState = giftState;
            }
        }

        /// <summary>
        /// Kept across description updates; entries leave either when the server drops a gift that
        /// is still Incoming or through removeAcceptedGifts.
        /// </summary>
        public readonly System.Collections.Generic.List<IncomingGiftInfo> incomingGifts = new List<IncomingGiftInfo>();

        public delegate void onIncomingGiftInfoChangedFunc();
        private event onIncomingGiftInfoChangedFunc _onIncomingGiftInfoChanged;

        private LogicSession _session;

        /// <summary>
        /// Starts at 0, so with an empty recipient list hasMaxGifts reports the limit reached (0
        /// &gt;= 0) until setGiftsState supplies a maximum.
        /// </summary>
        private uint _maxGiftsCount = 0;
        /// <summary>
        /// Ids of players already sent a gift; replaced from each counted send result, and the
        /// query methods treat a null list as holding no recipients.
        /// </summary>
        private List<int> _giftAllPlayers = new List<int>();

        public GiftsManager(LogicSession session)
        {
            _session = session;
            // Keeps the incoming list in step with every hero description the session publishes.
            _session.heroDescUpdated += onUpdateHeroDescription;
        }

        public void SubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc callback)
        {
            _onIncomingGiftInfoChanged += callback;
        }

        public void UnsubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc callback)
        {
            _onIncomingGiftInfoChanged -= callback;
        }

        /// <summary>
        /// Set by accept and send calls; cleared when a reconcile changes the list or when
        /// setGiftsState runs.
        /// </summary>
        public bool waitForServerOperation { get; private set; }

        public void onUpdateHeroDescription()
        {
            var heroDesc = _session.playerData.description;
            // With no description or no gift list, the local list is left as it is and nobody is
            // notified.
            if (null == heroDesc)
            {
                return;
            }

            var changed = false;

            if (null == heroDesc.gifts)
            {
                return;
            }

            // Remove incoming gifts deleted not from gui
            for (var j = 0; j < incomingGifts.Count; )
            {
                // j advances only when nothing was removed, because RemoveAt shifts the next entry
                // into slot j. Incoming gifts gone from the server are dropped, while Accepting
                // gifts gone from the server count as accepted and are kept. Entries are matched
                // with isEqual, not by reference.
                var igi = incomingGifts[j];
                if (GiftState.Incoming == igi.giftState)
                {
                    if (null == heroDesc.gifts.Find(pgi => pgi.isEqual(igi.info)))
                    {
                        incomingGifts.RemoveAt(j);
                        changed = true;
                        continue;
                    }
                }
                else if (GiftState.Accepting == igi.giftState)
                {
                    if (null == heroDesc.gifts.Find(pgi => pgi.isEqual(igi.info)))
                    {
                        igi.giftState = GiftState.Accepted;

                        changed = true;
                    }
                }
                ++j;
            }

            // Top up incoming gifts
            foreach (var pgi in heroDesc.gifts)
            {
                // Any server gift without a local match is appended as Incoming; an Accepting
                // entry still on the server matches here, so it is not added twice.
                if (null == incomingGifts.Find(igi => igi.info.isEqual(pgi)))
                {
                    incomingGifts.Add(new IncomingGiftInfo(pgi, GiftState.Incoming));
                    changed = true;
                }
            }

            // The wait flag is cleared and listeners run only when the reconcile changed
            // something.
            if (changed)
            {
                waitForServerOperation = false;
                if (null != _onIncomingGiftInfoChanged)
                {
                    _onIncomingGiftInfoChanged();
                }
                if (_session.location != null)
                {
                    _session.location.form.updateMailBtn();
                }
            }
        }

        public void tryAcceptGift(SharedTypes.PlayerGiftInfo pgi)
        {
            // Uses the global session rather than the one passed to the constructor; while the
            // interface is locked, the request is ignored.
            var session = GameCore.getSession();
            if (session == null || session.isInterfaceLocked)
            {
                return;
            }

            // Matches by reference, so pgi must be the same object stored in incomingGifts rather
            // than an equal copy, and only an Incoming entry qualifies.
            var igi = incomingGifts.Find(i => ((object)i.info == (object)pgi && GiftState.Incoming == i.giftState));
            if (null != igi)
            {
                // The state becomes Accepting before the server call, so a repeated call finds no
                // Incoming entry and does nothing; the wait flag takes the call's return value.
                igi.giftState = GiftState.Accepting;
                waitForServerOperation = session.acceptGiftFromPlayer(pgi.fromPlayer, pgi.time);
                if (null != _onIncomingGiftInfoChanged)
                {
                    _onIncomingGiftInfoChanged();
                }

                _sendGiftStat(pgi);
            }
        }

        private static void _sendGiftStat(SharedTypes.PlayerGiftInfo pgi)
        {
            var smi = GameCore.getSocialNetworkApi();
            if (null != smi)
            {
                // Builds a 64-bit tag with the sender id in the high 32 bits and the gift time in
                // the low 32 bits; e.g. sender 5 and time 16 give 0x0000000500000010, printed by
                // X16 as 0000000500000010.
                var uniqueId = (ulong)pgi.fromPlayer << 32;
                uniqueId += pgi.time;

                var uniqueTagString = uniqueId.ToString("X16");

                smi.SendStatisticsInfo(
                    "InviteResponse", 
                    "Gift", 
                    new List<PostParamPair>
                    {
                        new PostParamPair("sender", pgi.fromPlayer.ToString()),
                        new PostParamPair("uniqueTag", uniqueTagString)
                    },
                    null);
            }
        }

        public void trySendGift(SharedTypes.PlayerGiftInfo pgi)
        {
            if (null == _session || _session.isInterfaceLocked)
            {
                return;
            }

            // Only an Accepted gift, matched by reference, can be answered by sending a gift back
            // to its sender.
            var igi = incomingGifts.Find(i => ((object)i.info == (object)pgi && GiftState.Accepted == i.giftState));
            if (null != igi)
            {
                sendGiftInternal((int)pgi.fromPlayer);
            }
        }

        public void sendGiftInternal(int playerId)
        {
            // This method checks neither the limit nor any gift state, leaving that to callers
            // such as trySendGift; the flag is set before the request, and setGiftsState clears
            // it.
            waitForServerOperation = true;
            _session.serverLocation.sendGiftToPlayer(playerId);
            if (null != _onIncomingGiftInfoChanged)
            {
                _onIncomingGiftInfoChanged();
            }
        }

        public void removeAcceptedGifts()
        {
            // Subscribers are not notified of this removal.
            incomingGifts.RemoveAll(igi => GiftState.Accepted == igi.giftState);
        }

        internal void clearPlayersGift()
        {
            // Only the recipient list is cleared and the maximum is kept, so canSendGift becomes
            // true again unless the maximum is 0.
            _giftAllPlayers.Clear();

            if (null != _onIncomingGiftInfoChanged)
            {
                _onIncomingGiftInfoChanged();
            }
            
            // Queues the session's gifts-state refresh after notifying subscribers; setGiftsState
            // ends the same way.
            _session.addTask(new UpdateCallbackTask(_session.updateGiftsSate));
        }

        internal void setGiftsState(SharedTypes.GiftOperationResult result)
        {
            waitForServerOperation = false;
            // The server result code is read as the protocol enum; codes without a case below show
            // no message.
            var giftResult = (Protocol.GiftOperationError)result.operationResult;

            switch (giftResult)
            {
                case Protocol.GiftOperationError.AllOk:

                    var smi = GameCore.getSocialNetworkApi();
                    if (null != smi)
                    {
                        // Same tag layout as _sendGiftStat, but with the player's own hero id in
                        // the high half and the result's time in the low half.
                        var uniqueId = (ulong)_session.playerData.description.heroId << 32;
                        uniqueId += result.dateTime;

                        var uniqueTagString = uniqueId.ToString("X16");

                        smi.SendStatisticsInfo(
                            "InviteSent",
                            "Gift",
                            new List<PostParamPair> 
                            {
                                new PostParamPair("recipient", result.giftToPlayer.ToString()),
                                new PostParamPair("uniqueTag", uniqueTagString)
                            },
                            null);
                    }

                    break;
                case Protocol.GiftOperationError.GiftToPlayerAlreadySended:
                case Protocol.GiftOperationError.MaxGiftsPerDayExceeded:
                case Protocol.GiftOperationError.GiftNotFoundForPlayerLevel:
                case Protocol.GiftOperationError.CannotSendToHimself:
                case Protocol.GiftOperationError.GiftInternalServerError:

                    var infoMessageTask = new InfoMessageTask(
                        Gui.InfoMessageForm.DialogMode.OkOnly,
                        Gui.InfoMessageForm.BackType.Princess);

                    infoMessageTask.setTitle("MT_Error");
                    // The text key is built from the enum name, e.g. MaxGiftsPerDayExceeded gives
                    // MT_MaxGiftsPerDayExceeded.
                    infoMessageTask.setText("MT_" + giftResult.ToString());

                    _session.addTask(infoMessageTask);
                    break;
            }

            // For CannotSendToHimself and GiftInternalServerError, the previous limit and
            // recipients are kept; every other code, including ones without a case, replaces both,
            // and the list is taken by reference.
            if (giftResult != Protocol.GiftOperationError.CannotSendToHimself && giftResult != Protocol.GiftOperationError.GiftInternalServerError)
            {
                _maxGiftsCount = result.maxGiftsCount;
                _giftAllPlayers = result.giftAllPlayers;
            }

            if (null != _onIncomingGiftInfoChanged)
            {
                _onIncomingGiftInfoChanged();
            }

            _session.addTask(new UpdateCallbackTask(_session.updateGiftsSate));
        }

        internal bool hasMaxGifts()
        {
            // Compares as unsigned; e.g. 3 recipients with a maximum of 3 reports the limit
            // reached. A null list reports false.
            return _giftAllPlayers != null && (uint)_giftAllPlayers.Count >= _maxGiftsCount;
        }

        internal uint getMaxGifts()
        {
            return _maxGiftsCount;
        }

        internal int getPlayersGifts()
        {
            return _giftAllPlayers != null ? _giftAllPlayers.Count : 0;
        }

        internal bool hasGiftForPlayer(int clientId)
        {
            return (_giftAllPlayers != null) && _giftAllPlayers.Contains(clientId);
        }

        internal bool canSendGift(int clientId)
        {
            // True only when the player is under the limit and this recipient has not yet been
            // sent a gift.
            return !hasMaxGifts() && !hasGiftForPlayer(clientId);
        }

        internal bool hasIncomingGifts()
        {
            return incomingGifts != null && getIncomingGiftsCount() > 0;
        }

        internal int getIncomingGiftsCount()
        {
            // Counts only Incoming entries, so the count drops as soon as an accept starts, before
            // the server confirms it.
            return incomingGifts == null ? 0 
                : incomingGifts.Count(giftInfo => giftInfo.giftState == GiftState.Incoming);
        }

        internal void tryAcceptAllGigts()
        {
            var session = GameCore.getSession();
            if (session == null || session.isInterfaceLocked)
            {
                return;
            }

            // A single server call, with both parameters at their maximum values, stands in for
            // per-gift calls; every Incoming entry is then marked Accepting and reported, whatever
            // the call returned.
            waitForServerOperation = session.acceptGiftFromPlayer(ulong.MaxValue, uint.MaxValue);
            foreach (var igi in incomingGifts)
            {
                if (igi.giftState == GiftState.Incoming)
                {
                    igi.giftState = GiftState.Accepting;
                    _sendGiftStat(igi.info);

                }
            }
            if (null != _onIncomingGiftInfoChanged)
            {
                _onIncomingGiftInfoChanged();
            }
        }
    }
}
