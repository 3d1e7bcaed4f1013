/*
 * Shows a SimpleMessageBox through the session's task queue and reports the pressed button to a
 * callback together with a caller-chosen session id. While the box is open the task carries the
 * BLOCK_LOAD_SCENE flag. Closing the box clears the flag and removes the task.
 */
using System;
using Action = System.Action;

namespace Logic {
	// --------------------------------------
	// Таск - является оберткой для SimpleMessageBox в логике сессии.
	//      Выполнение задачи выполняется без задержек, не распологает к ошибкам и управляется
	//      логикой сессии.
	// --------------------------------------
	internal class ShowSimpleMassageBoxTask : CommonTask {
        /// <summary>
        /// The values follow declaration order, so the callback receives 0 for yes and 1 for no.
        /// </summary>
        public enum buttonRequestId {
            BUTTON_YES,
            BUTTON_NO,
        }

        public delegate void responseDelegate( int sessionId, int result );

        private string _label;
        private bool _isQuestion;
        private bool _isUseTemplate;
        /// <summary>
        /// Returned unchanged as the first callback argument.
        /// </summary>
        private int _mbSessionId;
        private responseDelegate _callback;
        private object[] _templateParams;
        private bool _showButtons;

        public ShowSimpleMassageBoxTask(string label, bool isQuestion, bool isUseTemplate, int mbSessionId, responseDelegate callback, bool showButtons, params object[] templateParams) {
            _label = label;
            _isQuestion = isQuestion;
            _isUseTemplate = isUseTemplate;
            _mbSessionId = mbSessionId;
            _callback = callback;
            _templateParams = templateParams;
            _showButtons = showButtons;
		}

        // --------------------------------------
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

            if (GameCore.getSession().hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE))
                return false; // не показывается, если ресурсы не загружены

            return true;
        }

		// --------------------------------------
		public override bool handleTask() {
			if(base.handleTask() == true ) {
                return true;
			}

            // Set before the box is shown, so the canHandle checks here and in InfoMessageTask see
            // an executing BLOCK_LOAD_SCENE task and wait.
            _flags.Init( BLOCK_LOAD_SCENE, true );

            // With no buttons the mode is Unknown. With buttons, a question gets YesNo and
            // anything else gets Ok.
            Gui.SimpleMessageBox.Show( _label, _isUseTemplate, _showButtons ? ( _isQuestion ? Gui.SimpleMessageBox.ButtonsMode.YesNo : Gui.SimpleMessageBox.ButtonsMode.Ok ) : Gui.SimpleMessageBox.ButtonsMode.Unknown, _msgBoxClosed, _templateParams );
            // Returns false; the task ends when the box reports its close to _msgBoxClosed.
            return false;
		}

		// --------------------------------------
        protected void _msgBoxClosed( Gui.SimpleMessageBox.Button btn ) {
            // Every button other than No, Ok included, is reported as BUTTON_YES.
            buttonRequestId br = buttonRequestId.BUTTON_YES;
			if( btn == Gui.SimpleMessageBox.Button.No )
                br = buttonRequestId.BUTTON_NO;

            if ( _callback != null )
                _callback( _mbSessionId, (int)br);	

            // завершили, сообщаем
            removeTask( );
        }

		public override void removeTask() {
            // Flags are cleared before the base removal.
            _flags.Clear( );
            base.removeTask();
        }
	}
}
