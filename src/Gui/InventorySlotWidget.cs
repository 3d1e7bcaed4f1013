/*
 * Shows one inventory cell: the item icon, a stack count, borders for several states and a blink
 * animation. setBaseItemId looks up the item's defaults and calls update, which shows or hides
 * each overlay according to whether the slot has an item, whether it is selected, whether it is on
 * the hero and how many items are stacked. OnUpdate follows a single touch and asks the owning
 * IInventoryContainer to start a drag once the finger has moved far enough. Releasing the touch
 * either drops onto the widget under the pointer or stops the drag. Drag results and clicks are
 * reported back to the container.
 */
using Common.Logger;
using Gui;
using Loot;
using UnityEngine;

namespace Gui
{
	public sealed class InventorySlotWidget : CustomWidget, IDragDropElement, IToolTipOwner
	{
		public const string TypeName = "inventorySlotWidget";

	    public const bool ALLOW_ITEM_USE_ON_DBL_CLICK = true;
	    /// <summary>
	    /// Distance in pixels from where the touch began; a move of (6, 8) gives exactly 10 and
	    /// starts the drag.
	    /// </summary>
	    private const int DRAG_THRESHOLD = 10;
	    
		public int gridRowNumber;
		public int gridColumnNumber;

		[BindWidget("empty_back")]
		private ImageWidget _inventorySlotEmpty;
	    
		[BindWidget("inventorySlotItem")]
		private ImageWidget _inventorySlotItem;
		
		[BindWidget("inventorySlotBorderSingle")]
		private ImageWidget _inventorySlotBorderSingle;
		
		[BindWidget("inventorySlotBorderStack")]
		private ImageWidget _inventorySlotBorderStack;
		
		[BindWidget("inventorySlotSelectedBorderSingle")]
		private ImageWidget _inventorySlotSelectedBorderSingle;
		
	    [BindWidget("inventorySlotSelectedBorderStack")]
		private ImageWidget _inventorySlotSelectedBorderStack;

	    [BindWidget("inventorySlotBorderOnHero")]
	    private ImageWidget _inventorySlotOnHeroBorder;

	    [BindWidget("slotBlink")]
	    private AnimationWidget _slotBlinkAnimation;

	    [BindWidget("inventorySlotStackSize")]
	    private RichTextWidget _inventorySlotStackSizeText;

	    private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(InventorySlotWidget));

	    /// <summary>
	    /// A null _item means the slot is empty; baseItemId turns that into the UInt32.MaxValue
	    /// sentinel that isHasItem tests.
	    /// </summary>
	    private Loot.ItemDesc _item;
	    private Geom2d.Vector _pressedPos;
	    private ToolTipData _toolTipData = new ToolTipData();

