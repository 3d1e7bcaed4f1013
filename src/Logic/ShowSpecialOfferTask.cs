/*
 * Shows the special offer form when both its own gate and SpecialOfferForm.canShowForm allow it.
 * canHandle applies the same conditions as the premium license offer task: no open AwardDialog, no
 * battle or pending battle, no final tutorial part or running tutorial, no queued message box,
 * info or mail tasks, and a non-null itemsForCredits list. A shown form keeps the task queued
 * until it deactivates.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;
using Common;
using Object=UnityEngine.Object;

using Loot;
using Common.Logger;

namespace Logic
{
	class ShowSpecialOfferTask : AdventureTask
	{

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LogicTask));

        public ShowSpecialOfferTask()
        {
            
        }             
		
		protected static bool _executing { get; set; }
		
		public override bool isExecuting {
			get {
				return _executing;
			}
			set {
				_executing = value;
			}
		}

        public override bool canHandle()
		{
			if (!base.canHandle()) {
				return false;
			}
			
			if (AwardDialog.Active()) {
				return false;
			}

            LogicSession session = GameCore.getSession();
            SceneMode sceneMode = session.sceneMode;
            if (sceneMode == SceneMode.Battle || session.waitingForStartBattle) {
                return false;
            }
            
            if (TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) || TutorialManager.Singleton.Started) {
                return false;
            }
            
            if (session.hasTaskOfType<ShowSimpleMassageBoxTask>() ||
                session.hasTaskOfType<InfoMessageTask, MailNotifierTask>()) {
				return false;
			}
            
            if (session.playerData.itemsForCredits == null) {
                return false;
            }
            

            
			return true;
		}

        public override bool handleTask()
		{
			if (base.handleTask()) {
				return true;
			}

            // When the form reports it cannot be shown, the task ends without showing anything.
            bool canShowForm = SpecialOfferForm.canShowForm();
            if (!canShowForm) {
                return true;
            }
            _log.Info("All ok, we can show special offer form");

            SpecialOfferForm form = SpecialOfferForm.Show();
            // A null form is logged as an error and ends the task.
            if (form == null) {
                _log.Error("It's impossible!");
                return true;
            }
            
            // The listener removes the task on Deactivate, so returning false keeps it queued
            // while the form is open.
            form.Listener += _formListener;
            
			return false;
		}

        private void _formListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theEvent == FormEvent.Deactivate)
            {
                removeTask();
            }
        }
	}
}
