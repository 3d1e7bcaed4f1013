/*
 * SetValue clamps the value and invalidates the widget. OnUpdateSequence pushes the empty frame
 * over the whole world rect and the full frame clipped to GetFillRect. OnUpdateState recomputes
 * the indicator from the same fill rect in local coordinates. Layout attributes read and write the
 * image, its frame grid, the orientation and the value by name, through indices offset from
 * ProgressWidgetAttributes.begin. Copy and Reset keep the frame indices, orientation and value in
 * step, and Clone builds on both.
 */
using System;
using Geom2d;
using Graphics;

namespace Gui
{
    /// <summary>
    /// Progress bar for a value from 0 to 1. Frame mImageEmptyFrame of the image covers the whole
    /// rect and frame mImageFullFrame covers the filled part, which grows from the side the
    /// orientation names the start of: east fills left to right, west right to left, north bottom
    /// to top, south top to bottom. mIndicatorPosition is the local point at the edge of the fill.
    /// An image with a single frame shows only the filled part.
    /// </summary>
    public class ProgressWidget : AnchorWidget
    {
        public new const string TypeName = "progress";

        // Members protected
        protected string mImageId = string.Empty;
        /// <summary>
        /// The ImageId and Image setters fill this through Copy, so drawing always uses this
        /// widget's own Image object. The Cols and Rows set on it split it into frames.
        /// </summary>
        protected Graphics.Image mImage = new Graphics.Image();
        /// <summary>
        /// No attribute sets the two frame indices, so a layout gets 0 for the empty frame and 1
        /// for the full frame unless Copy brings other values.
        /// </summary>
        protected uint mImageEmptyFrame = 0;
        protected uint mImageFullFrame = 1;
        protected ProgressOrientation mOrientation = ProgressOrientation.east;
        protected float mValue = 0.0f;
        /// <summary>
        /// Holds a real position only after UpdateIndicator, which OnUpdateState calls; Reset puts
        /// it back to Vector.Empty.
        /// </summary>
        protected Vector mIndicatorPosition = Vector.Empty;

        // Properties
        public float Value
        {
            get { return mValue; }
            set { SetValue(value); }
        }

        public string ImageId
        {
            get { return mImageId; }
            set
            {
                mImageId = value;
                // Each set reloads the image from ResourceManager and invalidates the widget, even
                // when the id is the same.
                mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
                Invalidate();
            }
        }

        public Graphics.Image Image
        {
            get { return mImage; }
            set
            {
                mImage.Copy(value);
                Invalidate();
            }
        }

        public ProgressOrientation Orientation
        {
            get { return mOrientation; }
            set
            {
                // Only a real change invalidates the widget.
                if (mOrientation != value)
                {
                    mOrientation = value;
                    Invalidate();
                }
            }
        }

        public Vector IndicatorPosition
        {
            get { return mIndicatorPosition; }
        }

        //------------------------------------------------------------------------

        public ProgressWidget()
        {
            if (GetType() == typeof(ProgressWidget))
                Reset();
        }

        //------------------------------------------------------------------------

        /// <summary>
        /// Sets the value clamped to 0..1.
        /// </summary>
        public virtual void SetValue(float theValue)
        {
            // The value is clamped before it is compared, so 1.5 after 1.0 counts as no change and
            // asks for no redraw; -0.2 becomes 0.
            theValue = Math.Max(0.0f, Math.Min(1.0f, theValue));
            if (mValue != theValue)
            {
                mValue = theValue;
                Invalidate();
            }
        }

