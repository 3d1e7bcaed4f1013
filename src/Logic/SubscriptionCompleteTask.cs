/*
 * Tells the server location that a subscription is complete, sending this once when handled and
 * finishing in the same call.
 */
using Logic;

namespace Logic {
	// --------------------------------------
	// Выполнение надо было отложить до момента, когда будет на руках
    //  Location. Так, что покуда нет Location - не выполняем.
	// --------------------------------------
	internal class SubscriptionCompleteTask : AdventureTask {
		// --------------------------------------
		public SubscriptionCompleteTask() : base() {
		}

        protected static bool _executing { get; set; }

        // --------------------------------------
        public override bool isExecuting {
            get { return _executing; }
            set { _executing = value; }
        }

		// --------------------------------------
		public override bool canHandle() {
			if( !base.canHandle() )
				return false;
			// Besides the base check, this waits until the session has a server location, which
			// handleTask then calls directly.
			return GameCore.getSession( ).serverLocation != null;
		}

		// --------------------------------------
		public override bool handleTask() {
			if( base.handleTask( ) == true ) {
                return true;
			}
			GameCore.getSession( ).serverLocation.sendSubscriptionCompleted( );
			return true;
		}
	}

}
