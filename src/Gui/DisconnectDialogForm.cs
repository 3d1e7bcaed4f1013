/*
 * Shows a blocking message when the connection drops or the client version is rejected. Show
 * resets the tutorial, hides the loading info, deactivates any open instance and activates the
 * form, then init sets the button label and message. The close button runs close: a disconnect
 * either logs out through the social network API or restarts the application, and a wrong version
 * opens marketUrl and quits. Escape is ignored, so only the button dismisses the dialog.
 */
using UnityEngine;
using System.Threading;

namespace Gui
{
	public sealed class DisconnectDialogForm : Form
	{
		public enum DisconnectDialogType
		{
			DISCONNECT = 0,
			WRONG_VERSION
		};
		private const string _resFolder = "textures/interface/InfoMessageForm/";
		public const string TypeName = "DisconnectDialogForm";

		private DisconnectDialogType	_type;
		private bool					_needAuth;

		[BindWidget("btnClose")] private ButtonExWidget _btnClose;
		[BindWidget("txtMessage")] private RichTextWidget _txtMessage;
		public static string marketUrl = "market://details?id=com.example.game";

		/// <summary>
		/// When false, Show returns before touching anything.
		/// </summary>
		public static bool isEnable = true;

		public DisconnectDialogForm() : base()
		{
			if (GetType() == typeof(DisconnectDialogForm))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public static void Show(DisconnectDialogType dialogType, bool needAuth, params object[] messageText)
		{
			if (!isEnable) return;

			TutorialManager.Singleton.Reset();

			if (GameCore.loadingForm != null)
			{
				GameCore.loadingForm.SetLoadInfoVisible(false);
			}

			Debug.Log("GameCore.ShowDisconnectDialog...");

			Gui.Manager.Singleton.DeactivateForm(TypeName);
			DisconnectDialogForm form = (Gui.Manager.Singleton.ActivateForm(TypeName, true) as DisconnectDialogForm);
			if (form != null)
			{
				form.init(dialogType, needAuth, messageText);
			}
			else
			{
				Debug.LogError("\nDisconnectDialogForm: create falture!");
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent == ButtonEvent.Click)
			{
				if (_btnClose == theButton)
				{
					close();
				}
			}
		}

		public void init(DisconnectDialogType dialogType, bool needAuth, params object[] text)
		{
			_type = dialogType;
			_needAuth = needAuth;

			if (_btnClose != null)
			{
				_btnClose.Visible = true;
				_btnClose.TextId = (_type == DisconnectDialogType.DISCONNECT) ? "MT_DisconnectedBtnOk" : "MT_WrongVersionBtnOk";
			}
	
			_txtMessage.Format(text);
		}

		public void close()
		{
			Gui.Manager.Singleton.DeactivateForm(this);

			if (_type == DisconnectDialogType.DISCONNECT)
			{
				Debug.LogWarning("DISCONNECT_DAILOG >>> RESTART APPLICATION: AUTH=" + _needAuth + " <<<\n");

				// When authentication is needed and an API is available, logging out replaces the
				// restart, returning before RestartApplication.
				if (_needAuth)
				{
					SocialNetworkApi api = GameCore.getSocialNetworkApi();
					if (api != null)
					{
						api.Logout();
						return;
					}
				}
				GameCore.instance.RestartApplication(_needAuth);
			}
			else if(_type == DisconnectDialogType.WRONG_VERSION)
			{
				RequestToUpdateClient();
			}
		}
        
        private void RequestToUpdateClient()
        {
            Application.OpenURL(marketUrl);
            // Blocks the calling thread for one second between opening the URL and quitting.
            Thread.Sleep(1000);
            Application.Quit();
        }

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
				return;
			base.KeyDown( key );
		}
	}
}
