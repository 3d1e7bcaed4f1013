using Graphics;

namespace Gui
{
	/// <summary>
	/// The player's pawn on the adventure map: the player's face on a plank. MapNodeWiget shows one
	/// in the node the player stands in, PlayerPawnJointWidget one that follows the player.
	/// </summary>
	public class PlayerPawnWidget : CustomWidget
	{
		public new const string TypeName = "PlayerPawnWidget";

		[Widget.BindWidget("face")]
		protected ImageWidget _face;

		public PlayerPawnWidget()
		{
			if (GetType() == typeof(PlayerPawnWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Takes the player's face from the adventure panel; until it has loaded, the face keeps the
		/// image of the layout.
		/// </summary>
		public void init()
		{
			if (_face == null || Location.instance == null || Location.instance.form == null)
				return;
			Image face = Location.instance.form.playerAvatarImage;
			if (face != null)
				_face.Image = face;
		}
	}
}