        /// <summary>
        /// Places mIndicatorPosition at the edge of the filled part.
        /// </summary>
        public virtual void UpdateIndicator()
        {
            // Uses LocalRect, not WorldRect, so the point is relative to the widget; on the other
            // axis the point is the middle, Height / 2 or Width / 2.
            Rect aFill = GetFillRect(LocalRect);
            switch (mOrientation)
            {
                case ProgressOrientation.east:
                    // An east fill starts at the left, so its moving edge is the far corner pt11;
                    // a west fill starts at the right, so its moving edge is pt00.
                    mIndicatorPosition = new Vector(aFill.pt11.x, Height / 2);
                    break;
                case ProgressOrientation.west:
                    mIndicatorPosition = new Vector(aFill.pt00.x, Height / 2);
                    break;
                case ProgressOrientation.north:
                    // A north fill grows up from the bottom, so its edge is the fill's top at
                    // pt00.y; a south fill grows down, so its edge is pt11.y.
                    mIndicatorPosition = new Vector(Width / 2, aFill.pt00.y);
                    break;
                case ProgressOrientation.south:
                    mIndicatorPosition = new Vector(Width / 2, aFill.pt11.y);
                    break;
            }
        }

        /// <summary>
        /// The part of theRect that mValue fills.
        /// </summary>
        protected Rect GetFillRect(Rect theRect)
        {
            Rect aRect = theRect;
            // Both sizes are computed for every orientation, but only the one along the bar's axis
            // is used. Math.Round rounds halves to even: a width of 5 at value 0.5 gives 2.5,
            // which rounds to 2.
            int aWidth = (int)Math.Round(theRect.Width * mValue);
            int aHeight = (int)Math.Round(theRect.Height * mValue);
            switch (mOrientation)
            {
                case ProgressOrientation.east:
                    aRect.Width = aWidth;
                    break;
                case ProgressOrientation.west:
                    // West keeps the right edge fixed. With X 10, width 200 and value 0.25, aWidth
                    // is 50 and X becomes 10 + 200 - 50 = 160, so the fill spans 160 to 210.
                    aRect.X = theRect.X + theRect.Width - aWidth;
                    aRect.Width = aWidth;
                    break;
                case ProgressOrientation.north:
                    // North keeps the bottom edge fixed in the same way: a height of 40 at value
                    // 0.5 gives aHeight 20, starting 20 below the top.
                    aRect.Y = theRect.Y + theRect.Height - aHeight;
                    aRect.Height = aHeight;
                    break;
                case ProgressOrientation.south:
                    aRect.Height = aHeight;
                    break;
            }
            return aRect;
        }

        //------------------------------------------------------------------------

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            // mIndicatorPosition is not taken from the source; the copy gets its own position at
            // its next OnUpdateState.
            base.Copy(theWidget);
            ProgressWidget aProgress = theWidget as ProgressWidget;
            if (aProgress != null)
            {
                mImageId = aProgress.mImageId;
                mImage.Copy(aProgress.mImage);
                mImageEmptyFrame = aProgress.mImageEmptyFrame;
                mImageFullFrame = aProgress.mImageFullFrame;
                mOrientation = aProgress.mOrientation;
                mValue = aProgress.mValue;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            // These defaults for the id, orientation and value match what IsDefaultAttribute
            // treats as default.
            mImageId = string.Empty;
            mImage.Reset();
            mImageEmptyFrame = 0;
            mImageFullFrame = 1;
            mOrientation = ProgressOrientation.east;
            mValue = 0.0f;
            mIndicatorPosition = Vector.Empty;
        }

        public override Widget Clone()
        {
            // The constructor runs Reset first, so Copy starts from the defaults.
            return new ProgressWidget().Copy(this);
        }

        /// <summary>
        /// Sized to one frame of the image, or to the base size without a valid image.
        /// </summary>
        public override Size GetActualSize()
        {
            if (!mImage.IsValid)
                return base.GetActualSize();
            // Frame 0 sets the size, even when mImageEmptyFrame names a different frame.
            return mImage.GetFrameRect(0).Size;
        }

        //------------------------------------------------------------------------

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            UpdateIndicator();
        }

