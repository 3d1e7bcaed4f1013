/*
 * Plays the opening of a lottery box as a timed sequence and then offers to close the form or buy
 * another box. `run` turns the box contents into a queue of automaton states: 0.6-second pauses
 * and one open-slot state per slot. `updateForm`, driven by `OnUpdate`, moves to the next queued
 * state when the automaton finishes. Each opened slot fills its widget, posts a chat message and,
 * for a gift, plays a sound. Slot 2 is always queued last, so opening it shows the closing
 * buttons. Close and buy clicks are ignored until the queue is empty.
 */
using System.Collections.Generic;
using Graphics;
using Logic;
using UnityEngine;
using Shared.FSA;
using SharedTypes;
using Audio;
using Common;
using Shared;


namespace Gui
{
	public sealed class LotteryBoxForm : Form
	{
		/// <summary>
		/// Content of one slot; an `itemId` of `uint.MaxValue` with count 0 is the placeholder
		/// `run` uses for an empty slot.
		/// </summary>
		public struct LotteryBoxItem
		{
			public readonly uint itemId;
			public readonly int count;
			
			public LotteryBoxItem(uint itemId, int count)
			{
				this.itemId = itemId;
				this.count = count;
			}
		}
		
		[Widget.BindWidget("lotteryBoxCaptionText")]
		private RichTextWidget _captionText = null;
		
		[Widget.BindWidget("globalCloseBtn")]
		private ButtonWidget _formCloseBtn = null;
		
		[Widget.BindWidget("lotteryBoxFormCloseBtn2")]
		private ButtonExWidget _formCloseBtn2 = null;
		
		[Widget.BindWidget("buyBtn")]
		private ButtonExWidget _buyBtn = null;

		public const string TypeName = "LotteryBoxForm";
		private const string ITEM_SLOT_WIDGET_PREFIX = "itemSlot";
		
		/// <summary>
		/// Set by `show` after activation; when true, every slot opening, placeholders included,
		/// plays the gift sound.
		/// </summary>
		private bool _isGift = false;
		
		private FiniteStateAutomaton _fsa;
		
		/// <summary>
		/// Description of the box item itself, looked up in `run`; its price entry in `_shopItem`
		/// stays null when there is no description or no premium shop entry.
		/// </summary>
		private Loot.ItemDesc _itemDesc;
		
		private ItemForCredits2 _shopItem;

		/// <summary>
		/// Filled by `OnBindWidget` from widgets named `itemSlot0` to `itemSlot2`, indexed by the
		/// slot number each `StateOpenItem` carries.
		/// </summary>
		private LotteryBoxItemWidget[] _lotteryBoxWidgets = new LotteryBoxItemWidget[3];
		
		/// <summary>
		/// States still waiting to run; the head is dequeued only after the automaton reports the
		/// current state finished.
		/// </summary>
		private Queue<StateBase> _queueOfStates = new Queue<StateBase>(16);
		
		public LotteryBoxForm()
		{
			Reset();
		}
		
		/// <summary>
		/// Becomes true once the last queued state has been handed to the automaton, not after it
		/// has run; for example, with three items it turns true when the slot-2 open state is
		/// dequeued.
		/// </summary>
		public bool isCanClose
		{
			get
			{
				return 0 == _queueOfStates.Count;
			}
		}

		/// <summary>
		/// Only activates the form and records the gift flag; the caller must still call `run` to
		/// start the sequence.
		/// </summary>
		public static LotteryBoxForm show(bool isGift)
		{
			LotteryBoxForm form = Manager.Singleton.ActivateForm(TypeName, true) as LotteryBoxForm;
			form._isGift = isGift;
			return form;
		}

		public void close()
		{
			Manager.Singleton.DeactivateForm(this.GetTypeName());
		}
		
