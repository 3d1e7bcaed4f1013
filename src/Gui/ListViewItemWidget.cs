/*
 * A list row that keeps a selected flag, derives a display state from whether it is enabled and
 * selected, and forwards each mouse input to one listener delegate after the base class has
 * handled it. The list view in the next file attaches its handler to that delegate when the row is
 * added as a child and sets Selected as the selection moves. Entering, leaving and changes to
 * Selected call Invalidate so the row redraws. The attribute table adds a single placeholder
 * entry, "reserved", that is accepted but stores nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Geom2d;
using StringMap = System.Collections.Generic.Dictionary<string, string>;

namespace Gui
{
    public class ListViewItemWidget : CustomWidget
    {
        public const string TypeName = "list_view_item";
        protected ListViewItemState mState;
        protected bool mSelected;
        protected ListViewItemListener mListener;
        public ListViewItemWidget()
        {
            // Reset runs here only when the object is exactly this type, so a subclass instance
            // does not get Reset from this constructor.
            if (GetType() == typeof(ListViewItemWidget))
                Reset();
        }

        public ListViewItemWidget(string theAliasName) : base(theAliasName)
        {
            if (GetType() == typeof(ListViewItemWidget))
                Reset();
        }
        /// <summary>
        /// The one own attribute name is "reserved". GetAttributeIndex maps it to index 0, and
        /// GetAttributeName answers only for index 0.
        /// </summary>
        protected static readonly string[] mAttrNames = { "reserved" };


        public bool Selected
        {
            get { return mSelected; }
            set
            {
                // An unchanged value returns early, so setting the same flag again causes no
                // redraw.
                if (mSelected == value)
                    return;
                mSelected = value;
                Invalidate();
            }
        }

        public ListViewItemListener Listener
        {
            get { return mListener; }
            set { mListener = value; }
        }
        public override string GetTypeName()
        {
            return TypeName;
        }
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            ListViewItemWidget aWdgt = theWidget as ListViewItemWidget;
            if (aWdgt != null)
            {
            }
            return this;
        }
        /// <summary>
        /// Reset clears the listener as well, which also drops any handler a list view attached
        /// when the row was added.
        /// </summary>
        public override void Reset()
        {
            mState = ListViewItemState.Normal;
            mListener = null;
            mSelected = false;
            base.Reset();
        }
        /// <summary>
        /// Copy adds no fields of its own, so the clone keeps the fresh instance's unselected state
        /// and has no listener.
        /// </summary>
        public override Widget Clone()
        {
            return new ListViewItemWidget().Copy(this);
        }
        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // mState is recomputed from GetState on every state update.
            mState = GetState();
        }
        public override void MouseMove(Vector thePos)
        {
            base.MouseMove(thePos);
            if (mListener != null)
                mListener(this, ListViewItemEvent.MouseMove, thePos);
        }
        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);
            if (mListener != null)
                mListener(this, ListViewItemEvent.MouseDrag, thePos);
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            Invalidate();
            // Enter and leave carry no position, so the listener gets null as the parameter.
            if (mListener != null)
                mListener(this, ListViewItemEvent.MouseEnter, null);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            Invalidate();
            if (mListener != null)
                mListener(this, ListViewItemEvent.MouseLeave, null);
        }
        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            // Down, up and click reach the listener only while mWorldEnabled is set. Move, drag
            // and wheel are forwarded even when the row is disabled.
            if (mWorldEnabled && mListener != null)
                mListener(this, ListViewItemEvent.MouseDown, thePos);
        }
        public override void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            if (mWorldEnabled && mListener != null)
                mListener(this, ListViewItemEvent.MouseUp, thePos);
        }
        public override void MouseButtonClick(KeyCode theKey, Vector thePos, int theClickCount)
        {
            base.MouseButtonClick(theKey, thePos, theClickCount);
            // The parameter for a click is the click count, not the position.
            if (mWorldEnabled && mListener != null)
                mListener(this, ListViewItemEvent.MouseClick, theClickCount);
        }
        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);
            // The wheel value is passed boxed as a float, and the list view casts it back to
            // float.
            if (mListener != null)
                mListener(this, ListViewItemEvent.MouseWheel, theValue);
        }

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; i++)
            {
                if (mAttrNames[i] == theName)
                {
                    return i;
                }
            }
            return base.GetAttributeIndex(theName);
        }
        public override string GetAttributeName(int theIndex)
        {
            // Only index 0 is an own name. Every other index falls through to the base class.
            if (theIndex >= 0 && theIndex < 1)
            {
                return mAttrNames[theIndex];
            }
            return base.GetAttributeName(theIndex);
        }
        public override int GetAttrubuteCount()
        {
            return 1;
        }
        public override bool SetAttribute(int theIndex, string theValue)
        {
            // The index is cast to the attribute enum. The reserved case reports success without
            // reading or storing the value.
            ListViewItemWidgetAttributes attr = (ListViewItemWidgetAttributes)theIndex;
            switch (attr)
            {
                case ListViewItemWidgetAttributes.reserved:
                    return true;
                default:
                    break;
            }
            return base.SetAttribute(theIndex, theValue);
        }
        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            ListViewItemWidgetAttributes attr = (ListViewItemWidgetAttributes)theIndex;
            switch (attr)
            {
                case ListViewItemWidgetAttributes.reserved:
                    return true;
                default:
                    break;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }
        public override bool IsDefaultAttribute(int _index)
        {
            ListViewItemWidgetAttributes attr = (ListViewItemWidgetAttributes)_index;
            switch (attr)
            {
                case ListViewItemWidgetAttributes.reserved:
                    // Reserved is never reported as default.
                    return false;
                default:
                    break;
            }
            return base.IsDefaultAttribute(_index);
        }

        /// <summary>
        /// The disabled state takes precedence. For example, a row that is selected while
        /// mWorldEnabled is false reports Disable, not Active.
        /// </summary>
        protected ListViewItemState GetState()
        {
            if (!mWorldEnabled)
                return ListViewItemState.Disable;
            if (mSelected)
                return ListViewItemState.Active;
            else
                return ListViewItemState.Normal;
        }
    }
}
