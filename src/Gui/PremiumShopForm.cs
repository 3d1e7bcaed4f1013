/*
 * Builds and runs the premium shop window, which shows shop categories as tabs and the items of
 * the selected category as a grid of item widgets. On activation it subscribes to session events,
 * rebuilds tabs and items from the player's credit-shop data, and can jump to a requested item.
 * The selected tab index, per-tab scroll positions and lock flags are static, so they outlive one
 * window and are reused the next time it opens. Selecting a tab goes through _selectTab, which
 * restyles the tab buttons and calls _fillShop to rebuild the item panel and restore that tab's
 * saved scroll offset.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Common;
using System.Linq;



using Geom2d;

using UnityEngine;


using Loot;
using SharedTypes;
using Logic;

namespace Gui
{
    public class PremiumShopForm : Form
    {
        

        public const string TypeName = "PremiumShopForm";
        public const string _itemsPanelName = "itemsPanel";
        public const string _itemsScrollName = "itemsScroll";
        public const string _shopTabPrefix = "shop_tab_";
        public const string _shopWidgetPrefix = "w_shop_tab_";
        public const string _lockImagePrefix = "lock_tab_";

        public const string _tooltipTemplate = "PS_TabUnavaliableTooltip";

        /// <summary>
        /// The integer value of each member, not its declaration order, forms the category name
        /// that selectTab looks for, e.g. Boosters maps to "PS_TAB_3".
        /// </summary>
        public enum Tab
        {
            Featured = 0,
            SpecialOffer = 2,
            Units = 1,
            Boosters = 3,
            Goods = 4,
            Licenses = 5
        }
        private static Logger _log = Logger.@get(typeof(PremiumShopForm));
        private static PremiumShopForm _form = null;
        /// <summary>
        /// The layout has this many tab slots, but _updateData shows at most one fewer, so the last
        /// slot is always hidden.
        /// </summary>
        private const int _maxShopTabsCount = 6;
        private const int _slotsColumns = 3;
        private const int _slotsRows = 2;

        /// <summary>
        /// Shared by every instance; -1 means no tab is selected, and _fillShop holds it at -1
        /// while it rebuilds the panel.
        /// </summary>
        private static int _selShopTab = -1;
        /// <summary>
        /// Indexed by tab position; OnScrollEvent writes it and _fillShop reads it back to restore
        /// each tab's scroll offset.
        /// </summary>
        private static int[] _currentScrollPos = new int[_maxShopTabsCount];
        /// <summary>
        /// Set to true in _updateData when the player's level is below a category's minimum level;
        /// _selectTab reads it to pick the disabled tab colour.
        /// </summary>
        private static bool[] _lockedTabs = new bool[_maxShopTabsCount];
        /// <summary>
        /// Also used as the scroll bar's button step, so one button press moves the list by this
        /// many pixels.
        /// </summary>
        private static int _shopItemHeight = 200;
        [Widget.BindWidget(_itemsPanelName)]
        private PanelWidget _itemsPanel;

        [Widget.BindWidget(_itemsScrollName)]
        private ScrollBarWidget _itemsScroll;
        private Logic.LogicSession _session = GameCore.getSession();
        /// <summary>
        /// Number of visible tabs from the last _updateData; _shopTabs and _shopCategories end up
        /// the same length, which _selectTab relies on.
        /// </summary>
        private static int _currentShopTabsCount = 0;

        private List<ButtonWidget> _shopTabs = new List<ButtonWidget>();
        private List<Widget> _tabWidgets = new List<Widget>();
        private List<ImageWidget> _lockWidgets = new List<ImageWidget>();
        private List<ShopItemPremiumWidget> _itemWidgets = new List<ShopItemPremiumWidget>();
        private List<ItemForCredits2> _shopItems = null;
        private List<ItemCategory> _shopCategories = new List<ItemCategory>();
        /// <summary>
        /// Id of the item to bring into view; _selectStartItem reads it after data loads or when
        /// Show(itemId) sets it.
        /// </summary>
        private uint? _onScrollItem = null;
        public override string GetTypeName()
        {
            return TypeName;
        }

        public PremiumShopForm()
        {
            // Reset runs only for this exact type, not for a derived form.
            if (GetType() == typeof(PremiumShopForm))
                Reset();
        }

        /// <summary>
        /// Opens the form, then records the target item and scrolls to it. When Show closes an
        /// already open form and returns null, no item is selected.
        /// </summary>
        internal static PremiumShopForm Show(uint itemId)
        {
            var result = PremiumShopForm.Show();
            if (result != null)
            {
                result._onScrollItem = itemId;
                result._selectStartItem();
            }

            return result;          
        }

        /// <summary>
        /// Acts as a toggle: with no open form it activates one and keeps it in _form; with a form
        /// already open it closes that form and returns null.
        /// </summary>
        internal static PremiumShopForm Show()
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as PremiumShopForm;
                return _form;
            }
            else
            {
                _form.close();
                return null;
            }
                       
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Set before the session check, so it applies even when there is no session.
            _itemsScroll.ButtonSpeed = _shopItemHeight;
            if (_session == null)
                return;

            if (_session != null)
            {
                // These handlers are removed again in OnDeactivate, which keeps a closed form from
                // reacting to later session events.
                _session.updatingGuiState += _updateGuiState;
                _session.itemMallUpdated += _updateData;
            }

            _updateData();
            
            _selectStartItem();
            Invalidate();
        }

        /// <summary>
        /// Finds the target item's category, forces that tab to rebuild, then finds the matching
        /// widget. It resets the panel origin to zero before scrolling by the widget's negated
        /// position, so the scroll is absolute rather than added to the restored tab offset. The
        /// break leaves only the widget loop, and nothing happens when the item or its category is
        /// not among the visible tabs.
        /// </summary>
        protected void _selectStartItem()
        {
            
            if(_onScrollItem.HasValue && _shopItems != null)
            {
                _log.Debug("begin search item({0})", _onScrollItem.Value);
                foreach (var item in _shopItems)
                {
                    if(item.itemId == _onScrollItem.Value)
                    {
                        _log.Debug("object find category({0}) item({1})", item.cat, item.itemId);
                        for (int i = 0; i < _shopCategories.Count; i++)
                        {
                            ItemCategory cat = _shopCategories[i];
                            if(cat.category == item.cat)
                            {
                                _selectTab(i, true);
                                foreach (var itemWidget in _itemWidgets)
                                {
                                    if(itemWidget != null && itemWidget.premiumShopItem != null&& itemWidget.premiumShopItem.itemId == item.itemId)
                                    {
                                        _log.Debug("object scroll {0}", itemWidget.Position);
                                        _itemsPanel.Origin = new Vector(0, 0);
                                        _itemsPanel.Invalidate();

                                        _itemsPanel.Scroll(-itemWidget.Position);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        internal static void Close()
        {
            Manager.Singleton.DeactivateForm(_form);            
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(_form);
        }


        /// <summary>
        /// Clearing the static reference lets the next Show call create a fresh form instead of
        /// closing this one.
        /// </summary>
        static void _Clear()
        {
            _form = null;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            if (_session != null)
            {
                _session.updatingGuiState -= _updateGuiState;
                _session.itemMallUpdated -= _updateData;
            }
            _Clear();
        }

        private void _updateGuiState()
        {
            foreach (var item in _itemWidgets)
                item.updateGuiState();
        }

        private Widget _getWidget(string name)
        {
            var w = FindWidget(name);
            if (w == null)
                _log.ErrorA("Widget {0} not found in {1}", name, TypeName);
            return w;
        }

        /// <summary>
        /// Formats a text tag through TextManager with the given arguments, used for tab captions
        /// and the locked-tab tooltip.
        /// </summary>
        private string _delabelizate(string tag, params object[] list)
        {
            return TextManager.Singleton.ParseAndFormat(tag, list);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtn2")
                    Close();
                else if (theButton.Name.StartsWith(_shopTabPrefix))
                {
                    // The tab index is the suffix after the prefix, e.g. a button named
                    // "shop_tab_3" selects tab 3; a name without a numeric suffix makes Convert
                    // throw.
                    int tabId = System.Convert.ToInt32(theButton.Name.Substring(_shopTabPrefix.Length));
                    _selectTab(tabId, false);
                    
                }
            }
        }

        public override void OnScrollEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam)
        {
            base.OnScrollEvent(theScrollBar, theEvent, theParam);
            if (theEvent == ScrollBarEvent.Change && theScrollBar == _itemsScroll)
            {
              // Positions are stored only while a tab is selected, so changes made while _fillShop
              // holds the index at -1 are not recorded.
              if ((_selShopTab >= 0))
              {
                  int scrollValue = theScrollBar.ScrollPos;
                  _currentScrollPos[_selShopTab] = scrollValue;
              }
            }
        }

        /// <summary>
        /// Rebuilds categories, items and tab buttons from session data and returns early when the
        /// session or the shop data is missing.
        /// </summary>
        protected void _updateData()
        { 
            if (_session == null || _session.playerData.itemsForCredits == null)
                return;

            _shopCategories.Clear();
            _shopCategories.AddRange(_session.playerData.itemsForCredits.categories.categories.AsEnumerable());
            // Hidden categories are dropped before sorting, so they take no tab slot.
            _shopCategories.RemoveAll(x=>x.isHidden);
            // Orders by ascending order value: orders 3 and 1 give a difference of 2, so the
            // category with order 1 goes first.
            _shopCategories.Sort((x, y) => (int)(x.order - y.order));
            // Caps tabs at five: with seven visible categories, Min(7, 5) is 5, and the next lines
            // cut the list down to those first five.
            _currentShopTabsCount = Math.Min(_shopCategories.Count, _maxShopTabsCount - 1);

            if (_shopCategories.Count > _currentShopTabsCount)
                _shopCategories = _shopCategories.GetRange(0, _currentShopTabsCount);
            
            if (_selShopTab < 0)
                _selShopTab = 0;

            _shopItems = new List<ItemForCredits2>();
            foreach (var itm in _session.playerData.itemsForCredits.items)
            {
                var itemDef = _session.itemsCollection.getItemDefaults(itm.itemId);
                // Items are cloned so that setting the icon from item defaults leaves the
                // session's own data unchanged.
                var tmpItem = itm.Clone();
                if (itemDef != null)
                    tmpItem.icon = itemDef.icon;
                _shopItems.Add(tmpItem);
            }

            _shopTabs.Clear();
            _tabWidgets.Clear();
            _lockWidgets.Clear();
            var level =_session.playerData.description.level;
            // Walks all six layout slots: the used ones are collected in index order, so list
            // position equals tab index, and the rest have their whole tab widget hidden.
            for (int i = 0; i < _maxShopTabsCount; i++)
            {
                var shop = _getWidget(_shopTabPrefix + i) as ButtonWidget;
                var tab = _getWidget(_shopWidgetPrefix + i) as Widget;
                var lock_tab = _getWidget(_lockImagePrefix + i) as ImageWidget;
                if (i < _currentShopTabsCount)
                {
                    _shopTabs.Add(shop);
                    _tabWidgets.Add(tab);
                    _lockWidgets.Add(lock_tab);
                    if (_shopCategories[i].minLevel > level)
                    {
                        lock_tab.Visible = true;
                        shop.Enabled = false;
                        // The tooltip is formatted with the category's minimum level.
                        shop.ToolTip.Text = _delabelizate(_tooltipTemplate, _shopCategories[i].minLevel);
                        _lockedTabs[i] = true;
                    }
                }
                else
                {
                    tab.Visible = false;
                }
            }

            _selectTab(_selShopTab, true);
        }
        /// <summary>
        /// If no category has the built name, FindIndex gives -1, so no tab is pressed and the
        /// panel is left empty.
        /// </summary>
        public void selectTab(Tab tab)
        {
            _selectTab(_shopCategories.FindIndex(cat => cat.name == "PS_TAB_" + ((int)tab).ToString()), true);
            Invalidate();
        }

        /// <summary>
        /// A rebuild happens only when the tab changes or forceUpdate is set; data refreshes and
        /// item jumps pass true so the panel matches new data.
        /// </summary>
        private void _selectTab(int tabIndex, bool forceUpdate)
        {
            if (_selShopTab != tabIndex || forceUpdate)
            {
                for (int i = 0; i < _shopCategories.Count; i++)
                {
                    // The locked state takes priority, so a locked tab keeps the disabled colour
                    // even when it is the selected one.
                    var colorKey = _lockedTabs[i] ? "TabColorDisabled" : (i == tabIndex) ? "TabColorActive" : "TabColorInactive";
                    _shopTabs[i].Text = _delabelizate("PS_TabName", colorKey, _shopCategories[i].name);
                    _shopTabs[i].Pressed = i == tabIndex;
                }
                _fillShop(tabIndex);
            }
        }

        /// <summary>
        /// Rebuilds the grid for one tab. An invalid index still clears the panel and leaves the
        /// selection at -1 with the origin at zero.
        /// </summary>
        private void _fillShop(int tabIndex)
        {
            _selShopTab = -1;
            _itemsPanel.RemoveAllChilds();
            _itemWidgets.Clear();
            if (_shopItems != null && 
                _shopCategories != null && 
                tabIndex >= 0 &&
                _shopCategories.Count > tabIndex)
            {
                var category_items = _shopItems.FindAll(x=>x.cat == _shopCategories[tabIndex].category);               
                
                // Items with no defaults entry are logged and dropped rather than shown.
                category_items.RemoveAll(x=>
                    {
                        var itemDesc = _session.itemsCollection.getItemDefaults(x.itemId);
                        if(itemDesc == null)
                        {
                            _log.ErrorA("Item description {0} not found", x.itemId);
                            return true;
                        }
                        return false;
                    });
                
                uint max_row = 0;
                category_items.ForEach(x=>max_row = Math.Max(x.row, max_row));                
                // Item rows and columns are 1-based, so an item at row 1, column 1 fills grid cell
                // (0, 0); the grid spans the highest row used, with three columns.
                for (int row = 0; row < max_row; row++)
                {
                    for (int col = 0; col < _slotsColumns; col++)
                    {
                        var itm = category_items.Find(x => x.row - 1 == row && x.col - 1 == col);
                        // Find returns null for an empty cell, and a widget is still added for it,
                        // so every cell of each row gets a widget.
                        _addItem(col, row, itm);
                    }
                }
                
            }
            
            _itemsPanel.InvalidateBound();
            _itemsPanel.UpdateState();

            _selShopTab = tabIndex;
            // Restores the saved offset as a negative origin: a stored scroll of 400 moves the
            // panel content up by 400.
            _itemsPanel.Origin = new Geom2d.Vector(0, _selShopTab >= 0 ? -_currentScrollPos[_selShopTab] : 0);
            Manager.Singleton.SetFocus(_itemsPanel);
            _updateGuiState();
        } 
        /// <summary>
        /// Places a widget at its cell from the widget's own size with zero margins: if a widget
        /// were 300 wide, column 2 would sit at x = 600.
        /// </summary>
        private ShopItemPremiumWidget _addItem(int col, int row, ItemForCredits2 itm)
        {
            if (_itemsPanel == null)
                return null;

            int marginX = 0;
            int marginY = 0;
            ShopItemPremiumWidget itmWidget = new ShopItemPremiumWidget();
            int idx = itmWidget.Width;
            int idy = itmWidget.Height;
            itmWidget.Position = new Vector(col * (idx + marginX), row * (idy + marginY));
            _itemsPanel.AddChild(itmWidget);
            itmWidget.setItem(itm);
            _itemWidgets.Add(itmWidget);
            return itmWidget;
        }        
        
        
    }
}
