/*
 * Mirrors the server's castle attack log on the client as a list of IncomingCastleLog wrappers.
 * updateData reconciles that list with a server snapshot by logId: it drops entries the snapshot
 * lacks, adds new ones and replaces the rest. It then notifies subscribers and refreshes the mail
 * button of the location form. The removal methods clear entries locally and ask the castle
 * manager to clear everything up to the last log id. waitForServerOperation stays set until a
 * reply other than UnknownError arrives.
 */
using System.Collections.Generic;
using Common;
using ZENRAVIA.Server.Location.CastleManager;

namespace Logic
{
    public class CastleAttackLogManager
    {
        public class IncomingCastleLog
        {
            public SharedTypes.HeroCastleAttackLogItem message;

            public IncomingCastleLog(SharedTypes.HeroCastleAttackLogItem message)
            {
                this.message = message;
            }
        }

        private LogicSession _session;
        /// <summary>
        /// Private, so code outside the class reaches it only through the Subscribe and Unsubscribe
        /// methods below.
        /// </summary>
        private event onIncomingCastleAttackLogChangedFunc _onIncomingCastleAttackLogChanged;
        public readonly List<IncomingCastleLog> attackLog = new List<IncomingCastleLog>();

        /// <summary>
        /// Set when a clear request is sent; cleared by a reply that is not UnknownError or by
        /// updateData finding changes.
        /// </summary>
        public bool waitForServerOperation { get; private set; }

        /// <summary>
        /// Subscribe to get event about changes in log messages
        /// </summary>
        public void SubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleAttackLogChangedFunc callback)
        {
            _onIncomingCastleAttackLogChanged += callback;
        }

        /// <summary>
        /// Unsubscribe from event about changes in log messages. It is necessary to call this function for perevent memory leaks.
        /// </summary>
        public void UnsubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleAttackLogChangedFunc callback)
        {
            _onIncomingCastleAttackLogChanged -= callback;
        }

        public CastleAttackLogManager(LogicSession session)
        {
            this._session = session;
        }

        // Messages

        internal void updateData(SharedTypes.HeroCastleAttackLog heroCastleAttackLog)
        {
            SharedTypes.HeroCastleAttackLog cal = heroCastleAttackLog;
            if (cal == null) return;

            bool haveChanges = false;

            // The index only advances when an entry is kept, because RemoveAt shifts the following
            // entries down.
            for (int calindex = 0; calindex < attackLog.Count; )
            {
                IncomingCastleLog log = attackLog[calindex];
                SharedTypes.HeroCastleAttackLogItem itm = cal.items.Find(delegate(SharedTypes.HeroCastleAttackLogItem cali) { return cali.logId == log.message.logId; });
                if (itm == null)
                {
                    attackLog.RemoveAt(calindex);
                    haveChanges = true;
                    continue;
                }

                ++calindex;
            }

            foreach (SharedTypes.HeroCastleAttackLogItem m in cal.items)
            {
                IncomingCastleLog existLog = attackLog.Find(delegate(IncomingCastleLog icl) { return icl.message.logId == m.logId; });
                if (existLog == null)
                {
                    // New entries are appended in snapshot order after the surviving ones, which
                    // decides what _getLastLogId returns.
                    attackLog.Add(new IncomingCastleLog(m));
                }
                else
                {
                    existLog.message = m;
                }
                // Set for every snapshot item, so any snapshot with at least one item counts as a
                // change.
                haveChanges = true;
            }

            // Raise event only if there are any changes
            if (haveChanges)
            {
                waitForServerOperation = false;

                if (_onIncomingCastleAttackLogChanged != null)
                {
                    _onIncomingCastleAttackLogChanged();
                }

                // Refresh mail button
                if (_session.location != null)
                {
                    _session.location.form.updateMailBtn();
                }
            }
        }

        // Remove accepted messages
        public void removeAcceptedMessages()
        {
            // Local only: no server request is sent and no event is raised.
            attackLog.RemoveAll(icl => icl.message.isWin);
        }

        #region Logs

        internal bool hasIncomingLogMessages()
        {
            return attackLog != null ? getIncomingLogMessageCount() > 0 : false;
        }

        internal int getIncomingLogMessageCount()
        {
            return attackLog == null ? 0 : attackLog.Count;
        }

        /// <summary>
        /// Returns the logId of the last entry in list order, or 0 for an empty list; callers treat
        /// 0 as nothing to clear.
        /// </summary>
        private int _getLastLogId()
        {
            if (attackLog.Count == 0)
            {
                return 0;
            }

            IncomingCastleLog elastlog = attackLog[attackLog.Count - 1];
            return elastlog.message.logId;
        }

        /// <summary>
        /// Send request to delete all messages 
        /// </summary>
        internal void removeAllMessages()
        {
            int elastlodid = _getLastLogId();
            if (elastlodid == 0)
            {
                return;
            }

            // The local list is emptied before the request, and true asks the server to remove
            // everything up to that id.
            attackLog.Clear();
            _clearLogMessages(elastlodid, true);
        }

        /// <summary>
        /// remove all win messages on client and after this send request to server
        /// </summary>
        /// <param name="removeLocal">Did we need to remove locally?</param>
        internal void removeWinMessages(bool removeLocal)
        {
            int elastlodid = _getLastLogId();
            if (elastlodid == 0)
            {
                return;
            }

            bool hasWinMessages = false;
            foreach (IncomingCastleLog icl in attackLog)
            {
                hasWinMessages |= icl.message.isWin;
            }

            if (hasWinMessages)
            {
                _removeLocalLog(removeLocal);
                _clearLogMessages(elastlodid, false);
            }
        }

        /// <summary>
        /// Remove win messages from the local log
        /// </summary>
        private void _removeLocalLog(bool removeLocal)
        {
            if (removeLocal)
            {
                attackLog.RemoveAll(icl => icl.message.isWin);
            }
        }

        /// <summary>
        /// Send request on delete message
        /// </summary>
        private void _clearLogMessages(int logId, bool bRemoveAll)
        {
            waitForServerOperation = true;
            // An UnknownError reply leaves waitForServerOperation true and raises no event.
            _session.castleManager.onClearLogMessages(logId, bRemoveAll, delegate(SharedTypes.CastleLogOperationResult result, int status)
            {
                // Check result
                if (result.operationState != SharedTypes.CastleActionState.UnknownError)
                {
                    waitForServerOperation = false;
                    if (_onIncomingCastleAttackLogChanged != null)
                    {
                        _onIncomingCastleAttackLogChanged();
                    }
                }
            });

            // Raised right after sending so that views pick up the local removal and the waiting
            // flag; a successful reply raises it again.
            if (_onIncomingCastleAttackLogChanged != null)
            {
                _onIncomingCastleAttackLogChanged();
            }
        }
        #endregion

        public delegate void onIncomingCastleAttackLogChangedFunc();
    }
}
