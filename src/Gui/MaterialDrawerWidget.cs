/*
 * Draws the widget's image with an alpha that pulses along a cosine curve, either through a
 * Material built from a shader name or, with no material, through the sequencer colour overlay
 * that ImageWidget uses. Attributes and Copy set the configuration, and OnAddedToForm starts
 * playback when autostart is on. OnUpdate advances the clock and uses up cycles at each period
 * boundary. UpdateGeometry and OnUpdateSequence then read GetIntensity to fade the colour. The
 * material is created lazily and dropped whenever the shader name changes, so the next draw builds
 * a new one.
 */
using System;
using UnityEngine;
using Geom2d;
using Graphics;

namespace Gui
{
    /// <summary>
    /// Image drawn through a material of its own (shader attribute) that pulses, used for glows.
    /// One cycle lasts period seconds: the colour's alpha rises from 0 to full and falls back,
    /// starting offset seconds into the cycle. StartAnimation plays a number of cycles (-1 without
    /// end); a widget that does not play draws nothing. With autostart it plays cycles on
    /// creation.
    /// </summary>
    public class MaterialDrawerWidget : ImageWidget
    {
        public new const string TypeName = "materialdrawer";

        protected string mShaderName = string.Empty;
        /// <summary>
        /// Built by GetMaterial on first use; null means not yet built or the shader was not found.
        /// </summary>
        protected Material mMaterial;
        protected Color mColor = Color.white;
        protected bool mAutoStart;
        protected int mCycles = -1;
        protected float mPeriod = 1.0f;
        /// <summary>
        /// StartAnimation sets the clock to this value, and OnUpdate measures cycle boundaries from
        /// it.
        /// </summary>
        protected float mOffset;

        /// <summary>
        /// Playback state below is runtime only; Copy leaves it alone and Reset clears it.
        /// </summary>
        protected bool mPlaying;
        protected bool mStopAtCycleEnd;
        /// <summary>
        /// A negative count is never decremented by OnUpdate, so only a stop ends such a run.
        /// </summary>
        protected int mCyclesLeft;
        protected float mTime;

        public bool IsPlaying
        {
            get { return mPlaying; }
        }

        public Color Color
        {
            get { return mColor; }
            set
            {
                mColor = value;
                Invalidate();
            }
        }

        public float Period
        {
            get { return mPeriod; }
            set { mPeriod = value; }
        }

        public string ShaderName
        {
            get { return mShaderName; }
            set
            {
                mShaderName = value;
                // Dropping the material makes the next GetMaterial look up the new shader.
                mMaterial = null;
                Invalidate();
            }
        }

        public MaterialDrawerWidget()
        {
            // Reset is virtual, so calling it here for a derived type would run an override before
            // that type's constructor.
            if (GetType() == typeof(MaterialDrawerWidget))
                Reset();
        }

        //------------------------------------------------------------------------

        /// <summary>
        /// Plays theCycles cycles from the start offset; -1 plays until stopped.
        /// </summary>
        public void StartAnimation(int theCycles)
        {
            // Zero cycles leaves the current state untouched, playing or not.
            if (theCycles == 0)
                return;
            mCyclesLeft = theCycles;
            // With period 2 and offset 0.5 the phase starts at 0.25, so intensity starts at 0.5.
            mTime = mOffset;
            mPlaying = true;
            mStopAtCycleEnd = false;
            Invalidate();
        }

        /// <summary>
        /// Stops at once, or with theImmediately false at the end of the current cycle.
        /// </summary>
        public void StopAnimation(bool theImmediately = true)
        {
            if (!mPlaying)
                return;
            if (theImmediately)
            {
                mPlaying = false;
                Invalidate();
            }
            else
            {
                // OnUpdate checks this flag at the next cycle boundary.
                mStopAtCycleEnd = true;
            }
        }

        /// <summary>
        /// Alpha factor of the current moment: 0 at a cycle start and end, 1 in its middle.
        /// </summary>
        protected float GetIntensity()
        {
            // A zero or negative period gives a steady full alpha while playing.
            if (!mPlaying || mPeriod <= 0)
                return mPlaying ? 1.0f : 0.0f;
            // With period 1: time 0.25 gives 0.5, time 0.5 gives 1, and time 1.0 gives 0. A
            // negative time keeps its sign under %, but cosine is even, so the intensity is the
            // same.
            float aPhase = (mTime % mPeriod) / mPeriod;
            return 0.5f - 0.5f * Mathf.Cos(aPhase * 2.0f * Mathf.PI);
        }

