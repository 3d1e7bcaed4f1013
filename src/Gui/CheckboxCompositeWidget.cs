/*
 * A checkbox drawn in two layers. The base image uses the frame for the current state, and a
 * separate check-mark image uses a frame chosen from both the state and the checked flag. While
 * the box is held down, its children are nudged by a press offset and moved back on release. The
 * check mark is drawn centred in the widget unless an explicit image_check_rect is bound, in which
 * case that rectangle is taken relative to the widget's position. OnUpdateState computes the check
 * frame and its source rectangle, and OnUpdateSequence uses them to push both images.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Gui
{
    public class CheckboxCompositeWidget : CheckboxWidget
    {
        public new const string TypeName = "checkbox_composite";

        #region properties

        [BindAttribute("image_check")]
        public string ImageCheckId
        {
            get { return mImageCheckId; }
            // Setting the id loads the image from ResourceManager into the existing Image object
            // and marks the widget for redraw.
            set { mImageCheckId = value; mImageCheck.Copy(ResourceManager.Singleton.GetImage(mImageCheckId)); Invalidate(); }
        }

        /// <summary>
        /// Bound from markup; sets how many frame rows the check image is split into, which
        /// determines which frame indices HasFrame accepts.
        /// </summary>
        [BindAttribute("image_check_rows")]
        protected uint imageRows
        {
            get
            {
                return mImageCheck.Rows;
            }
            set
            {
                mImageCheck.Rows = value;
            }
        }

        [BindAttribute("image_check_cols")]
        protected uint imageCols
        {
            get
            {
                return mImageCheck.Cols;
            }
            set
            {
                mImageCheck.Cols = value;
            }
        }

        public Graphics.Image ImageCheck { get { return mImageCheck; } set { mImageCheck.Copy(value); Invalidate(); } }
        /// <summary>
        /// The guard avoids a redraw when the same rectangle is assigned again.
        /// </summary>
        public Geom2d.Rect ImageCheckRect { get { return mImageCheckRect; } set { if (mImageCheckRect != value) { mImageCheckRect = value; Invalidate(); } } }
        
        public uint ImageCheckFrame { get { return mFrameCheck; } set { if (mFrameCheck != value) { mFrameCheck = value; Invalidate(); } } }

        protected string mImageCheckId = string.Empty;
        protected Graphics.Image mImageCheck = new Graphics.Image();
        protected Geom2d.Rect mImageCheckRect = Geom2d.Rect.Empty;
        /// <summary>
        /// Although bindable, this value is recalculated on every OnUpdateState.
        /// </summary>
        [BindAttribute("image_check_frame")]
        protected uint mFrameCheck = 0;
        [BindAttribute("image_check_rect")]
        protected Geom2d.Rect mCheckRect = Geom2d.Rect.Empty;
        /// <summary>
        /// Distance that children move while the box is pressed; the default is one pixel right and
        /// one pixel down.
        /// </summary>
        [BindAttribute("press_offset")]
        protected Geom2d.Vector mPressOffset = new Geom2d.Vector(1, 1);

        #endregion

        #region overrides

        public override string GetTypeName() { return TypeName; }

        /// <summary>
        /// Copies the check image id, the image and the frame. The source rectangle is rebuilt from
        /// these on the next OnUpdateState.
        /// </summary>
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            CheckboxCompositeWidget aCheckbox = theWidget as CheckboxCompositeWidget;
            if (aCheckbox != null)
            {
                mImageCheckId = aCheckbox.ImageCheckId;
                mImageCheck.Copy(aCheckbox.ImageCheck);
                mFrameCheck = aCheckbox.mFrameCheck;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mImageCheckId = string.Empty;
            mImageCheck.Reset();
            mImageCheckRect = Geom2d.Rect.Empty;
            mFrameCheck = 0;
        }

        public override void OnUpdateState()
        {
            CheckboxState aNext = GetState();

            // aNext is compared with mState before base.OnUpdateState runs, so the shift happens
            // only on the transition into or out of Down. Children therefore move by the offset
            // exactly once and return exactly once.
            if (aNext == CheckboxState.Down && mState != CheckboxState.Down)
                _shiftChilds(mPressOffset);

            if (aNext != CheckboxState.Down && mState == CheckboxState.Down)
                _shiftChilds(-mPressOffset);

            base.OnUpdateState();
            // Each state owns two check frames, unchecked then checked. For example, state 2 while
            // checked gives frame 5. If the image lacks that frame, it falls back to frame 0 or 1.
            mFrameCheck = ((uint)mState) * 2;

            if (mChecked)
                mFrameCheck++;

            if (!mImageCheck.HasFrame(mFrameCheck))
                mFrameCheck = (uint)(mChecked ? 1 : 0);

            if (mImageCheck.IsValid && mFrameCheck != uint.MaxValue)
                mImageCheckRect = mImageCheck.GetFrameRect(mFrameCheck);
        }

        void _shiftChilds(Geom2d.Vector offset)
        {
            ForEachChild(false, delegate(Widget child)
            {
                child.Position += offset;
            });
        }

        public override void OnUpdateSequence()
        {
            if (mImage != null && mImage.IsValid)
            {
                // The base image frame index is the state value itself; a zero-sized frame is not
                // drawn.
                Geom2d.Rect aRect = mImage.GetFrameRect((uint)mState);
                if (aRect.Width != 0 && aRect.Height != 0)
                    Graphics.Sequencer.PushImage(mSequence, WorldRect, mImage, aRect);
            }

            if (mCheckRect.IsEmpty)
            {
                // Рисуем флажок по центру.
                Geom2d.Rect aCheckRect = mImageCheckRect;
                // The check mark is centred using integer halving. For example, a world X of 10, a
                // width of 40 and a check width of 16 give 10 + 20 - 8 = 22.
                aCheckRect.X = (int)WorldRect.X + ((int)WorldRect.Width >> 1) - ((int)mImageCheckRect.Width >> 1);
                aCheckRect.Y = (int)WorldRect.Y + ((int)WorldRect.Height >> 1) - ((int)mImageCheckRect.Height >> 1);
                if (mImageCheck.IsValid)
                    Graphics.Sequencer.PushImage(mSequence, aCheckRect, mImageCheck, mImageCheckRect);
            }
            else
            {
                // Рисуем так, как указал аналитик.
                Geom2d.Rect aCheckRect = mCheckRect;
                // The bound rectangle is relative to the widget, so the world position is added.
                // The source frame is still the one chosen in OnUpdateState.
                aCheckRect.Position += WorldRect.Position;
                if (mImageCheck.IsValid)
                    Graphics.Sequencer.PushImage(mSequence, aCheckRect, mImageCheck, mImageCheckRect);
            }
        }
        #endregion

        #region init
        public CheckboxCompositeWidget()
        {
            if (GetType() == typeof(CheckboxCompositeWidget))
            {
                Reset();
            }
        }
        #endregion
    }
}