		/// <summary>
		/// With three items the queue becomes Sleep, Open0, Sleep, Open1, Sleep, Open2, and the
		/// first Sleep is started at once. A slot 1 or 2 that is missing or holds `uint.MaxValue`
		/// gets a placeholder open state with no pause in front of it. Slot 0 is queued only when
		/// the list is not empty. Slot 2 is always queued, so the close buttons always appear.
		/// </summary>
		internal void run(ShowLotteryBoxFormTask task)
		{
			_itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(task.itemId);
			if (null != _itemDesc)
			{
				_shopItem = Logic.ShopHelper.getPremiumShopItem(_itemDesc.uid);
			}
			
			if (null != _captionText && _itemDesc != null)
				_captionText.Format(_itemDesc.name);
			
			_fsa = new FiniteStateAutomaton(this); // this - это FSA.ownerObject!!
			_queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.6)));
			if (0 < task.lotteryBoxItems.Count)
			{
				_queueOfStates.Enqueue(new StateOpenItem(task.lotteryBoxItems[0], 0));
			}
			if (1 < task.lotteryBoxItems.Count && task.lotteryBoxItems[1].itemId != uint.MaxValue)
			{
				_queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.6)));
				_queueOfStates.Enqueue(new StateOpenItem(task.lotteryBoxItems[1], 1));
			}
			else
			{
				_queueOfStates.Enqueue(new StateOpenItem(new LotteryBoxItem(uint.MaxValue, 0), 1));
			}
			if (2 < task.lotteryBoxItems.Count && task.lotteryBoxItems[2].itemId != uint.MaxValue)
			{
				_queueOfStates.Enqueue(new StateSleep(new StateSleep.StateParams(0.6)));
				_queueOfStates.Enqueue(new StateOpenItem(task.lotteryBoxItems[2], 2));
			}
			else
			{
				_queueOfStates.Enqueue(new StateOpenItem(new LotteryBoxItem(uint.MaxValue, 0), 2));
			}
			_fsa.setState(_queueOfStates.Dequeue());
		}
		
		/// <summary>
		/// Must run every frame, which `OnUpdate` does; a new state is set before `step` so it
		/// starts in the same frame the previous one finished.
		/// </summary>
		public void updateForm()
		{
			if (_fsa.isFinished && 0 < _queueOfStates.Count)
			{
				_fsa.setState(_queueOfStates.Dequeue());
			}
			_fsa.step();
		}

		#region States
		
		public class StateOpenItem : StateBase 
		{
			private readonly LotteryBoxItem _item;
			private readonly uint _slotNumber;
			
			public StateOpenItem(LotteryBoxItem item, uint slotNumber)
			{
				_item = item;
				_slotNumber = slotNumber;
			}
			
			/// <summary>
			/// Does its work in a single call and returns `Terminate`, so each slot opening lasts
			/// one step. Nothing happens if the automaton's owner is not a `LotteryBoxForm`.
			/// </summary>
			public override StateResult onStateWorking(FiniteStateAutomaton fsa)
			{
				LotteryBoxForm form = fsa.owner as LotteryBoxForm;
				if (null != form)
				{
					form._openItemSlot(_item, _slotNumber);
				}
				return StateResult.Terminate;
			}
			
			public override string getStateName ()
			{
				return "OpenItem";
			}
		}

		#endregion
		
		/// <summary>
		/// Slot numbers past the widget array skip the widget and chat update but still play the
		/// gift sound; reaching slot 2 reveals the close and buy buttons.
		/// </summary>
		private void _openItemSlot(LotteryBoxItem item, uint slotNumber)
		{
			if (slotNumber < _lotteryBoxWidgets.Length)
			{
				_lotteryBoxWidgets[slotNumber].setItem(item.itemId, item.count);
				openItemSlot(item.itemId, item.count);
			}
			if (_isGift)
			{
				SoundManager.Singleton.PlaySound("gift_simple");
			}
			if (slotNumber == 2)
			{
				_showCloseButton();
			}
		}
		
		/// <summary>
		/// With no shop entry, only `lotteryBoxFormCloseBtn2` is shown. Otherwise the global close
		/// button and the buy button are shown, and the buy button is formatted with the price icon
		/// and the current price. Nothing changes when the box description is null.
		/// </summary>
		private void _showCloseButton()
		{
			if (null == _itemDesc)
			{
				return;
			}
			
			if (null == _shopItem)
			{
				_formCloseBtn2.Visible = true;
				_formCloseBtn.Visible = false;
				_buyBtn.Visible = false;
			}
			else
			{
				_formCloseBtn2.Visible = false;
				_formCloseBtn.Visible = true;
				_buyBtn.Visible = true;
				_buyBtn.Format(Logic.ShopHelper.getPriceIconId(_shopItem.credits, true), _shopItem.actualPrice);
			}
		}
		
		/// <summary>
		/// Posts the reward to the adventure panel chat. Unknown items and counts of 0 or less post
		/// nothing, so placeholders stay silent. Money rewards report the item's own `value` rather
		/// than `count`. Other items look up their name under the key
		/// `item_system_&lt;id&gt;_name`.
		/// </summary>
		public static void openItemSlot(uint itemId, int count)
		{
			Loot.ItemDesc reward = GameCore.getSession().itemsCollection.getItemDefaults(itemId);
			if (null != reward && count > 0)
			{
				string messageText = string.Empty;
				if (reward.category == Loot.ItemDecl.ItemCategories.Money)
				{
					messageText = Common.TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_MONEY_CHANGED_INC", reward.value);
				}
				else
				{
					string itemName = Common.TextManager.Singleton.GetText("item_system_" + itemId.ToString() + "_name");
					messageText = Common.TextManager.Singleton.ParseAndFormat(
						"MESSAGE_TYPE_INVENTORY_CHANGED_INC",
						itemName,
						count.ToString());
				}
				AdventurePanel panel = Manager.Singleton.FindForm("AdventurePanel") as AdventurePanel;
				if (null != panel)
				{
					panel.chatWidget.AddItem(0, messageText);
				}
			}
		}
		
		#region Coomon widget events
		
		/// <summary>
		/// A child named `itemSlot` plus a suffix must have a numeric suffix from 0 to 2.
		/// `int.Parse` throws on any other text, and a larger index exceeds the three-entry array.
		/// </summary>
		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			if (theChild.Name.StartsWith(ITEM_SLOT_WIDGET_PREFIX))
			{
				string theIndex = theChild.Name.Substring(ITEM_SLOT_WIDGET_PREFIX.Length);
				int index = int.Parse(theIndex);
				_lotteryBoxWidgets[index] = theChild as LotteryBoxItemWidget;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			switch (theEvent)
			{
			case ButtonEvent.Click:
				{
					if(theButton==_formCloseBtn || theButton==_formCloseBtn2)
					{
						if (isCanClose)
						{
							close();
						}
					}
					// Buying is also blocked until the opening sequence has queued its last state.
					if (theButton == _buyBtn && isCanClose)
					{
						_tryByuItem();
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Without a shop entry the form just closes. Otherwise it queues a one-unit trade on the
		/// session and closes once the trade fails, is cancelled or completes. On completion it
		/// first uses the bought item's base item through the server location, when that location
		/// exists.
		/// </summary>
		private void _tryByuItem()
		{
			if (null == _shopItem)
			{
				close();
				return;
			}
			
			Logic.SimpleItemMallTradeTask task = new Logic.SimpleItemMallTradeTask();
			GameCore.getSession().addTask(task);
			task.itemDesc = _itemDesc;
			task.shopItem = _shopItem;
			task.count = 1;
			task.stateChanged += delegate(Logic.TradeTask.State newState) 
			{
				switch (newState)
				{
				case (Logic.TradeTask.State.Failed):
				case (Logic.TradeTask.State.Canceled):
					close();
					break;
					
				case (Logic.TradeTask.State.Completed):
					Logic.LogicSession session = GameCore.getSession();
					if (null != session && null != session.serverLocation)
					{
						session.serverLocation.useInventoryItem(_itemDesc.baseItemId);
					}
					close();
					break;
				}

			};
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			updateForm();
		}

		#endregion Coomon widget events
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
	}
}
