/*
 * Lets a clan member move equipment from their inventory into a row of sacrifice slots and donate
 * it to the clan, either for clan points or for clan currency. OnUpdateData rebuilds a local count
 * table from the session inventory, empties the sacrifice slots, redraws the inventory grid and
 * reprices the two action buttons. Drags, single clicks and double clicks all end in onDragResult,
 * which shifts units between the table's two counts and redraws. Send and exchange pass the
 * sacrificed counts to the server, report statistics when the server accepts them, and then ask
 * for a refresh.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using Common;
using Logic;
using UnityEngine;

#endregion

namespace Gui
{
    /// <summary>
    /// Acts as its own inventory container and drag-drop ruler, so the slot widgets it creates or
    /// binds report clicks and drop results back to this form.
    /// </summary>
    public class ClanProgressForm : Form, IInventoryContainer, IDragDropRuler
    {
        [BindWidget("globalCloseBtn")] protected ButtonWidget _closeBtn;
        [BindWidget("btnSend")] protected ButtonWidget _btnSend;
        [BindWidget("btnExchange")] protected ButtonWidget _btnExchange;
        [BindWidget("btnSacrifice")] protected ButtonWidget _btnSacrifice;

        [BindWidget("btnLeft")] protected ScrollButtonWidget _btnLeft;

        [BindWidget("btnRight")] protected ScrollButtonWidget _btnRight;

        /// <summary>
        /// Panel holding the sacrifice slots; _setAllowDrop switches the drop flag on its children.
        /// </summary>
        [BindWidget("sacrificePanel")] protected PanelWidget _sacrificePanel;

        /// <summary>
        /// Panel that parents every inventory grid cell; _updateGrid empties and refills it.
        /// </summary>
        [BindWidget("inventoryPanel")] protected PanelWidget _inventoryPanel;

        [BindWidget("helpBtn")] protected ButtonWidget _helpBtn;
        public new const string TypeName = "ClanProgressForm";
        /// <summary>
        /// Used only as the initial capacity of the sacrifice list and the donate lists; the real
        /// number of sacrifice slots is however many slot widgets OnBindWidget receives.
        /// </summary>
        private const int DONATE_SLOTS = 11;
        /// <summary>
        /// Points at the active instance between OnActivate and OnDeactivate so the static
        /// onUpdateClanDescription can reach it, and is null otherwise.
        /// </summary>
        private static ClanProgressForm _clanProgressForm = null;
        protected InventoryForm.InventoryGridView _inventoryGridView;
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ClanProgressForm));
        /// <summary>
        /// Taken once at construction; every handler reads inventory, coefficients and server
        /// access through this reference.
        /// </summary>
        private Logic.LogicSession _session = GameCore.getSession();
        /// <summary>
        /// Sacrifice slots collected from bound child widgets; _initSacrifice marks each one
        /// isOnHero, which is how the rest of the code tells them from inventory grid cells.
        /// </summary>
        private List<InventorySlotWidget> _sacrificeCollection = new List<InventorySlotWidget>(DONATE_SLOTS);
        /// <summary>
        /// Keyed by inventory entry: first is the count still shown in the grid, second is the
        /// count placed in sacrifice slots. Every move subtracts units from one count and adds them
        /// to the other.
        /// </summary>
        private Dictionary<SharedTypes.InventoryItemDescription, SharedTypes.Pair<ulong, ulong>> _allInventory =
            new Dictionary<SharedTypes.InventoryItemDescription, SharedTypes.Pair<ulong, ulong>>(100);
        /// <summary>
        /// Scratch list of grid cells, cleared and refilled on each _updateGrid call.
        /// </summary>
        private List<InventorySlotWidget> _bufferWidgets = new List<InventorySlotWidget>(512);
        private SharedTypes.ClanDescription _clanDescription;
        /// <summary>
        /// Lower bound on the number of grid cells, so the grid always holds at least this many
        /// cells, empty ones included.
        /// </summary>
        public const int MIN_INVENTORY_SLOTS = 27;


        public ClanProgressForm()
        {
            // Reset runs here only when the object is exactly this type; derived forms skip it in
            // this constructor.
            if (GetType() == typeof(ClanProgressForm))
            {
                Reset();
            }
        }


        public override string GetTypeName()
        {
            return TypeName;
        }


        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }


        /// <summary>
        /// Activates the registered form and, when the manager returns an instance of this type,
        /// runs _init to build the grid view and wire the scroll buttons; otherwise it returns
        /// null.
        /// </summary>
        public static ClanProgressForm show()
        {
            var form = Manager.Singleton.ActivateForm(TypeName, true) as ClanProgressForm;
            if (form != null)
            {
                form._init();
            }
            return form;
        }


        protected void _init()
        {
            // The grid spans the panel with 57 by 57 cells; the scroll buttons below move the
            // panel by one cell width per step.
            _inventoryGridView = new InventoryForm.InventoryGridView(_inventoryPanel.Size, Geom2d.Vector.Empty, new Geom2d.Size(57, 57));

            // Both scroll buttons are invalidated after every panel scroll so they are redrawn for
            // the new position.
            _inventoryPanel.panelListener += delegate(PanelWidget panel, PanelEvent panelEvent, object eventParam)
            {
                if (panelEvent == PanelEvent.Scroll)
                {
                    _btnLeft.Invalidate();
                    _btnRight.Invalidate();
                }
            };

            _btnLeft.scrollStep = new Geom2d.Vector(-_inventoryGridView.CELL_SIZE.Width, 0);
            _btnRight.scrollStep = new Geom2d.Vector(_inventoryGridView.CELL_SIZE.Width, 0);
            _btnLeft.panel = _inventoryPanel;
            _btnRight.panel = _inventoryPanel;

            // Any hero description update requests a data refresh of this form.
            _session.heroDescUpdated += () =>
            {
                InvalidateData();
            };
        }


        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeBtn)
                {
                    close();
                }
                else if (theButton == _helpBtn)
                {
                    // The help button queues an OK-only info message built from the help title and
                    // content text keys.
                    InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    task.setTitle("CIFT_HelpTitle");
                    task.setText("CIFT_HelpContent");
                    GameCore.getSession().addTask(task);
                }
                else if (theButton == _btnSacrifice)
                {
                    // Buying clan points needs both the shop lot and the item defaults for the
                    // configured item id; if either is missing, the click only logs which one is
                    // absent.
                    SharedTypes.ItemForCredits2 item =
                        _session.playerData.itemsForCredits.getLotDataByItemId(
                            _session.baseCoefficients.clan_itemIdBuyPoints);
                    Loot.ItemDesc itemDesc = _session.itemsCollection.dictItemDefaults.ContainsKey(_session.baseCoefficients.clan_itemIdBuyPoints) ? _session.itemsCollection.dictItemDefaults
                    [_session.baseCoefficients.clan_itemIdBuyPoints] : null;
                    if (item == null || itemDesc == null)
                    {
                        _log.Error("don't have item data! {0} {1}", item == null, itemDesc == null);
                        return;
                    }
                    // The task is queued first and then filled with the item, the lot and a count
                    // of one.
                    var buyTradeTask = new BuyClanPointsTradeTask();
                    GameCore.getSession().addTask(buyTradeTask);
                    buyTradeTask.itemDesc = itemDesc;
                    buyTradeTask.shopItem = item;
                    buyTradeTask.count = 1;
                }
                else if (theButton == _btnSend)
                {
                    // Only entries with a real item id and units in sacrifice slots are sent, each
                    // with its sacrificed count; for example, an entry at (2, 1) sends one unit.
                    var donateList = new List<SharedTypes.DonateItemData>(DONATE_SLOTS);
                    foreach (var kvp in _allInventory)
                    {
                        const uint BAD_ITEM_ID = uint.MaxValue;
                        if (kvp.Key.itemId == BAD_ITEM_ID || kvp.Value.second == 0)
                            continue;

                        var donation = new SharedTypes.DonateItemData(kvp.Key.itemId, (uint)kvp.Value.second, kvp.Key.inst);
                        donateList.Add(donation);
                    }

                    // Both buttons stay disabled while the request is pending. The callback
                    // reports statistics only when result is 1, and it requests a refresh in every
                    // case.
                    if (donateList.Count > 0)
                    {
                        _btnSend.Enabled = false;
                        _btnExchange.Enabled = false;

                        _session.serverLocation.donateItems(donateList, delegate(int result, int status)
                        {
                            if (result == 1)
                            {
                                _sendDonateStatistics(donateList, false);
                            }

                            _log.Debug("donate result: ({0}, {1})", result, status);

                            InvalidateData();
                        });
                    }
                }
                else if (theButton == _btnExchange)
                {
                    // Builds the same list as Send, but the server call pays in clan currency and
                    // the statistics are tagged as an exchange.
                    var donateList = new List<SharedTypes.DonateItemData>(DONATE_SLOTS);
                    foreach (var kvp in _allInventory)
                    {
                        const uint BAD_ITEM_ID = uint.MaxValue;
                        if (kvp.Key.itemId == BAD_ITEM_ID || kvp.Value.second == 0)
                            continue;

                        var donation = new SharedTypes.DonateItemData(kvp.Key.itemId, (uint)kvp.Value.second, kvp.Key.inst);
                        donateList.Add(donation);
                    }

                    if (donateList.Count > 0)
                    {
                        _btnSend.Enabled = false;
                        _btnExchange.Enabled = false;

                        _session.serverLocation.donateItemsForClanCurrency(donateList, delegate(int result, int status)
                        {
                            if (result == 1)
                            {
                                _sendDonateStatistics(donateList, true);
                            }

                            _log.Debug("donate result: ({0}, {1})", result, status);

                            InvalidateData();
                        });
                    }
                }
            }
        }


        /// <summary>
        /// Reports one custom statistics event per donated entry through the social network API,
        /// and does nothing when there is no API or no list.
        /// </summary>
        protected void _sendDonateStatistics(List<SharedTypes.DonateItemData> donateList, bool isExchange)
        {
            if (donateList != null)
            {
                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                if (api != null)
                {
                    foreach (var donate in donateList)
                    {
                        var itemInfo = _session.itemsCollection.dictItemDefaults.ContainsKey(donate.itemId) ? _session.itemsCollection.dictItemDefaults[donate.itemId] : null;
                        var itemForCredits = _session.playerData.itemsForCredits.getLotDataByItemId(donate.itemId);
                        var clan = _session.playerData.clanDescription;
                        // The tracked name comes from the shop lot's st1 and falls back to the
                        // item's statName, then to its uid.
                        string trackItemName = string.Empty;
                        if (itemForCredits != null)
                        {
                            trackItemName = itemForCredits.st1;
                        }
                        if (String.IsNullOrEmpty(trackItemName) && itemInfo != null)
                        {
                            if (!string.IsNullOrEmpty(itemInfo.statName))
                            {
                                trackItemName = itemInfo.statName;
                            }
                            else
                            {
                                trackItemName = itemInfo.uid.ToString();
                            }
                        }
                        // quantity receives the points cost from calcItemPointsCost, and an entry
                        // is reported only when that call returns true.
                        int quantity = 0;
                        uint clanLevel = _session.baseCoefficients.clanLevelTable.getLevelByPoints(clan.points);
                        // The JSON payload is built with string.Format, so its literal braces are
                        // doubled to escape them.
                        var trackInfo = string.Format("{{\"clientId\":{0},\"clanLevel\":{1},\"clanCount\":{2},\"clanId\":{3},\"clanName\":\"{4}\", \"itemName\":\"{5}\"}}",
                            _session.playerData.description.clientId, clanLevel.ToString(), clan.members.Count, clan.clanId, clan.chevron, trackItemName);
                        if (SharedTypes.DonateItemData.calcItemPointsCost(donate, out quantity, isExchange))
                            api.SendCustomEventStatisticsJS("ItemSpent", "Clan", "Clan_donation", isExchange ? "Goods_exchange" : "Goods_donation", quantity.ToString(), _session.playerData.description.level.ToString(), trackInfo);
                    }
                }
            }
        }


        /// <summary>
        /// Without a clan description the form closes itself. Otherwise both buttons are zeroed and
        /// disabled, then the steps run in a fixed order: the count table must be filled before the
        /// sacrifice slots, the grid and the prices read it.
        /// </summary>
        public override void OnUpdateData()
        {
            base.OnUpdateData();
            if (_session == null)
            {
                return;
            }
            _clanDescription = _session.playerData.clanDescription;
            if (_clanDescription == null)
            {
                close();
                _log.Error("don't have clan descriptin!");
                return;
            }

            _btnSend.Format(0);
            _btnSend.Enabled = false;

            _btnExchange.Format(0);
            _btnExchange.Enabled = false;

            _fillLocalData();
            // _fillLocalData has just set every second count to zero, so this call leaves every
            // sacrifice slot empty.
            _initSacrifice();
            _updateGrid();
            _updateButtonSend();
            _updateButtonEcxhange();
        }


        /// <summary>
        /// Rebuilds every grid cell from the first counts. A stackable item becomes one cell
        /// holding its whole count, and a non-stackable item becomes one cell per unit. For
        /// example, three of a non-stackable item and twelve of a stackable one give four cells,
        /// and empty cells then bring the total up to 27.
        /// </summary>
        private void _updateGrid()
        {
            _inventoryGridView.clear();
            // The old cells are panel children, so they are removed along with the grid contents
            // before new cells are created.
            _inventoryPanel.RemoveAllChilds();
            _bufferWidgets.Clear();

            if (_session != null)
            {
                foreach (var itemInfo in _allInventory)
                {
                    if (itemInfo.Value.first == 0)
                        continue;

                    var definition = _session.itemsCollection.getItemDefaults(itemInfo.Key.itemId);

                    if (definition.isCanBeStacked == true)
                    {
                        _bufferWidgets.Add(_makeSlotWidget(itemInfo.Key.itemId, itemInfo.Value.first, itemInfo.Key.inst));
                        continue;
                    }

                    for (ulong i = 0; i < itemInfo.Value.first; ++i)
                    {
                        _bufferWidgets.Add(_makeSlotWidget(itemInfo.Key.itemId, 1, itemInfo.Key.inst));
                    }
                }
            }
            // Pads first to MIN_INVENTORY_SLOTS, then up to a whole row or column in the grid's
            // fill order. For example, 28 cells filled column-first with a row count of 3 grow to
            // 30.
            while (_bufferWidgets.Count < MIN_INVENTORY_SLOTS)
            {
                _bufferWidgets.Add(_makeSlotWidget());
            }
            switch (_inventoryGridView.fillOrder)
            {
                case InventoryForm.InventoryGridView.FillOrder.FillColumnFirst:
                    while (_bufferWidgets.Count % _inventoryGridView.rowsCount != 0)
                    {
                        _bufferWidgets.Add(_makeSlotWidget());
                    }
                    break;
                case InventoryForm.InventoryGridView.FillOrder.FillRowFirst:
                    while (_bufferWidgets.Count % _inventoryGridView.columnsCount != 0)
                    {
                        _bufferWidgets.Add(_makeSlotWidget());
                    }
                    break;
            }
            // The grid is frozen while the cells are added and unfrozen afterwards. The selection
            // is cleared because the previously selected cell was removed above.
            _inventoryGridView.gridFrozen = true;
            _inventoryGridView.selectedWidget = null;
            _inventoryGridView.rowsCount = 3;
            foreach (var widget in _bufferWidgets)
            {
                _inventoryGridView.addSlot(widget);
            }
            _inventoryGridView.gridFrozen = false;
        }


        /// <summary>
        /// Creates a slot owned by this form and parents it to the inventory panel. A real item id
        /// also gets the equipment slot description for its type, while uint.MaxValue marks an
        /// empty cell.
        /// </summary>
        private InventorySlotWidget _makeSlotWidget(uint baseItemId, ulong count, SharedTypes.ItemInstanceDescription inst)
        {
            InventorySlotWidget slot = new InventorySlotWidget(this);
            _inventoryPanel.AddChild(slot);
            if (baseItemId != uint.MaxValue)
            {
                var def = _session.itemsCollection.getItemDefaults(baseItemId);
                var eqDesc = _session.itemsCollection.getEquipmentDescription();
                slot.SlotDesc = eqDesc.getSlotDesc(def.type);
            }
            slot.setBaseItemId(baseItemId, count, inst);

            return slot;
        }


        private InventorySlotWidget _makeSlotWidget()
        {
            return _makeSlotWidget(uint.MaxValue, 0, null);
        }


        /// <summary>
        /// Every bound child that is an InventorySlotWidget is taken as a sacrifice slot.
        /// </summary>
        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            InventorySlotWidget slot = theChild as InventorySlotWidget;
            if (slot != null)
            {
                _sacrificeCollection.Add(slot);
            }
        }


        /// <summary>
        /// Only equipment is offered, and a worn item keeps one copy back. A worn entry with count
        /// 1 is therefore left out, and a worn entry with count 3 enters as (2, 0).
        /// </summary>
        private void _fillLocalData()
        {
            _allInventory.Clear();
            foreach (var item in _session.playerData.description.inventory.items)
            {
                var itemDefaults = GameCore.getSession().itemsCollection.getItemDefaults(item.itemId);
                if (itemDefaults == null || itemDefaults.category != Loot.ItemDecl.ItemCategories.Equipment)
                    continue;

                var totalCount = item.wearing ? item.count - 1 : item.count;
                if (totalCount > 0)
                {
                    _allInventory.Add(item, new SharedTypes.Pair<ulong, ulong>(totalCount, 0));
                }
            }
        }


        /// <summary>
        /// Walks the sacrifice slots and the table with one shared enumerator, so each entry with
        /// sacrificed units fills at most one slot with its whole sacrificed count. Slots left over
        /// after the table runs out are set empty.
        /// </summary>
        private void _initSacrifice()
        {
            var iter = _allInventory.GetEnumerator();
            foreach (var slot in _sacrificeCollection)
            {
                slot.setInventoryForm(this);
                slot.isOnHero = true;
                bool filedSlot = false;
                while (iter.MoveNext())
                {
                    if (iter.Current.Value.second > 0)
                    {
                        slot.setBaseItemId(iter.Current.Key.itemId, iter.Current.Value.second, iter.Current.Key.inst);
                        filedSlot = true;
                        break;
                    }
                }
                if (!filedSlot)
                {
                    const uint BAD_ITEM_ID = uint.MaxValue;
                    slot.setBaseItemId(BAD_ITEM_ID, 0, null);
                }
            }
        }

        /// <summary>
        /// Sets AllowDrop on every child of the panel and updates it; each child is cast to
        /// InventorySlotWidget.
        /// </summary>
        private void _setAllowDrop(Widget panel, InventorySlotWidget draggedWidget, bool bSet)
        {
            for (LinkedListNode<Widget> node = panel.FirstChild; node != null; node = node.Next)
            {
                InventorySlotWidget slotWidget = node.Value as InventorySlotWidget;
                slotWidget.AllowDrop = bSet;

                slotWidget.update();
            }
        }


        /// <summary>
        /// Registers the static instance, the drag listener and the hero update handler, and
        /// OnDeactivate undoes each one. The sacrifice button label depends on whether the points
        /// lot is priced in credits, and it is an empty string when there is no lot.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            _clanProgressForm = this;
            DragManager.Singleton.Listener += OnDragManagerEvent;
            _session.heroDescUpdated += _onUpdateHeroDescription;

            {
                string dynamicBtnText = string.Empty;
                uint purchaseItemId = _session.baseCoefficients.clan_itemIdBuyPoints;
                var item = _session.playerData.itemsForCredits.getLotDataByItemId(purchaseItemId);
                if (item != null)
                {
                    dynamicBtnText = item.credits ? "CPF_SacrificeBtnTextCrystal" : "CPF_SacrificeBtnTextGold";
                }
                _btnSacrifice.Format(dynamicBtnText);
            }
        }


        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _clanProgressForm = null;
            DragManager.Singleton.Listener -= OnDragManagerEvent;
            _session.heroDescUpdated -= _onUpdateHeroDescription;
        }


        private void _onUpdateHeroDescription()
        {
            InvalidateData();
        }


        /// <summary>
        /// On drag start, slots on the other side accept drops and slots on the dragged slot's side
        /// refuse them, and a dragged inventory cell also becomes the selection. Cancel and drop
        /// turn off drops on both panels.
        /// </summary>
        public void OnDragManagerEvent(DragEvent theEvent, object theData)
        {
            InventorySlotWidget slotWidget = theData as InventorySlotWidget;
            if (slotWidget == null)
            {
                return;
            }
            switch (theEvent)
            {
                case DragEvent.Start:
                    _setAllowDrop(!slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, true);
                    _setAllowDrop(slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                    if (!slotWidget.isOnHero)
                    {
                        _inventoryGridView.selectedWidget = slotWidget;
                        slotWidget.update();
                    }
                    break;
                case DragEvent.Cancel:
                case DragEvent.Drop:
                    _setAllowDrop(_sacrificePanel, slotWidget, false);
                    _setAllowDrop(_inventoryPanel, slotWidget, false);
                    break;
            }
            // Any event from a sacrifice slot clears the grid selection.
            if (slotWidget != null && slotWidget.isOnHero)
            {
                _inventoryGridView.selectedWidget = null;
            }
        }


        /// <summary>
        /// Static entry point for clan updates; it does nothing unless a form is active.
        /// </summary>
        public static void onUpdateClanDescription()
        {
            if (_clanProgressForm != null)
            {
                _clanProgressForm.InvalidateData();
            }
        }


        /// <summary>
        /// Sums the points cost of every sacrificed entry, where an entry whose cost calculation
        /// fails adds nothing. The button is enabled only for a positive total.
        /// </summary>
        protected void _updateButtonSend()
        {
            int itemsPrice = 0;
            foreach (var kvp in _allInventory)
            {
                const uint BAD_ITEM_ID = uint.MaxValue;
                if (kvp.Key.itemId == BAD_ITEM_ID || kvp.Value.second == 0)
                    continue;

                int price = 0;
                SharedTypes.DonateItemData donate = new SharedTypes.DonateItemData(kvp.Key.itemId, (uint)kvp.Value.second, kvp.Key.inst);
                if (SharedTypes.DonateItemData.calcItemPointsCost(donate, out price, false))
                {
                    itemsPrice += price;
                }
            }

            _btnSend.Format(itemsPrice);
            _btnSend.Enabled = (itemsPrice > 0);
        }

        protected void _updateButtonEcxhange()
        {
            int itemsPrice = 0;
            foreach (var kvp in _allInventory)
            {
                const uint BAD_ITEM_ID = uint.MaxValue;
                if (kvp.Key.itemId == BAD_ITEM_ID || kvp.Value.second == 0)
                    continue;

                int price = 0;
                var donate = new SharedTypes.DonateItemData(kvp.Key.itemId, (uint)kvp.Value.second, kvp.Key.inst);
                if (SharedTypes.DonateItemData.calcItemPointsCost(donate, out price, true))
                {
                    itemsPrice += price;
                }
            }
            // The total is computed in points with isExchange set, then converted to clan currency
            // once, on the sum rather than per entry.
            int totalClanCurrencyPrice = SharedTypes.DonateItemData.ConvertToClanCurrency(itemsPrice);
            _btnExchange.Format(totalClanCurrencyPrice);
            _btnExchange.Enabled = (totalClanCurrencyPrice > 0);
        }
        #region --IInventoryContainer--
        public InventorySlotWidget selectedWidget
        {
            get { return _inventoryGridView != null ? _inventoryGridView.selectedWidget : null; }
        }

        /// <summary>
        /// A single click while another filled cell is selected acts as dropping that selection
        /// onto the clicked cell, then clears the selection and all drop flags. Otherwise the
        /// clicked cell becomes the selection, and if it holds an item the opposite panel accepts
        /// drops. A double click sends a sacrifice slot's items back to the grid, or an inventory
        /// cell's item to the first empty sacrifice slot.
        /// </summary>
        public void onSlotDown(InventorySlotWidget slotWidget, bool isClick, bool doubleClick)
        {
            const uint BAD_ITEM_ID = uint.MaxValue;

            if (isClick && doubleClick == false)
            {
                if (_inventoryGridView.selectedWidget != null && _inventoryGridView.selectedWidget.baseItemId != BAD_ITEM_ID && _inventoryGridView.selectedWidget != slotWidget)
                {
                    onDragResult(slotWidget, true, _inventoryGridView.selectedWidget);
                    _inventoryGridView.selectedWidget = null;
                    _setAllowDrop(!slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                    _setAllowDrop(slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                }
                else
                {
                    _inventoryGridView.selectedWidget = slotWidget;
                    if (slotWidget.baseItemId != BAD_ITEM_ID)
                    {
                        _setAllowDrop(!slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, true);
                        _setAllowDrop(slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                    }
                    else
                    {
                        _setAllowDrop(!slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                        _setAllowDrop(slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                    }
                }
            }
            else if (doubleClick)
            {
                if (slotWidget.isOnHero)
                {
                    if (_inventoryGridView.slots.Count > 0)
                    {
                        // The first grid cell serves as the target whatever it holds, because
                        // onDragResult only needs the target to be on the other side.
                        onDragResult(_inventoryGridView.slots[0], true, slotWidget);
                    }
                }
                else
                {
                    foreach (var sacrificeSlot in _sacrificeCollection)
                    {
                        if (sacrificeSlot.baseItemId == BAD_ITEM_ID)
                        {
                            onDragResult(sacrificeSlot, true, slotWidget);
                            break;
                        }
                    }
                }
            }
        }


        public void setMouseOver(IDragDropElement mouseOver)
        {
        }


        public void startDragging(IDragDropElement mouseOver)
        {
            // Starts a drag only when the slot allows it, using the slot as both source and data
            // and its icon as the drag image.
            if ((mouseOver as InventorySlotWidget).canStartDrag())
            {
                if ((DragManager.Singleton.Start(mouseOver, mouseOver, (mouseOver as InventorySlotWidget).getIconId(),
                    (mouseOver as InventorySlotWidget).getIconSize(), true)))
                {

                }
            }
        }


        /// <summary>
        /// Ignores a cancelled drop, a drop onto the same side and an empty source. Dropping into a
        /// sacrifice slot first returns any stack it already holds to its entry's grid count, then
        /// moves one unit of the source entry, so (3, 0) becomes (2, 1) and the slot shows 1.
        /// Dropping out of a sacrifice slot returns its whole stack and empties it. The grid and
        /// both prices are rebuilt afterwards.
        /// </summary>
        public void onDragResult(IDragDropElement Widget, bool bDrop, object theData)
        {
            const uint BAD_ITEM_ID = uint.MaxValue;

            if (!bDrop || Widget == null || theData == null)
            {
                return;
            }
            InventorySlotWidget theWidget = Widget as InventorySlotWidget;
            InventorySlotWidget slot = theData as InventorySlotWidget;
            if (theWidget.isOnHero == slot.isOnHero || slot.baseItemId == BAD_ITEM_ID)
                return;

            if (theWidget.isOnHero)
            {
                if (theWidget.baseItemId != BAD_ITEM_ID && theWidget.itemsInStackCount > 0)
                {
                    // allow overwrite item
                    foreach (var kvp in _allInventory)
                    {
                        // Entries match on item id plus instance data, so two copies of an item
                        // with different instances are tracked separately.
                        if (theWidget.baseItemId == kvp.Key.itemId && SharedTypes.InventoryItemDescription.CompareInstances(theWidget.inst, kvp.Key.inst))
                        {
                            _allInventory[kvp.Key] = new SharedTypes.Pair<ulong, ulong>(kvp.Value.first + theWidget.itemsInStackCount, kvp.Value.second - theWidget.itemsInStackCount);
                            theWidget.setBaseItemId(BAD_ITEM_ID, 0, null);
                            break;
                        }
                    }
                }

                foreach (var kvp in _allInventory)
                {
                    if (slot.baseItemId == kvp.Key.itemId && SharedTypes.InventoryItemDescription.CompareInstances(slot.inst, kvp.Key.inst))
                    {
                        // A unit moves only while the entry's grid count is above zero; otherwise
                        // the search goes on to later entries.
                        if (kvp.Value.first > 0)
                        {
                            theWidget.setBaseItemId(kvp.Key.itemId, 1, kvp.Key.inst);
                            _allInventory[kvp.Key] = new SharedTypes.Pair<ulong, ulong>(kvp.Value.first - 1, kvp.Value.second + 1);
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (var kvp in _allInventory)
                {
                    if (slot.baseItemId == kvp.Key.itemId && SharedTypes.InventoryItemDescription.CompareInstances(slot.inst, kvp.Key.inst))
                    {
                        if (kvp.Value.second > 0)
                        {
                            _allInventory[kvp.Key] = new SharedTypes.Pair<ulong, ulong>(kvp.Value.first + slot.itemsInStackCount, kvp.Value.second - slot.itemsInStackCount);
                            break;
                        }
                    }
                }
                // The source sacrifice slot is emptied even when no entry matched it.
                slot.setBaseItemId(BAD_ITEM_ID, 0, null);
            }
            _updateGrid();
            _updateButtonSend();
            _updateButtonEcxhange();
        }


        /// <summary>
        /// True only while a drag is running and its drag data equals this form.
        /// </summary>
        public bool isDragging()
        {
            return DragManager.Singleton.IsDrag && DragManager.Singleton.DragData.Equals(this);
        }


        public void onAction(IDragDropElement widget)
        {
        }
        #endregion
    }
}
