/*
 * Builds and drives the trade view of one map node's shop for a NodeShopForm. init reads the node
 * id from the form and sorts the node's shop items into three lists: left items, right items and
 * units. It then sets the title, background, medal and lock panel and pushes the first view. Each
 * list keeps a selected index; the scroll methods move it within bounds, and the buy methods turn
 * the item in a slot into a NodeShopTradeTask. updateGuiState recomputes the scroll arrows and the
 * four buy slots, with buying and item scrolling blocked while the session waits for a trade
 * result or a battle start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Gui;

using SharedTypes;

using Logic;
using UnityDebug = UnityEngine.Debug;

using static AI.WorldGraph;

namespace Logic
{
    /// <summary>
    /// Класс контролирует отображение состояния магазина для узла.
    /// </summary>
    public class NodeShopManager
    {
        //------------------------------------------------------------------------
        // Public Data Types
        //------------------------------------------------------------------------
        public enum ScrollState
        {
            /// <summary>
            /// Hide is sent when a list has no more items than its visible slots; Begin, Middle and
            /// End follow the selected index, as computed in _updateItemsScroll.
            /// </summary>
            Hide = 0,
            Begin = 1,
            Middle = 2,
            End = 3
        }

        public enum ScrollDirection
        {
            Prev = 0,
            Next = 1
        }

        //------------------------------------------------------------------------
        // Public Delegates Data Types
        //------------------------------------------------------------------------
        public delegate void ScrollDelegate(ScrollDirection dir);

        //------------------------------------------------------------------------
        // Construction / Destruction
        //------------------------------------------------------------------------
        public NodeShopManager(NodeShopForm form)
        {
            // The form is only stored here; init must run before the lists hold items or
            // globalNodeId is set.
            _form = form;
        }

        //------------------------------------------------------------------------
        // Public Methods
        //------------------------------------------------------------------------	
        public void init()
        {
            // The node id is copied first because _initItemsLists and the node lookup below both
            // read it. The lists are filled even when no node description is found, but the form
            // then gets no title, panels or GUI update.
            _globalNodeId = _form.globalNodeId;

            _initItemsLists();

            NodeDescription nodeDesc = Location.instance.getNodeDesc(PlayerPersistentData.getNodeId(_globalNodeId));
            if (null != nodeDesc)
            {
                _initTitle(nodeDesc);
                _initBack(nodeDesc);
                _initMedalOfValor(nodeDesc);

                _initLockPanel(nodeDesc);

                updateGuiState();
            }
        }

        public void scrollLeftItem(ScrollDirection dir)
        {
            // Item scrolling is ignored while a trade result or battle start is pending, and no
            // GUI update is sent in that case.
            if (false == isAvailableTradeOperation)
            {
                return;
            }

            // The index moves only when a neighbour exists, so it stays between 0 and Count-1. For
            // example, with 3 items at index 2, getNextItem asks for index 3, gets null and
            // nothing changes; an empty list keeps index 0.
            if (ScrollDirection.Next == dir)
            {
                // Отображаемые значения следует увеличить
                if (null != _leftItemsList.getNextItem())
                {
                    ++_leftItemsList.selectedItemIndex;
                }
            }
            else if (ScrollDirection.Prev == dir)
            {
                // Отображаемые значения следует уменьшить
                if (null != _leftItemsList.getPrevItem())
                {
                    --_leftItemsList.selectedItemIndex;
                }
            }
            else
            {
                // Reached only for values outside the enum, such as an int cast to
                // ScrollDirection; the GUI is still refreshed afterwards.
                _log.Error("NodeShopManager.scrollLeftItem(): unknown scroll direction = {0}", dir);
            }

            updateGuiState();
        }

        public void scrollRigthItem(ScrollDirection dir)
        {
            // The same bounds rules as scrollLeftItem, applied to the right item list.
            if (false == isAvailableTradeOperation)
            {
                return;
            }

            if (ScrollDirection.Next == dir)
            {
                // Отображаемые значения следует увеличить
                if (null != _rigthItemsList.getNextItem())
                {
                    ++_rigthItemsList.selectedItemIndex;
                }
            }
            else if (ScrollDirection.Prev == dir)
            {
                // Отображаемые значения следует уменьшить
                if (null != _rigthItemsList.getPrevItem())
                {
                    --_rigthItemsList.selectedItemIndex;
                }
            }
            else
            {
                _log.Error("NodeShopManager.scrollRigthItem(): unknown scroll direction = {0}", dir);
            }

            updateGuiState();
        }

        public void scrollUnits(ScrollDirection dir)
        {
            // Units are shown in pairs, the selected unit and the one after it. Unlike items, they
            // scroll without checking isAvailableTradeOperation.
            if (ScrollDirection.Next == dir)
            {
                // Отображаемые значения следует увеличить
                ItemDescription nextItem = _unitsList.getSelectedItem();
                // Next needs an item two places ahead so the pair stays full. With 4 units the
                // index stops at 2, because at index 2 the item at index 4 is missing; with 1 or 2
                // units the index never moves forward.
                ItemDescription afterNextItem = _unitsList.getItemByIndex(_unitsList.selectedItemIndex + 2);

                if (null != nextItem && null != afterNextItem)
                {
                    ++_unitsList.selectedItemIndex;
                }
            }
            else if (ScrollDirection.Prev == dir)
            {
                // Отображаемые значения следует уменьшить
                if (null != _unitsList.getPrevItem())
                {
                    --_unitsList.selectedItemIndex;
                }
            }
            else
            {
                _log.Error("NodeShopManager.scrollUnits(): unknown scroll direction = {0}", dir);
            }

            updateGuiState();
        }

        public void buyLeftItem()
        {
            _buy(_leftItemsList.getSelectedItem());
        }

        public void buyRigthItem()
        {
            _buy(_rigthItemsList.getSelectedItem());
        }

        public void buyLeftUnit()
        {
            _buy(_unitsList.getSelectedItem());
        }

        /// <summary>
        /// The right unit slot holds the unit after the selected one, matching what
        /// _updateBuyButtonsState shows there.
        /// </summary>
        public void buyRigthUnit()
        {
            _buy(_unitsList.getNextItem());
        }

        //------------------------------------------------------------------------
        // Public Properties
        //------------------------------------------------------------------------
        public uint globalNodeId
        {
            get
            {
                return _globalNodeId;
            }
        }

        /// <summary>
        /// Static and read from the current session on each call; it is false when there is no
        /// session.
        /// </summary>
        public static bool isAvailableTradeOperation
        {
            get
            {
                bool result = false;
                LogicSession session = GameCore.getSession();
                if (null != session)
                {
                    result = false == session.waitingForTradeOperationResult &&
                             false == session.waitingForStartBattle;
                }

                return result;
            }
        }

        //------------------------------------------------------------------------
        // Ineerface Realization
        //------------------------------------------------------------------------

        //------------------------------------------------------------------------
        // Protected Members
        //------------------------------------------------------------------------

        //------------------------------------------------------------------------
        // Private Data Types
        //------------------------------------------------------------------------
        private class ItemsDescriptionList
        {
            //------------------------------------------------------------------------
            // Construction / Destruction
            //------------------------------------------------------------------------
            public ItemsDescriptionList()
            {
            }

            //------------------------------------------------------------------------
            // Public Methods
            //------------------------------------------------------------------------	
            public void addItem(NodeShopItemDescription decs, string icon, ulong price, Loot.ItemDesc itemDesc)
            {
                // Items are appended in call order, so a list keeps the order in which items pass
                // the filters in _initItemsLists.
                ItemDescription newItem = new ItemDescription();
                newItem.decs = decs;
                newItem.imageId = icon;
                newItem.price = price;
                newItem.itemDesc = itemDesc;

                listItems.Add(newItem);
            }

            public ItemDescription getSelectedItem()
            {
                return getItemByIndex(selectedItemIndex);
            }

            public ItemDescription getNextItem()
            {
                return getItemByIndex(selectedItemIndex + 1);
            }

            public ItemDescription getPrevItem()
            {
                return getItemByIndex(selectedItemIndex - 1);
            }

            public ItemDescription getItemByIndex(int index)
            {
                // Null means the index is out of range, including negative indexes; the scroll and
                // buy code use this null as both the boundary test and the empty-slot test.
                ItemDescription returnValue = null;

                if (0 <= index && index < listItems.Count)
                {
                    return listItems[index];
                }

                return returnValue;
            }

            //------------------------------------------------------------------------
            // Public Members
            //------------------------------------------------------------------------
            public int selectedItemIndex = 0;

            public List<ItemDescription> listItems = new List<ItemDescription>();
            //------------------------------------------------------------------------
            // Protected Members
            //------------------------------------------------------------------------

        }

        /// <summary>
        /// One shop entry: a copy of the shop record, the icon resource path, the money price shown
        /// on the button, and the item defaults passed to the form and the trade task.
        /// </summary>
        private class ItemDescription
        {
            //------------------------------------------------------------------------
            // Construction / Destruction
            //------------------------------------------------------------------------
            public ItemDescription()
            {
            }

            //------------------------------------------------------------------------
            // Public Members
            //------------------------------------------------------------------------
            public NodeShopItemDescription decs;
            public String imageId = String.Empty;
            public ulong price;
            public Loot.ItemDesc itemDesc;
            //------------------------------------------------------------------------
            // Protected Members
            //------------------------------------------------------------------------

        }

        //------------------------------------------------------------------------
        // Private/Protected Methods
        //------------------------------------------------------------------------	
        private void _buy(ItemDescription itm)
        {
            // itm is null for an empty slot, such as the right unit slot when only one unit is
            // listed; the call then does nothing, as it also does while a trade or battle is
            // pending.
            if (false == isAvailableTradeOperation || null == itm)
            {
                return;
            }

            // itemDesc is used without a check; _initItemsLists adds only entries whose defaults
            // were found.
            Goto.GotoManager.instance.onSelectNodeShopItem(itm.itemDesc.uid);
            NodeShopTradeTask task = new NodeShopTradeTask();
            GameCore.getSession().addTask(task);
            task.globalNodeId = _globalNodeId;
            task.itemDesc = itm.itemDesc;
            task.shopItem = itm.decs;
        }

        private void _initItemsLists()
        {
            // _session was taken at construction; when it was null, all three lists stay empty and
            // every slot is shown empty.
            if (null == _session)
            {
                return;
            }

            List<NodeShopItemDescription> items = _session.playerData.getNodeShop(_globalNodeId);
            bool toLeft = true;
            items.ForEach(delegate(NodeShopItemDescription itm)
                          {
                              Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(itm.itemId);
                              if (null == itemDesc)
                              {
                                  // Описание предмета не найдено
                                  _log.Error("NodeShopManager._initItemsLists(): item description {0} not found", itm.itemId);
                                  // A return inside the delegate skips only this item; ForEach
                                  // goes on with the next one.
                                  return;
                              }

                              // Only unlimited items priced in money are kept: an item is dropped
                              // if it is limited or if its price is in gold.
                              if (false == itm.isInfinite || itm.actualPrice.isGold)
                              {
                                  // Не продюсируется неограниченное число предметов или предмет покупается за золото
                                  return;
                              }

                              if (Loot.ItemDecl.ItemCategories.Creature == itemDesc.category)
                              {
                                  // Creature icons lose any directory and extension; for example,
                                  // an icon "a/b.png" becomes "textures/units/b".
                                  string iconPath = String.Format("textures/units/{0}", System.IO.Path.GetFileNameWithoutExtension(itemDesc.icon));

                                  _unitsList.addItem(itm.Clone(), iconPath, itm.actualPrice.moneyPrice, itemDesc);
                              }
                              else
                              {
                                  // Non-creature items alternate between the two item lists in
                                  // filter order: if A, B and C pass, A goes left, B right and C
                                  // left. Creatures and skipped items do not flip toLeft.
                                  int dotIndex = itemDesc.icon.IndexOf(".");
                                  if (toLeft)
                                  {
                                      // This cuts at the first dot and keeps any directory part.
                                      // An icon name without a dot is used whole.
                                      string iconPath = String.Format("textures/{0}", dotIndex >= 0 ? itemDesc.icon.Substring(0, dotIndex) : itemDesc.icon);
                                      _leftItemsList.addItem(itm.Clone(), iconPath, itm.actualPrice.moneyPrice, itemDesc);
                                  }
                                  else
                                  {
                                      string iconPath = String.Format("textures/{0}", dotIndex >= 0 ? itemDesc.icon.Substring(0, dotIndex) : itemDesc.icon);
                                      _rigthItemsList.addItem(itm.Clone(), iconPath, itm.actualPrice.moneyPrice, itemDesc);
                                  }
                                  toLeft = !toLeft;
                              }
                          });
        }

        private void _initTitle(NodeDescription node)
        {
            _form.setTitle(node.label);
        }

        private void _initBack(NodeDescription node)
        {
            // Only the file name without its extension is kept, so the background path always lies
            // under the adventure backgrounds folder.
            String path = String.Format("textures/interface/adventure/backgrounds/{0}", System.IO.Path.GetFileNameWithoutExtension(node.background));
            _form.setBackImage(path);
        }

        private void _initMedalOfValor(NodeDescription node)
        {
            _form.setMedalOfValorInfo(node);
        }

        private void _initLockPanel(NodeDescription node)
        {
            // The defaults mean locked and unreachable. They stay when there is no location or
            // current node, or when no path is found, so the panel then shows locked with
            // Int64.MaxValue stamina.
            long staminaForWalk = Int64.MaxValue;
            bool locked = true;

            Location location = Location.instance;
            if ((null != location) && (null != location.currentNode))
            {
                // The panel is unlocked only when the player stands on this node; from any other
                // node it stays locked and shows the stamina cost of the path there.
                if (location.currentNode.uid == node.uid)
                {
                    locked = false;
                }
                else
                {
                    MultiLink path = location.graph.makePath(location.currentNode.uid, node.uid, location);
                    if (null == path)
                    {
                        _log.Error("NodeShopManager._initLockPanel(): can't find path between nodes, srcNodeId={0}, dstNodeId={1}", location.currentNode.uid, node.uid);
                    }
                    else
                    {
                        staminaForWalk = NodeBehaviour.getStaminaNeed(path);
                    }
                }
            }

            _form.setLockPanelInfo(locked, staminaForWalk);
        }

        private void _updateScrolls()
        {
            // The third argument is how many items each list shows at once: one for each item list
            // and two for units.
            _updateItemsScroll(_leftItemsList, _form.changeScrollItemLeft, 1);
            _updateItemsScroll(_rigthItemsList, _form.changeScrollItemRigth, 1);
            _updateItemsScroll(_unitsList, _form.changeScrollUnit, 2);
        }

        private void _updateItemsScroll(ItemsDescriptionList list, Action<ScrollState> act, int visibleItemsCount)
        {
            ScrollState state = ScrollState.Hide;
            // Example with 5 units and 2 visible: index 0 gives Begin, index 3 (5-2) gives End,
            // and indexes 1 and 2 give Middle; a list of 2 or fewer items gives Hide.
            if (list.listItems.Count > visibleItemsCount)
            {
                if (list.selectedItemIndex == 0)
                {
                    state = ScrollState.Begin;
                }
                else if (list.selectedItemIndex == list.listItems.Count - visibleItemsCount)
                {
                    state = ScrollState.End;
                }
                else
                {
                    state = ScrollState.Middle;
                }
            }
            act(state);
        }

        private void _updateBuyButtonsState()
        {
            _updateBuyButtonState(_leftItemsList.getSelectedItem(), _form.changeItemLeft);
            _updateBuyButtonState(_unitsList.getSelectedItem(), _form.changeUnitLeft);
            _updateBuyButtonState(_unitsList.getNextItem(), _form.changeUnitRigth);
            _updateBuyButtonState(_rigthItemsList.getSelectedItem(), _form.changeItemRigth);
        }

        private void _updateBuyButtonState(ItemDescription desc, Action<string, string, bool, Loot.ItemDesc> act)
        {
            // An empty slot clears the image and the price and disables the button.
            if (null == desc)
            {
                act(string.Empty, string.Empty, false, null);
                return;
            }
            
            // The button is enabled only while no trade result or battle start is pending; the
            // price is shown as a plain decimal number.
            act(desc.imageId, desc.price.ToString(), isAvailableTradeOperation, desc.itemDesc);
        }

        /// <summary>
        /// Recomputes everything from the lists and the current session flags; it is called from
        /// init and after each scroll that is not rejected, whether or not the index changed.
        /// </summary>
        public void updateGuiState()
        {
            _updateScrolls();
            _updateBuyButtonsState();
        }

        //------------------------------------------------------------------------
        // Private Members
        //------------------------------------------------------------------------
        private NodeShopForm _form = null;

        /// <summary>
        /// Holds UInt32.MaxValue until init copies the id from the form.
        /// </summary>
        uint _globalNodeId = UInt32.MaxValue;

        /// <summary>
        /// Read once when the manager is created, whereas _buy and isAvailableTradeOperation ask
        /// GameCore for the session again on each call.
        /// </summary>
        LogicSession _session = GameCore.getSession();

        /// <summary>
        /// Selection indexes start at 0, so each list first shows its first item.
        /// </summary>
        ItemsDescriptionList _leftItemsList = new ItemsDescriptionList();
        ItemsDescriptionList _unitsList = new ItemsDescriptionList();
        ItemsDescriptionList _rigthItemsList = new ItemsDescriptionList();
        //------------------------------------------------------------------------
        // Constants
        //------------------------------------------------------------------------
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(NodeShopManager));
        //------------------------------------------------------------------------
        // Static Members
        //------------------------------------------------------------------------
    }
}
