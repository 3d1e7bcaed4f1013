/*
 * Drives the clan invitation dialogs for both sides: invites received from the server and invites
 * this player sends to another hero. Incoming invites are queued with their arrival time, and only
 * one is shown at a time; the canInvite flag blocks a second dialog until the open one is
 * answered. Each answer removes that invite and calls _inviteNext, so the queue drains one dialog
 * after another. Outgoing invites are checked against the player's clan permission, a
 * per-time-window count and the clan size before a confirmation dialog sends them. Server replies
 * to both answers and requests go through _checkError.
 */
using System;
using System.Collections.Generic;
using SharedTypes;
using AI;
using Logic;
using Gui;

namespace Clans
{
    public class ClanInviteManager
    {
        /// <summary>
        /// The constructor is private, so instance() is the only way to get an object. No dialog is
        /// open yet, so the first queued invite can be shown at once.
        /// </summary>
        private ClanInviteManager()
        {
            canInvite = true;
        }
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanInviteManager));
        private static ClanInviteManager _clanInviteManager = null;
        /// <summary>
        /// False while an incoming invite dialog is on screen. _invite sets it to false, and the
        /// dialog callback sets it back to true before moving to the next invite.
        /// </summary>
        public bool canInvite { get; protected set; }

        /// <summary>
        /// Creates the single shared object on first use and returns it on every later call.
        /// </summary>
        public static ClanInviteManager instance()
        {
            if (_clanInviteManager == null)
                _clanInviteManager = new ClanInviteManager();
            return _clanInviteManager;
        }

        internal void clanInviteEvent(InviteClanData inviteClanData)
        {
            _log.Debug("clanInviteEvent({0})", inviteClanData.clanId);
            // The invite is not queued here. A task is added to the session instead, so the
            // queueing and any dialog it opens run when the session processes that task.
            GameCore.getSession().addTask(new UpdateCallbackTask(() => ClanInviteManager.instance()._addClanInvite(inviteClanData)));
        }

        protected void _addClanInvite(InviteClanData inviteClanData)
        {
            _log.Debug("_addClanInvite");
            // The arrival time is kept so expired invites can be dropped later. Dictionary.Add
            // throws ArgumentException if an equal key is still queued.
            _inviteCollection.Add(inviteClanData, DateTime.Now);
            // If a dialog is already open, the invite only waits in the queue. The next answer's
            // callback calls _inviteNext and picks it up then.
            if (canInvite)
                _inviteNext();
        }

        /// <summary>
        /// Scans the queue and removes each expired entry. It stops at the first entry that is
        /// still valid and shows it.
        /// </summary>
        protected void _inviteNext()
        {
            _log.Debug("_inviteNext");
            // The answer timeout, in seconds, read from the session's base coefficients.
            int timeLimit = GameCore.getSession().baseCoefficients.clan_inviteAnswerTimeout;
            if (_inviteCollection.Count > 0)
            {
                var enumerator = _inviteCollection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var pair = enumerator.Current;
                    TimeSpan timeSpan = DateTime.Now - pair.Value;
                    // Example: with a limit of 30, an invite received 40 s ago is removed, and one
                    // received 10 s ago is shown.
                    if (timeSpan.TotalSeconds > timeLimit)
                    {
                        _inviteCollection.Remove(pair.Key);
                        // A new enumerator is taken after each removal, so the scan starts over
                        // from the beginning of the changed dictionary.
                        enumerator = _inviteCollection.GetEnumerator();
                    }
                    else
                    {          
                        _invite(pair.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a Yes/No dialog for one invite. The callback is the only place that clears the
        /// invite and re-enables the queue.
        /// </summary>
        protected void _invite(InviteClanData inviteClanData)
        {
            _log.Debug("_invite");
            int timeLimit = GameCore.getSession().baseCoefficients.clan_inviteAnswerTimeout;
            if (canInvite)
            {
                LogicSession session = GameCore.getSession();
                // Cleared before the form opens, so an invite that arrives meanwhile is only
                // queued.
                canInvite = false;
                InfoMessageForm form = InfoMessageForm.show();
                form.setTitle("CIM_InviteTitle");
                // The clan's short name is shown wrapped in the configured prefix and suffix from
                // the base coefficients.
                form.setText("CIM_InviteContent",
                    session.baseCoefficients.clan_shortNamePrefix + inviteClanData.shortClanName + session.baseCoefficients.clan_shortNameSuffix,
                    inviteClanData.heroName,
                    inviteClanData.fullClanName
                );
                form.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, (InfoMessageForm.InfoButton button) =>
                {
                    if (button == InfoMessageForm.InfoButton.Yes)
                    {
                        // The time limit is checked again when the player answers. An invite that
                        // expired while the dialog was open shows a timeout message and is not
                        // sent.
                        if ((DateTime.Now - _inviteCollection[inviteClanData]).TotalSeconds > timeLimit)
                            _showError("CIM_InviteContentTimeout");
                        else
                        {
                            GameCore.getSession().serverLocation.inviteClanAnswer(inviteClanData.clanId, inviteClanData.heroId,
                                delegate(int result, int status)
                                {
                                    _log.Info("inviteClanAnswer({0}, {1})", result, status);
                                    // The invite is stored only for the length of _checkError, so
                                    // a ClanFull reply can name the clan.
                                    _currentInviteClanData = inviteClanData;
                                    _checkError(result, status);
                                    _currentInviteClanData = null;
                                }
                            );
                        }
                    }
                    // Runs for Yes and No alike, and after the timeout case too. The answered
                    // invite leaves the queue, and the next valid one is shown.
                    _inviteCollection.Remove(inviteClanData);
                    canInvite = true;
                    _inviteNext();
                }, null);
            }
        }

        /// <summary>
        /// Opens an OK-only dialog. The first argument is the text key, and any further arguments
        /// fill the text.
        /// </summary>
        protected void _showError(params object[] error)
        {
            InfoMessageForm form = InfoMessageForm.show();
            form.setTitle("CIM_InviteTitle");
            form.setText(error);
            form.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
        }

        protected void _checkError(int result, int status)
        {
            // Replies are only checked when status is 0, and only the listed codes produce a
            // message. Any other result is ignored.
            if (status == 0)
            {
                switch ((ClanActionErrorCode)result)
                {
                    case ClanActionErrorCode.LimitClanRequestInvite:
                        _showError("CIM_LimitClanRequestInvite");
                        break;
                    case ClanActionErrorCode.MinPlayerLevelLimit:
                        _showError("CIM_MinPlayerLevelLimit");
                        break;
                    case ClanActionErrorCode.ClanFull:
                        // _currentInviteClanData is set only inside the inviteClanAnswer callback.
                        // For a request from sendInvite it is null, so ClanFull shows nothing
                        // there.
                        if (_currentInviteClanData != null) _showError("CIM_ClanFull", _currentInviteClanData.fullClanName);
                        break;
                    case ClanActionErrorCode.InviteRequestNotFound:
                        _showError("CIM_InviteRequestNotFound");
                        break;
                    case ClanActionErrorCode.InviteRequestTimeout:
                        _showError("CIM_InviteRequestTimeout");
                        break;
                    case ClanActionErrorCode.PlayerAlreadyHaveClan:
                        _showError("CIM_PlayerAlreadyHaveClan");
                        break;
                }
            }
        }

        /// <summary>
        /// A clan member without the InviteInClan permission is stopped here, with only a log
        /// entry. A player with no clan description skips the permission check.
        /// </summary>
        public void sendInvite(ulong heroId, string heroName)
        {
            LogicSession session = GameCore.getSession();
            ClanDescription clanDescription = session.playerData.clanDescription;
            // if clan description found
            if (clanDescription != null && !clanDescription.checkPermission(ClanDescription.ClanAction.InviteInClan, session.playerData.description.heroId))
            {
                _log.Error("send invite permission denied!");
                return;
            }
            // Drops send times older than clan_inviteRequestTimeout, restarting the scan after
            // each removal. Only times inside the current window stay.
            var enumerator = _lastInvates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                TimeSpan timeSpan = DateTime.Now - enumerator.Current;
                if (timeSpan.TotalSeconds > session.baseCoefficients.clan_inviteRequestTimeout)
                {
                    _lastInvates.Remove(enumerator.Current);
                    enumerator = _lastInvates.GetEnumerator();
                }
            }
            // Example: with 3 invites per 60 s, three confirmed sends in the last minute block a
            // fourth, and a message shows both numbers.
            if (_lastInvates.Count >= session.baseCoefficients.clan_inviteCountPerTimeout)
            {
                InfoMessageForm form = InfoMessageForm.show();
                form.setTitle("CIM_InviteTitle");
                form.setText("CIM_TimeCountLimit", session.baseCoefficients.clan_inviteCountPerTimeout, session.baseCoefficients.clan_inviteRequestTimeout);
                form.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
            }
            else if (clanDescription != null && clanDescription.members != null && clanDescription.members.Count >= session.baseCoefficients.clan_maxMembersCount)
            {
                InfoMessageForm form = InfoMessageForm.show();
                form.setTitle("CIM_InviteTitle");
                form.setText("CIM_ClanFull", clanDescription.name);
                form.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
            }
            else
            {
                InfoMessageForm form = InfoMessageForm.show();
                form.setTitle("CIM_InviteTitle");
                form.setText("CIM_Confidence", heroName);
                // The request goes to the server only after the player confirms. The send time is
                // added to _lastInvates on confirmation.
                form.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, (InfoMessageForm.InfoButton button) =>
                {
                    if (button == InfoMessageForm.InfoButton.Yes)
                    {
                        // The time is recorded on Yes, before the server replies. A send that the
                        // server rejects still counts toward the limit.
                        _lastInvates.Add(DateTime.Now);
                        GameCore.getSession().serverLocation.inviteClanRequest(heroId,
                            delegate(int result, int status)
                            {
                                _log.Info("inviteClanRequest({0}, {1})", result, status);
                                _checkError(result, status);
                            }
                        );
                    }
                }, null);
            }
        }

        /// <summary>
        /// Shows the kicked-member notice, with the server's text put into the message.
        /// </summary>
        public void onClanMemberKick(StringDataStruct stringDataStruct)
        {
            InfoMessageForm form = InfoMessageForm.show();
            form.setTitle("CIM_InfoTitle");
            form.setText("CIM_InfoClanMemberKick", stringDataStruct.data);
            form.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
        }

        public void onClanDissolve(StringDataStruct stringDataStruct)
        {
            InfoMessageForm form = InfoMessageForm.show();
            form.setTitle("CIM_InfoTitle");
            form.setText("CIM_InfoClanDissolve", stringDataStruct.data);
            form.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
        }

        /// <summary>
        /// True only when the player has a clan description and is its leader.
        /// </summary>
        public bool isLeader()
        {
            ClanDescription clanDescription = GameCore.getSession().playerData.clanDescription;
            ulong myHeroId = GameCore.getSession().playerData.description.heroId;
            if (clanDescription != null && clanDescription.leaderHeroId == myHeroId)
                return true;
            return false;
        }

        /// <summary>
        /// The leader check comes first. Otherwise the first member entry with the player's hero id
        /// decides, and it is true only for OFFICER.
        /// </summary>
        public bool isLeaderOrOfficer()
        {
            ClanDescription clanDescription = GameCore.getSession().playerData.clanDescription;
            ulong myHeroId = GameCore.getSession().playerData.description.heroId;
            if (clanDescription != null)
            {
                if (clanDescription.leaderHeroId == myHeroId)
                    return true;
                if (clanDescription.members != null)
                foreach (ClanDescription.ClanMember member in clanDescription.members)
                {
                    if (member.heroId == myHeroId)
                        return (member.memberType == ClanDescription.ClanMember.MemberType.OFFICER);
                }
            }
            return false;
        }

        private InviteClanData _currentInviteClanData;

        /// <summary>
        /// Queued incoming invites, each mapped to the local time it arrived. Entries leave this
        /// queue on expiry or when the player answers.
        /// </summary>
        protected Dictionary<InviteClanData, DateTime> _inviteCollection = new Dictionary<InviteClanData, DateTime>();
        /// <summary>
        /// Local times of confirmed outgoing invites. sendInvite uses them to limit how many can be
        /// sent in one time window.
        /// </summary>
        private List<DateTime> _lastInvates = new List<DateTime>();
    }
}
