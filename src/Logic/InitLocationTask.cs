/*
 * Hands a server location object to the session as a queued task. The task runs only when the
 * common scene-state check passes and finishes in one handleTask call.
 */
using AI;

namespace Logic {
	// --------------------------------------
	internal class InitLocationTask : CommonTask {
		// --------------------------------------
		public InitLocationTask( RAILocation location ) : base() {
            _location = location;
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
            if (base.handleTask() == true) {
                return true;
            }
            // Skipped when the base handler has already finished the task.
            GameCore.getSession( ).setServerLocation( _location );

			return true;
		}

		// --------------------------------------
		private RAILocation _location;
	}

}
