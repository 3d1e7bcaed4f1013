using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Logic;
using Geom2d;
using Loot;
using Gui;
using RPG;
using Common;
using SharedTypes;

using Common.Logger;

namespace Gui
{
    public class WorkshopNotifierWidget : CustomWidget
    {
        public const string TypeName = "WorkshopNotifierWidget";

        [BindWidget("collection_name")]
        protected RichTextWidget _collectionName;
        [BindWidget("craft_button")]
        protected ButtonWidget _goToInventory;
        [BindWidget("close_button")]
        protected ButtonWidget _hideNotifier;
        [BindWidget("result_icon")]
        protected ImageWidget _resultIcon;
        [BindWidget("result_border_glow")]
        protected ImageWidget _resultBorderGlow;
        [BindWidget("icon_unavailable")]
        protected ImageWidget _unavailableIcon;
        [BindWidget("icon_effect")]
        protected AnimationWidget _resultAccent;
        [BindWidget("components_area")]
        protected AnchorWidget _componentsArea;
        [BindWidget("result_tooltip_area")]
        protected CustomTooltipAreaWidget _resultTooltipArea;
        [BindWidget("result_tooltip_text")]
        protected RichTextWidget _resultTooltipText;

        private static Logger _Log = Logger.get(typeof(WorkshopNotifierWidget));
        public event Action<WorkshopNotifierWidget> updated;
        private uint _itemId = uint.MaxValue;
        private ItemsCollections.ItemCollectionTemplate _collection = null;

        [BindAttribute("items_offset")]
        public int itemsOffset = 0;

        private float _timeAccumulator = 0;
        private float _totalSlideTime = 0;
        private Vector _originalPosition = Vector.Empty;
        private bool _isSliding = false;
        private SlideDirection _slideDirection = SlideDirection.Left;
        private float _slideTime = 0;
        private float _standTime = 0;
        private float _slideDistance = 0;
        private bool _isItemcrafted = false;

        public enum SlideDirection
        {
            None,
            Left,
            Right,
            Up,
            Down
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
        public uint itemId
        {
            get { return _itemId; }
            set
            {
                _itemId = value;
                update();
            }
        }

        public bool isSliding
        {
            get { return _isSliding; }
            private set { _isSliding = value; }
        }

        [BindAttribute("slide_direction")]
        public SlideDirection slideDirection
        {
            get { return _slideDirection; }
            set { _slideDirection = value; }
        }
        [BindAttribute("slide_time")]
        public float slideTime
        {
            get { return _slideTime; }
            set { _slideTime = value; }
        }
        [BindAttribute("stand_time")]
        public float standTime
        {
            get { return _standTime; }
            set { _standTime = value; }
        }
        [BindAttribute("slide_distance")]
        public int slideDistance
        {
            get { return (int)_slideDistance; }
            set { _slideDistance = value; }
        }

