/*
 * Runs a caller-supplied action with stored arguments once a caller-supplied predicate holds. The
 * constructor requires both, and the task finishes in the same handleTask call.
 */
using System;

namespace Logic {
	public sealed class ConditionalInvokeTask : LogicTask {

		public delegate bool HandlePredicate();
		public delegate void HandleAction(params object[] callbackArgs);

		private HandlePredicate _condition;
		private HandleAction _action;
		private object[] _actionArgs;

		public ConditionalInvokeTask( HandlePredicate condition, HandleAction action, params object[] actionArgs ) {
			if( condition == null )
				throw new ArgumentNullException( "condition" );
			if( action == null )
				throw new ArgumentNullException( "action" );

			_condition = condition;
			_action = action;
			_actionArgs = actionArgs;
		}

		// --------------------------------------

		private static bool _Executing { get; set; }

		// --------------------------------------

		public override bool isExecuting {
			// The flag is static, so every ConditionalInvokeTask shares it.
			get { return _Executing; }
			set { _Executing = value; }
		}

		// --------------------------------------

		public override bool canHandle() {
			// The predicate is called only after the base check passes, and it is called again on
			// every canHandle call.
			return base.canHandle( ) && _condition != null && _condition( );
		}

		// --------------------------------------

		public override bool handleTask() {
			if( !base.handleTask( ) ) {
				if ( _action != null )
					_action(_actionArgs);
			}
			return true;
		}
	}
}
