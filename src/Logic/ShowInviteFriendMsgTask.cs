/*
 * Shows the invite-friends form once the scene has loaded, no tutorial is running and no battle
 * start is pending. The task finishes as soon as the form is opened.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;
using Common;

using Loot;
using Resources = UnityEngine.Object;
using SharedTypes;

namespace Logic {
	class ShowInviteFriendMsgTask : AdventureTask {

		public ShowInviteFriendMsgTask() {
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

		/// <summary>
		/// A loading scene, a running tutorial or a pending battle start each make canHandle return
		/// false, so the form waits until all three have cleared.
		/// </summary>
		public override bool canHandle()
		{
			if (!base.canHandle()) {
				return false;
			}

            SceneState state = GameCore.getSession().sceneState;
            if(state == SceneState.Loading) {
				return false;
			}

            if (TutorialManager.Singleton.Started)
            {
                return false;
            }

            if (GameCore.getSession().waitingForStartBattle)
            {
                return false;
            }

			return true;
		}

        public override bool handleTask() {
            
           	if (base.handleTask()) {
				return true;
			}

            // Returns true without waiting for the form to close.
            InviteFriendForm.show();
            
            return true;
		}
	}
}
