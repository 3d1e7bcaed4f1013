/*
 * Passes a battle result and its arena to a caller-supplied callback. This waits until the battle
 * scene allows it, no simple message box task and no info or mail message task is queued, and the
 * session has a server location.
 */
using System;
using Network.Core.RClasses;
using Logic;
using AI;
using SharedTypes;

namespace Logic {
	// --------------------------------------
	internal class ShowBattleResultFormTask : ArenaTask {
		// --------------------------------------
		public ShowBattleResultFormTask( Action<Arena, BattleResult> callback, Arena arena, BattleResult battleResult ) : base( ) {
			_callback = callback;
			_arena = arena;
			_battleResult = battleResult;
		}

		// --------------------------------------
		protected static bool _executing { get; set; }

		// --------------------------------------
		public override bool isExecuting {
			// Static backing: all instances share one executing flag.
			get { return _executing; }
			set { _executing = value; }
		}

		// --------------------------------------
		public override bool canHandle() {
            if (!base.canHandle())
                return false;

            // Не показываем, если есть активное сообщение MessageBox.
            if( GameCore.getSession().hasTaskOfType<ShowSimpleMassageBoxTask>( false ) == true )
                return false; // не показываем, например "Присоединиться к бою?"

            // Не показываем, если есть таск сообщения от игроков
            if( GameCore.getSession().hasTaskOfType<InfoMessageTask, MailNotifierTask>( false ) == true )
                return false; // не покзазываем оповещения о сообщениях от игроков

            // Also waits until the session has a server location.
            if( GameCore.getSession().serverLocation == null )
                return false;

            return true;
        }

		// --------------------------------------
		public override bool handleTask() {
			// base.handleTask is not called here; the callback runs directly and the task finishes
			// in the same call.
			if( _callback != null )
				_callback( _arena, _battleResult );
			return true;
		}

		// --------------------------------------
		private Action<Arena, BattleResult> _callback;
		private Arena _arena;
		private BattleResult _battleResult;
	}
}
