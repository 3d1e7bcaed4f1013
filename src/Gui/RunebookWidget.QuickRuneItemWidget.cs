/*
 * Shows one rune slot of the current runes panel, chosen by its `runeType` and `runeIndex`
 * attributes, with the slot's icon and count. Clicks, drops and drag cancels go to the nearest
 * `RunebookWidget` ancestor, found by walking up parents and then cached. Touch dragging is polled
 * in `OnUpdate`: a touch that starts on the slot begins a drag once it moves far enough or leaves
 * the clipped area, and on release it drops onto the hovered drop target or stops. The selection
 * state from the runebook controls the highlight and the blinking of slots that can take the
 * selected rune.
 */
using System.Collections.Generic;

using Common;
using Loot;
using Runes;

using Geom2d;

using UnityEngine;

namespace Gui
{
	// Represents the item on the runebook, display its icon when the item is not empty
	public class QuickRuneItemWidget : CustomWidget, IDragDropElement, IToolTipOwner, RunebookWidget.IRuneItem
	{
		public const string TypeName = "quickRuneItemWidget";

		[BindWidget("background")]
		ImageWidget _background = null;
		[BindWidget("countText")]
		RichTextWidget _countText = null;
		[BindWidget("slotBlink")]
		AnimationWidget _slotBlink = null;
		[BindWidget("runeSelection")]
		Widget _runeSelection = null;

		#region IDragDrops
		bool IDragDropElement.AllowDrop
		{
			// Accepts a drop only when the dragged data is a rune item of attack type; the setter
			// ignores assignments.
			get 
			{
				RunebookWidget.IRuneItem runeItem = DragManager.Singleton.DragData as RunebookWidget.IRuneItem;
				if (null == runeItem || runeItem.RuneType != RunebookWidget.RuneTypes.RT_ATTACK)
					return false;

				return true;
			}
			set {}
		}

		void IDragDropElement.OnDragDrop(object theData)
		{
			// Success and failure both go to the runebook, with the flag telling them apart.
			runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, true);
		}

		void IDragDropElement.OnDragCancel(object theData)
		{
			runebookWidget.onDragResult(theData as RunebookWidget.IRuneItem, this, false);
		}
		#endregion

		#region RunebookWidget.IRuneItem
		RunebookWidget.RuneTypes RunebookWidget.IRuneItem.RuneType { get { return RuneType; } }
		short RunebookWidget.IRuneItem.RuneIndex { get { return RuneIndex; } }
		void RunebookWidget.IRuneItem.onSelectionChanged(RunebookWidget.IRuneItem selection) { onSelectionChanged(selection); }
		bool RunebookWidget.IRuneItem.hasItems { get { return hasItems; } }
		#endregion

		#region IToolTipOwner implementation

		ToolTipData _toolTip = new ToolTipData();
		ToolTipData IToolTipOwner.ToolTip { get { return _toolTip; } }
		/// <summary>
		/// An empty slot reports the mouse as never over it, so no tooltip is shown for it.
		/// </summary>
		bool IToolTipOwner.IsMouseOver { get { return ItemDesc != null ? IsMouseOver : false; } }

		#endregion

		[BindAttribute("tooltip")]
		protected string _toolTipText
		{
			get { return _toolTip.TextId; }
			// The "tooltip" attribute sets the tooltip's text id, not its text.
			set { _toolTip.TextId = value; }
		}

		[BindAttribute("tooltip_form")]
		protected string _toolTipName = string.Empty;
		public string ToolTipName { get { return _toolTipName; } set { _toolTipName = value; } }
		
		[BindAttribute("tooltip_delay")]
		protected float _toolTipDelay = 0.5f;
		public float ToolTipDelay { get { return _toolTipDelay; } set { _toolTipDelay = value; } }

		[BindAttribute("runeIndex")]
		private short iRuneIndex = -1;
		public short RuneIndex { get { return iRuneIndex; } }

		[BindAttribute("runeType")]
		private RunebookWidget.RuneTypes _runeType = RunebookWidget.RuneTypes.RT_ATTACK;
		public RunebookWidget.RuneTypes RuneType { get { return _runeType; } }

