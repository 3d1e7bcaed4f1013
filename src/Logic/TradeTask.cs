/*
 * Drives a purchase through the states in State. handleTask starts it as Started, and the
 * subclass's _prepare decides whether to go on, giving Canceled if not. _execute then sends the
 * request, giving Failed if it cannot. The task next waits as Pending for the session's trade
 * result, which sets Completed or Failed. Each end state is raised to stateChanged subscribers,
 * after which the handlers are dropped and the task is removed.
 */
using System;

namespace Logic {
	// --------------------------------------
	public abstract class TradeTask : CommonTask {
		public enum State { None, Started, Pending, Completed, Canceled, Failed };

		public event Action<State> stateChanged;

		// --------------------------------------
		protected TradeTask( ) : base( ) {
		}

		// --------------------------------------
		public State state {
			get;
			private set;
		}

		// --------------------------------------
		public virtual Loot.ItemDesc itemDesc {
			get;
			set;
		}

		// --------------------------------------
		public virtual uint count {
			get;
			set;
		}

		// --------------------------------------
		public virtual bool isSilent {
			get;
			set;
		}

		// --------------------------------------
		private void _raiseStateChangedEvent( ) {
			if( stateChanged != null )
				stateChanged( state );
		}

		// --------------------------------------
		private void _beginTrade( ) {
			// The state is set before each raise, so handlers read the new value both from the
			// argument and from state.
			state = State.Started;
			_raiseStateChangedEvent( );

			_prepare( doProceed => {
				if( doProceed ) {
					_proceedTrade( );
				}
				else {
					state = State.Canceled;
					_raiseStateChangedEvent( );
					_endTrade( );
				}
			} );
		}

		// --------------------------------------
		protected abstract void _prepare( Action<bool> callback );

		// --------------------------------------
		private void _proceedTrade( ) {
			_execute( doProceed => {
				if( doProceed ) {
					// Subscribed only once the request is sent, and _completeTrade unsubscribes on
					// the first result it receives.
					GameCore.getSession( ).tradeOperationResultSet += _completeTrade;

					if( isSilent ) {
						ShopHelper.SilentPurchasesList.Add( itemDesc.uid );
					}

					state = State.Pending;
					_raiseStateChangedEvent( );
				}
				else {
					state = State.Failed;
					_raiseStateChangedEvent( );
					_endTrade( );
				}
			} );
		}

		// --------------------------------------
		protected abstract void _execute( Action<bool> callback );

		// --------------------------------------
		private void _completeTrade( bool isSuccess ) {
			GameCore.getSession( ).tradeOperationResultSet -= _completeTrade;
			state = isSuccess ? State.Completed : State.Failed;
			_raiseStateChangedEvent( );
			_endTrade( );
		}

		// --------------------------------------
		private void _endTrade( ) {
			// Dropping all handlers means no further events reach subscribers after an end state.
			stateChanged = null;
			removeTask( );
		}

		// --------------------------------------
		public override bool isExecuting {
			// A per-instance flag, not a static shared one.
			get;
			set;
		}

		// --------------------------------------
		public override bool handleTask( ) {
			if( base.handleTask() == true ) {
                return true;
			}

			_beginTrade( );

			return false;
		}
	}
}
