/*
 * Shows one item needed for a workshop collection or an evolve cost: its icon, owned versus needed
 * count with progress fills, a tooltip and, for uncollected collection components, ask and buy
 * buttons. update() drives the display, building a CollectionComponentInfo on first use that
 * resolves the item definition, premium shop offer and collection entry once and computes counts
 * on each read. Each collection update rebuilds the button row in _updateGettersArea.
 * _updateAskButton recomputes the ask button's state and tooltip from the player's pending ask
 * requests, both there and whenever the session reports a cooldown change. Asking and buying set
 * WorkshopForm.IsLocked, which stays set until the server callback runs or the trade task ends.
 */
using System;
using System.Linq;
using Common.Logger;

namespace Gui
{
    internal class WorkshopCollectionComponentWidget : WorkshopCollectionItemWidget
    {
        public const string TypeName = "WorkshopCollectionComponentWidget";

        /// <summary>
        /// Each protected field below is filled from the child with the given name in this widget's
        /// layout, and the code uses them without null checks.
        /// </summary>
        [Widget.BindWidget("icon_image")]
        protected ImageWidget _iconImage = null;
        [Widget.BindWidget("icon_unavailable")]
        protected ImageWidget _iconUnavailable = null;
        [Widget.BindWidget("item_tooltip")]
        protected HintAreaWidget _tooltipArea = null;
        [Widget.BindWidget("quantity_text")]
        protected RichTextWidget _quantityText = null;
        /// <summary>
        /// Exactly one of the two fills is made visible on each update, depending on whether the
        /// owned count reaches the needed count.
        /// </summary>
        [Widget.BindWidget("quantity_fill_in_progress")]
        protected FillWidget _quantityFillInProgress = null;
        [Widget.BindWidget("quantity_fill_collected")]
        protected FillWidget _quantityFillCollected = null;
        [Widget.BindWidget("getters_area")]
        protected AnchorWidget _gettersArea = null;
        [Widget.BindWidget("getters_back")]
        protected ImageWidget _gettersBack = null;
        /// <summary>
        /// The ask and buy buttons are detached and re-added to a fresh sizer by _updateGettersArea
        /// on every collection update.
        /// </summary>
        [Widget.BindWidget("ask_button")]
        protected ButtonExWidget _askButton = null;
        [Widget.BindWidget("buy_button")]
        protected ButtonExWidget _buyButton = null;
        /// <summary>
        /// The spacer is inserted only when both the ask and the buy button are shown, between
        /// them.
        /// </summary>
        [Widget.BindWidget("getters_spacer")]
        protected Widget _gettersSpacer = null;

        private Logger _log = Logger.get(typeof(WorkshopCollectionComponentWidget));

        /// <summary>
        /// Built lazily by update on the first call with a collection. It stays null for evolve
        /// components, which _updateAskButton checks before doing anything.
        /// </summary>
        private CollectionComponentInfo _componentInfo = null;
        /// <summary>
        /// Read only by the evolve branch of update; collection components take their needed count
        /// from the collection entry instead.
        /// </summary>
        private uint _neededCount = 0;

        public WorkshopCollectionComponentWidget()
        {
            // Reset runs only when the runtime type is exactly this class, so derived types skip
            // it here.
            if (GetType() == typeof(WorkshopCollectionComponentWidget))
                Reset();
        }

        public WorkshopCollectionComponentWidget(ItemsCollections.ItemCollectionTemplate collection, uint itemId):
            this()
        {
            this.collection = collection;
            this.itemId = itemId;
        }

        /// <summary>
        /// A component of an evolve cost: it belongs to no collection, so it shows only the icon and
        /// the owned and needed counts, without the ask and buy buttons.
        /// </summary>
        public WorkshopCollectionComponentWidget(uint itemId, uint neededCount):
            this()
        {
            this.itemId = itemId;
            _neededCount = neededCount;
        }