        public WorkshopNotifierWidget()
            : base()
        {
            if (GetType() == typeof(WorkshopNotifierWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return WorkshopNotifierWidget.TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            _resultTooltipArea.mouseEntered += MouseEnter;
            _resultTooltipArea.mouseLeaved += MouseLeave;

            _goToInventory.Listener += buttonListener;
            _hideNotifier.Listener += buttonListener;
            update();
        }

        public void buttonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {

            if (theEvent == ButtonEvent.Click)
            {
                if (theWidget == _goToInventory)
                {
                    // Hide workshop
                    WorkshopForm.Close();

                    // Go to inventory
                    LogicSession session = GameCore.getSession();
                    ItemDesc resultItem = session.itemsCollection.getItemDefaults(_isItemcrafted ? itemId : this.collection.collectionItemId);
                    if (resultItem.type == ItemDecl.ItemTypes.Scroll)
                    {
                        session.location.form.onBookOpen(SpellbookForm.BookTabs.Spellbook);
                        return;
                    }
                    if (resultItem.type == ItemDecl.ItemTypes.Rune)
                    {
                        session.location.form.onBookOpen(SpellbookForm.BookTabs.Runebook);
                        return;
                    }
                    session.location.form.onInventoryButtonClick(resultItem);
                    return;
                }
                if (theWidget == _hideNotifier)
                {
                    _timeAccumulator = _totalSlideTime - _slideTime;
                }
            }
            else if (theEvent == ButtonEvent.MouseOver)
            {
                MouseEnter();
                return;
            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (!isSliding) { return; }
            float timeAccumulatorPrev = _timeAccumulator;

            _timeAccumulator += theDelta;
            int slide = 0;

            // End reached
            if (_timeAccumulator >= _totalSlideTime)
            {
                isSliding = false;
                if (_resultTooltipArea != null)
                {
                    _resultTooltipArea.MouseLeave();
                }
            }
            // Firstly show
            else if (_timeAccumulator <= _slideTime)
            {
                slide = (int)(_slideDistance * (_timeAccumulator / _slideTime));
            }
            // Finally hide
            else if (_timeAccumulator >= _totalSlideTime - _slideTime)
            {
                slide = (int)(_slideDistance * ((_totalSlideTime - _timeAccumulator) / _slideTime));
            }
            // In between
            else
            {
                slide = (int)_slideDistance;
                if (IsMouseOver)
                {
                    _timeAccumulator = timeAccumulatorPrev;
                }
            }

            switch (_slideDirection)
            {
                case SlideDirection.Left:
                    X = _originalPosition.X - slide;
                    break;
                case SlideDirection.Right:
                    X = _originalPosition.X + slide;
                    break;
                case SlideDirection.Up:
                    Y = _originalPosition.Y - slide;
                    break;
                case SlideDirection.Down:
                    Y = _originalPosition.Y + slide;
                    break;
                default:
                    break;
            }

            if (updated != null)
            {
                updated.Invoke(this);
            }
        }

        public void update()
        {
            try
            {
                // Skip if updating is pointless
                if (Parent == null || itemId == uint.MaxValue || (collection == null && !_isItemcrafted))
                {
                    return;
                }
                LogicSession session = GameCore.getSession();
                if (session == null)
                {
                    throw new Exception("Can't set up result widgets params. Session is null.");
                }

                // Filter collected items and fill up info
                bool areAllComponentsCollected = true;
                ItemDesc resultItem = session.itemsCollection.getItemDefaults(_isItemcrafted ? itemId : this.collection.collectionItemId);

                if (_isItemcrafted && resultItem.type == ItemDecl.ItemTypes.Scroll)
                {
                    this._goToInventory.TextId = "WS_CraftNotifyButtonSpellBook";
                }
                else if (_isItemcrafted && resultItem.type == ItemDecl.ItemTypes.Rune)
                {
                    this._goToInventory.TextId = "WS_CraftNotifyButtonRuneBook";
                }
                else
                {
                    this._goToInventory.TextId = "WS_CraftNotifyButtonCaption";
                }

                var newCollectionNameText = TextManager.Singleton.ParseAndFormat("WS_NotifierCollectionHeader", TextManager.Singleton.ParseAndFormat(resultItem.name));
                newCollectionNameText = newCollectionNameText.Replace("\n", " "); // Keep the header on one line.
                _collectionName.Text = newCollectionNameText;

                _resultIcon.ImageId = string.Format("textures/{0}", resultItem.icon.Substring(0, Math.Max(resultItem.icon.IndexOf("."), 0)));

                if (!_isItemcrafted)
                {
                    SizerWidget componentsSizer = new SizerWidget(SizerWidget.Type.Horizontal);
                    _componentsArea.RemoveChilds(child => true, true);
                    _componentsArea.AddChild(componentsSizer);

                    collection.listItems.ForEach(component =>
                    {
                        var item = new WorkshopNotifierItemWidget();
                        item.isHiglighted = component.itemId == itemId;
                        item.itemId = component.itemId;
                        item.collection = collection;

                        // Forward mouse events
                        item.mouseEntered += MouseEnter;
                        item.mouseLeaved += MouseLeave;

                        componentsSizer.AddChild(item);
                        componentsSizer.AddSpacer(itemsOffset);

                        // Determinate if components are collected
                        areAllComponentsCollected &= item.isComponentCollected;
                    });
                }

                _unavailableIcon.Visible = _isItemcrafted ? false : collection.minPlayerLevel > session.playerData.description.level;
                _resultBorderGlow.Visible = areAllComponentsCollected;
                _resultAccent.Visible = areAllComponentsCollected;
                _resultAccent.IsPlay = areAllComponentsCollected;
                _goToInventory.Visible = _isItemcrafted;
                _hideNotifier.Visible = _isItemcrafted;
                _updateTooltip(resultItem);
            }
            catch (Exception e)
            {
                _Log.Error("Error occured while updating notifier widget. {0}\n", e.ToString());
            }
        }

        private void _updateTooltip(ItemDesc item)
        {
            String tooltipId = "WS_ResultTooltip";
            RPG.AbilityBase ability = null;
            if (item.type == ItemDecl.ItemTypes.Scroll)
            {
                tooltipId = "WS_ResultTooltipScroll";
                ability = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast) ?? RPG.AbilityBase.getAbilityById(item.abilityToCast);
            }

            var resolver = new ContextKeyResolver((string theName, ref string theValue, ref bool theResult) =>
            {
                ItemTooltipHelper.OnContextParam(item, ability, null, null, theName, ref theValue, ref theResult);
            });
            _resultTooltipText.Text = TextManager.Singleton.ParseAndFormat(tooltipId, resolver, TextManager.Singleton.GetText(item.name));
            _resultTooltipText.SetActualSize();
        }

        public void slide(SlideDirection direction, int slideDistance, float slideTime, float standTime)
        {
            this.slideDistance = slideDistance;
            slideDirection = direction;
            this.slideTime = slideTime;
            this.standTime = standTime;
        }
        public bool slide()
        {
            if (isSliding) { return false; }

            _totalSlideTime = slideTime * 2 + standTime;
            _originalPosition = Position;
            _timeAccumulator = 0;

            return isSliding = true;
        }

        public static bool Notify(BattleClientProtocol.BattleLootInfo.Item lootItem, bool incrementInventoryItemQuantity, Action<WorkshopNotifierWidget> onUpdatedCallback)
        {
            try
            {
                if (lootItem == null) { return false; }

                LogicSession session = GameCore.getSession();
                if (session == null || session.arena == null || session.arena.arenaForm == null || session.playerData == null) { return false; }

                WorkshopNotifierWidget notifierWidget = session.arena.arenaForm.collectionNotifier;
                HeroDescription hero = session.playerData.description;
                if (notifierWidget == null || ItemsCollections.Manager.Templates == null || hero == null) { return false; }

                List<ItemsCollections.ItemCollectionTemplate> iCT_suitableByItem = new List<ItemsCollections.ItemCollectionTemplate>();
                List<ItemsCollections.ItemCollectionTemplate> iCT_suitableByItemAndLevel = new List<ItemsCollections.ItemCollectionTemplate>();

                // Create suitable collections list
                ItemsCollections.Manager.Templates.ForEach(template =>
                {
                    if (template != null)
                    {
                        var isSuitable = false;
                        template.listItems.ForEach(component =>
                        {
                            if (component.itemId == (uint)lootItem.id)
                            {
                                isSuitable = true;
                            }
                        });
                        if (isSuitable)
                        {
                            iCT_suitableByItem.Add(template);
                            if (template.minPlayerLevel <= hero.level)
                            {
                                iCT_suitableByItemAndLevel.Add(template);
                            }
                        }
                    }
                });

                bool isSuitableByLevel = iCT_suitableByItemAndLevel.Count > 0;
                List<ItemsCollections.ItemCollectionTemplate> targetList = isSuitableByLevel ? iCT_suitableByItemAndLevel : iCT_suitableByItem;

                if (targetList.Count < 1) { return false; }

                // Find items in inventory
                InventoryDescription inventory = session.playerData.inventoryHelper.inventory;
                if (inventory == null || inventory.items == null) { return false; }

                // Update inventory
                if (incrementInventoryItemQuantity && inventory != null && inventory.items != null)
                {
                    var inventoryItem = inventory.items.Find(item => item != null && item.itemId == (uint)lootItem.id);
                    if (inventoryItem != null)
                    {
                        inventoryItem.count += lootItem.count;
                    }
                    else
                    {
                        inventory.items.Add(new InventoryItemDescription((uint)lootItem.id, (ulong)lootItem.count));
                    }
                    session.playerData.inventoryHelper.raiseInventoryUpdatedEvent();
                }

                // Check for animation
                if (notifierWidget.isSliding) { return false; }

                HashSet<uint> items = new HashSet<uint>();
                inventory.items.ForEach(item =>
                {
                    items.Add(item.itemId);
                });

                targetList.Sort((xTemplate, yTemplate) =>
                {
                    int xComponentsCount = 0;
                    if (isSuitableByLevel)
                    {
                        xTemplate.listItems.ForEach(item =>
                        {
                            if (items.Contains(item.itemId))
                            {
                                xComponentsCount++;
                            }
                        });
                    }
                    xComponentsCount = (int)hero.level - (int)xTemplate.minPlayerLevel + xComponentsCount;

                    int yComponentsCount = 0;
                    if (isSuitableByLevel)
                    {
                        yTemplate.listItems.ForEach(item =>
                        {
                            if (items.Contains(item.itemId))
                            {
                                yComponentsCount++;
                            }
                        });
                    }
                    yComponentsCount = (int)hero.level - (int)yTemplate.minPlayerLevel + yComponentsCount;

                    return xComponentsCount - yComponentsCount;
                });

                var rnd = new System.Random();
                var pos = Math.Min(rnd.Next(targetList.Count), rnd.Next((int)targetList.Count));
                ItemsCollections.ItemCollectionTemplate collection = (isSuitableByLevel ? targetList[pos] : targetList[0]);

                notifierWidget.collection = null;
                notifierWidget.itemId = uint.MaxValue;
                notifierWidget.updated += onUpdatedCallback;
                notifierWidget.collection = collection;
                notifierWidget.itemId = (uint)lootItem.id;
                return notifierWidget.slide();
            }
            catch (Exception e)
            {
                _Log.Error("Error occured while initializing colection notifier. {0}\n", e.ToString());
                return false;
            }
        }

        public bool notifyCrafted(uint craftItemId)
        {
            _isItemcrafted = true;
            this.itemId = craftItemId;
            return slide();
        }
    }

    public sealed class WorkshopTabsWidget : TabsWidget<WorkshopTabWidget>
    {
        public new const string TypeName = "workshop_tabs";

        public WorkshopTabsWidget() : base() { }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override WorkshopTabWidget addTab(WorkshopTabWidget tab)
        {
            return base.addTab(tab);
        }
    }

    public sealed class WorkshopTabWidget : CustomWidget, ICustomTab<WorkshopTabWidget>
    {
        public new const string TypeName = "workshop_tab";

        private List<ItemsCollections.ItemCollectionTemplate> _content = new List<ItemsCollections.ItemCollectionTemplate>();
        private bool _needUpdate = false;
        [BindWidget("button")]
        private FixedButtonExWidget _tabButton;
        [BindWidget("locked_icon")]
        private ImageWidget _lockedIcon;
        private bool _isActive = false;
        public event Action<WorkshopTabWidget> activated;

        public bool isActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    requestUpdate();
                    _isActive = value;
                    if (_isActive && activated != null) { activated(this); }
                }
            }
        }
        public List<ItemsCollections.ItemCollectionTemplate> content
        {
            get { return _content; }
            private set
            {
                _content = value;
            }
        }

