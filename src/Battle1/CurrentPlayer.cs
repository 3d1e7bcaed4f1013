using Common.Logger;
using Protocol;
using BattleLogic1;


namespace Battle1
{
	// класс отвечает за текущего авторизованного пользователя
	public class CurrentPlayer
	{
		private static readonly Logger _log = Logger.get(typeof(CurrentPlayer));

		// id текущего авторизованного игрока
		public ObjectId objectId { get; private set; }
		// флаг: текущий игрок - агрессор (нападающий)
		public bool isAggressor { get; private set; }
		// объект игрока
		public ArmyOwnerPlayer player { get; private set; }
		// id оппонента
		public ObjectId opponentObjectId { get; private set; }

		public void setData(Arena arena)
		{
			objectId = GameCore.getSession().playerId;
			// The battle is assumed to have two players; with more, the opponent id ends up as the
			// last non-current player.
			arena.bl.armyOwnerContainer.enumPlayer( (pl) =>
			{
				// авторизованный пользователь
				if (objectId == pl.objectId)
				{
					isAggressor = SideType.AGGRESSOR == pl.startSide;
					player = pl;
				}
				// оппонент
				else
				{
					opponentObjectId = pl.objectId;
				}
			});

			// Without a match, player stays null and isAggressor stays false.
			if (player == null)
			{
				_log.Fatal("CurrentPlayer.setData() - can'f find current player in battle data, objectId={0}", objectId);
			}
		}
	}
}