        /// <summary>
        /// The evolve constructor does not set this. update takes the evolve branch only when it is
        /// true and collection is null, because the collection branch is checked first.
        /// </summary>
        public bool isEvolveComponent { get; set; }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Reacts only to clicks and routes them by the identity of the sending widget; any other
        /// widget or event is ignored.
        /// </summary>
        public void buttonListener(ButtonWidget theWidget, ButtonEvent theEvent, System.Object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if (theWidget == _askButton)
                    _tryAskItem();
                else if (theWidget == _buyButton)
                    _tryBuyItem();
            }
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            // _updateAskButton is subscribed so the ask state and tooltip follow cooldown changes.
            // OnRemovedFromParent unsubscribes the same method.
            var session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.subscribeOnCollectionCooldownUpdated(_updateAskButton);

            _askButton.Listener += buttonListener;
            _buyButton.Listener += buttonListener;
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();

            var session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.usubscribeOnCollectionCooldownUpdated(_updateAskButton);
        }

        public override void update()
        {
            base.update();

            // Collection branch: needs a real item (uint.MaxValue marks none), a collection and a
            // parent. Without a session it leaves the widget unchanged.
            if (itemId != uint.MaxValue && collection != null && Parent != null)
            {
                var session = GameCore.getSession();
                if (session == null)
                    return;

                if (_componentInfo == null)
                    _componentInfo = new CollectionComponentInfo(_itemId, collection.templateId);

                var collected = _componentInfo.isCollected;

                _iconUnavailable.Visible = !isAvailable;
                // Buying needs an unlocked form, an available item, a buyable collection entry and
                // an existing premium shop offer.
                _buyButton.Enabled = !WorkshopForm.IsLocked && isAvailable && _componentInfo.componentData.isBuyable && _componentInfo.shopItem != null;
                // The icon path drops the file extension: "gem.png" gives "textures/gem". With no
                // dot, IndexOf returns -1, Max clamps it to 0 and the result is "textures/".
                _iconImage.ImageId = "textures/" + _componentInfo.item.icon.Substring(0, Math.Max(_componentInfo.item.icon.IndexOf("."), 0));
                _quantityText.Format(_componentInfo.inventoryQuantity, _componentInfo.neededQuantity);
                _quantityFillInProgress.Visible = !collected;
                _quantityFillCollected.Visible = collected;

                Logic.InventoryHelper.setComponentTooltip(_tooltipArea.ToolTip, _componentInfo.item);

                // The button row is rebuilt on every update, so its content always follows the
                // current collected state.
                _updateGettersArea(collected);
            }
            else if (isEvolveComponent && itemId != uint.MaxValue && Parent != null)
            {
                var session = GameCore.getSession();
                var item = session == null ? null : session.itemsCollection.getItemDefaults(itemId);
                if (item == null)
                    return;

                // Counted by itemId itself, whereas CollectionComponentInfo counts by the item's
                // baseItemId.
                var owned = (uint)session.playerData.inventoryHelper.countItems(itemId);
                _iconUnavailable.Visible = !isAvailable;
                _iconImage.ImageId = "textures/" + item.icon.Substring(0, Math.Max(item.icon.IndexOf("."), 0));
                _quantityText.Format(owned, _neededCount);
                // With 3 owned and 5 needed the in-progress fill shows. With 5 or more owned the
                // collected fill shows instead.
                _quantityFillInProgress.Visible = owned < _neededCount;
                _quantityFillCollected.Visible = owned >= _neededCount;
                _gettersArea.Visible = false;
            }
        }

