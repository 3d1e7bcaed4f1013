/*
 * Shows the player's mailbox as one scrolling panel with five message groups: castle attack log,
 * collection accepts, dungeon invites, dungeon accepts and gifts. Each group has a title widget.
 * `OnActivate` creates the titles, subscribes to the session managers' change events and fills
 * every group. Each `update…` method makes its widget list match the manager's list, refreshes
 * each widget and sets the group title, its visibility and its accept button. `OnDeactivate`
 * clears handled entries, unsubscribes the same handlers and clears the static `_form`. The static
 * `_form` marks the single open instance: `Show` opens it, and calling `Show` again closes it.
 */
using System.Collections.Generic;
using Logic;
using UnityEngine;
using Common;

namespace Gui
{
public sealed class MailForm : Form
{ 
	public const string TypeName = "MailForm";
	public const int PLAYERS_WIDGET_POS_STEP_Y = 81;
	
	[Widget.BindWidget("globalCloseBtn")]
	private ButtonWidget    _closeBtn = null;
	[Widget.BindWidget("closeBtn2")]
	private ButtonExWidget    _closeBtn2 = null;
	[Widget.BindWidget("messagePanel")]
	private ContainerWidget _messagePanel = null;
	
	[Widget.BindWidget("giftsCount")]
	private ProgressWidget _giftsCount = null;
	[Widget.BindWidget("giftCountText")]
	private RichTextWidget	_giftCountText = null;
	
	/// <summary>
	/// Group headers created in `OnActivate`; each also anchors where that group's message widgets
	/// are inserted in `_messagePanel`.
	/// </summary>
	private MailGroupTitleWidget _giftsTitle;
	private MailGroupTitleWidget _dungeonAcceptTitle;
	private MailGroupTitleWidget _dungeonInviteTitle;
	
	private MailGroupTitleWidget _collectionAcceptTitle;
	
	private MailGroupTitleWidget _castleLogTitle;
	
	/// <summary>
	/// One widget per entry in the matching manager list, in the same index order; the update
	/// methods grow or shrink these lists from the end.
	/// </summary>
	private List<GiftMessageWidget> 		_giftWidgets = new List<GiftMessageWidget>();
	private List<DungeonMessageWidget> 		_dungeonRequestWidgets = new List<DungeonMessageWidget>();
	private List<DungeonMessageWidget> 		_dungeonAcceptWidgets = new List<DungeonMessageWidget>();
	
	private List<CollectionMessageWidget> 		_collectionAcceptWidgets = new List<CollectionMessageWidget>();
	
	private List<CastleAttackMessageWidget>	_castleAttackLogWidgets = new List<CastleAttackMessageWidget>();
	
	/// <summary>
	/// Captured once, when the form is constructed.
	/// </summary>
	private LogicSession _session = GameCore.getSession();
	
	/// <summary>
	/// Set by `Show` and cleared in `OnDeactivate`; `Active` and `Close` rely on it.
	/// </summary>
	private static MailForm	_form = null;
	
	public static MailForm Form
	{
		get{ return _form; }
		private set{ _form = value; }
	}
	
	public	MailForm()
	{
		Reset();
	}

	public override string GetTypeName()
	{
		return TypeName;
	}

	public static void Close()
	{
		Manager.Singleton.DeactivateForm(_form);
	}

	public static bool Active()
	{
		return null != _form && _form.Visible;
	}

	/// <summary>
	/// Acts as a toggle. With no open form it activates one and returns it. Otherwise it closes the
	/// open form and returns null, and `_form` becomes null through `OnDeactivate`.
	/// </summary>
	public static MailForm Show()
	{
		if (_form == null) {
			_form = Manager.Singleton.ActivateForm(TypeName, true) as MailForm;
			return _form;
		}
		else
		{
			Close();
			return null;
		}
	}

	
	private void _init()
	{
		updateIncomingGifts();
		updateIncomingDungeonRequests();
		updateIncomingDungeonAccepts();
		updateIncomingCollectionAccepts();
		updateIncomingCastleLog();
	}
	
