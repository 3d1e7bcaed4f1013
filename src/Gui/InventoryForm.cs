using System;
using System.Collections.Generic;

using Geom2d;
using Loot;
using SharedTypes;

namespace Gui
{
    /// <summary>
    /// The hero's bag: a grid of item slots and a column of equipment slots. Equipment is put on by
    /// dragging it from the grid onto a fitting hero slot (or by a double click) and taken off by
    /// dragging it back; a selected item can be sold or used. Only one instance is open at a time,
    /// held in the static Form.
    /// </summary>
    public class InventoryForm : Form, IInventoryContainer
    {
        public new const string TypeName = "InventoryForm";

        private const uint EMPTY_ITEM_ID = UInt32.MaxValue;

        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(InventoryForm));

        private static InventoryForm _form = null;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("inventoryPanel")]
        protected PanelWidget _inventoryPanel;

        [Widget.BindWidget("equipmentPanel")]
        protected Widget _equipmentPanel;

        [Widget.BindWidget("itemName")]
        protected RichTextWidget _itemName;

        [Widget.BindWidget("sellBtn")]
        protected ButtonWidget _sellBtn;

        [Widget.BindWidget("useBtn")]
        protected ButtonWidget _useBtn;

        private InventoryGridView _gridView;

        /// <summary>
        /// Hero slot widgets with the equipment slot id each stands for.
        /// </summary>
        private Dictionary<InventorySlotWidget, uint> _heroSlots = new Dictionary<InventorySlotWidget, uint>();

        private ItemDesc _itemToSelect;

        public static InventoryForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }

        public InventoryForm()
        {
            if (GetType() == typeof(InventoryForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Toggle: opens the form with itemToSelect (may be null) selected, or closes the open form
        /// and returns null.
        /// </summary>
        public static InventoryForm show(ItemDesc itemToSelect)
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as InventoryForm;
                if (_form != null)
                {
                    _form._itemToSelect = itemToSelect;
                    _form._fill();
                }
                return _form;
            }
            Close();
            return null;
        }

        public static void Close()
        {
            if (_form != null)
                Manager.Singleton.DeactivateForm(_form);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            Logic.LogicSession session = GameCore.getSession();
            if (session != null)
                session.heroDescUpdated += _onHeroDescUpdated;
        }

        public override void OnDeactivate()
        {
            Logic.LogicSession session = GameCore.getSession();
            if (session != null)
                session.heroDescUpdated -= _onHeroDescUpdated;
            DragManager.Singleton.Stop();
            _form = null;
            base.OnDeactivate();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent != ButtonEvent.Click)
                return;

            if (theButton == _closeBtn)
            {
                Close();
            }
            else if (theButton == _sellBtn)
            {
                if (selectedWidget != null && selectedWidget.isHasItem)
                    new InventorySellItemConfirm(selectedWidget.baseItemId);
            }
            else if (theButton == _useBtn)
            {
                if (selectedWidget != null && selectedWidget.isHasItem)
                    new InventoryUseItemConfirm(selectedWidget.baseItemId, null);
            }
        }

        private void _onHeroDescUpdated()
        {
            // The selection follows the item, not the slot widget, across the rebuild.
            InventorySlotWidget selected = selectedWidget;
            if (selected != null && selected.isHasItem)
                _itemToSelect = GameCore.getSession().itemsCollection.getItemDefaults(selected.baseItemId);
            _fill();
        }

        /// <summary>
        /// Rebuilds both the grid and the hero slots from the hero description.
        /// </summary>
        private void _fill()
        {
            Logic.LogicSession session = GameCore.getSession();
            if (session == null || session.playerData == null || session.playerData.description == null)
                return;
            HeroDescription desc = session.playerData.description;

            if (_gridView == null)
                _gridView = new InventoryGridView(_inventoryPanel.Size, Vector.Empty, new Size(57, 57));
            _gridView.clear();
            _inventoryPanel.RemoveAllChilds();

            _heroSlots.Clear();
            _equipmentPanel.RemoveAllChilds();

            // Hero slots, one under another, each with the item it wears.
            if (desc.equipment != null)
            {
                int y = 0;
                foreach (EquipmentItemDescription eq in desc.equipment.items)
                {
                    InventorySlotWidget slot = new InventorySlotWidget(this);
                    slot.isOnHero = true;
                    slot.Rect = new Rect(0, y, _gridView.CELL_SIZE.Width, _gridView.CELL_SIZE.Height);
                    _equipmentPanel.AddChild(slot);
                    _heroSlots.Add(slot, eq.slotId);
                    slot.setBaseItemId(eq.itemId, eq.itemId != EMPTY_ITEM_ID ? 1ul : 0ul);
                    y += _gridView.CELL_SIZE.Height;
                }
            }

            // Grid: every item not worn by the hero; money is not an inventory item.
            InventorySlotWidget toSelect = null;
            _gridView.gridFrozen = true;
            if (desc.inventory != null)
            {
                foreach (InventoryItemDescription item in desc.inventory.items)
                {
                    if (item.wearing || item.count == 0)
                        continue;
                    ItemDesc itemDesc = session.itemsCollection.getItemDefaults(item.itemId);
                    if (itemDesc == null || itemDesc.category == ItemDecl.ItemCategories.Money)
                        continue;

                    InventorySlotWidget slot = new InventorySlotWidget(this);
                    _inventoryPanel.AddChild(slot);
                    slot.setBaseItemId(item.itemId, item.count);
                    _gridView.addSlot(slot);
                    if (toSelect == null && _itemToSelect != null && _itemToSelect.baseItemId == item.itemId)
                        toSelect = slot;
                }
            }
            _gridView.gridFrozen = false;
            _itemToSelect = null;

            _select(toSelect);
        }

        private void _select(InventorySlotWidget slot)
        {
            if (_gridView == null)
                return;
            _gridView.selectedWidget = slot;

            bool hasItem = slot != null && slot.isHasItem;
            ItemDesc itemDesc = hasItem ? GameCore.getSession().itemsCollection.getItemDefaults(slot.baseItemId) : null;
            if (_itemName != null)
            {
                if (itemDesc != null)
                    _itemName.TextId = itemDesc.name;
                else
                    _itemName.Text = string.Empty;
            }
            // Only items off the hero are sold or used, and only those the data marks usable (equipment is worn, not used).
            if (_sellBtn != null)
                _sellBtn.Enabled = itemDesc != null && !slot.isOnHero;
            if (_useBtn != null)
                _useBtn.Enabled = itemDesc != null && !slot.isOnHero && itemDesc.isUsable;
        }

        /// <summary>
        /// Puts itemId into the hero slot, or takes the slot's item off with EMPTY_ITEM_ID. The
        /// slots show the change at once; the hero description the server sends back rebuilds
        /// the form.
        /// </summary>
        private void _wear(InventorySlotWidget heroSlot, uint itemId)
        {
            uint slotId = _heroSlots[heroSlot];
            heroSlot.setBaseItemId(itemId, itemId != EMPTY_ITEM_ID ? 1ul : 0ul);

            Logic.LogicSession session = GameCore.getSession();
            if (session.serverLocation != null)
            {
                session.serverLocation.wearInventoryItem(slotId, itemId, (result, status) =>
                {
                    if (!result)
                        _log.Error("wearInventoryItem({0}, {1}) failed, status = {2}", slotId, itemId, status);
                });
            }
        }

        /// <summary>
        /// The hero slot that takes this item, or null.
        /// </summary>
        private InventorySlotWidget _findHeroSlotFor(uint itemId)
        {
            EquipmentDescription eqDesc = GameCore.getSession().itemsCollection.getEquipmentDescription();
            foreach (KeyValuePair<InventorySlotWidget, uint> kvp in _heroSlots)
            {
                if (eqDesc.hasActiveSlotId(kvp.Value) && eqDesc.checkSlotItemType(kvp.Value, itemId))
                    return kvp.Key;
            }
            return null;
        }

        /// <summary>
        /// While an item is dragged, only the places it may go accept the drop: the fitting hero
        /// slot for an item from the grid, any grid slot for an item from the hero.
        /// </summary>
        private void _setAllowDrop(InventorySlotWidget source, bool allow)
        {
            InventorySlotWidget heroSlot = allow && !source.isOnHero ? _findHeroSlotFor(source.baseItemId) : null;
            foreach (InventorySlotWidget slot in _heroSlots.Keys)
                slot.AllowDrop = slot == heroSlot;
            foreach (InventorySlotWidget slot in _gridView.slots)
                slot.AllowDrop = allow && source.isOnHero;
            foreach (InventorySlotWidget slot in _heroSlots.Keys)
                slot.update();
        }

        #region IInventoryContainer

        public InventorySlotWidget selectedWidget
        {
            get { return _gridView != null ? _gridView.selectedWidget : null; }
        }

        public void onSlotDown(InventorySlotWidget slotWidget, bool isClick, bool doubleClick)
        {
            if (doubleClick && InventorySlotWidget.ALLOW_ITEM_USE_ON_DBL_CLICK && slotWidget.isHasItem)
            {
                // A double click wears equipment, takes it off the hero, or offers to use any
                // other item.
                if (slotWidget.isOnHero)
                {
                    _wear(slotWidget, EMPTY_ITEM_ID);
                }
                else if (slotWidget.isEquipment)
                {
                    InventorySlotWidget heroSlot = _findHeroSlotFor(slotWidget.baseItemId);
                    if (heroSlot != null)
                        _wear(heroSlot, slotWidget.baseItemId);
                }
                else
                {
                    new InventoryUseItemConfirm(slotWidget.baseItemId, null);
                }
                return;
            }
            if (isClick)
                _select(slotWidget);
        }

        public void setMouseOver(IDragDropElement mouseOver)
        {
        }

        public void startDragging(IDragDropElement mouseOver)
        {
            InventorySlotWidget slot = mouseOver as InventorySlotWidget;
            if (slot == null || !slot.canStartDrag() || DragManager.Singleton.IsDrag)
                return;
            if (DragManager.Singleton.Start(slot, slot, slot.getIconId(), slot.getIconSize(), true))
            {
                _select(slot);
                _setAllowDrop(slot, true);
            }
        }

        public void onDragResult(IDragDropElement Widget, bool bDrop, object theData)
        {
            InventorySlotWidget target = Widget as InventorySlotWidget;
            InventorySlotWidget source = theData as InventorySlotWidget;
            if (source != null)
                _setAllowDrop(source, false);

            if (!bDrop || target == null || source == null || target == source || !source.isHasItem)
                return;

            if (target.isOnHero && !source.isOnHero)
            {
                // Only a slot of the item's type takes it; whatever it wore goes back to the bag.
                if (_heroSlots.ContainsKey(target)
                    && GameCore.getSession().itemsCollection.getEquipmentDescription().checkSlotItemType(_heroSlots[target], source.baseItemId))
                {
                    _wear(target, source.baseItemId);
                }
            }
            else if (source.isOnHero && !target.isOnHero)
            {
                _wear(source, EMPTY_ITEM_ID);
            }
        }

        public bool isDragging()
        {
            InventorySlotWidget slot = DragManager.Singleton.DragData as InventorySlotWidget;
            return DragManager.Singleton.IsDrag && slot != null && slot.inventoryForm == this;
        }

        public void onAction(IDragDropElement widget)
        {
        }

        #endregion

        /// <summary>
        /// Lays slot widgets out in a grid of CELL_SIZE cells inside a view: column by column
        /// (rowsCount rows, growing to the right) or row by row (columnsCount columns, growing
        /// down). Rows and columns start as many as fit in the view. Also keeps the selected slot.
        /// </summary>
        public class InventoryGridView
        {
            public enum FillOrder
            {
                FillColumnFirst,
                FillRowFirst,
            }

            public readonly Size CELL_SIZE;

            public FillOrder fillOrder = FillOrder.FillColumnFirst;

            public readonly List<InventorySlotWidget> slots = new List<InventorySlotWidget>();

            private Vector _origin;
            private int _rowsCount;
            private int _columnsCount;
            private bool _gridFrozen;
            private InventorySlotWidget _selectedWidget;

            public InventoryGridView(Size viewSize, Vector origin, Size cellSize)
            {
                CELL_SIZE = cellSize;
                _origin = origin;
                _rowsCount = Math.Max(1, viewSize.Height / cellSize.Height);
                _columnsCount = Math.Max(1, viewSize.Width / cellSize.Width);
            }

            public int rowsCount
            {
                get { return _rowsCount; }
                set { _rowsCount = Math.Max(1, value); _layout(); }
            }

            public int columnsCount
            {
                get { return _columnsCount; }
                set { _columnsCount = Math.Max(1, value); _layout(); }
            }

            /// <summary>
            /// While frozen, added slots are not placed; unfreezing places them all.
            /// </summary>
            public bool gridFrozen
            {
                get { return _gridFrozen; }
                set { _gridFrozen = value; _layout(); }
            }

            /// <summary>
            /// Setting redraws the borders of the old and the new selected slot.
            /// </summary>
            public InventorySlotWidget selectedWidget
            {
                get { return _selectedWidget; }
                set
                {
                    InventorySlotWidget old = _selectedWidget;
                    _selectedWidget = value;
                    if (old != null)
                        old.update();
                    if (value != null && value != old)
                        value.update();
                }
            }

            public void addSlot(InventorySlotWidget slot)
            {
                slots.Add(slot);
                if (!_gridFrozen)
                    _place(slot, slots.Count - 1);
            }

            public void clear()
            {
                slots.Clear();
                _selectedWidget = null;
            }

            private void _layout()
            {
                if (_gridFrozen)
                    return;
                for (int i = 0; i < slots.Count; ++i)
                    _place(slots[i], i);
            }

            private void _place(InventorySlotWidget slot, int index)
            {
                if (fillOrder == FillOrder.FillColumnFirst)
                {
                    slot.gridRowNumber = index % _rowsCount;
                    slot.gridColumnNumber = index / _rowsCount;
                }
                else
                {
                    slot.gridRowNumber = index / _columnsCount;
                    slot.gridColumnNumber = index % _columnsCount;
                }
                slot.Rect = new Rect(_origin.X + slot.gridColumnNumber * CELL_SIZE.Width,
                                     _origin.Y + slot.gridRowNumber * CELL_SIZE.Height,
                                     CELL_SIZE.Width, CELL_SIZE.Height);
            }
        }
    }
}
