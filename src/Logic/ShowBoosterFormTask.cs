/*
 * Queues a booster opening: it either shows the booster form to the player or, when silent, opens
 * each creature slot directly. canHandle makes the task wait while the interface is locked, a
 * trade result is pending, or a daily reward is queued or shown. When the form is shown, the task
 * stays queued until the form deactivates.
 */
using System;
using System.Collections.Generic;
using Protocol;
using Common;
using Gui;

using Common.Logger;

using Object = UnityEngine.Object;
using Loot;
using SharedTypes;
using AI;

namespace Logic
{
	class ShowBoosterFormTask : AdventureTask
	{
        /// <summary>
        /// Creatures the booster yields. They are read only on the silent path, where each entry's
        /// creature id and count are opened.
        /// </summary>
        public List<BoosterForm.BoosterCreature> boosterCreatures;
        public readonly uint itemId;
        public bool activatedFromInventary;
        public bool isSilent;
        public readonly ulong fullBoosterRest;
		
        public ShowBoosterFormTask(List<BoosterForm.BoosterCreature> boosterCreatures, uint itemId, bool activatedFromInventary, bool isSilent, ulong fullBoosterRest)
		{
            this.boosterCreatures = boosterCreatures;
            this.itemId = itemId;
            this.activatedFromInventary = activatedFromInventary;
            this.isSilent = isSilent;
            this.fullBoosterRest = fullBoosterRest;
		}
		
		/// <summary>
		/// Static, so the flag is shared by all booster tasks.
		/// </summary>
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
		
		public override bool canHandle()
		{
			if (!base.canHandle())
				return false;

            LogicSession session = GameCore.getSession();
            if (session.isInterfaceLocked || session.waitingForTradeOperationResult)
                return false;

            if (GameCore.getSession().hasTaskOfType<ShowDailyRewardTask>() ||
                DailyRewardForm.Active())
                return false;
			
			return true;
		}

        public override bool handleTask()
		{
			if (base.handleTask())
				return true;

            // Silent mode skips the form and returns true at once. The visible form is given this
            // task through run, and the task returns false until the listener removes it.
            if (!isSilent)
            {
                BoosterForm boosterForm = BoosterForm.show();
                boosterForm.Listener = new FormListener(_boosterFormListener);
                boosterForm.run(this);
            }
            else
            {
                foreach (BoosterForm.BoosterCreature boosterCreature in boosterCreatures)
                {
                    BoosterForm.openCreatureSlot(boosterCreature.creatureId, boosterCreature.count);
                }
                return true;
            }

			return false;
		}

        /// <summary>
        /// Removal happens on Deactivate only; other form events are ignored.
        /// </summary>
        private void _boosterFormListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theEvent == FormEvent.Deactivate)
            {
                removeTask();
            }
        }
	}
}
