/*
 * Mail-list entry for friendship events: an incoming request, an accept, a removal or a rejection.
 * The mode is fixed in the constructor, and each update method refuses data for any other mode by
 * logging an error and returning. An update stores the event info, clears cached player data when
 * the other player changes, sets _senderHeroId to that player's id, sets up the controls for the
 * mode and reloads player info through inherited helpers. Clicks have an effect only in request
 * mode, where accept and reject are passed to the session's friendship manager.
 */
namespace Gui
{
using Common;
using Logic;
using UnityEngine;
using Protocol;

public sealed class FriendshipMessageWidget : MailMessageWidget
{
	public const string _avatarPath = "textures/units_avatars/";

    public enum Mode
    {
        Unknown,
        Request,
        Accept,
        Remove,
        Rejected
    }

	private SharedTypes.FriendshipRequestInfo _requestInfo;
	private SharedTypes.HeroFriendshipAccepted _acceptInfo;
	private SharedTypes.HeroFriendshipRemoved _removeInfo;
    private SharedTypes.HeroFriendshipRejected _rejectedInfo;

	private Mode _mode;

	[Widget.BindWidget("rejectButton")]
	private ButtonExWidget _rejectButton;
	[Widget.BindWidget("messageIcon")]
	private ImageWidget _messageIcon;

	private static Common.Logger.Logger _log = Common.Logger.Logger.get( typeof(FriendshipMessageWidget) );

	public FriendshipMessageWidget(Mode mode)
		: base()
	{
		_mode = mode;

		if( this.GetType() == typeof(FriendshipMessageWidget) )
		{
			Reset();
		}
	}

    /// <summary>
    /// True for Incoming and Accepting requests; the accept and reject buttons are visible exactly
    /// when this is true.
    /// </summary>
    public bool isCanAcceptRequest { get; private set; }
    public bool isAcceptRequestButtonVisible { get { return isCanAcceptRequest; } }

    /// <summary>
    /// True while the request is Accepting, so the buttons stay visible but ignore clicks.
    /// </summary>
    public bool isAcceptButtonLocked { get; private set; }

    public bool isRequestAccepted { get; private set; }

    public override void OnAddedToParent()
	{
		base.OnAddedToParent();

		// Listeners are added on each attach; one handler serves every button and tells them apart
		// by the widget argument.
		if( _acceptButton != null)
			_acceptButton.Listener += onButtonEvent;
		if( _rejectButton != null)
			_rejectButton.Listener += onButtonEvent;
        if( _sendButton != null)
            _sendButton.Listener += onButtonEvent;
	}

    public void onButtonEvent( ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
	{
		// Without a session no button has any effect.
		var session = GameCore.getSession();
		if(session == null)
			return;

		if( theEvent != ButtonEvent.Click)
		{
			return;
		}

        // Accept and reject act only while the buttons show, and not while an accept is in
        // progress. An accepted request stays, Accepting until the server's description turns it
        // Accepted; a rejected one is removed locally right after it is sent.
        if( theWidget == _acceptButton && isAcceptRequestButtonVisible && !isAcceptButtonLocked)
        {
            session.playerData.friendshipManager.acceptIncomingFriendshipRequest(_requestInfo);
        }

		if( theWidget == _rejectButton && isAcceptRequestButtonVisible && !isAcceptButtonLocked)
		{
            session.playerData.friendshipManager.rejectIncomingFriendshipRequest(_requestInfo);
            session.playerData.friendshipManager.removeRequest(_requestInfo);
		}
	}

    internal void updateRequest(IncomingFriendshipRequestInfo request)
    {
        if (_mode != Mode.Request)
        {
            _log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Request);
            return;
        }

        // When the request comes from another player, cached player data is cleared before the new
        // sender id is set.
        if (_requestInfo != null && _requestInfo.fromPlayer != request.info.fromPlayer)
        {
            _clearPlayerData();
        }

        _requestInfo = request.info;
        _senderHeroId = new ObjectId(_requestInfo.fromPlayer);

        // Incoming shows enabled buttons, Accepting shows locked buttons, and Accepted hides them
        // and shows the accepted checkbox instead.
        isCanAcceptRequest = request.requestState == FriendshipManager.RequestState.Incoming || FriendshipManager.RequestState.Accepting == request.requestState;
        isAcceptButtonLocked = FriendshipManager.RequestState.Accepting == request.requestState;
        isRequestAccepted = FriendshipManager.RequestState.Accepted == request.requestState;
        _updateRequestWidgetMode();
        _updatePlayerInfo();
    }