	    ToolTipData IToolTipOwner.ToolTip { get { return _toolTipData; } }
	    bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }

	    public InventorySlotWidget()
	    {
	        Reset();
	    }

	    public InventorySlotWidget(IInventoryContainer inventoryForm)
	        : this()
	    {
	        this.inventoryForm = inventoryForm;
	    }

		public IInventoryContainer inventoryForm { get; private set; }
	    public uint baseItemId { get { return _item != null ? _item.baseItemId : System.UInt32.MaxValue; } }
		public EquipmentSlotDesc SlotDesc { get; set; }
	    public bool isHasItem { get { return (baseItemId != System.UInt32.MaxValue); } }
	    public bool isStackingAllowed { get { return isHasItem && _item.isCanBeStacked; } }
		/// <summary>
		/// The slot counts as selected only when its container's selectedWidget is this slot;
		/// without a container it is never selected.
		/// </summary>
		public bool isSlotSelected 
	    { 
	        get
	        {
	            var result = false;
	            if (inventoryForm != null)
	            {
	                result = Equals(inventoryForm.selectedWidget);
	            } 
	            return result; 
	        }
	    }
	    public ulong itemsInStackCount {	get; private set; }
	    public SharedTypes.ItemInstanceDescription inst { get; private set; }
	    public bool AllowDrop { get; set; }
	    public bool isOnHero { get; set; }
	    public bool isEquipment 
	    { 
	        get
	        {
	            if (_item != null)
	            {
	                return _item.category == ItemDecl.ItemCategories.Equipment;
	            }
	            return false;
	        }
	    }

	    public void OnDragDrop(object theData)
	    {
	        if (inventoryForm != null)
	        {
	            // The flag tells the container whether the drag ended in a drop (true) or a cancel
	            // (false).
	            inventoryForm.onDragResult(this, true, theData);
	        }
	    }
	    
	    public void OnDragCancel(object theData)
	    {
	        if (inventoryForm != null)
	        {
	            inventoryForm.onDragResult(this, false, theData);
	        }
	    }
	    
	    public void setInventoryForm(IInventoryContainer form)
	    {
	        this.inventoryForm = form;
	    }

	    /// <summary>
	    /// Only Equipment items can be dragged; an empty slot returns false.
	    /// </summary>
	    public bool canStartDrag()
	    {
	        if (_item != null && _item.category == ItemDecl.ItemCategories.Equipment)
	        {
	            return true;
	        }
	        return false;
	    }

		/// <summary>
		/// Passing UInt32.MaxValue empties the slot. In that case itemsInStackCount keeps its old
		/// value, but isHasItem is false, so update hides everything that uses the count. The
		/// instance is stored in both cases.
		/// </summary>
		public void setBaseItemId(uint baseItemId, ulong count, SharedTypes.ItemInstanceDescription inst = null)
		{
	        this.inst = inst;
	        if (baseItemId != System.UInt32.MaxValue)
	        {
	            _item = GameCore.getSession().itemsCollection.getItemDefaults(baseItemId);
	            if (_item == null)
	            {
	                _log.ErrorA("Item id {0} not found", baseItemId);
	            }
	            this.itemsInStackCount = count;
	            if (_item != null)
	            {
	                // The widget is renamed only when the item is found; a missing item is logged
	                // and leaves the slot empty.
	                Name = _item.uid.ToString();
	            }
	        }
	        else
	        {
	            _item = null;
	        }
			update();
		}

	    public override void OnUpdate(float delta)
	    {
	        base.OnUpdate(delta);

	        // Multi-touch is ignored, and so is the case with no touch at all.
	        if (Input.touches.Length != 1)
	        {
	            return;
	        }

	        // While this slot is the drag payload, the touch keeps being tracked even after the
	        // finger has left the slot.
	        bool isDragDropProcessed = DragManager.Singleton.IsDrag && DragManager.Singleton.DragData.Equals(this);
	        if (!isDragDropProcessed && !Equals(Manager.Singleton.touchedWidget))
	        {
	            return;
	        }

	        Touch touch = Input.touches[0];
	        // Unity measures touch y from the bottom of the screen; subtracting it from
	        // Screen.height gives a top-left origin like the GUI's.
	        Geom2d.Vector pos = new Geom2d.Vector((int)touch.position.x, (int)(Screen.height - touch.position.y));
	        switch (touch.phase)
	        {
	            case TouchPhase.Began:
	                _pressedPos = pos;
	                break;
	            case TouchPhase.Ended:
	            case TouchPhase.Canceled:
	                if (isDragDropProcessed)
	                {
	                    MouseButtonUp(KeyCode.Mouse0, pos);
	                }
	                break;
	            case TouchPhase.Stationary:
	            case TouchPhase.Moved:
	                // The distance is checked on every Moved or Stationary frame, so startDragging
	                // can be called on each frame past the threshold.
	                if (inventoryForm != null)
	                {
	                    double metric = (pos - _pressedPos).Magnitude();
	                    if (metric >= DRAG_THRESHOLD)
	                    {
	                        inventoryForm.startDragging(this);
	                    }
	                }
	                break;
	        }
	    }

	    public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
	    {
	        // Releasing over the slot itself cancels the drag. Over another element, the drag is
	        // dropped only if that element allows drops; otherwise it is stopped.
	        if (Equals(Manager.Singleton.OverWidget))
	        {
	            DragManager.Singleton.Stop();
	        }
	        else
	        {
	            var overElement = Manager.Singleton.OverWidget as IDragDropElement;
	            if (overElement != null && overElement.AllowDrop)
	            {
	                DragManager.Singleton.Drop(overElement);
	            }
	            else
	            {
	                DragManager.Singleton.Stop();
	            }
	        }
	        base.MouseButtonUp(theKey, thePos);
	    }

	    public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
	    {
	        base.MouseButtonClick(theKey, thePos, theClickCount);

	        switch (theKey)
	        {
	            case KeyCode.Mouse0:
	                // Two clicks count as a double-click, which the container receives as its
	                // third argument.
	                inventoryForm.onSlotDown(this, true, theClickCount == 2);
	                break;
	        }
	    }

	    public override void MouseEnter()
	    {
	        // Returns early when the pointer is already over the slot, so a repeated enter doesn't
	        // run the base handler again.
	        if (IsMouseOver)
	        {
	            return;
	        }

	        base.MouseEnter();

	        if (inventoryForm != null && inventoryForm.isDragging())
	        {
	            return;
	        }
	    }

	    public override string GetTypeName()
	    {
	        return TypeName;
	    }

		public void update()
		{
	        var session = GameCore.getSession();
	        if (session == null)
	        {
	            return;
	        }
	        
			var stackingAllowed = isStackingAllowed;
			var isSlotSelected = this.isSlotSelected;
	        
	        // For example, a stackable item with a count of 3, not selected and not on the hero,
	        // shows both the single and the stack border plus the count text; with a count of 1 it
	        // shows only the single border.
	        _setVisible(_inventorySlotEmpty, !isOnHero && !isHasItem);
	        _setVisible(_inventorySlotBorderSingle, isHasItem && !isSlotSelected && (!isOnHero || !stackingAllowed));
	        _setVisible(_inventorySlotBorderStack, isHasItem && !isSlotSelected && stackingAllowed && !isOnHero && (itemsInStackCount > 1));
	        // The selected single border covers items that can't stack, and stackable items with
	        // exactly one in the stack.
	        _setVisible(_inventorySlotSelectedBorderSingle, !isOnHero && ((isSlotSelected && !stackingAllowed) || (isSlotSelected && stackingAllowed && itemsInStackCount == 1)));
	        _setVisible(_inventorySlotSelectedBorderStack, !isOnHero && isSlotSelected && stackingAllowed && (itemsInStackCount > 1));
	        _setVisible(_inventorySlotStackSizeText, isStackingAllowed && !isOnHero && (itemsInStackCount > 1));
	        _setVisible(_inventorySlotOnHeroBorder, isOnHero);
	        _setVisible(_slotBlinkAnimation, (isSlotSelected && isEquipment) || (AllowDrop && isOnHero));
	        // Stopping before starting restarts the blink on every update instead of leaving it
	        // mid-cycle.
	        _slotBlinkAnimation.Stop();
	        if (_slotBlinkAnimation.Visible)
	        {
	            _slotBlinkAnimation.Start();
	        }

	        _setVisible(_inventorySlotItem, isHasItem);
			if (isHasItem)
	        {
	            var is_stacking_allowed = isStackingAllowed;
	            if (_inventorySlotStackSizeText != null && is_stacking_allowed)
	            {
	                _inventorySlotStackSizeText.Format(itemsInStackCount);
	            }
	            
	            string iconId = string.Empty;
	            
	            // The defaults are looked up again by baseItemId rather than taken from _item; an
	            // item without an icon gets an empty ImageId.
	            ItemDesc itemDesc = session.itemsCollection.getItemDefaults(baseItemId);
	            if (itemDesc != null && string.IsNullOrEmpty(itemDesc.icon) == false)
	            {
	                // Strips the extension; an icon name without a dot is used whole.
	                int dotIndex = itemDesc.icon.IndexOf(".");
	                // For example, "sword.png" becomes "textures/sword".
	                iconId = "textures/" + (dotIndex >= 0 ? itemDesc.icon.Substring(0, dotIndex) : itemDesc.icon);
	            }
	            
	            if(_inventorySlotItem != null)
				{
	                _inventorySlotItem.ImageId = iconId;
				}
	        }
		}

	    public string getIconId()
	    {
	        return this._inventorySlotItem.ImageId;
	    }

		public Geom2d.Size getIconSize()
		{
			return _inventorySlotItem.Size;
		}
	    
	    /// <summary>
	    /// Tolerates null, since any bound child may be missing from the layout.
	    /// </summary>
	    private static void _setVisible( Widget widget, bool value)
	    {
	        if (widget != null)
	        {
	            widget.Visible = value;
	        }
	    }
	}
}