	/// <summary>
	/// Titles are added in the order castle log, collection accepts, dungeon invites, dungeon
	/// accepts, gifts. Only the castle log, dungeon invite and gift groups get an accept button
	/// listener and text. Accepted gifts are purged before `_init` builds the widgets, so they are
	/// not shown.
	/// </summary>
	public override void OnActivate ()
	{
		base.OnActivate ();
		
		_castleLogTitle = new MailGroupTitleWidget();
		_messagePanel.AddChild(_castleLogTitle);
		_castleLogTitle.acceptButonListener = OnAcceptCastleLogButtonEvent;
		_castleLogTitle.acceptButtonText = TextManager.Singleton.GetText("RMF_CastleLogAcceptBtnText");
		
		_collectionAcceptTitle = new MailGroupTitleWidget();
		_messagePanel.AddChild(_collectionAcceptTitle);
		
		_dungeonInviteTitle = new MailGroupTitleWidget();
		_messagePanel.AddChild(_dungeonInviteTitle);
		_dungeonInviteTitle.acceptButonListener = OnAcceptInvitesButtonEvent;
		_dungeonInviteTitle.acceptButtonText = TextManager.Singleton.GetText("RMF_DungeonAcceptBtnText");
		
		_dungeonAcceptTitle = new MailGroupTitleWidget();
		_messagePanel.AddChild(_dungeonAcceptTitle);
		
		_giftsTitle = new MailGroupTitleWidget();
		_messagePanel.AddChild(_giftsTitle);
		_giftsTitle.acceptButonListener = OnAcceptGiftsButtonEvent;
		_giftsTitle.acceptButtonText = TextManager.Singleton.GetText("RMF_GiftsAcceptBtnText");

		if (null != _session)
		{
			GiftsManager 			giftsMng 				= _session.playerData.giftsManager;
			DungeonManager			dunManager				= _session.playerData.dungeonManager;
			InventoryHelper			inventoryHelper			= _session.playerData.inventoryHelper;
			CastleAttackLogManager	castleAttackLogManager	= _session.playerData.castleAttackLogManager;
			
			// subscribing on changes
			giftsMng.SubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc);
			
			dunManager.SubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc);
			dunManager.SubscribeOnIncomingDungeonAccept(onIncomingDungeonAcceptFunc);
			
			inventoryHelper.SubscribeOnIncomingCollectionAccept(onIncomingCollectionAcceptFunc);
			
			castleAttackLogManager.SubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleLog);
			
