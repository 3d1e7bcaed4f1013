/*
 * Shows the pack-opening form for an item, one pack at a time. The task waits while a PackOpen
 * form is active and ends early if the session or item defaults are missing. Otherwise it stays
 * queued until the form calls removeTask.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;

using Form = Gui.Form;
using Loot;
using Resources = UnityEngine.Object;
using SharedTypes;
using Common;
namespace Logic {
    class ShowPackOpenTask : AdventureTask {
		private uint _data;

        public ShowPackOpenTask(uint data) {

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

            if (PackOpen.Active()) {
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

            ItemDesc item_desc = session.itemsCollection.getItemDefaults(_data);
            if (item_desc == null) {
                return true;
            }

            // start open form
            PackOpen.Show(item_desc, removeTask);

            // Returning false keeps the task until the form invokes the removeTask callback it was
            // given.
            return false;
		}
	}
}
