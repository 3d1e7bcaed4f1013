/*
 * Runs a parameterless action once a Func<bool> condition returns true. The constructor rejects
 * null for either, and handleTask always reports the task finished.
 */
using System;

namespace Logic {
	public sealed class CustomTask : LogicTask {
		private Func<bool> _condition;
		private Action _action;

		public CustomTask( Func<bool> condition, Action action ) {
			if( condition == null )
				throw new ArgumentNullException( "condition" );
			if( action == null )
				throw new ArgumentNullException("action");

			_condition = condition;
			_action = action;
		}

		// --------------------------------------

		private static bool _Executing { get; set; }

		// --------------------------------------

		public override bool isExecuting {
			// Static backing, so all CustomTask instances share one executing flag.
			get { return _Executing; }
			set { _Executing = value; }
		}

		// --------------------------------------

		public override bool canHandle( ) {
			return base.canHandle( ) && _condition != null && _condition( );
		}

		// --------------------------------------

		public override bool handleTask() {
			// The action runs only when the base handler returns false.
			if( !base.handleTask( ) ) {
				if( _action != null )
					_action( );
			}
			return true;
		}
	}
}
