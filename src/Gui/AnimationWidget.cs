/*
 * Plays frames from a grid image by advancing a fractional frame counter with elapsed time.
 * mFFrame accumulates time multiplied by fps. The whole frame mFrame, inherited from the image
 * widget, changes only when the counter crosses into a new whole number, and that change triggers
 * a redraw. Drawing takes its frame rect from the fractional counter truncated to an integer. Fps,
 * play and loop are also exposed as string attributes numbered after the image widget's own
 * attributes.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Gui
{
    public class AnimationWidget : ImageWidget
    {
        public new const string TypeName = "animation";

        public AnimationWidget()
        {
            if (this.GetType() == typeof(AnimationWidget))
                Reset();
        }

        #region properties

        public float Fps
        {
            get
            {
                return mFps;
            }
            set { mFps = value; }
        }

        /// <summary>
        /// Setting true always restarts from frame 0, even if already playing. Setting false only
        /// pauses and keeps the current position.
        /// </summary>
        public bool IsPlay
        {
            get
            {
                return mIsPlay;
            }
            set
            {
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        public bool Loop
        {
            get
            {
                return mLoop;
            }
            set { mLoop = value; }
        }

        /// <summary>
        /// The value is the position as a fraction of the last frame index. Example: a 4x2 grid has
        /// 8 frames and last index 7, so mFFrame 3.5 reads as 0.5. The setter clamps only below 0,
        /// so values above 1 run past the last frame.
        /// </summary>
        public float Value
        {
            get
            {
                if (mImage.IsValid)
                    return mFFrame / (mImage.Rows * mImage.Cols - 1);
                return 0;
            }
            set
            {
                float frame = value;
                if (frame < 0)
                    frame = 0;
                mFFrame = frame * (mImage.Rows * mImage.Cols - 1);
                Invalidate();
            }
        }
        #endregion

        public override string GetTypeName() { return TypeName; }
        /// <summary>
        /// The fractional counter is rebuilt from the source's whole frame, so any fraction is
        /// dropped. The play flag is copied directly rather than through Start, so the copied
        /// position is not reset.
        /// </summary>
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            AnimationWidget aw = theWidget as AnimationWidget;

            if (aw != null)
            {
                mFps = aw.Fps;
                mFFrame = (float)aw.ImageFrame;
                mIsPlay = aw.IsPlay;
                mLoop = aw.Loop;
            }

            return this;
        }

        public override void Reset()
        {
            base.Reset();
            mFps = 0f;
            mFFrame = 0f;
            mIsPlay = false;
            mLoop = true;
        }

        public override Widget Clone()
        {
            return new AnimationWidget().Copy(this);
        }

        /// <summary>
        /// Example: fps 10 and delta 0.25 add 2.5 frames. When the whole part changes, a
        /// non-looping animation whose previous whole frame was already at or past the last index
        /// is clamped to it and stopped. Otherwise mFrame takes the new whole part. Because the
        /// check reads mFrame before updating it, the stop happens on the crossing after the last
        /// frame is reached.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (mIsPlay)
            {
                mFFrame += theDelta * mFps;
                if (mFrame != (uint)mFFrame)
                {
                    if (mLoop == false && mFrame >= mImage.Cols * mImage.Rows - 1)
                    {
                        mFrame = mImage.Cols * mImage.Rows - 1;
                        mFFrame = (float)mFrame;
                        Stop();
                    }
                    else
                    {
                        mFrame = (uint)mFFrame;
                    }
                    Invalidate();
                }
            }
        }

        public override void OnUpdateSequence()
        {
            if (mImage.IsValid)
            {
                Graphics.Sequencer.PushImage(mSequence, WorldRect, mImage, mImage.GetFrameRect((uint)mFFrame));
            }
        }

        /// <summary>
        /// Table order fixes the numbering: the name at position i gets index
        /// ImageWidgetAttributes.end + i. The switches below treat begin as the first entry, fps.
        /// </summary>
        protected static readonly string[] mAttrNames = { "fps", "is_play", "loop" };

        public override int GetAttributeIndex(string theName)
        {
            for (int index = 0; index < mAttrNames.Length; ++index)
            {
                if (mAttrNames[index] == theName)
                {
                    return index + (int)ImageWidgetAttributes.end;
                }
            }

            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)ImageWidgetAttributes.end && theIndex < (int)AnimationWidgetAttributes.end)
            {
                return mAttrNames[theIndex - (int)ImageWidgetAttributes.end];
            }
            return base.GetAttributeName(theIndex);
        }

        /// <summary>
        /// This returns the upper bound of the index range, which also counts the inherited
        /// attributes.
        /// </summary>
        public override int GetAttrubuteCount()
        {
            return ((int)AnimationWidgetAttributes.end);
        }

        /// <summary>
        /// Fps is parsed with the invariant culture, so a decimal point is read the same under any
        /// locale. is_play and loop are parsed as unsigned integers, where any nonzero value means
        /// true. Setting is_play here only sets the flag and does not reset the frame as Start
        /// does.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)
        {
            AnimationWidgetAttributes attr = (AnimationWidgetAttributes)theIndex;
            switch (attr)
            {
                case AnimationWidgetAttributes.begin:
                    mFps = Convert.ToSingle(theValue, CultureInfo.InvariantCulture);
                    return true;
                case AnimationWidgetAttributes.is_play:
                    mIsPlay = Convert.ToUInt32(theValue) != 0 ? true : false;
                    return true;
                case AnimationWidgetAttributes.loop:
                    mLoop = Convert.ToUInt32(theValue) != 0 ? true : false;
                    return true;
            }

            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            AnimationWidgetAttributes attr = (AnimationWidgetAttributes)theIndex;
            switch (attr)
            {
                case AnimationWidgetAttributes.begin:
                    theValue = mFps.ToString(CultureInfo.InvariantCulture);
                    return true;
                case AnimationWidgetAttributes.is_play:
                    theValue = mIsPlay ? "1" : "0";
                    return true;
                case AnimationWidgetAttributes.loop:
                    theValue = mLoop ? "1" : "0";
                    return true;
            }

            return base.GetAttribute(theIndex, ref theValue);
        }

        /// <summary>
        /// The defaults are fps 0, not playing and looping on, matching the values Reset assigns.
        /// </summary>
        public override bool IsDefaultAttribute(int _index) 
        {
            bool isDefault = true;
            AnimationWidgetAttributes attr = (AnimationWidgetAttributes)_index;
            switch (attr)
            {
                case AnimationWidgetAttributes.begin:
                    return mFps == 0f ? true : false;
                case AnimationWidgetAttributes.is_play:
                    return mIsPlay == false ? true : false;
                case AnimationWidgetAttributes.loop:
                    return mLoop == isDefault ? true : false;
                default:
                    return base.IsDefaultAttribute(_index);
            }
        }

        /// <summary>
        /// Both counters return to zero so playback begins at the first frame.
        /// </summary>
        public void Start()
        {
            mFFrame = 0;
            mFrame = 0;
            mIsPlay = true;

        }

        public void Stop()
        {
            mIsPlay = false;
        }

        #region protected members
        protected float mFFrame;
        protected float mFps = 0;
        protected bool mIsPlay = false;
        protected bool mLoop = true;
        #endregion //protected members
    }
}