        protected Material GetMaterial()
        {
            // While the shader cannot be found, each call repeats the lookup and returns null.
            if (mMaterial == null && !string.IsNullOrEmpty(mShaderName))
            {
                Shader aShader = Shader.Find(mShaderName);
                if (aShader != null)
                    mMaterial = new Material(aShader);
            }
            return mMaterial;
        }

        //------------------------------------------------------------------------

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            MaterialDrawerWidget aDrawer = theWidget as MaterialDrawerWidget;
            if (aDrawer != null)
            {
                mShaderName = aDrawer.mShaderName;
                // Each copy builds its own Material on first use instead of sharing the source's.
                mMaterial = null;
                mColor = aDrawer.mColor;
                mAutoStart = aDrawer.mAutoStart;
                mCycles = aDrawer.mCycles;
                mPeriod = aDrawer.mPeriod;
                mOffset = aDrawer.mOffset;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            mShaderName = string.Empty;
            mMaterial = null;
            mColor = Color.white;
            mAutoStart = false;
            mCycles = -1;
            mPeriod = 1.0f;
            mOffset = 0;
            mPlaying = false;
            mStopAtCycleEnd = false;
            mCyclesLeft = 0;
            mTime = 0;
        }

        public override Widget Clone()
        {
            return new MaterialDrawerWidget().Copy(this);
        }

        public override void OnAddedToForm()
        {
            base.OnAddedToForm();
            // With the default mCycles of -1 it plays without end; a value of 0 starts nothing.
            if (mAutoStart && !mPlaying)
                StartAnimation(mCycles);
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (!mPlaying)
                return;

            float aOld = mTime;
            mTime += theDelta;
            if (mPeriod > 0)
            {
                // Each cycle boundary crossed since the last frame uses up a cycle.
                int aEnded = (int)Math.Floor((mTime - mOffset) / mPeriod) - (int)Math.Floor((aOld - mOffset) / mPeriod);
                // The loop exits early once a cycle count of zero or a pending stop has ended
                // playback.
                for (int i = 0; i < aEnded && mPlaying; ++i)
                {
                    if (mCyclesLeft > 0)
                        --mCyclesLeft;
                    if (mCyclesLeft == 0 || mStopAtCycleEnd)
                        mPlaying = false;
                }
            }
            // Redraws every frame while playing so the new intensity reaches the geometry.
            Invalidate();
        }

        /// <summary>
        /// Without a material the image is drawn as by ImageWidget, faded by the pulse.
        /// </summary>
        public override void OnUpdateSequence()
        {
            // With a material, UpdateGeometry does the drawing. When not playing, the base
            // sequence update is skipped as well.
            if (GetMaterial() != null || !mPlaying)
                return;
            base.OnUpdateSequence();
            Color aColor = mColor;
            aColor.a *= GetIntensity();
            Sequencer.OverlayColor(mSequence, aColor);
        }

        public override void UpdateGeometry()
        {
            Material aMaterial = GetMaterial();
            // Without a material, or with BasicGeometryId at -1, ImageWidget's own geometry is
            // used.
            if (aMaterial == null || BasicGeometryId == -1)
            {
                base.UpdateGeometry();
                return;
            }
            if (!mPlaying)
            {
                // Clearing the geometry slot hides the glow between runs.
                BatchedRender.Instance.SetEmpty(BasicGeometryId);
                return;
            }
            // Without a valid image the material keeps whatever texture it had.
            if (mImage.IsValid)
                aMaterial.mainTexture = mImage.Texture;
            Color aColor = mColor;
            aColor.a *= GetIntensity();
            aMaterial.color = aColor;
            // The faded colour goes both to the material and to the fill rect, clipped to
            // mWorldClippingRect.
            BatchedRender.Instance.SetFillRect(BasicGeometryId, WorldRect, aColor, aMaterial, mWorldClippingRect);
        }

        //------------------------------------------------------------------------

        protected static readonly string[] mDrawerAttrNames = { "shader", "color", "autostart", "cycles", "period", "offset" };