			giftsMng.removeAcceptedGifts();
		}
		
		_init();
	}
	
	/// <summary>
	/// Handled gifts, dungeon and collection requests and castle win messages are removed on close.
	/// Each subscription made in `OnActivate` is undone here, so the managers stop calling into
	/// this form. The location form's mail button is then refreshed.
	/// </summary>
	public override void OnDeactivate ()
	{
		base.OnDeactivate ();
		
		if (null != _session)
		{
			GiftsManager 			giftsMng				= _session.playerData.giftsManager;
			DungeonManager 			dunManager				= _session.playerData.dungeonManager;
			InventoryHelper			inventoryHelper			= _session.playerData.inventoryHelper;
			CastleAttackLogManager	castleAttackLogManager	= _session.playerData.castleAttackLogManager;
			
			giftsMng.removeAcceptedGifts();
			dunManager.removeAcceptedIncomingRequests();
			dunManager.removeGiftedAcceptedRequests();
			inventoryHelper.removeGiftedAcceptedRequests();
			castleAttackLogManager.removeWinMessages(true);
			
			// отписываемся
			giftsMng.UnsubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc);
			
			dunManager.UnsubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc);
			dunManager.UnsubscribeOnIncomingDungeonAccept(onIncomingDungeonAcceptFunc);
			
			inventoryHelper.UnsubscribeOnIncomingCollectionAccept(onIncomingCollectionAcceptFunc);
			
			castleAttackLogManager.UnsubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleLog);
			
			if(null!=_session.location)
				_session.location.form.updateMailBtn();
		}
			
		_form = null;
	}
	
	/// <summary>
	/// A gift change can also affect accepted dungeon and collection requests, so all three groups
	/// are rebuilt.
	/// </summary>
	public void onIncomingGiftInfoChangedFunc()
	{
		updateIncomingGifts();
		updateIncomingDungeonAccepts();
		updateIncomingCollectionAccepts();
	}
	
	public void onIncomingDungeonRequestFunc()
	{
		updateIncomingDungeonRequests();
	}
	
	public void onIncomingDungeonAcceptFunc()
	{
		updateIncomingDungeonAccepts();
	}
	
	public void onIncomingCollectionAcceptFunc()
	{
		updateIncomingCollectionAccepts();
	}
	
	public void onIncomingCastleLog()
	{
		updateIncomingCastleLog();
	}
	
	/// <summary>
	/// Fills the capacity bar with received gifts divided by the maximum. For example, 30 of 40
	/// gives 0.75. 45 of 40 is clamped to 1 and switches to the overloaded text. A maximum of 0
	/// leaves the bar at 0. The widget list is then matched to the incoming gifts. Only gifts whose
	/// widget reports they can be accepted are counted in the title and make the accept button
	/// visible.
	/// </summary>
	public void updateIncomingGifts()
	{
		GiftsManager 					giftsMng = _session.playerData.giftsManager;
		List<GiftsManager.IncomingGiftInfo> incomingGifts = giftsMng.incomingGifts;
		float procentGifts = 0;
		if(_session != null)
		{
			uint maxGifts = giftsMng.getMaxGifts();
			int playerGiftsCount = giftsMng.getPlayersGifts();
			
			_giftCountText.TextId = "RMF_CountText";
			if (maxGifts > 0)
			{
				procentGifts = (float)playerGiftsCount / maxGifts;
				if (procentGifts >= 1)
				{
					procentGifts = 1;
					_giftCountText.TextId = "RMF_CountOverloadedText";
				}
			}
			
			_giftCountText.Format(playerGiftsCount, maxGifts);
		}
				
		_giftsCount.Value = procentGifts;
		
		// A null list from the manager counts as empty, which removes every widget of this group.
		int incomingGiftCount = (null==incomingGifts ? 0 : incomingGifts.Count);
		while(_giftWidgets.Count > incomingGiftCount)
		{
			MailMessageWidget widget = _giftWidgets[_giftWidgets.Count-1];
			_messagePanel.RemoveChild(widget);
			_giftWidgets.RemoveAt(_giftWidgets.Count-1);
		}
		
		while(_giftWidgets.Count < incomingGiftCount)
		{
			GiftMessageWidget widget = new GiftMessageWidget();
			_messagePanel.AddChildAfterLastOf<GiftMessageWidget>(widget, _giftsTitle);
			_giftWidgets.Add(widget);
		}
		
		int numCanAccept = 0;
		for(int i=0;i<incomingGiftCount;++i)
		{
			_giftWidgets[i].update(incomingGifts[i]);
			if(_giftWidgets[i].isCanAcceptGift)
				++numCanAccept;
		}
		if(0!=numCanAccept)
			_giftsTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalGifts", numCanAccept);
		else
			_giftsTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoNewGifts");
		
		_giftsTitle.Visible = !(0==_giftWidgets.Count);
		_giftsTitle.acceptButonVisible = !(0==numCanAccept);
		// Blocks a second accept-all while the manager waits for the server.
		_giftsTitle.acceptButonEnabled = !giftsMng.waitForServerOperation;
		
		Manager.Singleton.SetFocus(_messagePanel);
	}
	
	/// <summary>
	/// Same reconcile pattern as the gifts group. Only requests that can still be accepted count
	/// toward the title and the accept button.
	/// </summary>
	public void updateIncomingDungeonRequests()
	{
		DungeonManager 				dunMng = _session.playerData.dungeonManager;
		List<IncomingDungeonRequestInfo> incomingRequests = dunMng.incomingRequests;
		
		int incomingRequestsCount = (null==incomingRequests ? 0 : incomingRequests.Count);
		while(_dungeonRequestWidgets.Count > incomingRequestsCount)
		{
			MailMessageWidget widget = _dungeonRequestWidgets[_dungeonRequestWidgets.Count-1];
			_messagePanel.RemoveChild(widget);
			_dungeonRequestWidgets.RemoveAt(_dungeonRequestWidgets.Count-1);
		}
		
		while(_dungeonRequestWidgets.Count < incomingRequestsCount)
		{
			DungeonMessageWidget widget = new DungeonMessageWidget(DungeonMessageWidget.Mode.Request);
			_messagePanel.AddChildAfterLastOf<DungeonMessageWidget>(widget, _dungeonInviteTitle);
			_dungeonRequestWidgets.Add(widget);
		}
		
		int numCanAccept = 0;
		for(int i=0;i<incomingRequestsCount;++i)
		{
			_dungeonRequestWidgets[i].updateRequest(incomingRequests[i]);
			if(_dungeonRequestWidgets[i].isCanAcceptRequest)
				++numCanAccept;
		}
		if(0!=numCanAccept)
			_dungeonInviteTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalDungRequests", numCanAccept);
		else
			_dungeonInviteTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoDungRequests");
		
		_dungeonInviteTitle.Visible = !(0==_dungeonRequestWidgets.Count);
		_dungeonInviteTitle.acceptButonVisible = !(0==numCanAccept);
		_dungeonInviteTitle.acceptButonEnabled = !dunMng.waitForServerOperation;
		
		Manager.Singleton.SetFocus(_messagePanel);
	}
	
	/// <summary>
	/// Every accepted request counts toward the title. This group has no accept button, so only its
	/// title and visibility change.
	/// </summary>
	public void updateIncomingDungeonAccepts()
	{
		DungeonManager 							dunMng = _session.playerData.dungeonManager;
		List<AcceptedHeroDungeonRequest> 		acceptedRequests = dunMng.acceptedRequests;
		
		int acceptedRequestsCount = (null==acceptedRequests ? 0 : acceptedRequests.Count);
		while(_dungeonAcceptWidgets.Count > acceptedRequestsCount)
		{
			MailMessageWidget widget = _dungeonAcceptWidgets[_dungeonAcceptWidgets.Count-1];
			_messagePanel.RemoveChild(widget);
			_dungeonAcceptWidgets.RemoveAt(_dungeonAcceptWidgets.Count-1);
		}
		
		while(_dungeonAcceptWidgets.Count < acceptedRequestsCount)
		{
			DungeonMessageWidget widget = new DungeonMessageWidget(DungeonMessageWidget.Mode.Accept);
			_messagePanel.AddChildAfterLastOf<DungeonMessageWidget>(widget, _dungeonAcceptTitle);
			_dungeonAcceptWidgets.Add(widget);
		}
		
		int numAccepted = acceptedRequestsCount;
		for(int i=0;i<acceptedRequestsCount;++i)
			_dungeonAcceptWidgets[i].updateAccept(acceptedRequests[i]);
		if(0!=numAccepted)
			_dungeonAcceptTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalDungAccepts", numAccepted);
		else
			_dungeonAcceptTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoDungAccepts");
		
		_dungeonAcceptTitle.Visible = !(0==_dungeonAcceptWidgets.Count);
		
		Manager.Singleton.SetFocus(_messagePanel);
	}
	
	/// <summary>
	/// Mirrors the dungeon accepts group for collection requests: entries are counted without
	/// filtering, and there is no accept button.
	/// </summary>
	public void updateIncomingCollectionAccepts()
	{
		InventoryHelper 							inventoryHelper = _session.playerData.inventoryHelper;
		List<InventoryHelper.AcceptedHeroCollectionRequest> collectionAccepts = inventoryHelper.acceptedCollectionRequests;
		
		int incomingCollectionsCount = (null==collectionAccepts ? 0 : collectionAccepts.Count);
		while(_collectionAcceptWidgets.Count > incomingCollectionsCount)
		{
			MailMessageWidget widget = _collectionAcceptWidgets[_collectionAcceptWidgets.Count-1];
			_messagePanel.RemoveChild(widget);
			_collectionAcceptWidgets.RemoveAt(_collectionAcceptWidgets.Count-1);
		}
		
		while(_collectionAcceptWidgets.Count < incomingCollectionsCount)
		{
			CollectionMessageWidget widget = new CollectionMessageWidget();
			_messagePanel.AddChildAfterLastOf<CollectionMessageWidget>(widget, _collectionAcceptTitle);
			_collectionAcceptWidgets.Add(widget);
		}
		
		int acceptedCount = incomingCollectionsCount;
		for(int i=0;i<incomingCollectionsCount;++i)
		{
			_collectionAcceptWidgets[i].updateAccept(collectionAccepts[i]);
		}
		if(0!=acceptedCount)
			_collectionAcceptTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalCollectionAccepts", acceptedCount);
		else
			_collectionAcceptTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoCollectionAccepts");
		
		_collectionAcceptTitle.Visible = !(0==_collectionAcceptWidgets.Count);
		
		Manager.Singleton.SetFocus(_messagePanel);
	}
	
	/// <summary>
	/// The title only tells whether log entries exist. The accept button shows whenever there are
	/// entries. Whether it is enabled is set separately so it can be recomputed without rebuilding
	/// the list.
	/// </summary>
	public void updateIncomingCastleLog()
	{
		CastleAttackLogManager 								castleAttackLogManager	= _session.playerData.castleAttackLogManager;
		List<CastleAttackLogManager.IncomingCastleLog> 		incomingCastleLogItems	= castleAttackLogManager.attackLog;
		
		int incomingCastleLogCount = (null==incomingCastleLogItems ? 0 : incomingCastleLogItems.Count);
		while(_castleAttackLogWidgets.Count > incomingCastleLogCount)
		{
			MailMessageWidget widget = _castleAttackLogWidgets[_castleAttackLogWidgets.Count-1];
			_messagePanel.RemoveChild(widget);
			_castleAttackLogWidgets.RemoveAt(_castleAttackLogWidgets.Count-1);
		}
		
		while(_castleAttackLogWidgets.Count < incomingCastleLogCount)
		{
			CastleAttackMessageWidget widget = new CastleAttackMessageWidget();
			_messagePanel.AddChildAfterLastOf<CastleAttackMessageWidget>(widget, _castleLogTitle);
			_castleAttackLogWidgets.Add(widget);
		}
		
		int	numOfNewStoredLogItems = incomingCastleLogCount;
		for(int i=0;i<incomingCastleLogCount;++i)
		{
			_castleAttackLogWidgets[i].update(incomingCastleLogItems[i]);
		}
		_castleLogTitle.Title = (numOfNewStoredLogItems>0 ? TextManager.Singleton.GetText("RMF_TitleCastleAttackLog")
											: TextManager.Singleton.GetText("RMF_TitleNoCastleAttackLogItems"));
		
		_castleLogTitle.Visible = !(0==_castleAttackLogWidgets.Count);
		_castleLogTitle.acceptButonVisible = !(0==incomingCastleLogCount);
		updateCastleLogTitle();
		
		Manager.Singleton.SetFocus(_messagePanel);
	}
	
	/// <summary>
	/// Disabled while the log manager waits for the server or while the static counter-attack lock
	/// in `CastleAttackMessageWidget` is set.
	/// </summary>
	public void updateCastleLogTitle()
	{
		_castleLogTitle.acceptButonEnabled = (!_session.playerData.castleAttackLogManager.waitForServerOperation && !CastleAttackMessageWidget.bLockCounterAttack);
	}
	
	/// <summary>
	/// The form does not refresh directly. The gift widgets update only when the gifts manager
	/// raises the change event subscribed in `OnActivate`.
	/// </summary>
	public void OnAcceptGiftsButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		base.OnButtonEvent(theButton, theEvent, theParam);
		switch (theEvent)
		{
		case ButtonEvent.Click:
			{
				_session.playerData.giftsManager.tryAcceptAllGigts();
			}
			break;
		}
	}
	
	public void OnAcceptInvitesButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		base.OnButtonEvent(theButton, theEvent, theParam);
		switch (theEvent)
		{
		case ButtonEvent.Click:
			{
				_session.playerData.dungeonManager.acceptAllDungeonRequests();
			}
			break;
		}
	}
	
	/// <summary>
	/// Clears all castle log messages through the manager; the list then shrinks through the
	/// `onIncomingCastleLog` subscription.
	/// </summary>
	public void OnAcceptCastleLogButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		base.OnButtonEvent(theButton, theEvent, theParam);
		switch (theEvent)
		{
		case ButtonEvent.Click:
			{
				_session.playerData.castleAttackLogManager.removeAllMessages();
			}
			break;
		}
	}
	
	#region Coomon widget events
	/// <summary>
	/// Both close buttons go through the static `Close`, which deactivates whichever instance
	/// `_form` holds.
	/// </summary>
	public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
	{
		base.OnButtonEvent(theButton, theEvent, theParam);
		switch (theEvent)
		{
		case ButtonEvent.Click:
			{
				if(theButton==_closeBtn || theButton==_closeBtn2)
				{
					Close();
				}
			}
			break;
		}
	}
	#endregion
}

}
