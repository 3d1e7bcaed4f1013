using Protocol;

namespace Gui
{
	/// <summary>
	/// Face and level of an online friend standing in a map node (MapNodeWiget shows up to three).
	/// </summary>
	public class FriendInfoWidget : CustomWidget
	{
		public new const string TypeName = "FriendInfoWidget";

		[Widget.BindWidget("avatar")]
		protected ImageWidget _avatar;

		[Widget.BindWidget("name")]
		protected RichTextWidget _name;

		[Widget.BindWidget("level")]
		protected RichTextWidget _level;

		/// <summary>
		/// The form the widget lives in (the adventure panel).
		/// </summary>
		public Form parentForm;

		private int _clientId = Consts.INVALID_CLIENT_ID;

		public FriendInfoWidget()
		{
			if (GetType() == typeof(FriendInfoWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public int clientId
		{
			get { return _clientId; }
		}

		public void setPlayer(SimpleHeroDescription thePlayer)
		{
			_clientId = thePlayer.clientId;
			if (_name != null)
				_name.Text = thePlayer.SaferHeroName;
			if (_level != null)
				_level.Text = thePlayer.level.ToString();
			SocialNetworkApi api = GameCore.getSocialNetworkApi();
			if (api != null && _avatar != null)
				api.LoadAvatar(thePlayer.avatar, thePlayer.sex, _onAvatarLoaded, true, null);
		}

		private void _onAvatarLoaded(object param, Graphics.Image texture)
		{
			if (texture != null && _avatar != null)
				_avatar.Image = texture;
		}
	}
}
