/*
 * Opens the special premium license shop form for the offer whose grade matches the requested
 * license type. canHandle holds the task back during battles, tutorials, other message boxes and
 * open award dialogs, and while itemsForCredits is null. Once the form is shown, the task stays
 * queued until the form deactivates.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;
using Common;
using Object=UnityEngine.Object;

namespace Logic {
    class ShowPremiumLicenseOfferTask : AdventureTask {
        private PremiumLicenseShop.Item.Grade _licenseType;

        public ShowPremiumLicenseOfferTask(PremiumLicenseShop.Item.Grade licenseType) {
            _licenseType = licenseType;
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

        public override bool canHandle() {
			if (!base.canHandle()) {
				return false;
			}
			
			if (AwardDialog.Active()) {
				return false;
			}

            LogicSession session = GameCore.getSession();
            if (session.sceneMode == SceneMode.Battle || session.waitingForStartBattle) {
                return false;
            }
            
            if (TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) || TutorialManager.Singleton.Started) {
                return false;
            }
            
            // Defers while a simple message box task or an info or mail notifier task is queued.
            if (session.hasTaskOfType<ShowSimpleMassageBoxTask>() ||
                session.hasTaskOfType<InfoMessageTask, MailNotifierTask>()) {
				return false;
			}
            
            if (session.playerData.itemsForCredits == null) {
                return false;
            }
            
			return true;
		}

        public override bool handleTask() {
            
           	if (base.handleTask()) {
				return true;
			}

            LogicSession session = GameCore.getSession();
            if (session == null) {
                return true;
            }
            
            // List.Find returns the first item with a matching grade, or null when none matches;
            // that value is passed to Activate unchanged.
            PremiumLicenseShop.Item licenceOffer = session.premiumLicenseShop.items.Find(
                delegate(PremiumLicenseShop.Item i) { return i.grade == _licenseType; } );

            Form form = PremiumLicenseShopSpecialForm.Activate(licenceOffer);
            // The removal listener is attached only when a form is returned.
            if (form != null) {
                form.Listener += _onFormEvent;
            }

            return false;
		}

        private void _onFormEvent(Form form, FormEvent formEvent, object eventParam) {
            if (formEvent == FormEvent.Deactivate) {
                removeTask();
            }
        }
	}
}
