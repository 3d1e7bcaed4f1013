/*
 * Turns a progress bar into a control the user can set. A press or drag is mapped from a local
 * pointer position to a value along the bar's orientation, and Change is raised only when the
 * stored value actually moves. MouseButtonDown and MouseDrag pass GetValueAt's result to
 * SetValueByUser, which compares the value before and after SetValue. mDragging is set by an
 * enabled press and cleared on button up; it gates drag updates and selects the thumb's second
 * frame. The thumb is pushed to the draw sequence after the base bar, centred on the indicator,
 * and three thumb attributes extend the base attribute table from SliderWidgetAttributes.begin.
 */
using System;
using UnityEngine;
using Geom2d;
using Graphics;
using Rect = Geom2d.Rect;

namespace Gui
{
    /// <summary>
    /// Progress bar the user sets: pressing or dragging along the bar moves the value to the
    /// pointer, and the thumb image is drawn centred on the indicator. Events go to the form
    /// (OnSliderEvent) and then to the Listener; Change carries the new value.
    /// </summary>
    public class SliderWidget : ProgressWidget
    {
        /// <summary>
        /// Hides the base constant, and GetTypeName returns this one, so a slider reports "slider"
        /// rather than its parent's name.
        /// </summary>
        public new const string TypeName = "slider";

        protected string mThumbImageId = string.Empty;
        protected Graphics.Image mThumbImage = new Graphics.Image();
        /// <summary>
        /// True from an enabled press until the next button up; MouseDrag ignores movement while it
        /// is false.
        /// </summary>
        protected bool mDragging;

        public SliderListener Listener { get; set; }

        /// <summary>
        /// Setting the id looks the image up in ResourceManager and copies it into the existing
        /// mThumbImage, then invalidates so the thumb is redrawn.
        /// </summary>
        public string ThumbImageId
        {
            get { return mThumbImageId; }
            set
            {
                mThumbImageId = value;
                mThumbImage.Copy(ResourceManager.Singleton.GetImage(mThumbImageId));
                Invalidate();
            }
        }

        public SliderWidget()
        {
            // Reset is virtual, and this exact-type check means an instance of a derived class
            // does not get Reset called from this constructor.
            if (GetType() == typeof(SliderWidget))
                Reset();
        }

        protected void RaiseEvent(SliderEvent theEvent, object theParam)
        {
            // The owning form is told first and the Listener second, with the same event and
            // parameter.
            if (form != null)
                form.OnSliderEvent(this, theEvent, theParam);
            if (Listener != null)
                Listener(this, theEvent, theParam);
        }

        /// <summary>
        /// Value under a local point along the orientation.
        /// </summary>
        protected float GetValueAt(Vector thePos)
        {
            // Returns the fraction of the length at the point, read from the edge the orientation
            // starts at, and does not clamp it. For example, with Width 200 and x 50, east gives
            // 0.25 and west gives 0.75. A zero-size bar gives 0.
            switch (mOrientation)
            {
                case ProgressOrientation.east:
                    return Width > 0 ? (float)thePos.x / Width : 0.0f;
                case ProgressOrientation.west:
                    return Width > 0 ? (float)(Width - thePos.x) / Width : 0.0f;
                case ProgressOrientation.north:
                    return Height > 0 ? (float)(Height - thePos.y) / Height : 0.0f;
                case ProgressOrientation.south:
                    return Height > 0 ? (float)thePos.y / Height : 0.0f;
            }
            // An orientation not handled above returns the current value, so SetValueByUser sees
            // no change and raises nothing.
            return mValue;
        }

        protected void SetValueByUser(float theValue)
        {
            float aOld = mValue;
            // The comparison reads mValue after SetValue, so a repeated drag position, or input
            // that SetValue stores as the same value, raises no Change.
            SetValue(theValue);
            if (aOld != mValue)
                RaiseEvent(SliderEvent.Change, mValue);
        }

        //------------------------------------------------------------------------

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            // Only the thumb comes from another slider; the Listener and drag state stay as they
            // were.
            base.Copy(theWidget);
            SliderWidget aSlider = theWidget as SliderWidget;
            if (aSlider != null)
            {
                mThumbImageId = aSlider.mThumbImageId;
                mThumbImage.Copy(aSlider.mThumbImage);
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            mThumbImageId = string.Empty;
            mThumbImage.Reset();
            mDragging = false;
            Listener = null;
        }

