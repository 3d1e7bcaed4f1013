/*
 * Manages a row of up to three shop item widgets inside a bound panel, forwarding their buy and
 * use clicks to an owner form and asking that owner to close when the OK or close button is
 * clicked. The owner must be set with setOwner before items are assigned or replaced, because both
 * paths cast it to Form to copy its tooltip name onto each item. Items are created, linked both
 * ways to their descriptions and positioned as they are assigned, and ClearItems empties both the
 * panel and the list.
 */
using System.Collections.Generic;
using Common.Logger;

namespace Gui
{
    public sealed class MinishopForRealWidget : CustomWidget
    {
        public interface IMinishopForRealForm
        {
            void closeForm();
            void onBuyItemClick(MinishopForRealItemWidget sender);
            void onUseItemClick(MinishopForRealItemWidget sender);
        }
        public interface IMinishopForRealFormGeneric<T> where T : MinishopForRealItemWidget.IShopItemDesc
        {
            List<T> minishopItems { get; set; }
        }

        public const string TypeName = "minishopForRealWidget";
        private const int _maxItemCount = 3;
        private const int _itemsGap = 8;

        private static Logger _log = Logger.get(typeof(MinishopForRealItemWidget));

        [Widget.BindWidget("btnOk")]
        public ButtonWidget btnOk { get; private set; }

        [Widget.BindWidget("globalCloseBtn")]
        private ButtonWidget _btnClose = null;
        public int minishopItemSlots
        {
            get { return _minishopItems.Count; }
        }
        private int _startItemsShiftX = 0;
        private int _startItemsShiftY = 0;
        [Widget.BindWidget("minishopItemWidget")]
        private PanelWidget _itemPanel = null;
        private List<MinishopForRealItemWidget> _minishopItems = new List<MinishopForRealItemWidget>();
        private IMinishopForRealForm _owner = null;
        public MinishopForRealWidget()
        {
            if(this.GetType() == typeof(MinishopForRealWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void setOwner(IMinishopForRealForm owner)
        {
            _owner = owner;
        }

        public void assignItemToShopSlot(MinishopForRealItemWidget.IShopItemDesc shopItemDesc)
        {
            // Once three slots are filled, further descriptions are ignored without any log entry.
            if (_minishopItems.Count < _maxItemCount)
            {
                var item = new MinishopForRealItemWidget();
                // The widget and its description are linked both ways so either side can reach the
                // other.
                if (item != null)
                {
                    _itemPanel.AddChild(item);
                    item.owner = this;
                    item.shopItemDesc = shopItemDesc;
                    shopItemDesc.shopItemWidget = item;
                    item.ToolTipName = ((Form)_owner).ToolTipName;

                    // The horizontal start is computed from the first item so that a full row of
                    // three is centred. For example, with a panel width of 400, an item width of
                    // 100 and a gap of 8, this gives (400 - 300 - 16) / 2 = 42.
                    if (_startItemsShiftX == 0)
                    {
                        _startItemsShiftX = (_itemPanel.Width - item.Width * _maxItemCount - _itemsGap * (_maxItemCount - 1)) / 2;
                    }

                    // This centres the item vertically in the panel, and the value is then kept
                    // for later items.
                    if (_startItemsShiftY == 0)
                    {
                        _startItemsShiftY = (_itemPanel.Height - item.Height) / 2;
                    }

                    // The list count before Add is the slot index, so with the numbers above,
                    // slots land at x = 42, 150 and 258.
                    item.Position = new Geom2d.Vector(_startItemsShiftX + (item.Width + _itemsGap) * _minishopItems.Count, _startItemsShiftY);
                    
                    _minishopItems.Add(item);
                }
            }
        }

        /// <summary>
        /// This reuses the existing first widget instead of creating a new one, so its position and
        /// panel membership stay unchanged.
        /// </summary>
        public void replaceFirstItemShopSlot(MinishopForRealItemWidget.IShopItemDesc shopItemDesc)
        {
            if (_minishopItems.Count > 0)
            {
                MinishopForRealItemWidget item = _minishopItems[0];
                _minishopItems[0].shopItemDesc = shopItemDesc;
                shopItemDesc.shopItemWidget = item;
                item.ToolTipName = ((Form)_owner).ToolTipName;
            }
            else
            {
                _log.Error("Can't replace item in first minishop slot - minishop is empty.");
            }
        }


        public void onBuyItemClick(MinishopForRealItemWidget sender)
        {
            if(_owner != null && sender != null)
            {
                // A buy click is forwarded only for an item that is not yet owned.
                if(sender.shopItemDesc != null && !sender.shopItemDesc.isHaveItem)
                {
                    _owner.onBuyItemClick(sender);
                }
            }
        }

        public void onUseItemClick(MinishopForRealItemWidget sender)
        {
            if (_owner != null && sender != null)
            {
                // A use click is forwarded only for an item that is already owned.
                if (sender.shopItemDesc != null && sender.shopItemDesc.isHaveItem)
                {
                    _owner.onUseItemClick(sender);
                }
            }
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            // Handlers are attached here, so button clicks are handled only after the widget has
            // been added to a parent.
            _btnClose.Listener += OnButtonEvent;
            btnOk.Listener += OnButtonEvent;
        }

        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    // Either button closes the owning form, and the two are handled the same way.
                    if (theButton == btnOk || theButton == _btnClose)
                    {
                        if(_owner != null) _owner.closeForm();
                    }
                    break;
            }
        }
        internal void ClearItems()
        {
            // The start shifts are not reset, so items added later reuse the layout computed
            // earlier.
            _itemPanel.RemoveAllChilds();
            _minishopItems.Clear();
        }
    }
}
