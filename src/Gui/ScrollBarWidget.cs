/*
 * Keeps an integer position inside a range and works out every part's rect along one axis on
 * demand, from the current size, the orientation and the first-frame sizes of the button and thumb
 * images; no layout is cached. Hover and press state live in mOverPart and mDownPart: MouseMove
 * sets the first, MouseButtonDown sets the second, and both choose the image frames, while
 * OnUpdate repeats held button steps and MouseDrag moves the thumb by the grab offset taken at the
 * press. Every position change passes through SetPos, which clamps, invalidates and raises the
 * event. Attributes are mapped by name to indices that continue the base widget's attribute
 * numbering.
 */
using System;
using UnityEngine;
using Geom2d;
using Graphics;
using Rect = Geom2d.Rect;

namespace Gui
{
    /// <summary>
    /// Scroll bar: a decrement button at the start, an increment button at the end and a thumb
    /// that slides along the track between them. The position runs from MinScrollPos to
    /// MaxScrollPos; east and south orientations put the minimum at the left or top, west and
    /// north at the right or bottom. Buttons step by ButtonSpeed (repeated while held), a press on
    /// the track jumps there and the thumb can be dragged. Every change of position goes to the
    /// form (OnScrollEvent) and then to the Listener.
    /// </summary>
    public class ScrollBarWidget : AnchorWidget
    {
        public new const string TypeName = "scrollbar";

        /// <summary>
        /// Hit-test regions of the bar; the hover and press state hold one of these to choose image
        /// frames and to drive button repeat and thumb dragging.
        /// </summary>
        protected enum Part
        {
            None,
            Dec,
            Inc,
            Track,
            Thumb,
        }

        // Members protected
        protected string mImageId = string.Empty;
        /// <summary>
        /// Background image. OnUpdateSequence stretches it over the whole rect or only over the
        /// track, framed by mBorder.
        /// </summary>
        protected Graphics.Image mImage = new Graphics.Image();
        protected string mIncImageId = string.Empty;
        protected Graphics.Image mIncImage = new Graphics.Image();
        protected string mDecImageId = string.Empty;
        protected Graphics.Image mDecImage = new Graphics.Image();
        protected string mThumbImageId = string.Empty;
        protected Graphics.Image mThumbImage = new Graphics.Image();
        protected RectIndent mBorder = RectIndent.Empty;
        /// <summary>
        /// without_button limits the background to the track between the buttons; any other mode
        /// covers the whole LocalRect.
        /// </summary>
        protected ScrollBarStretchMode mStretchMode = ScrollBarStretchMode.bound;
        protected ScrollBarOrientation mOrientation = ScrollBarOrientation.south;
        protected bool mAutoHide;

        /// <summary>
        /// SetRange and SetPos keep min &lt;= pos &lt;= max; Copy takes these values as they are,
        /// without clamping or raising an event.
        /// </summary>
        protected int mMinScrollPos;
        protected int mMaxScrollPos;
        protected int mScrollPos;
        protected int mButtonSpeed = 1;

        /// <summary>
        /// Part under the cursor (MouseMove sets it, MouseLeave clears it) and part held since the
        /// last press (cleared on release).
        /// </summary>
        protected Part mOverPart = Part.None;
        protected Part mDownPart = Part.None;
        /// <summary>
        /// Axis distance from the thumb start to the point where it was grabbed, so dragging keeps
        /// that point under the cursor.
        /// </summary>
        protected int mDragOffset;
        /// <summary>
        /// Seconds a button has been held, reset on each press; OnUpdate spends it on repeated
        /// steps.
        /// </summary>
        protected float mRepeatTime;
        // Seconds a button is held before it repeats, then the time between repeats.
        protected const float RepeatDelay = 0.4f;
        /// <summary>
        /// With these values a held button steps once at the press, again after 0.4 s and then
        /// every 0.05 s while it stays held over that button.
        /// </summary>
        protected const float RepeatPeriod = 0.05f;

        #region Properties

        /// <summary>
        /// Called after the form's OnScrollEvent for every event; it may be null.
        /// </summary>
        public ScrollBarListener Listener { get; set; }

