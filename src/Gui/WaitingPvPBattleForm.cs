/*
 * Waiting dialog for a PvP battle request that lets the player cancel by button or Escape. A
 * cancel asks the session to withdraw the request and disables the form, which closes once the
 * session reports startBattleFailed.
 */
using Logic;
using ZalsaRio.UnityClient;

namespace Gui
{
	public sealed class WaitingPvPBattleForm : Form
	{
		public const string TypeName = "WaitingPvPBattleForm";

		public WaitingPvPBattleForm() : base()
		{
			if (this.GetType() == typeof(WaitingPvPBattleForm))
				Reset();
		}

		public override void KeyDown(UnityEngine.KeyCode key)
		{
			switch (key)
			{
				case UnityEngine.KeyCode.Escape:
				{
					_cancelBattle();
					break;
				}
				default:
					{
						base.KeyDown(key);
						break;
					}
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				switch (theButton.Name)
				{
					case "cancelButton":
					{
						_cancelBattle();
						break;	
					}
				}
			}
		}

		private void _cancelBattle()
		{
			LogicSession lSession = GameCore.getSession();
			if (lSession != null)
			{
				lSession.clientCancelsPvPBattleRequest();
				// The handler is attached only after a cancel and removes itself before closing,
				// so a single failure report closes the form once.
				lSession.startBattleFailed += onStartBattleFailed;
			}
			// The form stays disabled until onStartBattleFailed closes it.
			this.Enabled = false;
		}

		public override string GetTypeName() { return TypeName; }

		public static WaitingPvPBattleForm Show()
		{
			WaitingPvPBattleForm newForm = Manager.Singleton.ActivateForm(TypeName, true) as WaitingPvPBattleForm;

			return newForm;
		}

		public static void Close()
		{
			Manager.Singleton.DeactivateForm(TypeName);
		}

        public void onStartBattleFailed(BattleStartErrorCodes errorCode)
        {
            LogicSession session = GameCore.getSession();
            if (session != null)
            {
                session.startBattleFailed -= onStartBattleFailed;                
            }
            Close();
        }
	}
}
