/*
 * A column container of list rows that keeps at most one selected row, subscribes to each added
 * row's listener and re-raises every row event as a list event that carries the row. Selection
 * changes go through SelectItem, which clears the old row's Selected flag, sets the new one,
 * scrolls it into view and reports Selchanged with the row's position. Rows are found by Name.
 * Positions count every child, whether or not it is a row. The methods that add and remove rows
 * rely on the child-added and child-removed hooks to attach and detach the row handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Geom2d;
using StringMap = System.Collections.Generic.Dictionary<string, string>;

namespace Gui
{
    public class ListViewWidget : ContainerWidget
    {
        public const string TypeName = "list_view";
        /// <summary>
        /// mSelectedItem is the current selection or null. SelectItem sets it, and only to a child
        /// that FindChild finds.
        /// </summary>
        protected ListViewItemWidget mSelectedItem;
        protected ListViewListener mListener;
        /// <summary>
        /// When mSelectable is false, SelectItem changes nothing but still returns true.
        /// </summary>
        protected bool mSelectable = true;
        public ListViewWidget()
        {
            // Reset runs here only when the object is exactly this type, so a subclass instance
            // does not get Reset from this constructor.
            if (GetType() == typeof(ListViewWidget))
                Reset();
        }
        protected static readonly string[] mAttrNames = { "reserved" };
        public ListViewItemWidget SelectedItem { get { return mSelectedItem; } set { SelectItem(value); } }
        public bool Selectable { get { return mSelectable; } set { mSelectable = value; } }
        public ListViewListener Listener { get { return mListener; } set { mListener = value; } }
        public override string GetTypeName()
        {
            return TypeName;
        }
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            ListViewWidget aWdgt = theWidget as ListViewWidget;
            if (aWdgt != null)
            {
            }
            return this;
        }
        public override void Reset()
        {
            base.Reset();
            // The list takes focus and lays out its children in a single column.
            mWantFocus = true;
            mContainerType = ContainerType.Column;
        }
        public override Widget Clone()
        {
            return new ListViewWidget().Copy(this);
        }

        public override void OnChildAdded(Widget theWidget)
        {
            base.OnChildAdded(theWidget);
            ListViewItemWidget item = theWidget as ListViewItemWidget;
            if (item != null)
            {
                // The += combines this handler with any delegate the row already holds, and the -=
                // in OnChildRemoved takes away only this handler.
                item.Listener += OnListViewItemEvent;
            }
        }
        public override void OnChildRemoved(Widget theWidget)
        {
            base.OnChildRemoved(theWidget);
            ListViewItemWidget item = theWidget as ListViewItemWidget;
            if (item != null)
            {
                item.Listener -= OnListViewItemEvent;
            }
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            if (mListener != null)
                mListener(this, ListViewEvent.MouseEnter, null, null);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            if (mListener != null)
                mListener(this, ListViewEvent.MouseLeave, null, null);
        }
        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; i++)
            {
                if (mAttrNames[i] == theName)
                {
                    // Own attributes start at index 3 because indices 0 to 2 belong to the base
                    // class. GetAttributeName and the count follow the length of mAttrNames.
                    return i + 3;
                }
            }
            return base.GetAttributeIndex(theName);
        }
        public override string GetAttributeName(int theIndex)
        {
            // Index 3 maps to mAttrNames[0]. Other indices go to the base class.
            if (theIndex >= 3 && theIndex < 3 + mAttrNames.Length)
            {
                return mAttrNames[theIndex - 3];
            }
            return base.GetAttributeName(theIndex);
        }
        public override int GetAttrubuteCount()
        {
            // One own attribute after the three base indices gives a count of 4.
            return 3 + mAttrNames.Length;
        }
        public override bool SetAttribute(int theIndex, string theValue)
        {
            ListViewWidgetAttributes attr = (ListViewWidgetAttributes)theIndex;
            switch (attr)
            {
                case ListViewWidgetAttributes.reserved:
                    return true;
                default:
                    break;
            }
            return base.SetAttribute(theIndex, theValue);
        }
        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            ListViewWidgetAttributes attr = (ListViewWidgetAttributes)theIndex;
            switch (attr)
            {
                case ListViewWidgetAttributes.reserved:
                    return true;
                default:
                    break;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }
        public override bool IsDefaultAttribute(int _index)
        {
            ListViewWidgetAttributes attr = (ListViewWidgetAttributes)_index;
            switch (attr)
            {
                case ListViewWidgetAttributes.reserved:
                    return false;
                default:
                    break;
            }
            return base.IsDefaultAttribute(_index);
        }

        /// <summary>
        /// Each row event is re-raised with the matching list event, the row and the row's original
        /// parameter. Two cases do more than re-raise the event.
        /// </summary>
        public virtual void OnListViewItemEvent(ListViewItemWidget theItem, ListViewItemEvent theEvent, object theParam)
        {
            switch (theEvent){
            case ListViewItemEvent.MouseEnter:{
                if (mListener != null)
                    mListener(this, ListViewEvent.ItemMouseEnter, theItem, theParam);
                break;
            }
            case ListViewItemEvent.MouseLeave:{
                if (mListener != null)
                    mListener(this, ListViewEvent.ItemMouseLeave, theItem, theParam);
                break;
            }
            case ListViewItemEvent.MouseMove:{
                if (mListener != null)
                    mListener(this, ListViewEvent.ItemMouseMove, theItem, theParam);
                break;
            }
            case ListViewItemEvent.MouseDrag:{
                if (mListener != null)
                    mListener(this, ListViewEvent.ItemMouseDrag, theItem, theParam);
                break;
            }
            case ListViewItemEvent.MouseDown:{
                    // The row is selected before the listener runs, so the listener already sees
                    // the new SelectedItem on ItemMouseDown.
                    SelectItem(theItem);
                    if (mListener != null)
                        mListener(this, ListViewEvent.ItemMouseDown, theItem, theParam);
                    break;
            }
            case ListViewItemEvent.MouseUp:{
                if (mListener != null)
                    mListener(this, ListViewEvent.ItemMouseUp, theItem, theParam);
                break;
            }
            case ListViewItemEvent.MouseClick:{
                if (mListener != null)
                    mListener(this, ListViewEvent.ItemMouseClick, theItem, theParam);
                break;
            }
            case ListViewItemEvent.MouseWheel:{
                // The list scrolls itself with the wheel value. The cast works because the row
                // sends a boxed float.
                MouseWheel((float)theParam);
                if (mListener != null)
                    mListener(this, ListViewEvent.ItemMouseWheel, theItem, theParam);
                break;
            }
            }
        }
        public int GetItemCount()
        {
            int count = 0;
            // Children that are not rows are not counted.
            for (var it = mChilds.First; it != null; it = it.Next)
            {
                if (it.Value is ListViewItemWidget)
                    count++;
            }
            return count;
        }
        public LinkedList<ListViewItemWidget> GetItemsList()
        {
            LinkedList<ListViewItemWidget> itemList = new LinkedList<ListViewItemWidget>();
            for (var it = mChilds.First; it != null; it = it.Next)
            {
                if(it.Value is ListViewItemWidget)
                    itemList.AddLast(it.Value as ListViewItemWidget);
            }
            return itemList;
        }
        public void RemoveAllItems(bool bReleaseItems)
        {
            // A snapshot is taken first because RemoveChild changes mChilds, which cannot be
            // walked while it is being changed.
            LinkedList<ListViewItemWidget> itemList = GetItemsList();
            // The selection is cleared first, so mSelectedItem never points at a removed or
            // released item.
            SelectItem(null);
            // SelectItem does nothing when mSelectable is false, so the field is also cleared
            // directly.
            mSelectedItem = null;
            foreach (ListViewItemWidget it in itemList)
            {
                RemoveChild(it);
                if (bReleaseItems)
                    it.Release();
            }
        }
        public ListViewItemWidget AddItem(string theTypeName, string theName, bool theImmediately)
        {
            // A factory result that is not a ListViewItemWidget makes this return null without
            // adding anything. The name is set before the row is added.
            ListViewItemWidget item = Gui.Factory.Singleton.CreateWidget(theTypeName) as ListViewItemWidget;
            if (item == null)
                return null;
            item.Name = theName;
            return AddItem(item, theImmediately);
        }
        public ListViewItemWidget AddItem(ListViewItemWidget theItem, bool theImmediately)
        {
            // A row that already has a parent is refused and null is returned.
            if (theItem == null || theItem.Parent != null)
                return null;
            AddChild(theItem);
            // With theImmediately set, the list state is updated at once instead of waiting for a
            // later update.
            if (theImmediately)
                UpdateState();
            return theItem;
        }
        public bool RemoveItem(string theName)
        {
            ListViewItemWidget wdgt = FindItem(theName);
            if (wdgt == null)
                return false;
            return RemoveItem(wdgt);
        }
        public bool RemoveItem(ListViewItemWidget theItem)
        {
            if (theItem == null)
                return false;
            // When the selected row is removed and selection is enabled, the selection is dropped
            // through SelectItem, so Selchanged is reported before the row leaves.
            if (theItem == mSelectedItem)
                SelectItem(null);
            RemoveChild(theItem);
            return true;
        }
        public ListViewItemWidget FindItem(string theName)
        {
            for (var it = mChilds.First; it != null; it = it.Next)
            {
                ListViewItemWidget wdgt = it.Value as ListViewItemWidget;
                if (wdgt == null)
                    continue;
                // The first row in child order with a matching Name wins.
                if (wdgt.Name == theName)
                    return wdgt;
            }
            return null;
        }
        public int GetItemPos(ListViewItemWidget item)
        {
            // The position counts every child. For children [label, rowA, rowB], rowB is at
            // position 2. An item that is not found gives -1.
            int pos = -1;
            for (var it = mChilds.First; it != null; it = it.Next)
            {
                ++pos;
                ListViewItemWidget wdgt = it.Value as ListViewItemWidget;
                if (item == wdgt)
                    return pos;
            }
            return -1;
        }
        public bool SelectItemByPos(int pos)
        {
            // The bound is checked against all children. A position that lands on a child that is
            // not a row returns false. For example, position 0 in [label, rowA] returns false.
            if (pos < 0 || pos >= mChilds.Count)
                return false;
            int tpos = -1;
            for (var it = mChilds.First; it != null; it = it.Next)
            {
                ++tpos;
                ListViewItemWidget wdgt = it.Value as ListViewItemWidget;
                if (wdgt == null)
                    continue;
                if (tpos == pos)
                    return SelectItem(wdgt);
            }
            return false;
        }
        public bool SelectItemByName(string theName)
        {
            return SelectItem(FindItem(theName));
        }
        public bool SelectItem(ListViewItemWidget theItem)
        {
            // An item that FindChild does not find becomes null, so asking to select it clears the
            // selection.
            if (FindChild(theItem) == null)
                theItem = null;
            // Nothing changes when the item is already selected or selection is disabled, yet the
            // method returns true in every case.
            if (mSelectedItem != theItem && mSelectable)
            {
                if (mSelectedItem != null)
                    mSelectedItem.Selected = false;
                mSelectedItem = theItem;
                if (mSelectedItem != null)
                {
                    mSelectedItem.Selected = true;
                    EnsureVisible(theItem);
                }
                if (mListener != null)
                    mListener(this, ListViewEvent.Selchanged, theItem, GetItemPos(theItem));
            }
            return true;
        }
        public void ResizeAllItemToMaxWidth()
        {
            if (mChilds.Count == 0)
                return;
            // The width starts at the list's own width, so no child ends up narrower than the
            // list. For a list 200 wide with children 150 and 250 wide, every child becomes 250
            // wide.
            int width = Width;
            for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
            {
                if (width < it.Value.Width)
                    width = it.Value.Width;
            }
            for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
            {
                // The width is set on every child, not only on rows.
                it.Value.Width = width;
            }
            InvalidateBound();
        }
        public void ResizeAllItems(Size theItemSize)
        {
            if (mChilds.Count == 0)
                return;
            for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
            {
                // The size is set on every child, not only on rows. InvalidateBound then has the
                // list recompute its bounds.
                it.Value.Size = theItemSize;
            }
            InvalidateBound();
        }
    }
}
