/*
 * Builds the workshop widgets that show one craftable collection item. An abstract base keeps the
 * collection, item id and availability and refreshes lazily. The result widget draws the item and
 * its tooltips, plus a make button that sends the crafting request. Setters and inventory or lock
 * events only raise a dirty flag; on the next OnUpdate frame update runs and rereads everything
 * from the session. A make request sets the workshop-wide lock until the server callback runs, and
 * update keeps the button disabled while that lock is set.
 */
using System;
using System.Linq;
using System.Text;
using Common;
using Common.Logger;
using ItemsCollections;
using Logic;
using SharedTypes;
using Gui;
using AI;
using RPG;
using Runes;
using Loot;

namespace Gui
{
    /// <summary>
    /// Subclasses override update, do their drawing there and clear _needUpdate themselves.
    /// </summary>
    public abstract class WorkshopCollectionItemWidget : CustomWidget
    {
        protected bool                        _needUpdate;
        protected ItemCollectionTemplate      _collection;
        /// <summary>
        /// uint.MaxValue means no item is set; while it holds, the result widget skips update and
        /// refuses to craft.
        /// </summary>
        protected uint                        _itemId      = uint.MaxValue;
        protected bool                        _isAvailable = true;

        ///////////////////////////////////////////////////////////////////////////////// 
        // constructor of WorkshopCollectionItemWidget
        protected WorkshopCollectionItemWidget()
        {
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public ItemCollectionTemplate collection
        {
            get { return _collection; }
            // Setters never redraw at once, so several changes within one frame lead to a single
            // update.
            set { _collection = value; requestUpdate(); }
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public uint itemId
        {
            get { return _itemId; }
            set { _itemId = value; requestUpdate(); }
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public bool isAvailable
        {
            get { return _isAvailable; }
            set { _isAvailable = value; requestUpdate(); }
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            // The same requestUpdate delegate is removed in OnRemovedFromParent, so these
            // subscriptions last only while the widget is attached.
            LogicSession session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.subscribeOnInventoryUpdated(requestUpdate);
            if (WorkshopForm.Form != null)
                WorkshopForm.Form.subscribeOnLockSwitchedEvent(requestUpdate);

            // Draws once right away instead of waiting for the first OnUpdate.
            update();
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();

            LogicSession session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.usubscribeFromInventoryUpdated(requestUpdate);
            if (WorkshopForm.Form != null)
                WorkshopForm.Form.unsubscribeFromLockSwitchedEvent(requestUpdate);
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);
            if (!_needUpdate)
                return;
            update();
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public void requestUpdate()
        {
            _needUpdate = true;
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public virtual void update()
        {
            // Не проверяем ничего.
            // Проверки вызывают подвисания при открывании. 
            // Вызывать update лучше только тогда, когда все элементы гарантированно инициализированы.
            _needUpdate = false;
        }
    }

    ///////////////////////////////////////////////////////////////////////////////// 
    public class WorkshopCollectionResultWidget : WorkshopCollectionItemWidget
    {
        public const string TypeName = "WorkshopCollectionResultWidget";

        static Logger _Log = Logger.@get(typeof(WorkshopCollectionResultWidget));

        [Widget.BindWidget("icon_image")]
        protected ImageWidget _iconImage;
        [Widget.BindWidget("icon_special")]
        protected ImageWidget _iconSpecial;
        [Widget.BindWidget("icon_special_tooltip")]
        protected HintAreaWidget _iconSpecialHintArea;
        [Widget.BindWidget("icon_unavailable")]
        protected ImageWidget _iconUnavailable;
        [Widget.BindWidget("quantity_text")]
        protected RichTextWidget _quantityText;
        [Widget.BindWidget("quantity_fill")]
        protected FillWidget _quantityFill;
        [Widget.BindWidget("item_tooltip")]
        protected HintAreaWidget _tooltipArea;
        [Widget.BindWidget("make_button")]
        protected ButtonExWidget _makeButton;

        [Widget.BindWidget("effect_final")]
        protected ParticleEmitterWidget _effectFinal;

        ///////////////////////////////////////////////////////////////////////////////// 
        // constructor of WorkshopCollectionResultWidget
        public WorkshopCollectionResultWidget()
        {
            if (GetType() == typeof(WorkshopCollectionResultWidget))
                Reset();
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public WorkshopCollectionResultWidget(ItemCollectionTemplate collection, uint itemId) : this()
        {
            // Assigning through the properties raises the dirty flag. The widget is named after
            // its item id, so item 1042 gets the name "1042".
            this.collection                     = collection;
            this.itemId                         = itemId;
            Name                                = itemId.ToString();
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public override string GetTypeName()
        { 
            return TypeName;
        }
        
        ///////////////////////////////////////////////////////////////////////////////// 
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _makeButton.Listener += (theButton, theEvent, theParam) => {
                if (theEvent == ButtonEvent.Click)
                    _tryMakeItem();
            };
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        public override void update()
        {
            // Cleared before any check, so an early return or a caught exception does not make
            // update run again on every frame.
            _needUpdate = false;
            if (itemId == uint.MaxValue || collection == null || Parent == null)
                return;
            try
            {
                LogicSession                        session                     = GameCore.getSession();

                _iconUnavailable.Visible            = !isAvailable;

                ItemDesc                            item                        = session.itemsCollection.getItemDefaults(itemId);
                if (item == null)
                {
                    _Log.Error("Item description not found, itemId = {0}", itemId);
                    return;
                }

                // Strips the extension: an icon "items/sword.png" gives the image id
                // "textures/items/sword".
                if (!string.IsNullOrEmpty(item.icon))
                {
                    _iconImage.ImageId              = string.Format("textures/{0}", item.icon.Substring(0, Math.Max(item.icon.IndexOf("."), 0)));
                }

                // A specialCollectionItemId of uint.MaxValue means the collection has no special
                // item, and the special icon stays hidden.
                ItemDesc                            specialItem                 = collection.specialCollectionItemId != uint.MaxValue ? session.itemsCollection.getItemDefaults(collection.specialCollectionItemId) : null;
                _iconSpecial.Visible                = specialItem != null;

                // A count of 1 shows neither the number nor its backing fill.
                _quantityFill.Visible               = collection.collectionItemCount > 1;

                _quantityText.Visible               = collection.collectionItemCount > 1;
                _quantityText.Format(collection.collectionItemCount);

                // Requires the workshop to be unlocked, the collection to be available and, for
                // each component, at least the needed count in the inventory. A collection with no
                // components passes the last test, since All on an empty list is true.
                _makeButton.Enabled                 = !WorkshopForm.IsLocked && isAvailable && collection.listItems.All(component => session.playerData.inventoryHelper.countItems(component.itemId) >= component.countItems);

                // The chance is a fraction shown as a percentage: 0.25 gives 25.
                _iconSpecialHintArea.ToolTip.Text   = TextManager.Singleton.ParseAndFormat("WS_SpecialIconTooltip", collection.specialCollectionItemChance * 100);

                string                              key                         = "WS_ResultTooltip";
                AbilityBase                         ability                     = null;
                Rune                                rune                        = null;
                // Scrolls get their own tooltip key and resolve their ability, preferring the
                // player's upgraded instance. Runes resolve their rune instance. Other item types
                // keep the plain key and resolve neither.
                if (item.type == ItemDecl.ItemTypes.Scroll)
                {
                    key                             = "WS_ResultTooltipScroll";
                    ability                         = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast) ?? AbilityBase.getAbilityById(item.abilityToCast);

                }
                else if (item.type == ItemDecl.ItemTypes.Rune)
                {
                    rune                            = RuneManager.instance.getRuneInstance(item.value);

                }
                _tooltipArea.ToolTip.Text           = TextManager.Singleton.ParseAndFormat(key, TextManager.Singleton.GetText(item.name));

                // Appends the special item's chance text after the item tooltip.
                if (specialItem != null)
                {
                    _tooltipArea.ToolTip.Text        += TextManager.Singleton.ParseAndFormat("WS_ResultTooltipChanceText", collection.specialCollectionItemChance * 100); 
                }

                // When a special item is present, tooltip parameters come from it instead of from
                // the crafted item.
                _tooltipArea.ToolTip.Context        = new ContextKeyResolver((string theName, ref string theValue, ref bool theResult) => { ItemTooltipHelper.OnContextParam    (specialItem ?? item, ability, null, rune, theName, ref theValue, ref theResult); });

                // Key choice: an enabled button gets the enabled text. A disabled button that is
                // available, because components are lacking or the workshop is locked, gets the
                // disabled text. Otherwise the unavailable text is used. Each text is formatted
                // with the minimum player level.
                _makeButton.ToolTip.Text            = TextManager.Singleton.ParseAndFormat(_makeButton.Enabled ? "WS_MakeButtonEnabledTooltip" : (isAvailable ? "WS_MakeButtonDisabledTooltip" : "WS_MakeButtonUnavailableTooltip"), collection.minPlayerLevel);
            }
            catch (Exception ex)
            {
                _Log.Error("Error occured while updating widget. {0}\n", ex.ToString());
            }
        }

        ///////////////////////////////////////////////////////////////////////////////// 
        private void _tryMakeItem()
        {
            // A second click while a request is pending returns here because of the lock.
            if (WorkshopForm.IsLocked || collection == null || itemId == uint.MaxValue)
                return;

            LogicSession session = GameCore.getSession();
            if (session == null)
                return;

            // Set before sending, so no make button in the workshop can start another request
            // until the callback runs.
            WorkshopForm.IsLocked = true;
            session.serverLocation.createCollectionItemRequest(collection.templateId, delegate(CreateCollectionItem result, int status)
            {
                try
                {
                    if (status != 0)
                    {
                        _Log.Error(string.Format("Collection item {0} make request completed with error status {1}.", itemId, status));
                        return;
                    }

                    if (result == null)
                    { 
                        _Log.Error(string.Format("Failed to create item {0}.", itemId));
                        return;
                    }

                    WorkshopForm.Form.showMakeItemNotify(result.itemId);

                    // start final effect
                    _effectFinal.StartEffectEx();
                }
                finally
                {
                    // Released whatever the callback outcome, including an error status and a null
                    // result.
                    WorkshopForm.IsLocked = false;
                }
            });
        }
    } // class WorkshopCollectionResultWidget
}
