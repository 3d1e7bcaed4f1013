/*
 * Shows the daily reward form for a given reward as soon as the base task rules allow.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;
using SharedTypes;
using Common;

using Loot;
using Resources = UnityEngine.Object;

namespace Logic {
	class ShowDailyRewardTask : AdventureTask {
        private KingReward _data;
	
		public ShowDailyRewardTask(SharedTypes.KingReward data) {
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

			return true;
		}

        public override bool handleTask() {
            
           	if (base.handleTask()) {
				return true;
			}

            // Returns true right after opening the form, so the task does not wait for it to
            // close; that is why other tasks check DailyRewardForm.Active() as well as the queue.
            DailyRewardForm.Show(_data);

            return true;
		}
	}
}
