/*
 * Each row keeps a friend name and a social network id. Its selection image follows the list's
 * Selected state, and the optional "blink" image flashes through a HighlightBlinker that OnUpdate
 * advances every frame.
 */
namespace Gui
{
	/// <summary>
	/// Row of the friend picker (Invite50FriendsForm): the friend's name with a bullet; the form
	/// moves rows between its all-friends and selected lists.
	/// </summary>
	public class FriendListItemWidget : ListViewItemWidget, IBlinker
	{
		public new const string TypeName = "FriendListItemWidget";

		[Widget.BindWidget("name")]
		protected RichTextWidget _name;

		[Widget.BindWidget("bullet")]
		protected ImageWidget _bullet;

		[Widget.BindWidget("selection")]
		protected ImageWidget _selection;

		[Widget.BindWidget("blink")]
		protected ImageWidget _blink;

		private string _friendName = string.Empty;
		private string _socNetworkId = string.Empty;
		private HighlightBlinker _blinker;

		public FriendListItemWidget()
		{
			if (GetType() == typeof(FriendListItemWidget))
				Reset();
		}

		/// <summary>
		/// Chaining to this() runs Reset first, so the blinker exists before FriendName writes the
		/// name text.
		/// </summary>
		public FriendListItemWidget(string theFriendName, string theSocNetworkId)
			: this()
		{
			FriendName = theFriendName;
			_socNetworkId = theSocNetworkId;
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void Reset()
		{
			base.Reset();
			_blinker = new HighlightBlinker(on => { if (_blink != null) _blink.Visible = on; });
		}

		public string FriendName
		{
			get { return _friendName; }
			set
			{
				// Null becomes an empty string, so the getter never returns null.
				_friendName = value ?? string.Empty;
				if (_name != null)
					_name.Text = _friendName;
			}
		}

		public string SocNetworkId
		{
			get { return _socNetworkId; }
		}

		public bool isBulletVisible
		{
			// Reads false when the layout has no bullet; the setter is then ignored.
			get { return _bullet != null && _bullet.Visible; }
			set
			{
				if (_bullet != null)
					_bullet.Visible = value;
			}
		}

		public bool isBulletEnabled
		{
			get { return _bullet != null && _bullet.Enabled; }
			set
			{
				if (_bullet != null)
					_bullet.Enabled = value;
			}
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			// Recomputed on each state update, so the highlight follows selection changes made by
			// the list.
			if (_selection != null)
				_selection.Visible = Selected;
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			_blinker.update(theDelta);
		}

		#region IBlinker

		/// <summary>
		/// Delegates to _blinker; turning blinking on or off starts or stops it only when the value
		/// changes.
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
