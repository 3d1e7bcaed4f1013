/*
 * Shows the level-up form for the given data and keeps the task queued until the form deactivates.
 * Showing is gated by a static flag shared by all instances.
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
	class ShowLeveUpTask : AdventureTask {
        private LevelUpData _data;

        /// <summary>
        /// Starts false, so canHandle refuses every level-up task until it is set true.
        /// </summary>
        public static bool canShow = false;

		public ShowLeveUpTask(SharedTypes.LevelUpData data) {
			_data = data;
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

			return canShow;
		}

        public override bool handleTask() {
            
           	if (base.handleTask()) {
				return true;
			}

            LevelUpForm form = LevelUpForm.Show(_data);

            // When no form is created the task ends at once, since no Deactivate event can arrive
            // to remove it.
            if (null == form)
            {
                return true;
            }

            // += adds this listener alongside any listeners already on the form.
            form.Listener += new FormListener(levelUpFormListener);

            return false;
		}

        public void levelUpFormListener(Form theForm, FormEvent theEvent, object theParam) {

            if (theEvent == FormEvent.Deactivate) {
                removeTask();

            }
        }
	}
}