        public override void OnUpdateSequence()
        {
            if (mImage.IsValid)
            {
                // The empty frame is drawn only when both frames exist. With a single-frame image
                // nothing is drawn under the fill, and the fill uses frame 0.
                bool aHasFullFrame = mImage.HasFrame(mImageFullFrame);
                if (aHasFullFrame && mImage.HasFrame(mImageEmptyFrame))
                    Sequencer.PushImage(mSequence, WorldRect, mImage, mImage.GetFrameRect(mImageEmptyFrame));

                Rect aFill = GetFillRect(WorldRect);
                // At value 0 the fill has no width or height, so no full frame is pushed.
                if (aFill.Width > 0 && aFill.Height > 0)
                {
                    // The full frame is pushed over the whole WorldRect and then clipped to aFill,
                    // which is the last pushed entry at index Count - 1. As the value changes, the
                    // image is cut off rather than squeezed.
                    Sequencer.PushImage(mSequence, WorldRect, mImage, mImage.GetFrameRect(aHasFullFrame ? mImageFullFrame : 0));
                    Sequencer.Clip(mSequence, mSequence.Count - 1, aFill);
                }
            }
            // The base content is sequenced after the bar's images.
            base.OnUpdateSequence();
        }

        //------------------------------------------------------------------------

        protected static readonly string[] mAttrNames = { "image", "image_cols", "image_rows", "orientation", "value" };

        public override int GetAttributeIndex(string theName)
        {
            // Each name maps to begin plus its position, so mAttrNames must keep the order of
            // ProgressWidgetAttributes from image to value. Unknown names go to the base class.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return (int)ProgressWidgetAttributes.begin + i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)ProgressWidgetAttributes.begin && theIndex < (int)ProgressWidgetAttributes.end)
                return mAttrNames[theIndex - (int)ProgressWidgetAttributes.begin];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // Returns the end of this class's index range, which also counts every index below
            // begin.
            return (int)ProgressWidgetAttributes.end;
        }

        /// <summary>
        /// orientation takes its name or number; value is a float with a point.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((ProgressWidgetAttributes)theIndex)
            {
                case ProgressWidgetAttributes.image:
                    ImageId = theValue;
                    return true;
                case ProgressWidgetAttributes.image_cols:
                    mImage.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case ProgressWidgetAttributes.image_rows:
                    mImage.Rows = System.Convert.ToUInt32(theValue);
                    return true;
                case ProgressWidgetAttributes.orientation:
                    // Enum.Parse ignores case here and also accepts a number string such as "2";
                    // an unknown name throws.
                    mOrientation = (ProgressOrientation)Enum.Parse(typeof(ProgressOrientation), theValue, true);
                    return true;
                case ProgressWidgetAttributes.value:
                    // The invariant culture makes "0.5" parse the same under any system locale;
                    // SetValue then clamps the result.
                    SetValue(System.Convert.ToSingle(theValue, System.Globalization.CultureInfo.InvariantCulture));
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((ProgressWidgetAttributes)theIndex)
            {
                case ProgressWidgetAttributes.image:
                    theValue = mImageId;
                    return true;
                case ProgressWidgetAttributes.image_cols:
                    theValue = mImage.Cols.ToString();
                    return true;
                case ProgressWidgetAttributes.image_rows:
                    theValue = mImage.Rows.ToString();
                    return true;
                case ProgressWidgetAttributes.orientation:
                    theValue = mOrientation.ToString();
                    return true;
                case ProgressWidgetAttributes.value:
                    // Written in the invariant culture so that SetAttribute reads it back
                    // unchanged.
                    theValue = mValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            switch ((ProgressWidgetAttributes)_index)
            {
                case ProgressWidgetAttributes.image:
                    // The defaults are no image, a 1 by 1 grid, east and 0.
                    return mImageId == string.Empty;
                case ProgressWidgetAttributes.image_cols:
                    return mImage.Cols == 1;
                case ProgressWidgetAttributes.image_rows:
                    return mImage.Rows == 1;
                case ProgressWidgetAttributes.orientation:
                    return mOrientation == ProgressOrientation.east;
                case ProgressWidgetAttributes.value:
                    return mValue == 0.0f;
            }
            return base.IsDefaultAttribute(_index);
        }
    }
}
