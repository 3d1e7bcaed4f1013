/*
 * Draws an inventory-style slot as three layers. A background sheet frame is chosen by state, an
 * icon is centred on top, and the base rich text is drawn last. Pointer, wheel and drag-and-drop
 * callbacks are forwarded to the Listener as SlotEvent values. OnUpdateState stores GetState's
 * result in mState, and both OnUpdateSequence (frame choice) and OnUpdate (repeated DownTick) read
 * that cached value, so they reflect the most recent state update. Entering the slot asks the form
 * to show a tooltip, and leaving hides it when mToolTip.Form is set. Seven attributes for image,
 * icon and tooltip extend the base table from SlotWidgetAttributes.begin.
 */
using System;
using UnityEngine;
using Geom2d;
using Graphics;
using Rect = Geom2d.Rect;

namespace Gui
{
    /// <summary>
    /// Inventory-style slot: a background whose sheet frame follows the SlotState (normal, over,
    /// pressed, highlighted, disabled), an icon centred on it and the text (a count) over both.
    /// It is a drag-and-drop element: drops and cancelled drags arrive as DragDrop and DragCancel
    /// events with the dragged data. Events go to the Listener.
    /// </summary>
    public class SlotWidget : RichTextWidget, IDragDropElement, IToolTipOwner
    {
        /// <summary>
        /// Hides the parent constant, and GetTypeName returns "slot" for this widget.
        /// </summary>
        public new const string TypeName = "slot";

        protected string mImageId = string.Empty;
        protected Graphics.Image mImage = new Graphics.Image();
        protected string mIconId = string.Empty;
        protected Graphics.Image mIcon = new Graphics.Image();
        /// <summary>
        /// Only TextId is copied between slots; the rest of the tooltip data belongs to this
        /// instance.
        /// </summary>
        protected ToolTipData mToolTip = new ToolTipData();
        /// <summary>
        /// Defaults to true on Reset and is carried over by Copy.
        /// </summary>
        protected bool mAllowDrop = true;
        protected bool mHilight;
        /// <summary>
        /// Cached state, refreshed only in OnUpdateState; the frame index and DownTick both read
        /// it.
        /// </summary>
        protected SlotState mState = SlotState.Normal;

        public SlotListener Listener { get; set; }

        /// <summary>
        /// The id is stored as given and the looked-up image is copied into the existing mImage
        /// before a redraw is requested.
        /// </summary>
        public string ImageId
        {
            get { return mImageId; }
            set
            {
                mImageId = value;
                mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
                Invalidate();
            }
        }

        public string IconId
        {
            get { return mIconId; }
            set
            {
                // A null id is stored as the empty string, so GetAttribute and IsDefaultAttribute
                // always see a string.
                mIconId = value ?? string.Empty;
                mIcon.Copy(ResourceManager.Singleton.GetImage(mIconId));
                Invalidate();
            }
        }

        /// <summary>
        /// The icon image; null clears it.
        /// </summary>
        public Graphics.Image Icon
        {
            get { return mIcon; }
            // A non-null image is copied in and mIconId is left as it was; only null clears both
            // the id and the image.
            set
            {
                if (value == null)
                {
                    mIconId = string.Empty;
                    mIcon.Reset();
                }
                else
                {
                    mIcon.Copy(value);
                }
                Invalidate();
            }
        }

        public bool Hilight
        {
            get { return mHilight; }
            set
            {
                // Redraws only when the flag actually changes.
                if (mHilight != value)
                {
                    mHilight = value;
                    Invalidate();
                }
            }
        }

        public bool AllowDrop
        {
            get { return mAllowDrop; }
            set { mAllowDrop = value; }
        }

        public ToolTipData ToolTip
        {
            get { return mToolTip; }
        }

        /// <summary>
        /// The explicit interface member exposes the widget's hover flag to the tooltip code.
        /// </summary>
        bool IToolTipOwner.IsMouseOver
        {
            get { return IsMouseOver; }
        }