        /// <summary>
        /// Clears the getters area and rebuilds it from scratch. The reusable back image and
        /// buttons are detached first, so they can be added again to the new sizer.
        /// </summary>
        private void _updateGettersArea(bool isCollected)
        {
            // Always false, so the sizer is horizontal and anchored to the left.
            bool vertical = false;
            _buyButton.DetachSelf();
            _askButton.DetachSelf();
            _gettersBack.DetachSelf();
            _gettersArea.RemoveChilds(widget => true, false);

            var sizer = new SizerWidget(vertical == true ? SizerWidget.Type.Vertical : SizerWidget.Type.Horizontal);
            sizer.HorzAnchor = vertical == true ? WidgetHorzAnchor.Right : WidgetHorzAnchor.Left;
            sizer.VertAnchor = WidgetVertAnchor.Center;

            var addedAskButton = false;
            var addedBuyButton = false;
            // For a collected component nothing is added, which leaves the area empty.
            if (!isCollected)
            {
                if (_componentInfo.componentData.isAskable)
                {
                    sizer.AddChild(_askButton);
                    addedAskButton = true;
                    // Sets the ask button's enabled state and tooltip as soon as it is placed.
                    _updateAskButton();
                }

                if (_componentInfo.shopItem != null && _componentInfo.componentData.isBuyable)
                {
                    if (addedAskButton)
                        sizer.AddChild(_gettersSpacer);
                    sizer.AddChild(_buyButton);
                    addedBuyButton = true;

                    // The caption shows the offer's actual price. shopItem is non-null inside this
                    // block, so the empty-string fallback is not reached here.
                    _buyButton.Format(_componentInfo.shopItem != null ? _componentInfo.shopItem.actualPrice.ToString() : string.Empty);
                    // Icon and tooltip text are set only while empty, so values already present on
                    // the button are kept on later rebuilds.
                    if (String.IsNullOrEmpty(_buyButton.IconId))
                        _buyButton.IconId = Logic.ShopHelper.getPriceIconId(_componentInfo.shopItem.credits);
                    if (String.IsNullOrEmpty(_buyButton.ToolTip.Text))
                        _buyButton.ToolTip.Text = Common.TextManager.Singleton.GetText("WS_BuyButtonEnabledTooltip");
                    // The tooltip resolves its placeholders from the component's item and shop
                    // offer. The handler is replaced on each rebuild.
                    _buyButton.ToolTip.Context = (
                        string name,
                        ref string value,
                        ref bool result) => Common.ItemTooltipHelper.OnContextParam(_componentInfo.item, null, _componentInfo.shopItem, null, name, ref value, ref result);
                }

                // The back image is added only when at least one button is shown, but the sizer is
                // added even when it is empty.
                if (addedAskButton || addedBuyButton)
                    _gettersArea.AddChild(_gettersBack);
                _gettersArea.AddChild(sizer);
                _gettersArea.ForEachChild(true, widget => widget.Clip = false);
            }
        }