		protected RunebookWidget _runebookWidget;
		protected RunebookWidget runebookWidget
		{
			get
			{ 
				// The lookup is cached once found; while no ancestor is a `RunebookWidget`, each
				// access walks the parents again.
				if (null == _runebookWidget)
				{
					Widget widget = this;
					while (null != widget)
					{
						if (widget is RunebookWidget)
						{
							_runebookWidget = widget as RunebookWidget;
							break;
						}
						widget = widget.Parent;
					}
				}
				return _runebookWidget; 
			}
		}
		
		public ItemDesc ItemDesc { get; protected set; }
		public Rune Rune { get; protected set; }
		public SharedTypes.RunesData.Item RuneItem { get; protected set; }

		protected bool bSelected = false;
		public bool Selected
		{
			get { return bSelected; }
			set
			{
				// Invalidates only on a real change, which leads to `OnUpdateState` showing or
				// hiding the selection frame.
				if (bSelected == value)
					return;

				bSelected = value;
				Invalidate();
			}
		}

		protected bool canDrag
		{
			get { return runebookWidget != null; }
		}

		public QuickRuneItemWidget(string theAlias) : base(theAlias)
		{
			if (this.GetType() == typeof(QuickRuneItemWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return QuickRuneItemWidget.TypeName;
		}

		private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof (QuickRuneItemWidget));

		public override void MouseEnter()
		{
			base.MouseEnter();
			//Event Tooltip
			ToolTip.ForceShow(this, ToolTipName, ToolTipDelay);
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			ToolTip.Hide(ToolTipName);
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			// The resolver is attached when the slot joins a parent, so the tooltip can read this
			// slot's `ItemDesc`.
			_toolTip.Context = onResolveContext;
		}

		public override void MouseButtonClick (UnityEngine.KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);

			// Passes the click count on to the runebook.
			if (runebookWidget != null)
				runebookWidget.onItemClick(this, theClickCount);
		}

		public override void MouseButtonDown (UnityEngine.KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
		}

		public override void MouseDrag (Vector thePos)
		{
			base.MouseDrag(thePos);
		}

		protected void _beginDrag(Vector thePos)
		{
			if(hasItems)
			{
				// A drag starts only for a slot with a positive count, once the touch is more than
				// a quarter of the width from where it began; for width 80 that is 20 pixels.
				if((_aBeginPos - thePos).Magnitude() > (Width >> 2))
					DragManager.Singleton.Start(this, this, "textures/" + ItemDesc.icon.Replace(".png", string.Empty), false);
			}
		}

		protected void onSelectionChanged(RunebookWidget.IRuneItem selection)
		{
			// Selected only when this very slot is the selection.
			Selected = this == selection;

			// Slots blink only while the selection is an attack rune with items; otherwise
			// blinking stops.
			if (selection == null || !selection.hasItems || selection.RuneType != RunebookWidget.RuneTypes.RT_ATTACK)
			{
				_slotBlink.Visible = false;
				_slotBlink.IsPlay  = false;
			}
			else if (selection.hasItems)
			{
				_slotBlink.Visible = true;
				_slotBlink.IsPlay  = true;
			}
		}

		public void Init()
		{
			List<SharedTypes.RunesData.Item> items = null;
			SharedTypes.RunesData.Panels runePanel = RunebookManager.instance.currentRunesPanel;

			// With no current panel, the slot keeps its previous contents.
			if (runePanel == null)
				return;

			switch (RuneType)
			{
			case RunebookWidget.RuneTypes.RT_ATTACK: items = runePanel.attackPanel; 	break;
			case RunebookWidget.RuneTypes.RT_CASTLE: items = runePanel.castlePanel;		break;
			// Unknown rune types are logged and leave the slot unchanged.
			default: _Log.Error("value not valid"); return;
			}

			RuneItem = null;
			ItemDesc = null;
			Rune     = null;

			SharedTypes.RunesData.Item item = items[RuneIndex];
			RuneItem = item;

			// An id of `uint.MaxValue` marks an empty slot, which leaves `ItemDesc` and `Rune`
			// null.
			if (item.id != uint.MaxValue)
			{
				ItemDesc itemDesc = RunebookManager.instance.getRuneDescription(item.id);
				ItemDesc = itemDesc;
				if (itemDesc != null)
				{
					// The rune instance is looked up by the description's `value`.
					Rune = RuneManager.instance.getRuneInstance(itemDesc.value);
				}
			}

			_updateWidgets();
		}

