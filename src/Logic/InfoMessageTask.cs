/*
 * Queues an InfoMessageForm dialog in the session task logic. Mode, background, button and
 * custom-panel callbacks, title, text and an optional form name come from the constructors or
 * setters. handleTask reads them only when it shows the form, so setters called before then take
 * effect. While the form is open the task carries the BLOCK_LOAD_SCENE flag, which the canHandle
 * checks here and in ShowSimpleMassageBoxTask look for. Any button press runs the caller's
 * callback, then removeTask closes the form, clears the flags and ends the task.
 */
using System;
using Network;
using Action = System.Action;

namespace Logic {
	public class InfoMessageTask : CommonTask {
		private Gui.InfoMessageForm.OnButtonClicked _onButtonClickedCallback;
		private Gui.InfoMessageForm.onCreateCustomButtonsPanel _onCreateCustomButtonsCallback;
		private object[] _titleParams;
		private object[] _textParams;
		private Gui.InfoMessageForm _msgBox;

		/// <summary>
		/// Unknown is the default for both mode and background when a constructor does not set
		/// them.
		/// </summary>
		private Gui.InfoMessageForm.DialogMode _dialogMode = Gui.InfoMessageForm.DialogMode.Unknown;
		private Gui.InfoMessageForm.BackType _type = Gui.InfoMessageForm.BackType.Unknown;
		private string _formName = String.Empty;
		private string _simpleText = String.Empty;

		public InfoMessageTask()
			: base() {
			_type = Gui.InfoMessageForm.BackType.Unknown;
		}

		public InfoMessageTask( Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type,
		                        Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback,
		                        Gui.InfoMessageForm.onCreateCustomButtonsPanel onCreateCustomButtonsCallback ) : base( ) {
			_dialogMode = dialogMode;
			_type = type;
			_onButtonClickedCallback = onButtonClickedCallback;
			_onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
		}

		public InfoMessageTask( Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type,
		                        Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback,
		                        Gui.InfoMessageForm.onCreateCustomButtonsPanel onCreateCustomButtonsCallback,
		                        string formName )
			: base() {
			_dialogMode = dialogMode;
			_type = type;
			_onButtonClickedCallback = onButtonClickedCallback;
			_onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
			_formName = formName;
		}

		/// <summary>
		/// Chains with a null custom-panel callback; the two-argument overload below also passes a
		/// null button callback.
		/// </summary>
		public InfoMessageTask( Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type,
		                        Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback ) :
			this( dialogMode, type, onButtonClickedCallback, null ) {
		}

		public InfoMessageTask( Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type ) :
			this( dialogMode, type, null, null ) {
		}

		// --------------------------------------
		protected static bool _executing { get; set; }

		// --------------------------------------
		public override bool isExecuting {
			// The static property is also used by the subclass MailNotifierTask, so both share one
			// executing flag.
			get { return _executing; }
			set { _executing = value; }
		}

		// --------------------------------------

		public void setDialogMode( Gui.InfoMessageForm.DialogMode dialogMode ) {
			_dialogMode = dialogMode;
		}

		// --------------------------------------

		public void setBackType( Gui.InfoMessageForm.BackType type ) {
			_type = type;
		}

		// --------------------------------------

		public void setButtonsCallback( Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback ) {
			_onButtonClickedCallback = onButtonClickedCallback;
		}

		// --------------------------------------

		public void setCreateCustomButtonsCallback( Gui.InfoMessageForm.onCreateCustomButtonsPanel onCreateCustomButtonsCallback ) {
			_onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
		}

		// --------------------------------------

		public void setTitle( params object[] list ) {
			_titleParams = list;
		}

		// --------------------------------------

		public void setText( params  object[] list ) {
			_textParams = list;
		}

		// --------------------------------------

		public void setSimpleText( string text ) {
			_simpleText = text;
		}

		// --------------------------------------

		public override bool canHandle() {
			if( !base.canHandle() )
				return false;

            if( GameCore.getSession().waitingForStartBattle )
                return false; // показывать окно, если ждем начало боя она не может

            if( GameCore.getSession().hasExecutingTask( BLOCK_LOAD_SCENE ) )
                return false; // не показывается, если ресурсы не загружены

            // Also waits while an award dialog is active.
            if( Gui.AwardDialog.Active() )
                return false;

			return true;
		}

		// --------------------------------------

		public override bool handleTask() {
			if( base.handleTask() == true ) {
                return true;
			}

            // Set before the form is shown, so the BLOCK_LOAD_SCENE check in canHandle holds back
            // other dialogs for as long as this one is open.
            _flags.Init( BLOCK_LOAD_SCENE, true );

			// An empty form name picks the default InfoMessageForm; otherwise the named form is
			// shown.
			if( String.IsNullOrEmpty( _formName ) ) {
				_msgBox = Gui.InfoMessageForm.show( );
			}
			else {
				_msgBox = Gui.InfoMessageForm.show( _formName );
			}

			// The internal callback is passed instead of the caller's, so a button press also ends
			// the task.
			_msgBox.init( _dialogMode, _type, _onInternalButtonsCallback, _onCreateCustomButtonsCallback );
			_msgBox.setTitle( _titleParams );
			// Simple text, when set, takes precedence over the text parameters.
			if( !String.IsNullOrEmpty( _simpleText ) )
				_msgBox.setSimpleText( _simpleText );
			else
				_msgBox.setText( _textParams );

            // Returning false leaves the task running until a button press leads to removeTask.
            return false;
		}

		/// <summary>
		/// The caller's callback runs first, while the form is still open, and the form is then
		/// closed and the task removed.
		/// </summary>
		private void _onInternalButtonsCallback( Gui.InfoMessageForm.InfoButton button ) {
			if( _onButtonClickedCallback != null )
				_onButtonClickedCallback( button );

			removeTask( );
		}

		public override void removeTask() {
			// _msgBox is assigned only in handleTask, so this expects the form to have been shown.
			_msgBox.close( );
            _flags.Clear();
			base.removeTask( );
		}
	}
}