        /// <summary>
        /// Enables the ask button only when the form is unlocked, the item is available, request
        /// slots remain, the component is not collected and no request for this item is pending.
        /// Otherwise the tooltip states the wait time.
        /// </summary>
        private void _updateAskButton()
        {
            // An evolve component, or one not yet updated, has no component info to show.
            if (_componentInfo == null)
                return;
            var session = GameCore.getSession();
            // A pending request for this exact item, if any, puts this item on cooldown.
            var requestInfo = GameCore.getSession().playerData.description.listAskCollectionItems._requestsList.FirstOrDefault(data => data.itemId == itemId);

            // No request gives MinValue. A stored long.MaxValue maps to DateTime.MaxValue. Any
            // other value is decoded with DateTime.FromBinary.
            var nextRequestDateTime =
                requestInfo == null ? DateTime.MinValue :
                requestInfo.timeUnlockNextRequest == long.MaxValue ? DateTime.MaxValue :
                DateTime.FromBinary(requestInfo.timeUnlockNextRequest);

            var isCooldowned = requestInfo != null;
            var limitCount = (int)session.baseCoefficients.limitCountOfRequestAskCollectionComponent;
            // Free slots are the limit minus all pending requests, never below zero. With a limit
            // of 3 and 1 pending this gives 2; with 5 pending it gives 0.
            var currentRequestCount = Math.Max(0, limitCount - session.playerData.description.listAskCollectionItems._requestsList.Count);
            _askButton.Enabled = !WorkshopForm.IsLocked && isAvailable && currentRequestCount > 0 && !_componentInfo.isCollected && !isCooldowned;

            var tootip = string.Empty;
            // An enabled button reports the free slots against the limit, for example 2 of 3.
            if (_askButton.Enabled == true && !isCooldowned)
            {
                // Показываем текущий лимит запросов.
                tootip = Common.TextManager.Singleton.ParseAndFormat("WS_AskButtonEnabledTooltip", currentRequestCount, limitCount);
            }
            else
            {
                var nowDateTime = session.serverClientTimeDiff.AddSeconds(UnityEngine.Time.realtimeSinceStartup - (60 - 1));    // 1 секунда на округления вниз.
                var diffDateTime = new TimeSpan();
                if (isCooldowned)
                {
                    diffDateTime = nextRequestDateTime - nowDateTime;
                }
                else
                {
                    // When the button is disabled without a cooldown for this item, the wait is
                    // measured to the earliest unlock among all pending requests. With no requests
                    // it stays DateTime.MaxValue.
                    var minNextRequestDateTime = DateTime.MaxValue;
                    foreach (var request in GameCore.getSession().playerData.description.listAskCollectionItems._requestsList)
                    {
                        var nextDateTime = request.timeUnlockNextRequest == long.MaxValue ? DateTime.MaxValue : DateTime.FromBinary(request.timeUnlockNextRequest);
                        minNextRequestDateTime = DateTime.Compare(nextDateTime, minNextRequestDateTime) < 0 ? nextDateTime : minNextRequestDateTime;
                    }
                    diffDateTime = minNextRequestDateTime - nowDateTime;
                }

                var diffStr = string.Empty;
                // Only the Hours and Minutes components are shown, and each only when positive. A
                // wait of 1 h 30 min 45 s prints hours and minutes; a wait of 45 s prints an empty
                // string.
                if (diffDateTime.Hours > 0)
                    diffStr = Common.TextManager.Singleton.ParseAndFormat("WS_AskButtonHours", new Common.ContextKeyResolver(new Common.DigitsFormat(diffDateTime.Hours).OnContextParam), diffDateTime.Hours);
                if (diffDateTime.Minutes > 0)
                    diffStr += " " + Common.TextManager.Singleton.ParseAndFormat("WS_AskButtonMinutes", new Common.ContextKeyResolver(new Common.DigitsFormat(diffDateTime.Minutes).OnContextParam), diffDateTime.Minutes);

                // The tooltip key depends on the reason: this item's own cooldown, or the request
                // limit.
                if (isCooldowned)
                    tootip = Common.TextManager.Singleton.ParseAndFormat("WS_AskButtonDisabledTooltipByCooldown", diffStr);
                else
                    tootip = Common.TextManager.Singleton.ParseAndFormat("WS_AskButtonDisabledTooltipByLimit", diffStr);
            }

            _askButton.ToolTip.Text = tootip;
        }

        /// <summary>
        /// Records the request locally before contacting the server, so cooldown checks see it at
        /// once. It then locks the workshop until the server callback runs.
        /// </summary>
        private void _tryAskItem()
        {
            if (WorkshopForm.IsLocked || collection == null || itemId == uint.MaxValue)
                return;

            var session = GameCore.getSession();
            if (session == null)
                return;

            var currDateTime = session.serverTime;
            var timeout = TimeSpan.FromHours(session.baseCoefficients.timeoutActivateRequestAskCollectionComponent);
            // The unlock time is the server time plus the configured timeout in hours, stored as a
            // tick count.
            session.playerData.description.listAskCollectionItems.addRequest(itemId, currDateTime.Ticks + timeout.Ticks);

            // The finally block in the callback clears the lock whatever the outcome.
            WorkshopForm.IsLocked = true;
            session.serverLocation.askCollectionComponentRequest(itemId, collection.templateId,
                (result, status) =>
                {
                    try
                    {
                        // A non-zero status is logged and nothing is published.
                        if (status != 0)
                        {
                            _log.Error(string.Format("Collection component ask request callback completed with error status `{0}`.", status));
                            return;
                        }

                        // An empty result means there is nothing to publish.
                        if (string.IsNullOrEmpty(result))
                            return;

                        var socialNetworkApi = GameCore.getSocialNetworkApi();
                        if (socialNetworkApi != null)
                        {
                            var itemDefs = session.itemsCollection.getItemDefaults(itemId);
                            // The wall post icon path is built from the item definition's uid.
                            var itemMenuIcon = string.Format("awards/ask_{0}.png", itemDefs.uid);
                            var caption = Common.TextManager.Singleton.ParseAndFormat("WS_AskWallpostTitle");
                            var text = Common.TextManager.Singleton.ParseAndFormat("WS_AskWallpostText");
                            var description = Common.TextManager.Singleton.ParseAndFormat("WS_AskWallpostDescription", itemDefs.name);
                            var actions = new System.Collections.Generic.List<PublishAction>();
                            actions.Add(new PublishAction(Common.TextManager.Singleton.GetText("WS_AskWallpostAction")));
                            socialNetworkApi.Publish(result, null, caption, text, description, itemMenuIcon, null, actions, null, null);
                        }
                    }
                    finally
                    {
                        WorkshopForm.IsLocked = false;
                    }
                });
        }

