/*
 * Queued task that opens the personal offer form. It waits until no award dialog, battle, pending
 * battle start, tutorial, message box, info or mail notice, or level-up task is active, and until
 * credit offers are loaded. It then shows the last offer due at the current server time and
 * removes itself when the form deactivates.
 */
using Gui;
using Logic;
using SharedTypes;
using Logger = Common.Logger.Logger;

namespace Logic
{
	class ShowPersonalOfferTask : AdventureTask
	{
		private static readonly Logger _log = Logger.get(typeof(LogicTask));

		/// <summary>
		/// Static, so the executing flag is shared by every instance of this task.
		/// </summary>
		protected static bool _executing { get; set; }

		public override bool isExecuting
		{
			get { return _executing; }
			set { _executing = value; }
		}

		public ShowPersonalOfferTask()
		{
		}

		public override bool canHandle()
		{
			if (!base.canHandle())
				return false;

			if (AwardDialog.Active()) return false;

			LogicSession session = GameCore.getSession();

			SceneMode scMode = session.sceneMode;
			if (scMode == SceneMode.Battle || session.waitingForStartBattle)
				return false;

			if (TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) || TutorialManager.Singleton.Started)
				return false;

			if (session.hasTaskOfType<ShowSimpleMassageBoxTask>(false) || session.hasTaskOfType<InfoMessageTask, MailNotifierTask>(false) || session.hasTaskOfType<ShowLeveUpTask>(false))
				return false;

			if (session.playerData.itemsForCredits == null)
				return false;

			return true;
		}

	    public override bool handleTask()
	    {
	        if (base.handleTask())
                return true;

	        var offerUid = GameCore.getSession().playerData.description.offers.GetLastOfferToShow(GameCore.getSession().serverTime).uid;

	        _log.Error("All ok, we can show personal offer form " + offerUid);
                var pof = PersonalOfferForm.Show(offerUid);
                if (pof == null)
                {
                    _log.Error("It's impossible!");
                    // If no form was created, the task returns true at once instead of waiting for
                    // a deactivate event.
                    return true;
                }
	            pof.Listener += _formListener;
	            return false;

	    }

	    private void _formListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theEvent == FormEvent.Deactivate)
                removeTask();
        }
    }
}
