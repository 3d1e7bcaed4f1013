/*
 * Shows the royal support form for the given army store descriptions. The task waits while the
 * interface is locked or a trade result is pending, and stays queued until the form deactivates.
 */
using System;
using Protocol;
using Common;
using Gui;

using Object = UnityEngine.Object;
using Loot;
using SharedTypes;

namespace Logic
{
	class ShowRoyalSupportTask : AdventureTask
	{
        public ArmyStoreDescriptionList data;

        public ShowRoyalSupportTask(ArmyStoreDescriptionList data)
        {
            this.data = data;
        }

        protected static bool _executing { get; set; }
		
		public override bool isExecuting
		{
			get
			{
				return _executing;
			}
			set
			{
				_executing = value;
			}
		}

        public override bool canHandle() {

            if (!base.canHandle()) {
                return false;
            }

            LogicSession session = GameCore.getSession();
            if (session.isInterfaceLocked || session.waitingForTradeOperationResult) {
                return false;
            }

            return true;
        }

		public override bool handleTask()
		{
			if (base.handleTask()) {
                return true;
            }

            RoyalSupportForm royalSupportForm = RoyalSupportForm.show();
            royalSupportForm.Listener = new FormListener(_royalSupportFormListener);
            // The form receives this task through run, and the listener removes the task on
            // Deactivate.
            royalSupportForm.run(this);

			return false;
		}

        private void _royalSupportFormListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theEvent == FormEvent.Deactivate)
            {
                removeTask();
            }
        }
	}
}
