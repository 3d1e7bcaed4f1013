/*
 * Shows one collection component in the workshop notifier: icon, owned versus needed count over a
 * background chosen by progress, an optional highlight animation, and a tooltip describing the
 * item. update() redraws it. It runs when itemId or collection is set, when the widget is added to
 * a parent, and on every session inventory change until the widget is removed.
 * isComponentCollected is computed before the parent check, so it stays current while detached.
 * Clicks and hovering are re-raised as the clicked, mouseEntered and mouseLeaved events.
 */
using System;

namespace Gui
{
    public class WorkshopNotifierItemWidget : CustomWidget
    {
        public const string TypeName = "WorkshopNotifierItemWidget";

        [Widget.BindWidget("icon_image")]
        protected ImageWidget  _iconImage = null;
        [Widget.BindWidget("icon_effect")]
        protected AnimationWidget _iconEffect = null;
        [Widget.BindWidget("count_back")]
        protected ImageWidget _countBack = null;
        [Widget.BindWidget("count_text")]
        protected RichTextWidget _countText = null;
        [Widget.BindWidget("component_tooltip_text")]
        protected RichTextWidget _componentTooltipText = null;
        [Widget.BindWidget("component_tooltip_area")]
        protected CustomTooltipAreaWidget _componentTooltipArea = null;

        private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(WorkshopNotifierItemWidget));

        private ItemsCollections.ItemCollectionTemplate _collection = null;
        private bool _isComponentCollected = false;
        /// <summary>
        /// Read only inside update, so changing the highlight takes effect on the next update.
        /// </summary>
        private bool _isHighlighted = false;

        public event Action<UnityEngine.KeyCode, Geom2d.Vector, int> clicked;
        public event Action mouseEntered;
        public event Action mouseLeaved;

        /// <summary>
        /// uint.MaxValue marks that no item is set, and update then returns early.
        /// </summary>
        private uint _itemId = uint.MaxValue;

        public WorkshopNotifierItemWidget()
        {
            if (GetType() == typeof(WorkshopNotifierItemWidget))
                Reset();
        }

        public uint itemId
        {
            get { return _itemId; }
            // Either setter may run first: update returns early until both itemId and collection
            // are set.
            set
            {
                _itemId = value;
                update();
            }
        }

        public ItemsCollections.ItemCollectionTemplate collection
        {
            get { return _collection; }
            set
            {
                _collection = value;
                update();
            }
        }

        public bool isComponentCollected
        {
            get { return _isComponentCollected; }
            private set { _isComponentCollected = value; }
        }

        /// <summary>
        /// Unlike itemId and collection, setting this does not call update.
        /// </summary>
        public bool isHiglighted
        {
            get { return _isHighlighted; }
            set { _isHighlighted = value; }
        }

        public override string GetTypeName() { return TypeName; }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            // Hovering the tooltip area routes through this widget's own MouseEnter and
            // MouseLeave, which raise the public events.
            _componentTooltipArea.mouseEntered += this.MouseEnter;
            _componentTooltipArea.mouseLeaved += this.MouseLeave;

            var session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.subscribeOnInventoryUpdated(this.update);

            // Redraws immediately, because Parent is now set and the drawing part of update can
            // run.
            update();
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();

            var session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.usubscribeFromInventoryUpdated(this.update);
        }

        public override void MouseButtonClick(UnityEngine.KeyCode key, Geom2d.Vector pos, int clickCount)
        {
            base.MouseButtonClick(key, pos, clickCount);
            _raiseClickedEvent(key, pos, clickCount);
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            _raiseMouseEnteredEvent();
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            _raiseMouseLeavedEvent();
        }

        public void update()
        {
            try 
            {
                // Any exception in update, such as a missing definition or collection entry, is
                // caught and logged below.
                if (itemId == uint.MaxValue || collection == null)
                    return;

                var session = GameCore.getSession();
                if (session == null)
                    return;

                var item = GameCore.getSession().itemsCollection.getItemDefaults(itemId);
                var component = collection.listItems.Find(componentData => componentData.itemId == itemId);
                var inventoryCount = session.playerData.inventoryHelper.countItems(component.itemId);

                // For example, owning 2 of 3 leaves the component uncollected.
                isComponentCollected = inventoryCount >= component.countItems;

                // Without a parent only the collected flag is refreshed; none of the child widgets
                // are touched.
                if (Parent == null)
                    return;

                _countText.Format(inventoryCount, component.countItems);
                // The extension is stripped as in the collection widget: "gem.png" gives
                // "textures/gem".
                _iconImage.ImageId = string.Format("textures/{0}", item.icon.Substring(0, Math.Max(item.icon.IndexOf("."), 0)));
                // Zero owned is checked first, so a component needing zero items with none owned
                // still gets the empty background.
                _countBack.ImageId = inventoryCount == 0 ? "ws_back_notifier_component_count_empty" :
                    isComponentCollected ? "ws_back_notifier_component_count_collected" : "ws_back_notifier_component_count_in_progress";
                if (_isHighlighted)
                {
                    _iconEffect.Visible = true;
                    _iconEffect.Start();
                }
                else
                {
                    _iconEffect.Visible = false;
                    _iconEffect.Stop();
                }

                _updateTooltip(session, item);
            }
            catch (Exception ex)
            {
                _Log.Error("Error occured while updating widget. {0}\n", ex.ToString());
            }
        }

        /// <summary>
        /// Scroll items use their own tooltip key and an ability. The player's upgraded instance of
        /// the ability is preferred, falling back to the base ability by id.
        /// </summary>
        void _updateTooltip(Logic.LogicSession session, Loot.ItemDesc item)
        {
            var tooltipOpName = "WS_ComponentTooltip";
            RPG.AbilityBase ability = null;
            if (item.type == Loot.ItemDecl.ItemTypes.Scroll)
            {
                tooltipOpName = "WS_ComponentTooltipScroll";
                ability = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast) ?? RPG.AbilityBase.getAbilityById(item.abilityToCast);
            }

            var context = new Common.ContextKeyResolver(
                (string theName, ref string theValue, ref bool theResult) => 
                    Common.ItemTooltipHelper.OnContextParam(item, ability, (SharedTypes.ItemForCredits2)null, (Runes.Rune)null, theName, ref theValue, ref theResult)
            );

            // Items in the Collection category pass an extra text key as an argument to the
            // tooltip; all other items pass an empty string.
            _componentTooltipText.Text = Common.TextManager.Singleton.ParseAndFormat(tooltipOpName, context, item.category == Loot.ItemDecl.ItemCategories.Collection ? "WS_ComponentTooltipTypeText" : string.Empty);
            // Resizes the text widget to fit the new tooltip text.
            _componentTooltipText.SetActualSize();
        }

        void _raiseClickedEvent(UnityEngine.KeyCode key, Geom2d.Vector pos, int clickCount)
        {
            if (clicked != null)
                clicked(key, pos, clickCount);
        }

        void _raiseMouseEnteredEvent()
        {
            if (mouseEntered != null)
                mouseEntered();
        }

        void _raiseMouseLeavedEvent()
        {
            if (mouseLeaved != null)
                mouseLeaved();
        }
    }
}