    internal void updateAccept(AcceptedFriendshipRequest ahdr)
    {
		if( _mode != Mode.Accept)
		{
			_log.Error( "Incorrect widget mode {0}, required {1}", _mode, Mode.Accept);
			return;
		}

		if( _acceptInfo != null && _acceptInfo.acceptedClient != ahdr.info.acceptedClient)
		{
			_clearPlayerData();
		}

		_acceptInfo = ahdr.info;
		// The accepting client id is cast to uint to build the ObjectId.
		_senderHeroId = new ObjectId( (uint) _acceptInfo.acceptedClient);
		_updateAcceptWidgetMode();
		_updatePlayerInfo();
	}

    internal void updateRemove(RemoveFriendshipRequest rfr)
    {
		if( _mode != Mode.Remove)
		{
			_log.Error( "Incorrect widget mode {0}, required {1}", _mode, Mode.Remove);
			return;
		}

		if( _removeInfo != null && _removeInfo.removedClient != rfr.info.removedClient)
		{
			_clearPlayerData();
		}

		_removeInfo = rfr.info;
		_senderHeroId = new ObjectId( (uint) _removeInfo.removedClient);
		_updateRemoveWidgetMode();
		_updatePlayerInfo();
	}
    internal void updateRejected(RejectedFriendshipRequest rfr)
    {
        if (_mode != Mode.Rejected)
        {
            _log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Rejected);
            return;
        }

        if (_rejectedInfo != null && _rejectedInfo.rejectedClient != rfr.info.rejectedClient)
        {
            _clearPlayerData();
        }

        _rejectedInfo = rfr.info;
        _senderHeroId = new ObjectId((uint)_rejectedInfo.rejectedClient);
        _updateRejectedWidgetMode();
        _updatePlayerInfo();
    }

    private void _updateRequestWidgetMode()
	{
        var frndMngr = _session.playerData.friendshipManager;

		_messageText.Width = 250;
		_messageText.Invalidate();

		_acceptButton.Visible = isAcceptRequestButtonVisible;
		// Enabled only when not locked, not yet accepted and the friendship manager is not waiting
		// on a server operation.
		_acceptButton.Enabled = !isAcceptButtonLocked && !isRequestAccepted && !frndMngr.waitForServerOperation;

		_rejectButton.Visible = isAcceptRequestButtonVisible;
        _rejectButton.Enabled = !isAcceptButtonLocked && !isRequestAccepted && !frndMngr.waitForServerOperation;

		_acceptButton.TextId = "RMF_AcceptBtn";
		_rejectButton.TextId = "RMF_RejectBtn";
		_messageText.TextId = "RMF_FriendshipRequestMessageText";

        _messageAcceptedCheckbox.Visible = isRequestAccepted;

		_itemTooltip.Enabled = false;
		_itemImage.Visible = false;
		_messageIcon.Visible = false;
		_avatarImage.Visible = true;
	}

    private void _updateAcceptWidgetMode()
	{
		_sendButton.Visible = false;

		_messageText.TextId = "RMF_FriendshipAcceptedMessageText";

		_itemTooltip.Enabled = false;
		_itemImage.Visible = false;
		_messageIcon.Visible = false;
		_avatarImage.Visible = true;
	}

	private void _updateRemoveWidgetMode()
	{
		_acceptButton.Visible = false;
		_sendButton.Visible = false;

		_messageText.TextId = "RMF_FriendshipRemovedMessageText";

		_itemTooltip.Enabled = false;
		_itemImage.Visible = false;
		_messageIcon.Visible = false;
		_avatarImage.Visible = true;
	}

    /// <summary>
    /// Unlike the other modes, the rejected mode does not change avatar visibility.
    /// </summary>
    private void _updateRejectedWidgetMode()
    {
        _acceptButton.Visible = false;
        _sendButton.Visible = false;

        _messageText.TextId = "RMF_FriendshipRejectedMessageText";

        _itemTooltip.Enabled = false;
        _itemImage.Visible = false;
        _messageIcon.Visible = false;
    }

	protected override void updateMessage()
	{
		// The message text is formatted with the other player's name.
		_messageText.Format(_playerName);
	}
}

}