        public int ScrollPos
        {
            get { return mScrollPos; }
            // Goes through SetPos, so the value is clamped and Change is raised only when the
            // position really moves.
            set { SetPos(value); }
        }

        public int MinScrollPos
        {
            get { return mMinScrollPos; }
            // Keeps the range valid by raising the maximum: setting 20 while the maximum is 10
            // gives the range 20..20.
            set { SetRange(value, Math.Max(value, mMaxScrollPos)); }
        }

        public int MaxScrollPos
        {
            get { return mMaxScrollPos; }
            // Keeps the range valid by lowering the minimum: setting -5 while the minimum is 0
            // gives the range -5..-5.
            set { SetRange(Math.Min(value, mMinScrollPos), value); }
        }

        /// <summary>
        /// Step of one press of a button or one wheel notch.
        /// </summary>
        public int ButtonSpeed
        {
            get { return mButtonSpeed; }
            // Values below 1 become 1, so a step moves the position unless it is already at an
            // end.
            set { mButtonSpeed = Math.Max(1, value); }
        }

        /// <summary>
        /// An auto-hidden bar is neither drawn nor hit while its range is empty.
        /// </summary>
        public bool AutoHide
        {
            get { return mAutoHide; }
            set
            {
                if (mAutoHide != value)
                {
                    mAutoHide = value;
                    Invalidate();
                }
            }
        }

        public ScrollBarOrientation Orientation
        {
            get { return mOrientation; }
            set
            {
                if (mOrientation != value)
                {
                    mOrientation = value;
                    Invalidate();
                }
            }
        }

        public bool IsVertical
        {
            // North and south are vertical (axis y); east and west are horizontal (axis x).
            get { return mOrientation == ScrollBarOrientation.north || mOrientation == ScrollBarOrientation.south; }
        }

        #endregion

        public ScrollBarWidget()
        {
            if (GetType() == typeof(ScrollBarWidget))
                Reset();
        }

        #region Methods

        /// <summary>
        /// Moves to thePos clamped into the range; a real change is reported.
        /// </summary>
        public void SetPos(int thePos)
        {
            // The range invariant makes this clamp land inside min..max. mScrollPos is stored
            // before the event is raised, so a handler that reads ScrollPos sees the new value.
            int aPos = Math.Max(mMinScrollPos, Math.Min(mMaxScrollPos, thePos));
            if (aPos == mScrollPos)
                return;
            mScrollPos = aPos;
            Invalidate();
            RaiseEvent(ScrollBarEvent.Change, mScrollPos);
        }

        /// <summary>
        /// Sets the range (a maximum below the minimum is raised to it) and pulls the position
        /// into it.
        /// </summary>
        public void SetRange(int theMin, int theMax)
        {
            if (theMax < theMin)
                theMax = theMin;
            // An unchanged range returns early and does no invalidation; otherwise SetPos pulls
            // the old position into the new range and may raise Change.
            if (mMinScrollPos == theMin && mMaxScrollPos == theMax)
                return;
            mMinScrollPos = theMin;
            mMaxScrollPos = theMax;
            Invalidate();
            SetPos(mScrollPos);
        }

        protected void RaiseEvent(ScrollBarEvent theEvent, object theParam)
        {
            // The form is told first, then the Listener.
            if (form != null)
                form.OnScrollEvent(this, theEvent, theParam);
            if (Listener != null)
                Listener(this, theEvent, theParam);
        }

        protected bool IsHidden
        {
            // With the range invariant this holds only when min equals max, that is, when there is
            // nothing to scroll.
            get { return mAutoHide && mMaxScrollPos <= mMinScrollPos; }
        }

        protected bool IsReversed
        {
            // Reversed orientations put the minimum position at the right or bottom, which mirrors
            // the thumb offset and swaps the button ends.
            get { return mOrientation == ScrollBarOrientation.north || mOrientation == ScrollBarOrientation.west; }
        }

        protected int Length
        {
            get { return IsVertical ? Height : Width; }
        }

        protected int Thickness
        {
            get { return IsVertical ? Width : Height; }
        }

