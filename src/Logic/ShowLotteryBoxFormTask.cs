/*
 * Queues the opening of a lottery box. It shows the lottery box form, in its gift variant when
 * isGift is set, or in silent mode opens each item slot directly. The task waits while the
 * interface is locked or a trade result is pending, and a shown form keeps it queued until the
 * form deactivates.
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
    class ShowLotteryBoxFormTask : AdventureTask
    {
        /// <summary>
        /// Items opened one by one on the silent path.
        /// </summary>
        public List<LotteryBoxForm.LotteryBoxItem> lotteryBoxItems;
        public readonly uint itemId;
        public readonly bool isGift;
        public readonly bool isSilent;

        public ShowLotteryBoxFormTask(List<LotteryBoxForm.LotteryBoxItem> lotteryBoxItems, uint itemId, bool _isGift, bool _isSilent)
        {
            this.lotteryBoxItems = lotteryBoxItems;
            this.itemId = itemId;
            this.isGift = _isGift;
            this.isSilent = _isSilent;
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

            LogicSession session = GameCore.getSession();
            if (session.isInterfaceLocked || session.waitingForTradeOperationResult) {
                return false;
            }

            return true;
        }

        public override bool handleTask() {
            if (base.handleTask()) {
                return true;
            }
            // The silent path returns true at once. The form path returns false and relies on the
            // listener for removal.
            if (!isSilent) {
                LotteryBoxForm lotteryBoxForm = LotteryBoxForm.show(isGift);
                lotteryBoxForm.Listener = new FormListener(_lotteryBoxFormListener);
                lotteryBoxForm.run(this);
            } else {
                foreach (LotteryBoxForm.LotteryBoxItem item in lotteryBoxItems) {
                    LotteryBoxForm.openItemSlot(item.itemId, item.count);
                } 
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Deactivate removes the task.
        /// </summary>
        private void _lotteryBoxFormListener(Form theForm, FormEvent theEvent, object theParam) {
            if (theEvent == FormEvent.Deactivate) {
                removeTask();
            }
        }
    }
}
