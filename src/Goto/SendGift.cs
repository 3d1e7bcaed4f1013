/*
 * Guides the player to send a gift to a friend or, when no friend can receive one, to click the
 * invite entry. _tryStart always succeeds: if the friend board is already visible it runs
 * onShowFriendBoard at once, otherwise it blinks the friends bar and waits. onShowFriendBoard
 * picks the target widget, and hovering an eligible friend moves the blink to that friend's
 * send-gift button. A click on send gift or invite in the matching stage sends a statistic and
 * stops the script.
 */
using UnityEngine;
using Logic;
using Common.Logger;

namespace Goto
{
	public class SendGift : ScriptBase
	{
		private enum Stage
		{
			Unknown,

			WaitShowFriendBoard,
			WaitMouseEnterFriend,
			WaitClickInvite,
			WaitClickSendGift,
		}

		protected SendGift( CQuest quest, CQuestStage questStage )
			: base( ScriptType.Gift, quest, questStage )
		{

		}

		public static SendGift create( CQuest quest, CQuestStage questStage )
		{
			return new SendGift( quest, questStage );
		}

		protected override bool _tryStart()
		{
			Gui.AdventurePanel adventureGui = _session.location.form;

			// For highlight friend widget in friends panel
			adventureGui.friendsPanel.showOnlineFriendsOnly( false );

			// The stage is set before the direct call because onShowFriendBoard returns early
			// unless it is WaitShowFriendBoard.
			_currStage = Stage.WaitShowFriendBoard;
			if( adventureGui.isFriendBoardVisible() )
				onShowFriendBoard(); // Action already been perfomed, update immediately
			else
				_blinkingWidget.beginBlink( adventureGui.friendsBarBlinker );

			return true;
		}

		public override void onShowFriendBoard()
		{
			base.onShowFriendBoard();
			if( _currStage != Stage.WaitShowFriendBoard )
				return;

			_blinkingWidget.reset();

			Gui.FriendsWidget friendsWidget = _session.location.form.friendsPanel;

			// Friend with free gift
			var highlightItem = friendsWidget.FindWidget<Gui.FriendItemWidget>( w => w.state == Gui.FriendItemWidget.State.Normal && !w.hasGift && !w.isUser );
			// With no eligible friend, the invite entry is highlighted instead.
			if( highlightItem == null )
			{
				var giftItem = friendsWidget.FindWidget<Gui.FriendItemWidget>( w => w.state == Gui.FriendItemWidget.State.Invite );
				_blinkingWidget.beginBlink( giftItem );
				_currStage = Stage.WaitClickInvite;
			}
			else
			{
				_blinkingWidget.beginBlink( highlightItem );
				_currStage = Stage.WaitMouseEnterFriend;
			}
		}

		public override void onMouseEnterFriendBoardFriend( Gui.FriendItemWidget friend )
		{
			base.onMouseEnterFriendBoardFriend( friend );

			// Highlight "send gift" button
			if( _currStage == Stage.WaitMouseEnterFriend || _currStage == Stage.WaitClickSendGift )
			{
				if( !friend.hasGift && !friend.isUser )
				{
					_blinkingWidget.reset();
					_blinkingWidget.beginBlink( friend.sendGiftBlinker );

					_currStage = Stage.WaitClickSendGift;
				}
			}
		}

		public override void onClickSendGift()
		{
			base.onClickSendGift();
			if( _currStage != Stage.WaitClickSendGift )
				return;

			_sendStatistic( false );
			stop();
		}

		public override void onClickFriendBoardInvite()
		{
			base.onClickFriendBoardInvite();
			if( _currStage != Stage.WaitClickInvite )
				return;

			_sendStatistic( false );
			stop();
		}

		protected override void _onStop()
		{
			_currStage = Stage.Unknown;
		}

		private Stage _currStage;
	}
}
