/*
 * A scrolling text list: its ListItemWidget items are kept both in mItems, which gives their
 * order, selection and arrow-key movement, and as panel children. Formatting settings live in
 * fields, and whenever a setter or SetAttribute changes one, UpdateItems pushes it to every item
 * through ApplyItemFormat and invalidates the bound, so OnUpdateBound restacks the items.
 * Selection always goes through Select, which keeps at most one item flagged Selected, calls
 * EnsureVisible on it and reports Selchanged to the Listener. Item mouse events arrive in
 * OnItemEvent and are passed on as list events. Attribute names map to indices counted from
 * ListWidgetAttributes.begin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Geom2d;
using Graphics;
using Font = Graphics.Font;
using Rect = Geom2d.Rect;

namespace Gui
{
    /// <summary>
    /// Scrolling list of text items (ListItemWidget) stacked top to bottom, item_spacing apart.
    /// Each item takes the list's width and either the item_size height or the height its text
    /// needs, and takes the list's font, colour, alignment, indent, wrapping and item image. A
    /// press on an item selects it; selection changes and item mouse events go to the Listener.
    /// </summary>
    public class ListWidget : PanelWidget
    {
        /// <summary>
        /// Hides the panel's TypeName, and GetTypeName returns this value for the list.
        /// </summary>
        public new const string TypeName = "list";

        /// <summary>
        /// The font id is kept as given to the font attribute so GetAttribute can report it. The
        /// Font property sets only mFont and leaves this id unchanged.
        /// </summary>
        protected string mFontId = string.Empty;
        protected Font mFont;
        protected HorzAlign mHorzAlign = HorzAlign.left;
        protected VertAlign mVertAlign = VertAlign.center;
        protected Color mColor = Color.white;
        protected RectIndent mTextIndent = RectIndent.Empty;
        protected bool mWordWrap;
        protected string mItemImageId = string.Empty;
        /// <summary>
        /// Frame grid for the item image. It is applied to items only when mItemImageId is
        /// non-empty.
        /// </summary>
        protected uint mItemImageRows = 1;
        protected uint mItemImageCols = 1;
        /// <summary>
        /// Gap between consecutive visible items. Both layout and GetActualSize add it only between
        /// items, never after the last one.
        /// </summary>
        protected int mItemSpacing;
        /// <summary>
        /// A height above zero fixes every item's height. A width above zero fixes the width used
        /// by GetActualSize, but layout always uses the list's own Width.
        /// </summary>
        protected Size mItemSize = Size.Empty;
        protected RectIndent mItemBorder = RectIndent.Empty;

        /// <summary>
        /// Items in display order; the arrow keys walk this order. Each item is also a panel child,
        /// so adding or removing one must update both.
        /// </summary>
        protected List<ListItemWidget> mItems = new List<ListItemWidget>();
        /// <summary>
        /// Null while nothing is selected.
        /// </summary>
        protected ListItemWidget mSelectedItem;
        protected ListListener mListener;

        public ListWidget()
        {
            // A subclass instance skips this call, so its own constructor decides whether and when
            // Reset runs.
            if (GetType() == typeof(ListWidget))
                Reset();
        }

        #region Properties

        public ListListener Listener
        {
            get { return mListener; }
            set { mListener = value; }
        }

        public Font Font
        {
            get { return mFont; }
            set
            {
                mFont = value;
                // Each formatting setter reformats every existing item and invalidates the bound,
                // so the change also reaches items added earlier.
                UpdateItems();
            }
        }

        public RectIndent TextIndent
        {
            get { return mTextIndent; }
            set
            {
                mTextIndent = value;
                UpdateItems();
            }
        }

        public bool WordWrap
        {
            get { return mWordWrap; }
            set
            {
                mWordWrap = value;
                UpdateItems();
            }
        }

        /// <summary>
        /// Fixed item size; an empty size (or an empty height) sizes each item to its text.
        /// </summary>
        public Size ItemSize
        {
            get { return mItemSize; }
            set
            {
                mItemSize = value;
                UpdateItems();
            }
        }

        public ListItemWidget SelectedItem
        {
            get { return mSelectedItem; }
            // Setting goes through Select, so the listener is notified, and setting the already
            // selected item does nothing.
            set { Select(value); }
        }

        #endregion

        #region Methods

        public int GetItemCount()
        {
            return mItems.Count;
        }

        /// <summary>
        /// Appends an item showing theText; theSelect also selects it.
        /// </summary>
        public ListItemWidget AddItem(string theText, bool theSelect = false)
        {
            ListItemWidget aItem = new ListItemWidget();
            // The name is the item count at the moment of adding. Names are not renumbered when
            // items are later removed.
            aItem.Name = mItems.Count.ToString();
            aItem.Text = theText;
            // Routes the item's mouse events to OnItemEvent.
            aItem.Listener = OnItemEvent;
            ApplyItemFormat(aItem);
            mItems.Add(aItem);
            AddChild(aItem);
            // Selection happens after the item is in the list and in the panel, so EnsureVisible
            // and the listener see it in place.
            if (theSelect)
                Select(aItem);
            return aItem;
        }

        public void RemoveItem(ListItemWidget theItem)
        {
            // A null item, or one not in this list, is ignored. Remove's result also guards
            // RemoveChild.
            if (theItem == null || !mItems.Remove(theItem))
                return;
            // The selection is cleared first, so the listener gets Selchanged with null while the
            // item is still attached.
            if (mSelectedItem == theItem)
                Select(null);
            // Unhooks the item so that, once removed, it no longer reports events to this list.
            theItem.Listener = null;
            RemoveChild(theItem);
        }

        public void RemoveAllItems()
        {
            // Fires Selchanged only if something was selected.
            Select(null);
            foreach (ListItemWidget aItem in mItems)
            {
                aItem.Listener = null;
                RemoveChild(aItem);
            }
            mItems.Clear();
        }

        protected void Select(ListItemWidget theItem)
        {
            // Reselecting the current item raises no event and does not call EnsureVisible.
            if (theItem == mSelectedItem)
                return;
            if (mSelectedItem != null)
                mSelectedItem.Selected = false;
            mSelectedItem = theItem;
            if (mSelectedItem != null)
            {
                mSelectedItem.Selected = true;
                EnsureVisible(mSelectedItem);
            }
            // The listener gets the new item, or null when the selection was cleared.
            if (mListener != null)
                mListener(this, ListEvent.Selchanged, mSelectedItem);
        }

        protected void ApplyItemFormat(ListItemWidget theItem)
        {
            // With no list font, the item keeps its own font.
            if (mFont != null)
                theItem.Font = mFont;
            theItem.TextColor = mColor;
            theItem.TextHorzAlign = mHorzAlign;
            theItem.TextVertAlign = mVertAlign;
            theItem.TextIndent = mTextIndent;
            theItem.WordWrap = mWordWrap;
            // Without an item image id, the item's image is left untouched; rows and columns are
            // set only together with an id.
            if (!string.IsNullOrEmpty(mItemImageId))
            {
                theItem.ImageId = mItemImageId;
                theItem.Image.Rows = mItemImageRows;
                theItem.Image.Cols = mItemImageCols;
            }
            theItem.Border = mItemBorder;
        }

        protected void UpdateItems()
        {
            foreach (ListItemWidget aItem in mItems)
                ApplyItemFormat(aItem);
            InvalidateBound();
        }

        protected int GetItemHeight(ListItemWidget theItem, int theWidth)
        {
            // A fixed height wins. Otherwise the item's width is set before it is measured, so
            // wrapped text is measured at the list width.
            if (mItemSize.Height > 0)
                return mItemSize.Height;
            theItem.Width = theWidth;
            return theItem.GetActualSize(theWidth).Height;
        }

        /// <summary>
        /// Stacks the items at the list width and takes their extent as the bound.
        /// </summary>
        public override void OnUpdateBound()
        {
            // Example: visible heights 20, 30 and 20 with spacing 5 put the items at y 0, 25 and
            // 60. aY ends at 85, and removing the trailing spacing gives a bound height of 80.
            int aY = 0;
            foreach (ListItemWidget aItem in mItems)
            {
                // Hidden items get no new rect and take no space.
                if (!aItem.Visible)
                    continue;
                int aHeight = GetItemHeight(aItem, Width);
                aItem.Rect = new Rect(0, aY, Width, aHeight);
                aY += aHeight + mItemSpacing;
            }
            // Removes the spacing added after the last visible item. With no visible items, aY
            // stays 0.
            if (aY > 0)
                aY -= mItemSpacing;
            mBound = new Rect(0, 0, Width, aY);
        }

        /// <summary>
        /// Width of the widest item (or item_size width) by the height of all items.
        /// </summary>
        public override Size GetActualSize()
        {
            // With a fixed width, the result width is that width. Otherwise it is the largest
            // measured item width, starting from mItemSize.Width. With no visible items the result
            // is (mItemSize.Width, 0).
            int aWidth = mItemSize.Width;
            int aHeight = 0;
            int aCount = 0;
            foreach (ListItemWidget aItem in mItems)
            {
                if (!aItem.Visible)
                    continue;
                // Without a fixed width, items are measured at half of int.MaxValue, so the
                // available width does not limit the measurement.
                Size aSize = aItem.GetActualSize(mItemSize.Width > 0 ? mItemSize.Width : int.MaxValue / 2);
                if (mItemSize.Width <= 0)
                    aWidth = Math.Max(aWidth, aSize.Width);
                aHeight += mItemSize.Height > 0 ? mItemSize.Height : aSize.Height;
                ++aCount;
            }
            // Example: three visible items with a fixed height of 20 and spacing 5 give 60 + 5 * 2
            // = 70.
            if (aCount > 1)
                aHeight += mItemSpacing * (aCount - 1);
            return new Size(aWidth, aHeight);
        }

        protected void OnItemEvent(ListItemWidget theItem, ListItemEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ListItemEvent.MouseDown:
                    // A press selects before ItemMouseDown is raised, so the listener sees
                    // Selchanged first. The other events are forwarded unchanged, and any event
                    // not listed is ignored.
                    Select(theItem);
                    RaiseItemEvent(ListEvent.ItemMouseDown, theItem);
                    break;
                case ListItemEvent.MouseUp:
                    RaiseItemEvent(ListEvent.ItemMouseUp, theItem);
                    break;
                case ListItemEvent.MouseEnter:
                    RaiseItemEvent(ListEvent.ItemMouseEnter, theItem);
                    break;
                case ListItemEvent.MouseLeave:
                    RaiseItemEvent(ListEvent.ItemMouseLeave, theItem);
                    break;
                case ListItemEvent.MouseMove:
                    RaiseItemEvent(ListEvent.ItemMouseMove, theItem);
                    break;
                case ListItemEvent.MouseDrag:
                    RaiseItemEvent(ListEvent.ItemMouseDrag, theItem);
                    break;
            }
        }

        protected void RaiseItemEvent(ListEvent theEvent, ListItemWidget theItem)
        {
            if (mListener != null)
                mListener(this, theEvent, theItem);
        }

        #endregion

        #region IWidget implementation

        public override string GetTypeName() { return TypeName; }

        public override Widget Clone()
        {
            // Builds a fresh, reset list and copies this one's settings into it.
            return new ListWidget().Copy(this);
        }

        public override Widget Copy(Widget theWidget)
        {
            // Panel state is copied first. List settings are copied only when the source is a
            // ListWidget.
            base.Copy(theWidget);
            ListWidget aList = theWidget as ListWidget;
            if (aList != null)
            {
                mFontId = aList.mFontId;
                mFont = aList.mFont;
                mHorzAlign = aList.mHorzAlign;
                mVertAlign = aList.mVertAlign;
                mColor = aList.mColor;
                mTextIndent = aList.mTextIndent;
                mWordWrap = aList.mWordWrap;
                mItemImageId = aList.mItemImageId;
                mItemImageRows = aList.mItemImageRows;
                mItemImageCols = aList.mItemImageCols;
                mItemSpacing = aList.mItemSpacing;
                mItemSize = aList.mItemSize;
                mItemBorder = aList.mItemBorder;
            }
            // The copied children are plain widgets to this list; its items are added anew.
            mItems.Clear();
            mSelectedItem = null;
            return this;
        }

        public override void Reset()
        {
            // Items and selection are cleared directly, so no Selchanged is raised and the items'
            // listeners are not unhooked here.
            mItems.Clear();
            mSelectedItem = null;
            base.Reset();

            // Set after base.Reset so the panel's reset value does not override it.
            mWantFocus = true;
            mFontId = string.Empty;
            mFont = null;
            mHorzAlign = HorzAlign.left;
            mVertAlign = VertAlign.center;
            mColor = Color.white;
            mTextIndent = RectIndent.Empty;
            mWordWrap = false;
            mItemImageId = string.Empty;
            mItemImageRows = 1;
            mItemImageCols = 1;
            mItemSpacing = 0;
            mItemSize = Size.Empty;
            mItemBorder = RectIndent.Empty;
            mListener = null;
        }

        /// <summary>
        /// Up and down move the selection; other keys go to the panel.
        /// </summary>
        public override void KeyDown(KeyCode key)
        {
            // -1 means no selection: Down then selects the first item, while Up does nothing.
            int aIndex = mSelectedItem != null ? mItems.IndexOf(mSelectedItem) : -1;
            switch (key)
            {
                case KeyCode.UpArrow:
                    // The selection stops at the ends and does not wrap.
                    if (aIndex > 0)
                        Select(mItems[aIndex - 1]);
                    return;
                case KeyCode.DownArrow:
                    if (aIndex + 1 < mItems.Count)
                        Select(mItems[aIndex + 1]);
                    return;
            }
            // Only other keys reach the panel; the arrow keys are consumed even when the selection
            // cannot move.
            base.KeyDown(key);
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Order must match ListWidgetAttributes from begin, since the index is begin plus the
        /// position here; for example, "wordwrap" is begin + 5.
        /// </summary>
        protected static readonly string[] mAttrNames = {
            "font", "horz_align", "vert_align", "color", "indent", "wordwrap",
            "item_image", "item_image_rows", "item_image_cols", "item_spacing", "item_size", "item_border"
        };

        public override int GetAttributeIndex(string theName)
        {
            // Names match exactly and case-sensitively. Unknown names go to the panel.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return (int)ListWidgetAttributes.begin + i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            // Indices in [begin, end) map to this array, which relies on end minus begin equalling
            // its length.
            if (theIndex >= (int)ListWidgetAttributes.begin && theIndex < (int)ListWidgetAttributes.end)
                return mAttrNames[theIndex - (int)ListWidgetAttributes.begin];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // Returns end, so the count spans the base attributes' indices below begin as well as
            // this list's own.
            return (int)ListWidgetAttributes.end;
        }

        /// <summary>
        /// Alignments take their name or number, wordwrap a number (non-zero is on) or
        /// true/false.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((ListWidgetAttributes)theIndex)
            {
                case ListWidgetAttributes.font:
                    mFontId = theValue;
                    // The font is resolved when the attribute is set. The id is kept so
                    // GetAttribute returns the text that was given.
                    mFont = ResourceManager.Singleton.GetFont(mFontId);
                    break;
                case ListWidgetAttributes.horz_align:
                    // Enum.Parse ignores case and also accepts a numeric string; an unknown name
                    // throws.
                    mHorzAlign = (HorzAlign)Enum.Parse(typeof(HorzAlign), theValue, true);
                    break;
                case ListWidgetAttributes.vert_align:
                    mVertAlign = (VertAlign)Enum.Parse(typeof(VertAlign), theValue, true);
                    break;
                case ListWidgetAttributes.color:
                    mColor = Common.Convert.ToColor(theValue);
                    break;
                case ListWidgetAttributes.indent:
                    mTextIndent = Common.Convert.ToRectIndent(theValue);
                    break;
                case ListWidgetAttributes.wordwrap:
                {
                    int aNumber;
                    // "1" gives true and "0" gives false; "true" or "false" in any case goes
                    // through bool.Parse, and any other text throws FormatException.
                    mWordWrap = int.TryParse(theValue, out aNumber) ? aNumber != 0 : bool.Parse(theValue);
                    break;
                }
                case ListWidgetAttributes.item_image:
                    mItemImageId = theValue;
                    break;
                case ListWidgetAttributes.item_image_rows:
                    // Negative or non-numeric text throws rather than clamping.
                    mItemImageRows = System.Convert.ToUInt32(theValue);
                    break;
                case ListWidgetAttributes.item_image_cols:
                    mItemImageCols = System.Convert.ToUInt32(theValue);
                    break;
                case ListWidgetAttributes.item_spacing:
                    mItemSpacing = System.Convert.ToInt32(theValue);
                    break;
                case ListWidgetAttributes.item_size:
                    mItemSize = Common.Convert.ToSize(theValue);
                    break;
                case ListWidgetAttributes.item_border:
                    mItemBorder = Common.Convert.ToRectIndent(theValue);
                    break;
                default:
                    return base.SetAttribute(theIndex, theValue);
            }
            // Every attribute handled here reformats the items and invalidates the bound. Base
            // attributes return earlier, without this step.
            UpdateItems();
            return true;
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((ListWidgetAttributes)theIndex)
            {
                case ListWidgetAttributes.font: theValue = mFontId; return true;
                case ListWidgetAttributes.horz_align: theValue = mHorzAlign.ToString(); return true;
                case ListWidgetAttributes.vert_align: theValue = mVertAlign.ToString(); return true;
                case ListWidgetAttributes.color: theValue = Common.Convert.ToString(mColor); return true;
                case ListWidgetAttributes.indent: theValue = Common.Convert.ToString(mTextIndent); return true;
                // Reported as "1" or "0", which SetAttribute parses back through the numeric
                // branch.
                case ListWidgetAttributes.wordwrap: theValue = mWordWrap ? "1" : "0"; return true;
                case ListWidgetAttributes.item_image: theValue = mItemImageId; return true;
                case ListWidgetAttributes.item_image_rows: theValue = mItemImageRows.ToString(); return true;
                case ListWidgetAttributes.item_image_cols: theValue = mItemImageCols.ToString(); return true;
                case ListWidgetAttributes.item_spacing: theValue = mItemSpacing.ToString(); return true;
                case ListWidgetAttributes.item_size: theValue = Common.Convert.ToString(mItemSize); return true;
                case ListWidgetAttributes.item_border: theValue = Common.Convert.ToString(mItemBorder); return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            switch ((ListWidgetAttributes)_index)
            {
                // These defaults mirror the values Reset assigns, so a freshly reset list reports
                // every attribute as default.
                case ListWidgetAttributes.font: return mFontId == string.Empty;
                case ListWidgetAttributes.horz_align: return mHorzAlign == HorzAlign.left;
                case ListWidgetAttributes.vert_align: return mVertAlign == VertAlign.center;
                case ListWidgetAttributes.color: return mColor == Color.white;
                case ListWidgetAttributes.indent: return mTextIndent.IsEmpty;
                case ListWidgetAttributes.wordwrap: return !mWordWrap;
                case ListWidgetAttributes.item_image: return mItemImageId == string.Empty;
                case ListWidgetAttributes.item_image_rows: return mItemImageRows == 1;
                case ListWidgetAttributes.item_image_cols: return mItemImageCols == 1;
                case ListWidgetAttributes.item_spacing: return mItemSpacing == 0;
                case ListWidgetAttributes.item_size: return mItemSize.IsEmpty;
                case ListWidgetAttributes.item_border: return mItemBorder.IsEmpty;
            }
            return base.IsDefaultAttribute(_index);
        }

        #endregion
    }
}
