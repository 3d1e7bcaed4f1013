/*
 * Scrolls laid-out text inside the widget's indent. OnUpdateState lays the full text out at the
 * view width, copies the glyph rects into mGroup, whose Bound gives MaxScroll, then clamps the
 * offset, shifts the glyphs by it and updates the scroll bars. OnUpdateSequence then clips this
 * widget's glyphs to the indent. Changes of offset from code, the wheel or a bar all go through
 * the ScrollPos setter, which clamps, invalidates and syncs the bars. _syncingScrollBars keeps a
 * bar update from feeding back into the offset.
 */
using System;
using UnityEngine;
using Geom2d;
using Graphics;
using Rect = Geom2d.Rect;

namespace Gui
{
    /// <summary>
    /// Text longer than the widget, scrolled inside it. The text is laid out at the width inside
    /// the text indent and as tall as it needs (TextViewGroup keeps the laid out glyphs and their
    /// bound); the view shows the part at the scroll offset, clipped to the indent. The named
    /// scroll bars (vert_scroll_bar, horz_scroll_bar) follow and move the offset, and the wheel
    /// scrolls wheel_scroll_speed pixels a unit.
    /// </summary>
    public class TextViewWidget : RichTextWidget
    {
        public new const string TypeName = "textview";

        /// <summary>
        /// Bar names from the attributes, where empty means that axis has no bar.
        /// </summary>
        protected string mVertScrollBarName = string.Empty;
        protected string mHorzScrollBarName = string.Empty;
        protected int mWheelScrollSpeed = 20;
        /// <summary>
        /// Found by name on first use and null until then. SetAttribute drops them when a name
        /// changes.
        /// </summary>
        protected ScrollBarWidget mVertScrollBar;
        protected ScrollBarWidget mHorzScrollBar;
        /// <summary>
        /// Rects of the last layout before scrolling, and its Bound is the full text size.
        /// </summary>
        internal TextViewGroup mGroup = new TextViewGroup();
        protected Vector mScroll = Vector.Empty;
        /// <summary>
        /// Set while SyncScrollBars moves the bars, so the Change events those moves cause are
        /// ignored.
        /// </summary>
        private bool _syncingScrollBars;

        public TextViewWidget()
        {
            if (GetType() == typeof(TextViewWidget))
                Reset();
        }

        /// <summary>
        /// Offset of the shown part from the start of the text, never below zero.
        /// </summary>
        public Vector ScrollPos
        {
            get { return mScroll; }
            set
            {
                // Clamped into 0..MaxScroll. Example: text 500 high in a 200 view gives a maximum
                // of 300, so 350 becomes 300 and -10 becomes 0.
                value.x = Math.Max(0, Math.Min(value.x, MaxScroll.x));
                value.y = Math.Max(0, Math.Min(value.y, MaxScroll.y));
                // Only a real change invalidates and syncs the bars, which ends any loop of equal
                // values.
                if (mScroll != value)
                {
                    mScroll = value;
                    Invalidate();
                    SyncScrollBars();
                }
            }
        }

        protected Vector MaxScroll
        {
            get
            {
                // Comes from the last layout, so it lags until the next OnUpdateState.
                Rect aView = LocalRect - mTextIndent;
                return new Vector(Math.Max(0, mGroup.Bound.Width - aView.Width), Math.Max(0, mGroup.Bound.Height - aView.Height));
            }
        }

        protected ScrollBarWidget FindScrollBar(string theName, ref ScrollBarWidget theField)
        {
            // Looks the bar up only while it is unresolved, searching from the owning form or else
            // the root. A bar not found is looked for again on the next sync. A found bar is
            // subscribed to once, on resolving.
            if (theField == null && !string.IsNullOrEmpty(theName))
            {
                Widget aRoot = form != null ? (Widget)form : Root;
                theField = aRoot.FindWidget<ScrollBarWidget>(w => w.Name == theName);
                if (theField != null)
                    theField.Listener += OnScrollBarEvent;
            }
            return theField;
        }

        protected void SyncScrollBars()
        {
            _syncingScrollBars = true;
            // The finally block clears the flag even if a bar call throws.
            try
            {
                Vector aMax = MaxScroll;
                ScrollBarWidget aVert = FindScrollBar(mVertScrollBarName, ref mVertScrollBar);
                if (aVert != null)
                {
                    // The bar range covers the whole offset, so a bar at its end shows the end of
                    // the text.
                    aVert.SetRange(0, aMax.y);
                    aVert.SetPos(mScroll.y);
                }
                ScrollBarWidget aHorz = FindScrollBar(mHorzScrollBarName, ref mHorzScrollBar);
                if (aHorz != null)
                {
                    aHorz.SetRange(0, aMax.x);
                    aHorz.SetPos(mScroll.x);
                }
            }
            finally
            {
                _syncingScrollBars = false;
            }
        }

        private void OnScrollBarEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam)
        {
            if (theEvent != ScrollBarEvent.Change || _syncingScrollBars)
                return;
            // Copies the current offset and replaces only the axis of this bar, then assigns
            // through ScrollPos so the bar's value is clamped too.
            Vector aScroll = mScroll;
            if (theScrollBar == mVertScrollBar)
                aScroll.y = theScrollBar.ScrollPos;
            else if (theScrollBar == mHorzScrollBar)
                aScroll.x = theScrollBar.ScrollPos;
            ScrollPos = aScroll;
        }

