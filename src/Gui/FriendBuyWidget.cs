using System;

namespace Gui
{
	public delegate void FriendBuyListener(FriendBuyWidget theWidget);

	/// <summary>
	/// One crew slot of DungeonFriendsForm: a friend who accepted, or an empty slot with an invite
	/// button and, when a friend can be bought, a buy button with the price.
	/// </summary>
	public class FriendBuyWidget : CustomWidget
	{
		public new const string TypeName = "FriendBuyWidget";

		[Widget.BindWidget("accepted")]
		protected ImageWidget _accepted;

		[Widget.BindWidget("buy")]
		protected ButtonWidget _buy;

		[Widget.BindWidget("price")]
		protected RichTextWidget _price;

		[Widget.BindWidget("price_icon")]
		protected ImageWidget _priceIcon;

		[Widget.BindWidget("invite")]
		protected ButtonWidget _invite;

		/// <summary>
		/// Raised by a click on the buy button.
		/// </summary>
		public event FriendBuyListener Listener;

		/// <summary>
		/// Raised by a click on the invite button.
		/// </summary>
		public event Action InviteFriendListener;

		private int _clientId;
		private bool _canBuy;

		public FriendBuyWidget()
		{
			if (GetType() == typeof(FriendBuyWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void Reset()
		{
			base.Reset();
			if (_buy != null)
				_buy.Listener += OnButtonEvent;
			if (_invite != null)
				_invite.Listener += OnButtonEvent;
		}

		/// <summary>
		/// theClientId 0 is an empty slot; canBuy offers to buy a friend for it at thePrice
		/// (crystals when isCredit).
		/// </summary>
		public void init(int theClientId, bool canBuy, int thePrice, bool isCredit)
		{
			_clientId = theClientId;
			_canBuy = canBuy;
			bool empty = _clientId == 0;
			if (_accepted != null)
				_accepted.Visible = !empty;
			if (_invite != null)
				_invite.Visible = empty;
			if (_buy != null)
				_buy.Visible = empty && _canBuy;
			if (_price != null)
			{
				_price.Visible = empty && _canBuy;
				_price.Text = thePrice.ToString();
			}
			if (_priceIcon != null)
			{
				_priceIcon.Visible = empty && _canBuy;
				_priceIcon.ImageId = Logic.ShopHelper.getPriceIconId(isCredit);
			}
		}

		/// <summary>
		/// Enables the slot's buttons (off while a purchase or request is pending).
		/// </summary>
		public void updateGuiState(bool enabled)
		{
			if (_buy != null)
				_buy.Enabled = enabled;
			if (_invite != null)
				_invite.Enabled = enabled;
		}

		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent != ButtonEvent.Click)
				return;
			if (theButton == _buy)
			{
				if (Listener != null)
					Listener(this);
			}
			else if (theButton == _invite)
			{
				if (InviteFriendListener != null)
					InviteFriendListener();
			}
		}
	}
}
