/*
 * Shows one loot item's icon, name and description. SetItem stores the item first, so the context
 * callback can fill placeholders in the localized name and description through ItemTooltipHelper.
 */
using System;
using RPG;
using Common;
using Gui;

namespace Gui
{
    public class TutorialGiftWidget
        : CustomWidget
    {
        public const string         TypeName = "TutorialGiftWidget";

        public TutorialGiftWidget()
        {
            if (GetType() == typeof(TutorialGiftWidget))
            {
                Reset();
            }
        }

        [BindWidget("icon")]
        protected ImageWidget       mIcon = null;
        [BindWidget("desc")]
        protected RichTextWidget    mItemDescription = null;
        [BindWidget("name")]
        protected RichTextWidget    mItemName = null;

        public override string      GetTypeName()
        {
            return TypeName;
        }

        private static readonly string      _itemImagesFolder = "textures/";

        protected Loot.ItemDesc mItem = null;

        public void SetItem(Loot.ItemDesc item)
        {
            // A null item leaves the widget showing whatever item it had before.
            if (item != null)
            {
                mItem = item;

                // Keeps the folder and drops the extension; an icon name with no dot is used whole.
                int dotIndex = item.icon.IndexOf(".");
                // IndexOf finds the first dot. Example: "items/sword.png" becomes
                // "textures/items/sword", and "a.b.png" becomes "textures/a".
                mIcon.ImageId = _itemImagesFolder + (dotIndex >= 0 ? item.icon.Substring(0, dotIndex) : item.icon);
                mItemName.Text = TextManager.Singleton.ParseAndFormat(item.name, _OnContextParam);
                mItemDescription.Text = TextManager.Singleton.ParseAndFormat(item.textDescription, _OnContextParam);
            }
        }

        private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            // Placeholder lookups are passed on with the stored item, so mItem must be set before
            // the text is formatted.
            ItemTooltipHelper.OnContextParam(mItem, null, null, null, true, theName, ref theValue, ref theResult);
        }
    }
}
