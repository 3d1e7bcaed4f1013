/*
 * Lays out one workshop collection: a header, an accent image, the result widget and, when the
 * player's level is high enough, a row of component widgets. Setting collection or accented only
 * flags a rebuild. The next OnUpdate clears both areas, creates fresh child widgets and places the
 * components left to right.
 */
using System;

namespace Gui
{
    public class WorkshopCollectionWidget : CustomWidget
    {
        public const string TypeName = "WorkshopCollectionWidget";

        /// <summary>
        /// Gap in pixels between neighbouring component widgets, read from the layout attribute.
        /// </summary>
        [Widget.BindAttribute("items_offset")]
        public int itemsOffset = 0;

        [Widget.BindWidget("collection_accent")]
        protected ImageWidget _collectionAccent = null;
        [Widget.BindWidget("collection_header_text")]
        protected RichTextWidget _collectionHeader = null;
        [Widget.BindWidget("collection_unavailable_text")]
        protected RichTextWidget _collectionUnavailabeMessage = null;
        [Widget.BindWidget("result_area")]
        protected AnchorWidget _resultArea = null;
        [Widget.BindWidget("components_area")]
        protected AnchorWidget _componentsArea = null;

        private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(WorkshopCollectionWidget));

        ItemsCollections.ItemCollectionTemplate _collection = null;
        bool _accented = false;
        bool _needUpdate = false;

        public WorkshopCollectionWidget(ItemsCollections.ItemCollectionTemplate collection):
            this()
        {
            // Going through the property flags the first rebuild.
            this.collection = collection;
        }

        public WorkshopCollectionWidget()
        {
            if (GetType() == typeof(WorkshopCollectionWidget))
                Reset();
        }

        public ItemsCollections.ItemCollectionTemplate collection 
        {
            get { return _collection; }
            set
            {
                _collection = value;
                requestUpdate();
            }
        }

        public bool accented
        {
            get { return _accented; }
            set
            {
                _accented = value;
                requestUpdate();
            }
        }

        public override string GetTypeName() { return TypeName; }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            requestUpdate();
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();

            RemoveChilds(widget => widget is WorkshopCollectionItemWidget, true);
        }

        public override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);

            if (!_needUpdate)
                return;

            // Cleared before the try, so a failing rebuild is not retried on every frame.
            _needUpdate = false;

            try
            {
                // Every rebuild starts from empty areas, so nothing from the previous collection
                // remains.
                _resultArea.RemoveChilds(widget => true, true);
                _componentsArea.RemoveChilds(widget => true, true);

                // Checked after clearing, so a null collection leaves both areas empty.
                if (collection == null || Parent == null)
                    return;

                _collectionAccent.Visible = accented;
                _collectionHeader.Text = Common.TextManager.Singleton.ParseAndFormat("WS_CollectionHeader",
                    Common.TextManager.Singleton.ParseAndFormat(string.Format("item_system_{0}_name", collection.collectionItemId)), collection.minPlayerLevel);
                // Available when the hero's level is at least minPlayerLevel; level 10 against a
                // minimum of 10 counts as available.
                var isCollectionAvailable = GameCore.getSession().playerData.description.level >= collection.minPlayerLevel;

                var result = new WorkshopCollectionResultWidget(collection, collection.collectionItemId);
                result.isAvailable = isCollectionAvailable;
                _resultArea.AddChild(result);

                _collectionUnavailabeMessage.Visible = !isCollectionAvailable;
                // An unavailable collection shows only the result and the message, with no
                // components.
                if (isCollectionAvailable)
                {
                    int xOffset = 0;
                    collection.listItems.ForEach(
                        e =>
                        {
                            var item = new WorkshopCollectionComponentWidget(collection, e.itemId);
                            item.isAvailable = isCollectionAvailable;
                            _componentsArea.AddChild(item);
                            // Example: two components 40 wide with itemsOffset 5 land at X 0 and X
                            // 45, and xOffset ends at 90.
                            item.X = xOffset;
                            xOffset += item.Width + itemsOffset;
                        });
                }
                else
                {
                    _collectionUnavailabeMessage.Text = Common.TextManager.Singleton.ParseAndFormat("WS_CollectionUnavailable", collection.minPlayerLevel);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Error occured while arranging collention template `{0}` items. {1}\n", collection.templateId, ex.ToString());
            }
        }

        public void requestUpdate()
        {
            _needUpdate = true;
        }
    }
}