        public SlotWidget()
        {
            // As in the other widgets, Reset runs here only when the instance is exactly
            // SlotWidget.
            if (GetType() == typeof(SlotWidget))
                Reset();
        }

        protected void RaiseEvent(SlotEvent theEvent, object theParam)
        {
            if (Listener != null)
                Listener(this, theEvent, theParam);
        }

        protected SlotState GetState()
        {
            // The checks run in priority order. Disabled beats everything. Pressed needs the
            // button down and the pointer over, so dragging off a pressed slot drops to Hilight,
            // Active or Normal. Hilight beats plain hover, so a highlighted slot under the pointer
            // shows Hilight.
            if (!mWorldEnabled)
                return SlotState.Disable;
            if (mIsMouseDown && mIsMouseOver)
                return SlotState.Pressed;
            if (mHilight)
                return SlotState.Hilight;
            if (mIsMouseOver)
                return SlotState.Active;
            return SlotState.Normal;
        }

        #region IDragDropElement

        /// <summary>
        /// Drop and cancel notifications reach only the Listener, with the dragged data as the
        /// parameter.
        /// </summary>
        public void OnDragDrop(object theData)
        {
            RaiseEvent(SlotEvent.DragDrop, theData);
        }

        public void OnDragCancel(object theData)
        {
            RaiseEvent(SlotEvent.DragCancel, theData);
        }

        #endregion

        #region IWidget implementation

        public override string GetTypeName() { return TypeName; }

        /// <summary>
        /// Hilight, cached state and Listener are not copied; image, icon, tooltip text id and drop
        /// flag are.
        /// </summary>
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            SlotWidget aSlot = theWidget as SlotWidget;
            if (aSlot != null)
            {
                mImageId = aSlot.mImageId;
                mImage.Copy(aSlot.mImage);
                mIconId = aSlot.mIconId;
                mIcon.Copy(aSlot.mIcon);
                mToolTip.TextId = aSlot.mToolTip.TextId;
                mAllowDrop = aSlot.mAllowDrop;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            mImageId = string.Empty;
            mImage.Reset();
            mIconId = string.Empty;
            mIcon.Reset();
            mAllowDrop = true;
            mHilight = false;
            mState = SlotState.Normal;
            // Slots default to bottom-right text, which places the count in the corner over the
            // icon.
            TextHorzAlign = HorzAlign.right;
            TextVertAlign = VertAlign.bottom;
            Listener = null;
        }

        public override Widget Clone()
        {
            return new SlotWidget().Copy(this);
        }

        public override Size GetActualSize()
        {
            // With a valid background the slot's size is that of its first frame, regardless of
            // the current state frame.
            if (!mImage.IsValid)
                return base.GetActualSize();
            return mImage.GetFrameRect(0).Size;
        }

        #endregion

        #region IWidgetEventHandler implementation

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            mState = GetState();
        }

        public override void OnUpdateSequence()
        {
            if (mImage.IsValid)
            {
                // The state's numeric value is used as the frame index, and a sheet without that
                // frame falls back to frame 0.
                uint aFrame = (uint)mState;
                if (!mImage.HasFrame(aFrame))
                    aFrame = 0;
                Sequencer.PushImage(mSequence, WorldRect, mImage, mImage.GetFrameRect(aFrame));
            }
            if (mIcon.IsValid)
                Sequencer.PushAlignImage(mSequence, WorldRect, mIcon, mIcon.GetFrameRect(0), HorzAlign.center, VertAlign.center);
            // The base runs last so its text is pushed after, and so over, the background and
            // icon.
            base.OnUpdateSequence();
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            Invalidate();
            RaiseEvent(SlotEvent.MouseEnter, null);
            // The tooltip uses the form's tooltip name and delay and is only shown when the slot
            // belongs to a form.
            if (form != null)
                Gui.ToolTip.Show(this, form.ToolTipName, form.ToolTipDelay);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            Invalidate();
            RaiseEvent(SlotEvent.MouseLeave, null);
            // Hiding depends on mToolTip.Form being set; if it is not, nothing is hidden here.
            if (mToolTip.Form != null)
                Gui.ToolTip.Hide(mToolTip.Form);
        }

