/*
 * Each slot is redrawn by _updateView from three pieces of state: the item and State passed to
 * UpdateWidget, and whether the pointer hovers over it. Hovering the slot or any of its buttons
 * marks it hovered once, tells the nearest FriendsWidget ancestor and reveals the send-gift
 * button. Two HighlightBlinkers advance in OnUpdate: the widget's own IBlinker members drive the
 * "blink" image, and sendGiftBlinker drives the send-gift highlight.
 */
using Common;
using Logic;

namespace Gui
{
	/// <summary>
	/// One slot of the friends bar (FriendsWidget). Outside battle it shows a friend with a send-gift
	/// button on hover, the invite button, or an empty plank; in battle it shows the friend with
	/// the button of the friend's spell, whose click ArenaForm handles.
	/// </summary>
	public class FriendItemWidget : CustomWidget, IBlinker
	{
		public new const string TypeName = "friend_item";

		/// <summary>
		/// Empty and SpellEmpty show the plank and Invite shows the invite button. Normal and
		/// SpellNormal show the friend only when an item is set.
		/// </summary>
		public enum State
		{
			Empty,
			Normal,
			Invite,
			SpellEmpty,
			SpellNormal,
		}

		[Widget.BindWidget("content")]
		protected FriendItemContentWidget _content;

		[Widget.BindWidget("empty")]
		protected ImageWidget _empty;

		[Widget.BindWidget("invite")]
		protected ButtonWidget _invite;

		[Widget.BindWidget("send_gift")]
		protected ButtonWidget _sendGift;

		[Widget.BindWidget("send_gift_blink")]
		protected ImageWidget _sendGiftBlink;

		[Widget.BindWidget("gift_sent")]
		protected ImageWidget _giftSent;

		[Widget.BindWidget("spell")]
		protected ButtonWidget _spell;

		[Widget.BindWidget("blink")]
		protected ImageWidget _blink;

		private FriendsBarItem _item;
		private State _state = State.Empty;
		private bool _hovered;
		private HighlightBlinker _blinker;
		private HighlightBlinker _sendGiftBlinker;

		public FriendItemWidget()
		{
			if (GetType() == typeof(FriendItemWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void Reset()
		{
			base.Reset();
			// Both blinkers are built here, before OnUpdate uses them; the lambdas check for null
			// because a layout may omit either image.
			_blinker = new HighlightBlinker(on => { if (_blink != null) _blink.Visible = on; });
			_sendGiftBlinker = new HighlightBlinker(on => { if (_sendGiftBlink != null) _sendGiftBlink.Visible = on; });
			if (_invite != null)
				_invite.Listener += OnButtonEvent;
			if (_sendGift != null)
				_sendGift.Listener += OnButtonEvent;
			if (_spell != null)
				_spell.Listener += OnButtonEvent;
			// Starting state is Empty with no item, so a fresh slot shows only the plank.
			_updateView();
		}

		public FriendsBarItem item
		{
			get { return _item; }
		}

		public State state
		{
			get { return _state; }
		}

		/// <summary>
		/// A gift was already sent to this friend today.
		/// </summary>
		public bool hasGift
		{
			// mSendingGift counts too, so the button hides while the send request is still
			// pending.
			get { return _item != null && (_item.mHasGift || _item.mSendingGift); }
		}

		/// <summary>
		/// The slot shows the player himself.
		/// </summary>
		public bool isUser
		{
			get { return _item != null && _item.mStatus == FriendsBarItem.ItemStatus.User; }
		}

		public IBlinker sendGiftBlinker
		{
			get { return _sendGiftBlinker; }
		}

		public void UpdateWidget(FriendsBarItem theItem, State theState)
		{
			_item = theItem;
			_state = theState;
			_updateView();
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			_onMouseEnter();
		}

		/// <summary>
		/// Hides the hover controls (the bar calls it on the other slots when one is entered).
		/// </summary>
		public void onMouseLeave()
		{
			_hovered = false;
			_updateView();
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			_blinker.update(theDelta);
			_sendGiftBlinker.update(theDelta);
		}

		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.MouseEnter:
					// A child button can take the pointer before the slot itself, so its
					// MouseEnter is treated as entering the slot.
					_onMouseEnter();
					break;
				case ButtonEvent.Click:
					if (theButton == _invite)
					{
						Goto.GotoManager.instance.onClickFriendBoardInvite();
						InviteFriendForm.inviteFriends();
					}
					else if (theButton == _sendGift)
					{
						_sendGiftToFriend();
					}
					break;
			}
		}

		private void _onMouseEnter()
		{
			// Repeated enters do nothing until onMouseLeave clears the flag.
			if (_hovered)
				return;
			_hovered = true;
			// Walks up to the first FriendsWidget ancestor; with none, only this slot changes.
			for (Widget w = Parent; w != null; w = w.Parent)
			{
				FriendsWidget friends = w as FriendsWidget;
				if (friends != null)
				{
					friends.onItemMouseEnter(this);
					break;
				}
			}
			_updateView();
			Goto.GotoManager.instance.onMouseEnterFriendBoardFriend(this);
		}

		private void _sendGiftToFriend()
		{
			LogicSession session = GameCore.getSession();
			if (_item == null || isUser || hasGift || session == null || session.playerData == null)
				return;
			if (!session.playerData.giftsManager.canSendGift(_item.mClientId))
				return;
			// Setting the flag before sending makes hasGift true, so the redraw below hides
			// send_gift and shows gift_sent at once.
			_item.mSendingGift = true;
			session.playerData.giftsManager.sendGiftInternal(_item.mClientId);
			_updateView();
			Goto.GotoManager.instance.onClickSendGift();
		}

		private void _updateView()
		{
			// Needs both an item and a Normal state: an item in Invite or Empty state still hides
			// the content.
			bool friend = _item != null && (_state == State.Normal || _state == State.SpellNormal);
			if (_content != null)
			{
				_content.Visible = friend;
				_content.setItem(friend ? _item : null);
			}
			if (_empty != null)
				_empty.Visible = _state == State.Empty || _state == State.SpellEmpty;
			if (_invite != null)
				_invite.Visible = _state == State.Invite;
			if (_sendGift != null)
				_sendGift.Visible = friend && _state == State.Normal && _hovered && !isUser && !hasGift;
			if (_giftSent != null)
				_giftSent.Visible = friend && _state == State.Normal && hasGift;
			if (_spell != null)
			{
				_spell.Visible = friend && _state == State.SpellNormal;
				// Visible already implies friend, so _item is non-null here. Example: an item in
				// state Enabled or Active enables the button; any other ability state leaves it
				// visible but disabled.
				_spell.Enabled = _spell.Visible && (_item.mState == FriendsBarItem.AbilityState.Enabled || _item.mState == FriendsBarItem.AbilityState.Active);
			}
		}

		#region IBlinker

		/// <summary>
		/// These members drive only the "blink" image; the send-gift highlight uses
		/// sendGiftBlinker.
		/// </summary>
		public bool blinking
		{
			get { return _blinker.blinking; }
			set { _blinker.blinking = value; }
		}

		public BlinkStrategy blinkStrategy
		{
			get { return _blinker.blinkStrategy; }
			set { _blinker.blinkStrategy = value; }
		}

		public BlinkStrategy makeDefaultBlinkStrategy()
		{
			return _blinker.makeDefaultBlinkStrategy();
		}

		#endregion
	}
}