        #region IWidget implementation

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            // Copies the bar names and the wheel speed only. A copy resolves its own bars and
            // starts unscrolled.
            base.Copy(theWidget);
            TextViewWidget aView = theWidget as TextViewWidget;
            if (aView != null)
            {
                mVertScrollBarName = aView.mVertScrollBarName;
                mHorzScrollBarName = aView.mHorzScrollBarName;
                mWheelScrollSpeed = aView.mWheelScrollSpeed;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            mWantFocus = true;
            mVertScrollBarName = string.Empty;
            mHorzScrollBarName = string.Empty;
            mWheelScrollSpeed = 20;
            mVertScrollBar = null;
            mHorzScrollBar = null;
            // With the group emptied, MaxScroll is zero until the next layout.
            mGroup.Clear();
            mScroll = Vector.Empty;
        }

        public override Widget Clone()
        {
            return new TextViewWidget().Copy(this);
        }

        #endregion

        #region IWidgetEventHandler implementation

        /// <summary>
        /// Lays the whole text out below the top indent and moves it by the scroll offset.
        /// </summary>
        public override void OnUpdateState()
        {
            base.OnUpdateState();

            Rect aView = LocalRect - mTextIndent;
            // Fixing the width makes the text wrap at the view, and GetTextSize then gives the
            // height it needs.
            mText.Width = aView.Width;
            Size aSize = mText.GetTextSize();
            // At least as tall as the view, so short text gives a MaxScroll.y of 0.
            Rect aTextRect = new Rect(aView.X, aView.Y, aView.Width, Math.Max(aView.Height, aSize.Height));

            mLocalSequence.Clear();
            mText.PushToSequence(mLocalSequence, aTextRect);
            mGroup.Clear();
            // The group takes the rects before the offset is applied, so its Bound measures the
            // unscrolled text.
            foreach (ImageRect aRect in mLocalSequence)
                mGroup.Add(aRect);

            Vector aMax = MaxScroll;
            // Re-clamped because new text may be shorter: an offset of 300 with a new maximum of
            // 100 becomes 100. It is written to the field directly because a layout is already
            // under way.
            mScroll.x = Math.Max(0, Math.Min(mScroll.x, aMax.x));
            mScroll.y = Math.Max(0, Math.Min(mScroll.y, aMax.y));
            // Moves the text up and left by the offset.
            Sequencer.Offset(mLocalSequence, -mScroll);
            if (mTextOverlayColor != Color.white)
                Sequencer.OverlayColor(mLocalSequence, mTextOverlayColor);
            SyncScrollBars();
        }

        public override void OnUpdateSequence()
        {
            // Marks where this widget's entries begin, so only they are clipped and earlier
            // entries in the shared sequence are untouched.
            int aFirst = mSequence.Count;
            base.OnUpdateSequence();
            // Clips in world coordinates, to the rect inside the indent.
            Rect aClip = WorldRect - mTextIndent;
            for (int i = aFirst; i < mSequence.Count; ++i)
                Sequencer.Clip(mSequence, i, aClip);
        }

        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);
            if (theValue == 0)
                return;
            // Pixels for one wheel event. 0.5 at speed 20 gives 10, while 0.01 gives 0.2, which
            // rounds to 0 and is raised to 1 so a small turn still moves.
            int aStep = (int)Math.Round(theValue * mWheelScrollSpeed);
            if (aStep == 0)
                aStep = theValue > 0 ? 1 : -1;
            // A positive wheel value lowers y, moving toward the start of the text. The setter
            // clamps the result.
            ScrollPos = new Vector(mScroll.x, mScroll.y - aStep);
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Order matches TextViewWidgetAttributes from begin, so a name's index is begin plus its
        /// position here.
        /// </summary>
        protected static readonly string[] mAttrNames = { "vert_scroll_bar", "horz_scroll_bar", "wheel_scroll_speed" };

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return (int)TextViewWidgetAttributes.begin + i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            // Indexes in begin..end belong to this widget, and all others go to the base.
            if (theIndex >= (int)TextViewWidgetAttributes.begin && theIndex < (int)TextViewWidgetAttributes.end)
                return mAttrNames[theIndex - (int)TextViewWidgetAttributes.begin];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return (int)TextViewWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((TextViewWidgetAttributes)theIndex)
            {
                case TextViewWidgetAttributes.vert_scroll_bar:
                    mVertScrollBarName = theValue;
                    mVertScrollBar = null;
                    return true;
                case TextViewWidgetAttributes.horz_scroll_bar:
                    mHorzScrollBarName = theValue;
                    mHorzScrollBar = null;
                    return true;
                case TextViewWidgetAttributes.wheel_scroll_speed:
                    // Convert.ToInt32 throws on text that is not a number.
                    mWheelScrollSpeed = System.Convert.ToInt32(theValue);
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((TextViewWidgetAttributes)theIndex)
            {
                case TextViewWidgetAttributes.vert_scroll_bar: theValue = mVertScrollBarName; return true;
                case TextViewWidgetAttributes.horz_scroll_bar: theValue = mHorzScrollBarName; return true;
                case TextViewWidgetAttributes.wheel_scroll_speed: theValue = mWheelScrollSpeed.ToString(); return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            switch ((TextViewWidgetAttributes)_index)
            {
                // Defaults match the values Reset sets: empty names and a speed of 20.
                case TextViewWidgetAttributes.vert_scroll_bar: return mVertScrollBarName == string.Empty;
                case TextViewWidgetAttributes.horz_scroll_bar: return mHorzScrollBarName == string.Empty;
                case TextViewWidgetAttributes.wheel_scroll_speed: return mWheelScrollSpeed == 20;
            }
            return base.IsDefaultAttribute(_index);
        }

        #endregion
    }
}