        protected int ImageLength(Graphics.Image theImage)
        {
            // A button or thumb with no valid image takes up no length along the axis.
            if (!theImage.IsValid)
                return 0;
            Rect aRect = theImage.GetFrameRect(0);
            return IsVertical ? aRect.Height : aRect.Width;
        }

        protected int DecLength { get { return ImageLength(mDecImage); } }
        protected int IncLength { get { return ImageLength(mIncImage); } }

        protected int ThumbLength
        {
            get
            {
                int aLength = ImageLength(mThumbImage);
                // Without a thumb image the thumb is a square as long as the bar is thick.
                return aLength > 0 ? aLength : Thickness;
            }
        }

        /// <summary>
        /// Track span along the axis, measured from the start of the widget.
        /// </summary>
        protected void GetTrack(out int theStart, out int theLength)
        {
            // In reversed orientations the increment button sits at the start of the axis, so its
            // length comes first. Example: south, height 200, both buttons 20 long, giving a track
            // from 20 that is 160 long; buttons longer than the widget give a length of 0.
            int aDec = IsReversed ? IncLength : DecLength;
            int aInc = IsReversed ? DecLength : IncLength;
            theStart = aDec;
            theLength = Math.Max(0, Length - aDec - aInc);
        }

        /// <summary>
        /// Offset of the thumb start along the axis for the current position.
        /// </summary>
        protected int GetThumbOffset()
        {
            int aStart, aLength;
            GetTrack(out aStart, out aLength);
            // Example: track 160, thumb 20, so free 140; range 0..10 at position 5 gives 140*5/10
            // = 70, or 140-70 = 70 when reversed. The long product cannot overflow int before the
            // division.
            int aFree = Math.Max(0, aLength - ThumbLength);
            int aRange = mMaxScrollPos - mMinScrollPos;
            int aOffset = aRange > 0 ? (int)((long)aFree * (mScrollPos - mMinScrollPos) / aRange) : 0;
            if (IsReversed)
                aOffset = aFree - aOffset;
            return aStart + aOffset;
        }

        /// <summary>
        /// Position whose thumb starts at theOffset along the axis.
        /// </summary>
        protected int GetPosAt(int theOffset)
        {
            int aStart, aLength;
            GetTrack(out aStart, out aLength);
            // Inverse of GetThumbOffset. If the thumb fills the whole track there is nowhere to
            // move, so the result is the minimum.
            int aFree = aLength - ThumbLength;
            if (aFree <= 0)
                return mMinScrollPos;
            // The offset is clamped to the free span so that dragging past either end stops at min
            // or max.
            int aOffset = Math.Max(0, Math.Min(aFree, theOffset - aStart));
            if (IsReversed)
                aOffset = aFree - aOffset;
            int aRange = mMaxScrollPos - mMinScrollPos;
            // Rounds to the nearest position: free 140, range 0..10 and offset 75 give round(5.36)
            // = 5.
            return mMinScrollPos + (int)Math.Round((double)aRange * aOffset / aFree);
        }

        protected Rect AxisRect(int theOffset, int theLength)
        {
            // A part spans the bar's full thickness; only its offset and length along the axis
            // differ.
            if (IsVertical)
                return new Rect(0, theOffset, Width, theLength);
            return new Rect(theOffset, 0, theLength, Height);
        }

        protected Rect GetPartRect(Part thePart)
        {
            int aStart, aLength;
            GetTrack(out aStart, out aLength);
            switch (thePart)
            {
                case Part.Dec:
                    // The decrement button is at the far end when reversed and at the start
                    // otherwise; the increment button mirrors it.
                    return IsReversed ? AxisRect(Length - DecLength, DecLength) : AxisRect(0, DecLength);
                case Part.Inc:
                    return IsReversed ? AxisRect(0, IncLength) : AxisRect(Length - IncLength, IncLength);
                case Part.Track:
                    return AxisRect(aStart, aLength);
                case Part.Thumb:
                    return AxisRect(GetThumbOffset(), ThumbLength);
            }
            return Rect.Empty;
        }