        public WorkshopTabWidget()
            : base()
        {
            Reset();
            _resetButtons();
        }

        public WorkshopTabWidget(string tabName) : this()
        {
            Name = tabName;
        }

        private void _resetButtons()
        {
            if (_tabButton != null)
            {
                _tabButton.Listener += (theWidget, theEvent, theParam) =>
                {
                    if (theEvent == ButtonEvent.Click && activated != null)
                    {
                        isActive = true;
                    }
                };
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            update();
        }

        public override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);

            if (!_needUpdate)
            {
                return;
            }

            _needUpdate = false;
            update();
        }

        public void requestUpdate()
        {
            _needUpdate = true;
        }

        public void update()
        {
            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return;
            }
            uint requiredLevel = uint.MaxValue;
            bool isLocked = content.All(collection =>
            {
                requiredLevel = Math.Min(requiredLevel, collection.minPlayerLevel);
                return collection.minPlayerLevel > session.playerData.description.level;
            });
            _tabButton.Pressed = isActive;
            _tabButton.Enabled = !isLocked;
            _lockedIcon.Visible = isLocked;
            _tabButton.IconId = "textures/interface/workshop/icon_" + Name;
            _tabButton.ToolTip.Text = isLocked ?
                                        TextManager.Singleton.ParseAndFormat("WS_LockedTabTooltip", requiredLevel) :
                                        TextManager.Singleton.ParseAndFormat("WS_TabTooltip_" + Name);
        }
    }
}
