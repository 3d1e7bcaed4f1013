using Network;
using Gui;

namespace Logic {
	internal class MailNotifierTask : InfoMessageTask {
		public MailNotifierTask( params object[] infoTextParams )
			: base( Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess ) {
			// Title and text are fixed at construction; the dialog is always OkOnly with the
			// Princess back type.
			setTitle( "MT_Info" );
			setText( infoTextParams );
		}

		public override bool canHandle() {
			if( !base.canHandle() )
				return false;

			var sceneMode = GameCore.getSession( ).sceneMode;
			// Mail notices are never shown in battle or while a tutorial is running or in its
			// final part.
			if( sceneMode == SceneMode.Battle )
				return false;

			// if tutorial is ended и началось final part - окна сообщений не показываем
			if( TutorialManager.Singleton.Enabled( TutorialPart.FinalPart ) == true )
				return false;

			// if tutorial happens - скрываем окна сообщений
			if( true == TutorialManager.Singleton.Started )
				return false;

			return true;
		}
	}
}
