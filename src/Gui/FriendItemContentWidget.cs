namespace Gui
{
	/// <summary>
	/// Face, name and level of one friend in a friends bar slot (FriendItemWidget).
	/// </summary>
	public class FriendItemContentWidget : CustomWidget
	{
		public new const string TypeName = "friend_item_content";

		[Widget.BindWidget("avatar")]
		protected ImageWidget _avatar;

		[Widget.BindWidget("name")]
		protected RichTextWidget _name;

		[Widget.BindWidget("level")]
		protected RichTextWidget _level;

		public FriendItemContentWidget()
		{
			if (GetType() == typeof(FriendItemContentWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Shows the friend's face (once loaded), name and level; null clears them.
		/// </summary>
		public void setItem(FriendsBarItem item)
		{
			if (_avatar != null)
			{
				_avatar.Visible = item != null && item.mTexture != null;
				if (_avatar.Visible)
				{
					_avatar.Image = item.mTexture;
				}
			}
			if (_name != null)
			{
				_name.Text = item != null ? item.mName : string.Empty;
			}
			if (_level != null)
			{
				_level.Text = item != null ? item.mLevel.ToString() : string.Empty;
			}
		}
	}
}
