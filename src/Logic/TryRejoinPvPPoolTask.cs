/*
 * Tries once to rejoin the PvP pool. It waits while a seeking-rated-match form exists, then calls
 * tryJoinPvPPool only if the session's tryRejoinToPvPPool flag is set, and finishes either way.
 */
using Logic;

namespace Logic {
	// --------------------------------------
	internal class TryRejoinPvPPoolTask : AdventureTask {
		// --------------------------------------
		public TryRejoinPvPPoolTask() : base() {
		}

		// --------------------------------------
		public override bool isExecuting { get; set; }

		// --------------------------------------
		public override bool canHandle() {
			if( !base.canHandle() )
				return false;

			return null == GameCore.getSession( ).seekingRatedMatchForm;
		}

		// --------------------------------------
		public override bool handleTask() {
			if( base.handleTask( ) == true ) {
                return true;
			}

			var session = GameCore.getSession( );
			if( session == null || !session.tryRejoinToPvPPool)
				return true;

			session.tryJoinPvPPool( );
			return true;
		}
	}

}