        public override void MouseMove(Vector thePos)
        {
            base.MouseMove(thePos);
            RaiseEvent(SlotEvent.MouseMove, thePos);
        }

        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);
            RaiseEvent(SlotEvent.MouseDrag, thePos);
        }

        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            // Redraws even when disabled, but events are raised only when enabled.
            Invalidate();
            if (mWorldEnabled)
                RaiseEvent(SlotEvent.MouseDown, thePos);
        }

        public override void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            Invalidate();
            if (mWorldEnabled)
            {
                RaiseEvent(SlotEvent.MouseUp, thePos);
                // Click follows MouseUp only when the button is released over the slot, so a
                // release after dragging away gives MouseUp without Click.
                if (mIsMouseOver)
                    RaiseEvent(SlotEvent.Click, thePos);
            }
        }

        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);
            RaiseEvent(SlotEvent.MouseWheel, theValue);
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // Raised on every update while the cached state is Pressed, with the frame delta as
            // parameter, so holding the button repeats it.
            if (mState == SlotState.Pressed)
                RaiseEvent(SlotEvent.DownTick, theDelta);
        }

        #endregion

        #region Attributes

        protected static readonly string[] mAttrNames = { "image", "image_rows", "image_cols", "icon", "icon_rows", "icon_cols", "tooltip" };

        /// <summary>
        /// Names map to begin plus their position in mAttrNames, so "icon" becomes begin + 3 and
        /// "tooltip" begin + 6. Rows come before cols here.
        /// </summary>
        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return (int)SlotWidgetAttributes.begin + i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)SlotWidgetAttributes.begin && theIndex < (int)SlotWidgetAttributes.end)
                return mAttrNames[theIndex - (int)SlotWidgetAttributes.begin];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // Returns the end of the slot range, which is the total number of attribute indices.
            return (int)SlotWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((SlotWidgetAttributes)theIndex)
            {
                case SlotWidgetAttributes.image: ImageId = theValue; return true;
                // Convert.ToUInt32 throws on negative or non-numeric text, and that exception
                // leaves SetAttribute.
                case SlotWidgetAttributes.image_rows: mImage.Rows = System.Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.image_cols: mImage.Cols = System.Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.icon: IconId = theValue; return true;
                case SlotWidgetAttributes.icon_rows: mIcon.Rows = System.Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.icon_cols: mIcon.Cols = System.Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.tooltip: mToolTip.TextId = theValue; return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((SlotWidgetAttributes)theIndex)
            {
                case SlotWidgetAttributes.image: theValue = mImageId; return true;
                case SlotWidgetAttributes.image_rows: theValue = mImage.Rows.ToString(); return true;
                case SlotWidgetAttributes.image_cols: theValue = mImage.Cols.ToString(); return true;
                case SlotWidgetAttributes.icon: theValue = mIconId; return true;
                case SlotWidgetAttributes.icon_rows: theValue = mIcon.Rows.ToString(); return true;
                case SlotWidgetAttributes.icon_cols: theValue = mIcon.Cols.ToString(); return true;
                case SlotWidgetAttributes.tooltip: theValue = mToolTip.TextId; return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            switch ((SlotWidgetAttributes)_index)
            {
                case SlotWidgetAttributes.image: return mImageId == string.Empty;
                case SlotWidgetAttributes.image_rows: return mImage.Rows == 1;
                case SlotWidgetAttributes.image_cols: return mImage.Cols == 1;
                case SlotWidgetAttributes.icon: return mIconId == string.Empty;
                case SlotWidgetAttributes.icon_rows: return mIcon.Rows == 1;
                case SlotWidgetAttributes.icon_cols: return mIcon.Cols == 1;
                // The tooltip is default when its text id is empty, and the image and icon
                // attributes are default when no id is set or the sheet is 1x1.
                case SlotWidgetAttributes.tooltip: return mToolTip.TextId == string.Empty;
            }
            return base.IsDefaultAttribute(_index);
        }

        #endregion
    }
}
