/*
 * Plays the opening of a booster item as a timed sequence. run fills a queue of sleep and
 * open-creature states from the task's first three creatures, and the form's finite-state
 * automaton works through them, one state at a time, on each OnUpdate. Each StateOpenCreature
 * calls back into the form to fill a slot widget and post a chat line. Opening slot 2 plays a
 * sound and an effect and shows the buttons; for the full booster item the second button then
 * either uses another owned copy or starts a shop purchase.
 */
using System.Collections.Generic;
using Loot;
using Shared.FSA;
using UnityEngine;

namespace Gui
{
    public sealed class BoosterForm : Form
    {
        public const string TypeName = "BoosterForm";
        /// <summary>
        /// OnBindWidget reads the rest of a child's name as its slot index; for example
        /// "creatureSlot2" is stored in _boosterWidgets[2].
        /// </summary>
        private const string BOOSTER_SLOT_WIDGET_PREFIX = "creatureSlot";

        [Widget.BindWidget("boosterCaptionText")] private RichTextWidget _boosterCaptionText;
        [Widget.BindWidget("boosterTextText")] private RichTextWidget _boosterTextText;

        [Widget.BindWidget("globalCloseBtn")] private ButtonWidget _boosterFormCloseBtn;
        [Widget.BindWidget("boosterFormCloseBtn2")] private ButtonWidget _boosterFormCloseBtn2;

        [Widget.BindWidget("effect")] private ParticleEmitterWidget _effect;

        private FiniteStateAutomaton _fsa;
        /// <summary>
        /// Three slots, indexed 0 to 2, filled by OnBindWidget as the widgets are bound.
        /// </summary>
        private BoosterCreatureWidget[] _boosterWidgets = new BoosterCreatureWidget[3];
        /// <summary>
        /// Pending states, taken in FIFO order by run and updateForm; 16 is only the initial
        /// capacity.
        /// </summary>
        private Queue<StateBase> _queueOfStates = new Queue<StateBase>(16);

        private Logic.ShowBoosterFormTask _task; 

        /// <summary>
        /// True once every queued state has been handed to the automaton. The last state may still
        /// be current at that point. Button clicks are ignored until then.
        /// </summary>
        public bool isCanClose
        {
            get
            {
                return 0==_queueOfStates.Count;
            }
        }

        public BoosterForm()
        {
            Reset();
        }

        /// <summary>
        /// Only activates the form. run must be called before the form's first OnUpdate, because
        /// updateForm steps _fsa, which run creates.
        /// </summary>
        public static new BoosterForm show()
        {
            BoosterForm bfForm = Manager.Singleton.ActivateForm(TypeName, true) as BoosterForm;
            return bfForm;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        internal void run(Logic.ShowBoosterFormTask task)
        {
            // The task is kept for _openCreatureSlot and the button handler, which read its itemId
            // and fullBoosterRest.
            this._task = task;

            if (_boosterCaptionText != null)
            {
                // The caption shows the item's name and stays unchanged if the session has no
                // defaults for the id.
                ItemDesc item_desc = GameCore.getSession().itemsCollection.getItemDefaults(task.itemId);
                if (null != item_desc)
                {
                    _boosterCaptionText.Format(item_desc.name);
                }
            }

            if (_boosterTextText != null)
            {
                _boosterTextText.TextId = "BoosterForm_Text";
            }
            
            // Every slot is set to id uint.MaxValue with count 0 before the new sequence starts.
            foreach (var it in _boosterWidgets)
            {
                it.setCreature(uint.MaxValue, 0);
            }
            // Both buttons stay hidden until slot 2 is opened.
            if (_boosterFormCloseBtn != null)
            {
                _boosterFormCloseBtn.Visible = false;
            }
            if (_boosterFormCloseBtn2 != null)
            {
                _boosterFormCloseBtn2.Visible = false;
            }

            // A new automaton owned by this form; StateOpenCreature reaches the form through
            // fsa.owner.
            _fsa = new FiniteStateAutomaton(this);
            // With three creatures the queue becomes: sleep 0.75, open 0, sleep 0.75, open 1,
            // sleep 1.6, open 2. With one creature it is: sleep, open 0, sleep.
            _queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.75)));

