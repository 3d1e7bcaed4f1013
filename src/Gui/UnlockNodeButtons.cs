/*
 * Builds the buttons panel for a locked map node. When UnlockNodeHelper returns a shop item for
 * the node's activity, the buy-and-invite panel is shown with that item's price; otherwise only
 * the invite panel is shown. create attaches the panel before _init stores the node id and
 * activity. _updateWidgets returns early until OnAddedToParent has set _bInited and hooked the
 * three button listeners. Invite clicks ask the session to invite friends and close the form. A
 * buy click starts a purchase through UnlockNodeHelper with startBuy as the callback, and while
 * that purchase is pending, updateGUIState closes the form once the node loses its LOCK_BY_FRIENDS
 * flag.
 */
using Common;

using Logic;
using SharedTypes;

namespace Gui
{
	public class UnlockNodeButtons : InfoMessageCustomButtons
	{
		public UnlockNodeButtons()
		{
			// The exact-type check means Reset is called here only when this class itself, not a
			// subclass, is being constructed.
			if (GetType() == typeof(UnlockNodeButtons))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }

		/// <summary>
		/// Returns null without creating anything when parentWidget is null.
		/// </summary>
		public static InfoMessageCustomButtons create(Widget parentWidget, uint globalNodeId, ActivityInfo activityInfo)
		{
			if(parentWidget == null)
				return null;

			InfoMessageCustomButtons panel = new UnlockNodeButtons();
			parentWidget.AddChild(panel);
			(panel as UnlockNodeButtons)._init(globalNodeId, activityInfo);
			
			return panel;
		}

		void _init(uint globalNodeId, ActivityInfo activityInfo)
		{
			_globalNodeId = globalNodeId;
			_info = activityInfo;

			_buyUnlockItem = UnlockNodeHelper.getUnlockNodeShopItem(_info);
			_updateWidgets();
		}

		void _updateWidgets()
		{
			if (!_bInited)
				return;

            // Exactly one of the two panels is visible: the buy panel when a shop item exists, the
            // invite-only panel otherwise.
            _invite_buy_panel.Visible = _buyUnlockItem != null;
            _invite_panel.Visible = !_invite_buy_panel.Visible;

			if (_buyUnlockItem != null)
			{
				_buyBtn.Format(_buyUnlockItem.actualPrice);
                _buyBtn.IconId = ShopHelper.getPriceIconId(_buyUnlockItem.credits);
			}

            // All three buttons are disabled while the session waits for a battle start or a trade
            // result, or while this panel's own purchase is pending.
            bool isEnabled = !_session.waitingForStartBattle && !_session.waitingForTradeOperationResult && !_bWaitForBuy;

            _buyBtn.Enabled = isEnabled;
            _inviteBtn.Enabled = isEnabled;
            _inviteBtn2.Enabled = isEnabled;
		}

		public override void OnAddedToParent()
		{
            base.OnAddedToParent();

			_bInited = true;

			_buyBtn.Listener += OnButtonListener;
			_inviteBtn.Listener += OnButtonListener;
			_inviteBtn2.Listener += OnButtonListener;

			_updateWidgets();
		}

		public void OnButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.Click:
					{
						if (theWidget == _inviteBtn || theWidget == _inviteBtn2)
						{
							_inviteFriends();
						}
						else if (theWidget == _buyBtn)
						{
							_buyUnlock();
						}
						break;
					}
			}
		}

		void _inviteFriends()
		{
			GameCore.getSession().inviteFriends();

			_closeForm();
		}

		void _buyUnlock()
		{
			// The return value marks whether a purchase is pending; startBuy may later overwrite
			// it with the callback's result.
			_bWaitForBuy = UnlockNodeHelper.tryBuyUnlockNode(_globalNodeId, _info, startBuy);
			_updateWidgets();
		}

		/// <summary>
		/// Callback handed to tryBuyUnlockNode; its argument replaces the pending flag, and the
		/// buttons are enabled or disabled to match.
		/// </summary>
		public void startBuy(bool startBuyRes)
		{
			_bWaitForBuy = startBuyRes;
            _updateWidgets();
		}

		public override void updateGUIState()
		{
			_updateWidgets();

			// This check runs only during a pending purchase. A missing flag set, or one without
			// LOCK_BY_FRIENDS, is taken to mean the node has been unlocked, so the form closes.
			if (_bWaitForBuy)
			{
				CFlags nodeFlags = _session.location.getNodeDisabledState(_globalNodeId);
				if (nodeFlags == null || !nodeFlags.Is(NodeActivityFlags.LOCK_BY_FRIENDS))
				{
					_closeForm();
				}
			}
		}

		public const string               TypeName = "UnlockNodeButtons";
		private LogicSession              _session = GameCore.getSession();
		/// <summary>
		/// Holds uint.MaxValue until _init stores the real node id.
		/// </summary>
		private uint                      _globalNodeId = uint.MaxValue;
		private ActivityInfo              _info;

		[BindWidget("invite_buy")]
		protected Widget                  _invite_buy_panel;
		[BindWidget("invite")]
		protected Widget                  _invite_panel;
		[BindWidget("buyBtn")]
		protected ButtonExWidget          _buyBtn;
		[BindWidget("inviteBtn")]
		protected ButtonExWidget          _inviteBtn;
		[BindWidget("inviteBtn2")]
		protected ButtonExWidget          _inviteBtn2;

		private ItemForCredits2           _buyUnlockItem;
		
		bool _bInited = false;
		bool _bWaitForBuy = false;
	}
}