		protected void _updateWidgets()
		{
			if (null != ItemDesc)
			{
				// The texture id is the icon path under "textures/" with ".png" removed; the drag
				// icon is built the same way.
				_background.ImageId = "textures/" + ItemDesc.icon.Replace(".png", string.Empty);
				_background.Visible = true;
				_countText.Format(RuneItem.count.ToString());
			}
			else
			{
				_background.ImageId = string.Empty;
				_background.Visible = false;
				_countText.Format(string.Empty);
			}
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();

			if (_runeSelection != null)
				_runeSelection.Visible = Selected;
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			// Only a single touch drives dragging. With none or several, the press flag clears and
			// a drag whose data equals this slot is stopped.
			if (UnityEngine.Input.touches.Length != 1)
			{
				_bClickedWidget = false;

				if (DragManager.Singleton.IsDrag && DragManager.Singleton.DragData.Equals(this))
				{
					DragManager.Singleton.Stop();
				}

				return;
			}
			
			Touch touch = Input.touches[0];
			// Flips y so that it runs downward from the top: on a 768-pixel screen, a touch at y
			// 100 becomes 668.
			var intPos = new Geom2d.Vector((int)touch.position.x, (int)(Screen.height - touch.position.y));
			bool isInClippedRegion = WorldClippingRect.Contains10(intPos * Manager.Singleton.ScaleFactor);

			// A pressed touch that leaves the clipped area tries to start a drag and skips the
			// phase handling.
			if (!isInClippedRegion && _bClickedWidget && !DragManager.Singleton.IsDrag)
			{
				_beginDrag(intPos);
				return;
			}

			switch (touch.phase)
			{
				case TouchPhase.Began:
					// The press counts only when it starts inside the clipped area and hits this
					// slot.
					if (isInClippedRegion && Manager.Singleton.HitTestWidget(this, intPos))
					{
						_bClickedWidget = true;
						_aBeginPos = intPos;
					}

					break;
				case TouchPhase.Moved:
					if (_bClickedWidget && !DragManager.Singleton.IsDrag)
					{
						_beginDrag(intPos);
					}

					break;
				case TouchPhase.Ended:
					if (_bClickedWidget)
					{
						// Releasing over the slot itself stops the drag instead of dropping.
						if (Manager.Singleton.OverWidget == this)
						{
							DragManager.Singleton.Stop();
							break;
						}

						var dragDropElement = Manager.Singleton.OverWidget as IDragDropElement;

						// Drops onto the hovered widget only when it is a drop target that accepts
						// the current data.
						if (dragDropElement != null && dragDropElement.AllowDrop)
							DragManager.Singleton.Drop(dragDropElement);
						else
							DragManager.Singleton.Stop();
					}

					break;
				default:
					break;
			}
		}

		private bool hasItems
		{
			// A slot counts as filled only when its item has a positive count.
			get { return RuneItem != null && RuneItem.count > 0; }
		}

		/// <summary>
		/// Set by a press on this slot; cleared on the next update with no single touch.
		/// </summary>
		private bool _bClickedWidget = false;
		Vector _aBeginPos = Vector.Empty;

		void onResolveContext(string key, ref string value, ref bool result)
		{
			// Without an item description, no key is resolved.
			if (null == ItemDesc)
				return;
	
			switch (key)
			{
			case "title":
				value = string.Format("[{0}]", ItemDesc.name);
				result = true;
				break;
			case "content":
				value = string.Format("[{0}]", ItemDesc.textDescription);
				result = true;
				break;
			default:
				// Any other key goes to the shared item tooltip helper, along with the description
				// and the rune.
				ItemTooltipHelper.OnContextParam(ItemDesc, null, null, Rune, key, ref value, ref result);
				break;
			}
		}
	}
}