        public override Widget Clone()
        {
            return new SliderWidget().Copy(this);
        }

        public override void OnUpdateSequence()
        {
            base.OnUpdateSequence();
            // Frame 1, when the sheet has it, is used while dragging or hovered; otherwise frame
            // 0.
            if (mThumbImage.IsValid)
            {
                Rect aFrame = mThumbImage.GetFrameRect(0);
                if (mThumbImage.HasFrame(1) && (mDragging || mIsMouseOver))
                    aFrame = mThumbImage.GetFrameRect(1);
                Rect aRect = new Rect(0, 0, aFrame.Width, aFrame.Height);
                // Centres the frame on the indicator: a 16x24 frame at world position (0,0) plus
                // indicator (100,40) starts at (92,28).
                aRect.Offset(mWorldPosition + mIndicatorPosition - new Vector(aFrame.Width / 2, aFrame.Height / 2));
                Sequencer.PushImage(mSequence, aRect, mThumbImage, aFrame);
            }
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            // Invalidate is needed because hover can switch the thumb to frame 1.
            Invalidate();
            RaiseEvent(SliderEvent.MouseEnter, null);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            Invalidate();
            RaiseEvent(SliderEvent.MouseLeave, null);
        }

        public override void MouseMove(Vector thePos)
        {
            base.MouseMove(thePos);
            RaiseEvent(SliderEvent.MouseMove, thePos);
        }

        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            // A disabled slider still passes the press to the base but starts no drag and keeps
            // its value.
            if (!mWorldEnabled)
                return;
            mDragging = true;
            // The press itself moves the value to the pointer, before any drag.
            SetValueByUser(GetValueAt(thePos));
        }

        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);
            if (mDragging && mWorldEnabled)
                SetValueByUser(GetValueAt(thePos));
        }

        public override void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            // Cleared on any button up, and redrawn so the thumb can return to frame 0.
            mDragging = false;
            Invalidate();
        }

        //------------------------------------------------------------------------

        protected static readonly string[] mSliderAttrNames = { "thumb_image", "thumb_image_cols", "thumb_image_rows" };

        /// <summary>
        /// The index is begin plus the name's position in mSliderAttrNames, so "thumb_image_rows"
        /// maps to begin + 2. Names not found fall through to the base.
        /// </summary>
        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mSliderAttrNames.Length; ++i)
                if (mSliderAttrNames[i] == theName)
                    return (int)SliderWidgetAttributes.begin + i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)SliderWidgetAttributes.begin && theIndex < (int)SliderWidgetAttributes.end)
                return mSliderAttrNames[theIndex - (int)SliderWidgetAttributes.begin];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // Returns the end of this class's range, which is also the number of indices below it.
            return (int)SliderWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((SliderWidgetAttributes)theIndex)
            {
                case SliderWidgetAttributes.thumb_image:
                    ThumbImageId = theValue;
                    return true;
                case SliderWidgetAttributes.thumb_image_cols:
                    // Convert.ToUInt32 throws on text that is not a non-negative number in range,
                    // and the exception leaves this method.
                    mThumbImage.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case SliderWidgetAttributes.thumb_image_rows:
                    mThumbImage.Rows = System.Convert.ToUInt32(theValue);
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((SliderWidgetAttributes)theIndex)
            {
                case SliderWidgetAttributes.thumb_image:
                    theValue = mThumbImageId;
                    return true;
                case SliderWidgetAttributes.thumb_image_cols:
                    theValue = mThumbImage.Cols.ToString();
                    return true;
                case SliderWidgetAttributes.thumb_image_rows:
                    theValue = mThumbImage.Rows.ToString();
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            switch ((SliderWidgetAttributes)_index)
            {
                case SliderWidgetAttributes.thumb_image:
                    // The attribute counts as default when no thumb id is set and the sheet is
                    // 1x1.
                    return mThumbImageId == string.Empty;
                case SliderWidgetAttributes.thumb_image_cols:
                    return mThumbImage.Cols == 1;
                case SliderWidgetAttributes.thumb_image_rows:
                    return mThumbImage.Rows == 1;
            }
            return base.IsDefaultAttribute(_index);
        }
    }
}