        protected Part GetPartAt(Vector thePos)
        {
            // The thumb lies over the track, so it is tested first; the buttons come before the
            // track, which they only touch at its edges.
            if (GetPartRect(Part.Thumb).Contains(thePos))
                return Part.Thumb;
            if (GetPartRect(Part.Dec).Contains(thePos))
                return Part.Dec;
            if (GetPartRect(Part.Inc).Contains(thePos))
                return Part.Inc;
            if (GetPartRect(Part.Track).Contains(thePos))
                return Part.Track;
            return Part.None;
        }

        protected int AxisOf(Vector thePos)
        {
            // Coordinate of a point along the bar's axis, the same axis as GetTrack and
            // GetThumbOffset use.
            return IsVertical ? thePos.y : thePos.x;
        }

        protected void Step(Part thePart)
        {
            // SetPos clamps, so a step at an end changes nothing and raises no event; any other
            // part does nothing here.
            if (thePart == Part.Dec)
                SetPos(mScrollPos - mButtonSpeed);
            else if (thePart == Part.Inc)
                SetPos(mScrollPos + mButtonSpeed);
        }

        /// <summary>
        /// Frame of a part image by state: 0 normal, 1 over, 2 pressed, 3 disabled; a frame the
        /// image does not have falls back to frame 0.
        /// </summary>
        protected Rect GetPartFrame(Graphics.Image theImage, Part thePart)
        {
            uint aFrame = 0;
            // Disabled wins over pressed and pressed wins over hover; a press on the track is held
            // as Thumb, so the thumb shows as pressed.
            if (!mWorldEnabled)
                aFrame = 3;
            else if (mDownPart == thePart)
                aFrame = 2;
            else if (mOverPart == thePart)
                aFrame = 1;
            if (!theImage.HasFrame(aFrame))
                aFrame = 0;
            return theImage.GetFrameRect(aFrame);
        }

        protected void PushPart(Graphics.Image theImage, Part thePart)
        {
            if (!theImage.IsValid)
                return;
            Rect aRect = GetPartRect(thePart);
            // Part rects are local to the widget; the world position moves them into sequence
            // coordinates.
            aRect.Offset(mWorldPosition);
            Sequencer.PushImage(mSequence, aRect, theImage, GetPartFrame(theImage, thePart));
        }

        #endregion

        #region IWidget implementation

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            // Takes the source's images, ids, layout and range without raising events; hover,
            // press state and the Listener are not copied.
            base.Copy(theWidget);

            ScrollBarWidget aScroll = theWidget as ScrollBarWidget;
            if (aScroll != null)
            {
                mImageId = aScroll.mImageId;
                mImage.Copy(aScroll.mImage);
                mIncImageId = aScroll.mIncImageId;
                mIncImage.Copy(aScroll.mIncImage);
                mDecImageId = aScroll.mDecImageId;
                mDecImage.Copy(aScroll.mDecImage);
                mThumbImageId = aScroll.mThumbImageId;
                mThumbImage.Copy(aScroll.mThumbImage);
                mBorder = aScroll.mBorder;
                mStretchMode = aScroll.mStretchMode;
                mOrientation = aScroll.mOrientation;
                mAutoHide = aScroll.mAutoHide;
                mMinScrollPos = aScroll.mMinScrollPos;
                mMaxScrollPos = aScroll.mMaxScrollPos;
                mScrollPos = aScroll.mScrollPos;
                mButtonSpeed = aScroll.mButtonSpeed;
            }
            return this;
        }

        public override void Reset()
        {
            // Also drops the Listener and any hover or press state.
            base.Reset();

            mImageId = string.Empty;
            mImage.Reset();
            mIncImageId = string.Empty;
            mIncImage.Reset();
            mDecImageId = string.Empty;
            mDecImage.Reset();
            mThumbImageId = string.Empty;
            mThumbImage.Reset();
            mBorder = RectIndent.Empty;
            mStretchMode = ScrollBarStretchMode.bound;
            mOrientation = ScrollBarOrientation.south;
            mAutoHide = false;
            mMinScrollPos = 0;
            mMaxScrollPos = 0;
            mScrollPos = 0;
            mButtonSpeed = 1;
            mOverPart = Part.None;
            mDownPart = Part.None;
            Listener = null;
        }

        public override Widget Clone()
        {
            // A fresh instance is reset by its constructor first, then takes this bar's state
            // through Copy.
            return new ScrollBarWidget().Copy(this);
        }

