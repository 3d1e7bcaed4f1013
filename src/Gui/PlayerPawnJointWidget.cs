namespace Gui
{
	/// <summary>
	/// The player's pawn pinned over the player's object on the adventure map (Player.CreateGUI);
	/// shown while the player is not standing in a node, where the node shows its own pawn.
	/// </summary>
	public class PlayerPawnJointWidget : JointWidget
	{
		public new const string TypeName = "PlayerPawnJointWidget";

		[Widget.BindWidget("player_pawn")]
		protected PlayerPawnWidget _pawn;

		public PlayerPawnJointWidget()
		{
			if (GetType() == typeof(PlayerPawnJointWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void init()
		{
			if (_pawn != null)
				_pawn.init();
			updatePlayerWidget();
		}

		public void updatePlayerWidget()
		{
			Visible = !Location.isPlayerInNode() || Location.isPlayerFakeMoving();
			if (_pawn != null && Visible)
				_pawn.init();
		}
	}
}
