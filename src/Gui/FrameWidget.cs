/*
 * Draws the widget's image as a frame. OnUpdateSequence pushes mImage through
 * Sequencer.PushImageFrame with the border indent instead of producing the base image sequence.
 * The border is the one attribute added here, numbered from index 4 on top of the base attributes.
 */
using System;
using UnityEngine;
using Graphics;
using Geom2d;

namespace Gui
{
    public class FrameWidget : ImageWidget
    {

        public const string TypeName = "frame";

        /// <summary>
        /// Border indent passed to PushImageFrame; Reset sets it to all zeros.
        /// </summary>
        protected RectIndent mBorder;

        public FrameWidget()
        {
            // Reset runs here only for an exact FrameWidget instance.
            if (this.GetType() == typeof(FrameWidget))
                Reset();
        }

        public RectIndent Border
        {
            get
            {
                return mBorder;
            }
            set
            {
                // Invalidates only on an actual change; SetAttribute writes mBorder without
                // calling Invalidate.
                if (mBorder != value)
                {
                    mBorder = value;
                    Invalidate();
                }
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            var aFrame = theWidget as FrameWidget;
            if (aFrame != null)
            {
                // Only the border is copied here, and only when the source is another FrameWidget.
                this.mBorder = aFrame.Border;
            }

            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mBorder.Set(0, 0, 0, 0);
        }

        public override Widget Clone()
        {
            return new FrameWidget().Copy(this);
        }

        public override void OnUpdateSequence()
        {
            // base.OnUpdateSequence is not called, so this replaces the base sequence, and nothing
            // is pushed while the image is invalid.
            if (mImage.IsValid)
                Sequencer.PushImageFrame(mSequence, WorldRect, mImage, mImageRect, mBorder);
        }

#region Attribute
        /// <summary>
        /// Local names are numbered from 4, so border has index 4; lower indices and unknown names
        /// are left to the base.
        /// </summary>
        protected static readonly string[] mAttrNames = {
            "border",
        };

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return i + 4;

            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= 4 && theIndex < 4 + mAttrNames.Length)
                return mAttrNames[theIndex - 4];

            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // The count includes the 4 lower indices plus this widget's own names.
            return mAttrNames.Length + 4;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((FrameWidgetAttributes)theIndex)
            {
                // GetAttributeIndex gives border index 4, so this case is reached when
                // FrameWidgetAttributes.begin has that value.
                case FrameWidgetAttributes.begin:
                    {
                        mBorder = Common.Convert.ToRectIndent(theValue);
                        return true;
                    }
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((FrameWidgetAttributes)theIndex)
            {
                case FrameWidgetAttributes.begin:
                    {
                        theValue = Common.Convert.ToString(mBorder);
                        return true;
                    }
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            FrameWidgetAttributes index = (FrameWidgetAttributes)_index;
            switch (index)
            {
                // The border counts as default when it is empty, as Reset leaves it.
                case FrameWidgetAttributes.begin:
                    return this.mBorder.IsEmpty;
            }
            return base.IsDefaultAttribute(_index);
        }

#endregion
    }
}
