/*
 * Lists the remote interfaces whose versions are compared. Each interface type is handed to
 * VersionCheck with a fixed string between one begin call and one end call. The string is passed
 * through unchanged and is not computed here.
 */
using JetBrains.Annotations;
using ZENRAVIA.Server;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;
using Network.Core.Shared;

namespace Common
{
	public static class VersionChecking
	{
		public static void doCheck([NotNull] VersionCheck vc)
		{
			// begin must come before any addInterface call and end after the last one, so a new
			// interface entry belongs between them.
			vc.begin();

			// UnityClient: Клиент наблюдает за игровым миром
			vc.addInterface(typeof(ZalsaRio.UnityClient.RILocationClient)
			                , "58e0be067415622908806771d0069ec5");
			vc.addInterface(typeof(ZalsaRio.UnityClient.RIBattleClient)
			                , "8e52ed9eb33920f941fbb126ebd87f41");

			// Сервер эмулящий поведение игровых объектов (AI: Art Intelligence)
			vc.addInterface(typeof(AI.RAILocation)
			                , "6ed058554978e8ef429600a4d9f3b38b");

			// Сервера имеющие доступ к серверу Locations
			vc.addInterface(typeof(ZENRAVIA.Server.Battle.RBattleInstance)
			                , "02293054c821c82e1ff9de35a6d25de4");

			// Сервера имеющие доступ к логике игрового мира
			vc.addInterface(typeof(RINeighbourManager)
			                , "20d2412f292a0e669f0503c623be03c9");
			vc.addInterface(typeof(RIArmyManager)
			                , "ab9ae1523d92057585c74c3b11e45b95");
			vc.addInterface(typeof(RICastleManager)
			                , "964b55278a31e28fa247048ec3babceb");

			vc.addInterface(typeof(AI.RICustomSettings)
			                , "efa08e7cf73fdf2af1c5b83f9441e59c");
			vc.addInterface(typeof(RIChatService),
			                "b69111bc78b827c37ed8dc5dbb291eb5");
			vc.end();
		}
	}
}