        #endregion

        #region IWidgetEventHandler implementation

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // An auto-hidden bar counts as invisible, so it is not drawn, not hit and its children
            // follow.
            if (IsHidden)
                mWorldVisible = false;
        }

        public override void OnUpdateSequence()
        {
            // The background is drawn with frame 0 only; the buttons and thumb choose their frame
            // by state.
            if (mImage.IsValid)
            {
                Rect aRect = mStretchMode == ScrollBarStretchMode.without_button ? GetPartRect(Part.Track) : LocalRect;
                aRect.Offset(mWorldPosition);
                Sequencer.PushImageFrame(mSequence, aRect, mImage, mImage.GetFrameRect(0), mBorder);
            }
            PushPart(mDecImage, Part.Dec);
            PushPart(mIncImage, Part.Inc);
            // The thumb is pushed only while there is something to scroll, and after the
            // background and the buttons.
            if (mMaxScrollPos > mMinScrollPos)
                PushPart(mThumbImage, Part.Thumb);

            base.OnUpdateSequence();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // Repeats only while the pressed button is still under the cursor and the bar is
            // enabled; moving off pauses the count, and moving back resumes it.
            if ((mDownPart == Part.Dec || mDownPart == Part.Inc) && mDownPart == mOverPart && mWorldEnabled)
            {
                mRepeatTime += theDelta;
                // A long frame can step several times: from 0.35 s plus 0.2 s, steps at 0.55,
                // 0.50, 0.45 and 0.40 give four steps and leave 0.35.
                while (mRepeatTime >= RepeatDelay)
                {
                    Step(mDownPart);
                    mRepeatTime -= RepeatPeriod;
                }
            }
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            RaiseEvent(ScrollBarEvent.MouseEnter, null);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            // The press state is kept, so a drag that leaves the bar still moves the thumb.
            if (mOverPart != Part.None)
            {
                mOverPart = Part.None;
                Invalidate();
            }
            RaiseEvent(ScrollBarEvent.MouseLeave, null);
        }

        public override void MouseMove(Vector thePos)
        {
            base.MouseMove(thePos);
            // Invalidates only when the hovered part changes, so the frames are redrawn on changes
            // alone.
            Part aPart = GetPartAt(thePos);
            if (aPart != mOverPart)
            {
                mOverPart = aPart;
                Invalidate();
            }
            RaiseEvent(ScrollBarEvent.MouseMove, thePos);
        }

        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);
            // The thumb start goes to the cursor less the grab offset; GetPosAt clamps and rounds
            // this into the range.
            if (mDownPart == Part.Thumb && mWorldEnabled)
                SetPos(GetPosAt(AxisOf(thePos) - mDragOffset));
        }

        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            // A disabled bar records no press, so it neither repeats nor drags.
            if (!mWorldEnabled)
                return;

            mDownPart = GetPartAt(thePos);
            // The repeat delay starts over with every press.
            mRepeatTime = 0;
            switch (mDownPart)
            {
                case Part.Dec:
                case Part.Inc:
                    Step(mDownPart);
                    break;
                case Part.Track:
                    // The thumb centre jumps to the pressed point and can be dragged from there.
                    mDragOffset = ThumbLength / 2;
                    SetPos(GetPosAt(AxisOf(thePos) - mDragOffset));
                    // From here on the press counts as a thumb grab: drags move the thumb and
                    // OnUpdate does not repeat it.
                    mDownPart = Part.Thumb;
                    break;
                case Part.Thumb:
                    // Keeps the distance from the thumb start to the cursor, so the thumb does not
                    // jump when the drag begins.
                    mDragOffset = AxisOf(thePos) - GetThumbOffset();
                    break;
            }
            // Redraws the pressed frame; Step and SetPos do their own invalidation only when the
            // position changes.
            Invalidate();
        }

        public override void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            // Releasing any button ends the press, which stops both repeat and dragging.
            mDownPart = Part.None;
            Invalidate();
        }

        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);
            // A disabled bar ignores the wheel, and a zero delta does nothing.
            if (!mWorldEnabled || theValue == 0)
                return;
            // Wheel up (a positive value) moves toward the minimum by one ButtonSpeed per call,
            // whatever the size of the value.
            SetPos(mScrollPos + (theValue > 0 ? -mButtonSpeed : mButtonSpeed));
        }

        #endregion

        #region Attributes

        /// <summary>
        /// The order must follow ScrollBarWidgetAttributes from begin, since an index is begin plus
        /// its place in this array.
        /// </summary>
        protected static readonly string[] mAttrNames = {
            "image", "border", "stretch_mode", "orientation", "range",
            "inc_image", "inc_image_cols", "inc_image_rows",
            "dec_image", "dec_image_cols", "dec_image_rows",
            "thumb_image", "thumb_image_cols", "thumb_image_rows",
            "auto_hide"
        };

        public override int GetAttributeIndex(string theName)
        {
            // Linear search; a name not found here goes to the base widget's attributes.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return (int)ScrollBarWidgetAttributes.begin + i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            // Indices from begin up to end belong to this bar; anything else is passed to the
            // base.
            if (theIndex >= (int)ScrollBarWidgetAttributes.begin && theIndex < (int)ScrollBarWidgetAttributes.end)
                return mAttrNames[theIndex - (int)ScrollBarWidgetAttributes.begin];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // The count is the end of this bar's index block, so it also covers the base indices
            // below begin.
            return (int)ScrollBarWidgetAttributes.end;
        }

        /// <summary>
        /// Enumerations take their name or number; range is "max" or "min,max"; auto_hide is a
        /// number (non-zero is on) or true/false.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((ScrollBarWidgetAttributes)theIndex)
            {
                case ScrollBarWidgetAttributes.image:
                    mImageId = theValue;
                    // Takes a copy of the resource image, so the bar's later cols and rows
                    // settings change only its own image.
                    mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
                    Invalidate();
                    return true;
                case ScrollBarWidgetAttributes.border:
                    mBorder = Common.Convert.ToRectIndent(theValue);
                    return true;
                case ScrollBarWidgetAttributes.stretch_mode:
                    // Enum.Parse ignores case and accepts a name or a number; an unknown name
                    // throws.
                    mStretchMode = (ScrollBarStretchMode)Enum.Parse(typeof(ScrollBarStretchMode), theValue, true);
                    return true;
                case ScrollBarWidgetAttributes.orientation:
                    mOrientation = (ScrollBarOrientation)Enum.Parse(typeof(ScrollBarOrientation), theValue, true);
                    return true;
                case ScrollBarWidgetAttributes.range:
                {
                    // Comma, semicolon and space all separate the values. One value sets 0..max;
                    // an empty value leaves the range unchanged; text that is not a number throws
                    // from Convert.ToInt32.
                    string[] aParts = theValue.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (aParts.Length >= 2)
                        SetRange(System.Convert.ToInt32(aParts[0]), System.Convert.ToInt32(aParts[1]));
                    else if (aParts.Length == 1)
                        SetRange(0, System.Convert.ToInt32(aParts[0]));
                    return true;
                }
                case ScrollBarWidgetAttributes.inc_image:
                    mIncImageId = theValue;
                    mIncImage.Copy(ResourceManager.Singleton.GetImage(mIncImageId));
                    Invalidate();
                    return true;
                case ScrollBarWidgetAttributes.inc_image_cols:
                    mIncImage.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case ScrollBarWidgetAttributes.inc_image_rows:
                    mIncImage.Rows = System.Convert.ToUInt32(theValue);
                    return true;
                case ScrollBarWidgetAttributes.dec_image:
                    mDecImageId = theValue;
                    mDecImage.Copy(ResourceManager.Singleton.GetImage(mDecImageId));
                    Invalidate();
                    return true;
                case ScrollBarWidgetAttributes.dec_image_cols:
                    mDecImage.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case ScrollBarWidgetAttributes.dec_image_rows:
                    mDecImage.Rows = System.Convert.ToUInt32(theValue);
                    return true;
                case ScrollBarWidgetAttributes.thumb_image:
                    mThumbImageId = theValue;
                    mThumbImage.Copy(ResourceManager.Singleton.GetImage(mThumbImageId));
                    Invalidate();
                    return true;
                case ScrollBarWidgetAttributes.thumb_image_cols:
                    mThumbImage.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case ScrollBarWidgetAttributes.thumb_image_rows:
                    mThumbImage.Rows = System.Convert.ToUInt32(theValue);
                    return true;
                case ScrollBarWidgetAttributes.auto_hide:
                {
                    int aNumber;
                    // "0" turns it off and any other integer turns it on; text that is neither an
                    // integer nor true/false throws from bool.Parse.
                    mAutoHide = int.TryParse(theValue, out aNumber) ? aNumber != 0 : bool.Parse(theValue);
                    return true;
                }
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((ScrollBarWidgetAttributes)theIndex)
            {
                case ScrollBarWidgetAttributes.image: theValue = mImageId; return true;
                case ScrollBarWidgetAttributes.border: theValue = Common.Convert.ToString(mBorder); return true;
                case ScrollBarWidgetAttributes.stretch_mode: theValue = mStretchMode.ToString(); return true;
                case ScrollBarWidgetAttributes.orientation: theValue = mOrientation.ToString(); return true;
                // Written as "min,max", which the range setter reads back into the same range.
                case ScrollBarWidgetAttributes.range: theValue = mMinScrollPos + "," + mMaxScrollPos; return true;
                case ScrollBarWidgetAttributes.inc_image: theValue = mIncImageId; return true;
                case ScrollBarWidgetAttributes.inc_image_cols: theValue = mIncImage.Cols.ToString(); return true;
                case ScrollBarWidgetAttributes.inc_image_rows: theValue = mIncImage.Rows.ToString(); return true;
                case ScrollBarWidgetAttributes.dec_image: theValue = mDecImageId; return true;
                case ScrollBarWidgetAttributes.dec_image_cols: theValue = mDecImage.Cols.ToString(); return true;
                case ScrollBarWidgetAttributes.dec_image_rows: theValue = mDecImage.Rows.ToString(); return true;
                case ScrollBarWidgetAttributes.thumb_image: theValue = mThumbImageId; return true;
                case ScrollBarWidgetAttributes.thumb_image_cols: theValue = mThumbImage.Cols.ToString(); return true;
                case ScrollBarWidgetAttributes.thumb_image_rows: theValue = mThumbImage.Rows.ToString(); return true;
                case ScrollBarWidgetAttributes.auto_hide: theValue = mAutoHide ? "1" : "0"; return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            switch ((ScrollBarWidgetAttributes)_index)
            {
                case ScrollBarWidgetAttributes.image: return mImageId == string.Empty;
                case ScrollBarWidgetAttributes.border: return mBorder.IsEmpty;
                case ScrollBarWidgetAttributes.stretch_mode: return mStretchMode == ScrollBarStretchMode.bound;
                case ScrollBarWidgetAttributes.orientation: return mOrientation == ScrollBarOrientation.south;
                // The default range 0..0 is the one Reset sets.
                case ScrollBarWidgetAttributes.range: return mMinScrollPos == 0 && mMaxScrollPos == 0;
                case ScrollBarWidgetAttributes.inc_image: return mIncImageId == string.Empty;
                case ScrollBarWidgetAttributes.inc_image_cols: return mIncImage.Cols == 1;
                case ScrollBarWidgetAttributes.inc_image_rows: return mIncImage.Rows == 1;
                case ScrollBarWidgetAttributes.dec_image: return mDecImageId == string.Empty;
                case ScrollBarWidgetAttributes.dec_image_cols: return mDecImage.Cols == 1;
                case ScrollBarWidgetAttributes.dec_image_rows: return mDecImage.Rows == 1;
                case ScrollBarWidgetAttributes.thumb_image: return mThumbImageId == string.Empty;
                case ScrollBarWidgetAttributes.thumb_image_cols: return mThumbImage.Cols == 1;
                case ScrollBarWidgetAttributes.thumb_image_rows: return mThumbImage.Rows == 1;
                case ScrollBarWidgetAttributes.auto_hide: return !mAutoHide;
            }
            return base.IsDefaultAttribute(_index);
        }

        #endregion
    }
}
