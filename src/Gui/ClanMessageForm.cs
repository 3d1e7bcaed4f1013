/*
 * Lets a player edit the clan message of the day with a live preview and send it to the server.
 * show activates the form through the manager and runs _init, which takes the length limit and
 * current message from the session and hooks the edit box so each change re-renders the preview.
 * Apply sends the text and closes the form, then shows an error dialog if the server rejects it.
 */
using AI;
using Common;
using UnityEngine;


namespace Gui
{
    public class ClanMessageForm: Form
    {
        public const string TypeName = "ClanMessageForm";
		
		[Widget.BindWidget("globalCloseBtn")] protected ButtonWidget _closeBtn;
		[Widget.BindWidget("apply")] protected ButtonWidget _apply;
		[Widget.BindWidget("edit")] protected EditWidget _edit;
		[Widget.BindWidget("message")] protected RichTextWidget _message;

        public ClanMessageForm() : base()
        {
            // Reset runs only for an instance of exactly this type, not for a subclass.
            if (GetType() == typeof(ClanMessageForm))
            {
				Reset();
            }     
        }
        
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ClanMessageForm));
        
        public override string GetTypeName()
        {
            return TypeName;
        }
		
        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
		}
		
		public static ClanMessageForm show()
		{
			
			ClanMessageForm form = Manager.Singleton.ActivateForm(TypeName, true) as ClanMessageForm;
			// The as cast yields null when activation returns no form of this type, and then _init
			// is skipped.
			if (form != null)
				form._init();
			return form;
		}
		
        protected void _init()
        {   
            var session = GameCore.getSession();
			_edit.LengthLimit = session.baseCoefficients.clan_maxLengthMsgOfTheDay;
            _message.Format(session.playerData.clanDescription.msgOfTheDay);
			_edit.Text = session.playerData.clanDescription.msgOfTheDay;
			
			_edit.Listener += (EditListener)((EditWidget theEdit, EditEvent theEvent, object theParam) => {
				// Only Changed events refresh the preview.
				if (theEvent == EditEvent.Changed)
					_message.Format(theEdit.Text);
				return true;
			});
		}

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeBtn)
                    close();
				else if (theButton == _apply)
				{
					GameCore.getSession().serverLocation.changeMsgOfTheDay(_edit.Text, (result, status) => {
						_log.Info("changeMsgOfTheDay({0}, {1})", result, status);
						// result is read as a clan error code only when status is 0; any other
						// status is just logged.
						if (status == 0)
						{
							if ((SharedTypes.ClanActionErrorCode) result != SharedTypes.ClanActionErrorCode.Ok)
							{
								InfoMessageForm infoForm = InfoMessageForm.show();
								infoForm.setTitle("CMF_CMD_ErrTitle");
								infoForm.setText("CMF_CMD_ErrContent");
								infoForm.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
							}
						}
					});
					// close is called right after the request is issued, not from its callback.
					close();
				}
            }
        }
    }
}
