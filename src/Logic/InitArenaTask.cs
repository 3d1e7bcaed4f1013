/*
 * Prepares the battle arena. It links the battle client to the arena network helper, then runs
 * arena initialization in a coroutine started on GameCore. On success the battle connector is told
 * the client is ready and the session stops waiting for battle start. The task removes itself
 * after initialization whether it succeeded or not.
 */
using System.Collections;
using System.Collections.Generic;
using Logic;
using ZalsaRio.UnityClient;
using Network.Core.RClasses;
using Common.Logger;

namespace Logic {
	// --------------------------------------
	internal class InitArenaTask : ArenaTask {
		// --------------------------------------
		public InitArenaTask( BattleClient client, BattleClientProtocol.InitBattleData data ) : base() {
			_client = client;
			_initBattleData = data;
		}

		// --------------------------------------
		protected static bool _executing { get; set; }

		// --------------------------------------
		public override bool isExecuting {
            get { return _executing; }
            set { _executing = value; }
        }

		// --------------------------------------
		public override bool handleTask() {
			_log.Debug( "InitArenaTask - handleTask" );

			// The debug line is logged before the base check, so it appears even when the base
			// handler ends the task.
			if( base.handleTask( ) == true ) {
				return true;
			}

			// связка клиента боя и арены
			GameCore.getSession( ).arena.networkHelper.setBattleClient( _client );

			// handleTask returns false; the coroutine ends the task through removeTask.
			GameCore.getInstance( ).StartCoroutine( _initArena( _initBattleData ) );

			return false;

		}

		// --------------------------------------
		private IEnumerator _initArena( BattleClientProtocol.InitBattleData initData ) {
			Arena.loadingArenaGrid = null;

			// Инициализация арены!!!!!
			if( GameCore.getSession( ).arena.initArena( initData ) == true ) {
				_log.Debug( "InitArenaTask._initArena(): arena inited, scene='{0}' grid='{1}", initData.arenaSceneName, initData.arenaGridName );
				// возвращаем ответ бою, что бой можно начинать
				if( REntityBase.isValid( _client.battleConnector ) ) {
					_client.battleConnector.clienReadyBattle( );
				}

				GameCore.getSession().setWaitingForStartBattle(LogicSession.WaitBattleState.NO_WAITING);
			} else {
				// On failure the waiting-for-battle state is left unchanged and the connector is
				// not told the client is ready.
				_log.Fatal( "InitArenaTask._initArena(): - Error init scene='{0}' grid='{1}'", initData.arenaSceneName, initData.arenaGridName );
			}
			removeTask( );

			yield return null;
		}

		// --------------------------------------
		private static Common.Logger.Logger _log = Common.Logger.Logger.@get( typeof( InitArenaTask ) );
		private ZalsaRio.UnityClient.BattleClient _client;
		private BattleClientProtocol.InitBattleData _initBattleData;
   }
}