        /// <summary>
        /// An index is begin plus the position in mDrawerAttrNames; for example, "period" maps to
        /// begin + 4. Names not in the list go to the base class.
        /// </summary>
        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mDrawerAttrNames.Length; ++i)
                if (mDrawerAttrNames[i] == theName)
                    return (int)MaterialDrawerWidgetAttributes.begin + i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            // The range is begin inclusive to end exclusive, matching the indexes
            // GetAttributeIndex returns.
            if (theIndex >= (int)MaterialDrawerWidgetAttributes.begin && theIndex < (int)MaterialDrawerWidgetAttributes.end)
                return mDrawerAttrNames[theIndex - (int)MaterialDrawerWidgetAttributes.begin];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // The count is the enum's end value and covers every index below it.
            return (int)MaterialDrawerWidgetAttributes.end;
        }

        /// <summary>
        /// Numbers use a point; autostart is a number (non-zero is on) or true/false.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)
        {
            // The invariant culture reads "0.5" the same on every system locale.
            System.Globalization.CultureInfo aCulture = System.Globalization.CultureInfo.InvariantCulture;
            switch ((MaterialDrawerWidgetAttributes)theIndex)
            {
                case MaterialDrawerWidgetAttributes.shader:
                    // Goes through the property so the old material is dropped.
                    ShaderName = theValue;
                    return true;
                case MaterialDrawerWidgetAttributes.color:
                    mColor = Common.Convert.ToColor(theValue);
                    return true;
                case MaterialDrawerWidgetAttributes.autostart:
                {
                    int aNumber;
                    // "2" turns it on and "0" off. Text that is not a number goes to bool.Parse,
                    // which accepts true/false and throws FormatException on anything else.
                    mAutoStart = int.TryParse(theValue, out aNumber) ? aNumber != 0 : bool.Parse(theValue);
                    return true;
                }
                case MaterialDrawerWidgetAttributes.cycles:
                    // Convert.ToInt32 throws on text that is not an integer.
                    mCycles = System.Convert.ToInt32(theValue, aCulture);
                    return true;
                case MaterialDrawerWidgetAttributes.period:
                    mPeriod = System.Convert.ToSingle(theValue, aCulture);
                    return true;
                case MaterialDrawerWidgetAttributes.offset:
                    mOffset = System.Convert.ToSingle(theValue, aCulture);
                    return true;
            }
            // Indexes outside the drawer's own attributes fall through to ImageWidget.
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            System.Globalization.CultureInfo aCulture = System.Globalization.CultureInfo.InvariantCulture;
            switch ((MaterialDrawerWidgetAttributes)theIndex)
            {
                case MaterialDrawerWidgetAttributes.shader:
                    theValue = mShaderName;
                    return true;
                case MaterialDrawerWidgetAttributes.color:
                    theValue = Common.Convert.ToString(mColor);
                    return true;
                case MaterialDrawerWidgetAttributes.autostart:
                    // Written as "1"/"0", which SetAttribute reads back through its integer path.
                    theValue = mAutoStart ? "1" : "0";
                    return true;
                case MaterialDrawerWidgetAttributes.cycles:
                    theValue = mCycles.ToString(aCulture);
                    return true;
                case MaterialDrawerWidgetAttributes.period:
                    // Invariant formatting lets the value round-trip through SetAttribute.
                    theValue = mPeriod.ToString(aCulture);
                    return true;
                case MaterialDrawerWidgetAttributes.offset:
                    theValue = mOffset.ToString(aCulture);
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            // Each case compares with the value Reset assigns.
            switch ((MaterialDrawerWidgetAttributes)_index)
            {
                case MaterialDrawerWidgetAttributes.shader:
                    return mShaderName == string.Empty;
                case MaterialDrawerWidgetAttributes.color:
                    return mColor == Color.white;
                case MaterialDrawerWidgetAttributes.autostart:
                    return !mAutoStart;
                case MaterialDrawerWidgetAttributes.cycles:
                    return mCycles == -1;
                case MaterialDrawerWidgetAttributes.period:
                    return mPeriod == 1.0f;
                case MaterialDrawerWidgetAttributes.offset:
                    return mOffset == 0;
            }
            return base.IsDefaultAttribute(_index);
        }
    }
}