            if (0 < task.boosterCreatures.Count)
            {
                _queueOfStates.Enqueue(new StateOpenCreature(task.boosterCreatures[0], 0u));
                _queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.75)));
            }
            if (1 < task.boosterCreatures.Count)
            {
                _queueOfStates.Enqueue(new StateOpenCreature(task.boosterCreatures[1], 1u));
                _queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(1.6)));
            }
            if (2 < task.boosterCreatures.Count)
            {
                _queueOfStates.Enqueue(new StateOpenCreature(task.boosterCreatures[2], 2u));
            }

            // The first state starts at once, and updateForm feeds in the rest.
            _fsa.setState(_queueOfStates.Dequeue());
        }
        
        public void updateForm()
        {
            // A new state is taken only after the current one reports finished, so each sleep
            // delays the open that follows it. At most one state is advanced per update.
            if (_fsa.isFinished && 0 < _queueOfStates.Count)
            {
                _fsa.setState(_queueOfStates.Dequeue());
            }
            _fsa.step();
        }

        private void _openCreatureSlot(BoosterCreature creature, uint slotNumber)
        {
            // The slot index is checked against the three widgets; the slot-2 finale below runs
            // apart from this check.
            if ((long)slotNumber < _boosterWidgets.Length)
            {
                _boosterWidgets[slotNumber].setCreature(creature.creatureId, creature.count);
                // Also posts the "creature added" chat message for this creature.
                BoosterForm.openCreatureSlot(creature.creatureId, creature.count);
            }
            // Slot 2 is the last slot opened. With fewer than three creatures no state opens it,
            // so this block does not run.
            if (2 == slotNumber)
            {
                Audio.SoundManager.Singleton.PlaySound("booster_opened");
                if (null != _effect)
                {
                    _effect.StartEffectEx();
                }

                // Only the full booster item shows the global close button and gets the rest-count
                // text and the more or buy wording.
                if (_task.itemId == GameCore.getSession().baseCoefficients.fullBoosterItemId)
                {
                    if (            null != _boosterFormCloseBtn)
                    {
                        if (!_boosterFormCloseBtn.Visible)
                            _boosterFormCloseBtn.Visible = true;
                    }

                    if (_boosterTextText != null)
                    {
                        // A positive fullBoosterRest means more copies are owned. The text then
                        // shows that number, and button 2 reads as "more" instead of offering a
                        // purchase.
                        if (0 < _task.fullBoosterRest)
                        {
                            _boosterTextText.TextId = "BoosterForm_Rest";
                            _boosterTextText.Format(_task.fullBoosterRest);
                        }
                        else
                        {
                            _boosterTextText.TextId = "BoosterForm_Text";
                        }
                    }

                    if (_boosterFormCloseBtn2 != null)
                    {
                        if (0 < _task.fullBoosterRest)
                        {
                            _boosterFormCloseBtn2.TextId = "BoosterForm_ButtonMoreText";
                        }
                        else
                        {
                            // With no copies left, button 2 shows the premium shop price, or is
                            // disabled if the item is not in the shop.
                            SharedTypes.ItemForCredits2 shopItem = Logic.ShopHelper.getPremiumShopItem(GameCore.getSession().baseCoefficients.fullBoosterItemId);
                            if(null != shopItem)
                            {
                                _boosterFormCloseBtn2.TextId = "BoosterForm_ButtonBuyText";
                                _boosterFormCloseBtn2.Format(shopItem.actualPrice);
                            }
                            else
                            {
                                _boosterFormCloseBtn2.Enabled = false;
                            }
                        }
                    }
                }

                // Button 2 is shown for every booster once slot 2 opens.
                if (null != _boosterFormCloseBtn2)
                {
                    if (!_boosterFormCloseBtn2.Visible)
                        _boosterFormCloseBtn2.Visible = true;
                }
            }
        }

        /// <summary>
        /// Posts only for positive counts. The name key is built from the id; for example, id 12
        /// gives "army_unit_12_name". Nothing is posted if no AdventurePanel is found.
        /// </summary>
        public static void openCreatureSlot(uint creatureId, int count)
        {
            if (0 < count)
            {
                string msg = Common.TextManager.Singleton.ParseAndFormat(
                    "MESSAGE_TYPE_CREATURE_ADDED", 
                    new object[] { 
                        "army_unit_" + creatureId.ToString() + "_name",
                        System.Math.Abs(count)
                    });

                AdventurePanel frm = Manager.Singleton.FindForm(AdventurePanel.TypeName) as AdventurePanel;
                if (null != frm)
                {
                    frm.chatWidget.AddItem(0u, msg);
                }
            }
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            if (theChild.Name.StartsWith(BOOSTER_SLOT_WIDGET_PREFIX))
            {
                string suffix = theChild.Name.Substring(BOOSTER_SLOT_WIDGET_PREFIX.Length);
                // int.Parse throws on a non-numeric suffix, and the index must fall within the
                // three-element array.
                int slotNumber = int.Parse(suffix);
                this._boosterWidgets[slotNumber] = theChild as BoosterCreatureWidget;
            }
        }

        public override void OnButtonEvent(
            ButtonWidget            theButton,
            ButtonEvent             theEvent,
            object                  theParam)
        {
            base.OnButtonEvent(theButton,theEvent,theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                {
                    // Both buttons do nothing while states are still queued.
                    if (theButton == _boosterFormCloseBtn && isCanClose)
                    {
                        close();
                    }
                    else if (theButton == _boosterFormCloseBtn2 && isCanClose)
                    {
                        // Full booster: use another copy through the server if any remain,
                        // otherwise queue a purchase of one from the premium shop. Either way the
                        // show task is removed rather than the form closed here. Any other item
                        // just closes.
                        if (_task.itemId == GameCore.getSession().baseCoefficients.fullBoosterItemId)
                        {
                            if (0 < _task.fullBoosterRest)
                            {
                                Logic.LogicSession session = GameCore.getSession();
                                if (null != session)
                                {
                                    if (null != session.serverLocation)
                                    {
                                        session.serverLocation.useInventoryItem(_task.itemId);
                                    }
                                }
                            }
                            else
                            {
                                Logic.LogicSession session = GameCore.getSession();
                                if (null != session)
                                {
                                    ItemsCollection items = session.itemsCollection;
                                    if (null != items)
                                    {
                                        ItemDesc item = items.getItemDefaults(_task.itemId);
                                        SharedTypes.ItemForCredits2 shopItem = Logic.ShopHelper.getPremiumShopItem(_task.itemId);
                                        if (null != item && null != shopItem)
                                        {
                                            // The trade task is added to the session first, and
                                            // its item, shop lot and count of 1 are assigned in
                                            // the same call.
                                            Logic.SimpleItemMallTradeTask task = new Logic.SimpleItemMallTradeTask();
                                            session.addTask(task);

                                            task.itemDesc = item;
                                            task.shopItem = shopItem;
                                            task.count = 1u;
                                        }
                                    }
                                }
                            }

                            _task.removeTask();
                        }
                        else
                        {
                            close();
                        }
                    }
                    break;
                }

            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // The booster sequence advances each frame through updateForm.
            updateForm();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// One creature drawn from the booster: its id and how many were received.
        /// </summary>
        public struct BoosterCreature
        {
            public readonly uint creatureId;
            public readonly int count;

            public BoosterCreature(uint creatureId, int count)
            {
                this.creatureId = creatureId;
                this.count = count;
            }
        }

        public class StateOpenCreature : StateBase
        {
            private readonly BoosterCreature _creature;
            private readonly uint _slotNumber;

            public StateOpenCreature(BoosterCreature creature, uint slotNumber)
            {
                this._creature = creature;
                this._slotNumber = slotNumber;
            }

            /// <summary>
            /// Opens its slot in a single step and terminates, so on the next update the automaton
            /// is finished and updateForm can take the next state.
            /// </summary>
            public override StateResult onStateWorking(FiniteStateAutomaton fsa)
            {
                BoosterForm form = fsa.owner as BoosterForm;
                if (form != null)
                {
                    form._openCreatureSlot(this._creature, this._slotNumber);
                }
                return StateResult.Terminate;
            }

            public override string getStateName()
            {
                return "OpenBooster";
            }
        }
    }
}