        /// <summary>
        /// Starts a premium purchase through a trade task registered with the session. The workshop
        /// lock is released when the task reaches Completed, Canceled or Failed.
        /// </summary>
        private void _tryBuyItem()
        {
            if (WorkshopForm.IsLocked || collection == null || itemId == uint.MaxValue)
                return;

            var session = GameCore.getSession();
            if (session == null)
                return;

            WorkshopForm.IsLocked = true;

            var task = new Logic.SimpleItemMallTradeTask();
            session.addTask(task);
            task.itemDesc = session.itemsCollection.getItemDefaults(itemId);
            task.shopItem = Logic.ShopHelper.getPremiumShopItem(itemId);

            task.stateChanged += (Logic.TradeTask.State newState) =>
                {
                    switch (newState)
                    {
                        case Logic.TradeTask.State.Completed:
                        case Logic.TradeTask.State.Canceled:
                        case Logic.TradeTask.State.Failed:
                            WorkshopForm.IsLocked = false;
                            break;
                    }
                };
        }

        /// <summary>
        /// Resolves a component's item definition, premium shop offer and collection entry once, at
        /// construction. Each failed lookup is logged and leaves that value null. The quantity
        /// properties are recomputed from the inventory on every read.
        /// </summary>
        private class CollectionComponentInfo
        {
            private Logger _log = Logger.get(typeof(CollectionComponentInfo));

            public CollectionComponentInfo(uint itemId, int collectionTemplateId)
            {
                this.item = GameCore.getSession().itemsCollection.getItemDefaults(itemId);
                if (this.item == null)
                    _log.Error("Failed to get item by id {0}.", itemId);

                this.shopItem = Logic.ShopHelper.getPremiumShopItem(itemId);

                var collectionTemplate = ItemsCollections.Manager.getCollectionTemplate(collectionTemplateId);
                if (collectionTemplate == null)
                    _log.Error("Failed to get collection template by id {0}.", collectionTemplateId);

                // The entry is found by matching itemId in the template's item list. It is null
                // when the template is missing or does not list the item.
                this.componentData = collectionTemplate == null ? null :
                    collectionTemplate.listItems.Find(cd => cd.itemId == itemId);
                if (this.componentData == null)
                    _log.Error("Failed to identify item {0} as collection {1} component", itemId, collectionTemplateId);
            }

            public uint itemId { get; private set; }
            public Loot.ItemDesc item { get; private set; }
            public SharedTypes.ItemForCredits2 shopItem { get; private set; }

            public ItemsCollections.ComponentData componentData { get; private set; }
            public uint inventoryQuantity
            {
                get
                {
                    var session = GameCore.getSession();
                    // Counts owned items by the definition's baseItemId.
                    return (uint)session.playerData.inventoryHelper.countItems(item.baseItemId);
                }
            }

            public uint neededQuantity
            {
                get
                {
                    return componentData.countItems;
                }
            }

            public bool isCollected
            {
                get
                {
                    // Collected once the owned count reaches the needed count, for example 4 of 4.
                    return inventoryQuantity >= neededQuantity;
                }
            }
        }
    }
}
