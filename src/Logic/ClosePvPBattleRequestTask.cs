/*
 * Cancels a pending PvP invite from one hero. When handled, it closes the open invite form only if
 * that form shows the same hero. It then asks the session to remove every queued InviteRequestTask
 * whose heroId matches, and finishes at once.
 */
namespace Logic {
	internal class ClosePvPBattleRequestTask : CommonTask {
		private readonly Protocol.ObjectId _agressor;

		public ClosePvPBattleRequestTask( Protocol.ObjectId agressor )  {
			_agressor = agressor;
		}

		// --------------------------------------
		private static Common.Logger.Logger _log = Common.Logger.Logger.@get( typeof( ClosePvPBattleRequestTask ) );

		// --------------------------------------
		protected static bool _executing { get; set; }

		// --------------------------------------
		public override bool isExecuting {
			// Backed by a static property, so all instances share one executing flag.
			get { return _executing; }
			set { _executing = value; }
		}

		// --------------------------------------
		public override bool handleTask() {
			if( base.handleTask() == true )
                return true;

			_log.Warn( "ClosePvPBattleRequestForm.handleTask()" );
			Gui.InviteRequestForm wnd = Gui.Manager.Singleton.FindForm( "InviteRequestForm" ) as Gui.InviteRequestForm;
			if( wnd != null && wnd.heroId == _agressor ) {
				wnd.closeAndAbortRequest( );
			}

			var session = GameCore.getSession( );
			if( session != null ) {
				session.removeTasks( delegate( LogicTask task ) {
					var invTask = task as InviteRequestTask;
					return invTask != null && invTask.heroId == _agressor;
				} );
			}

			return true;
		}
	}
}
