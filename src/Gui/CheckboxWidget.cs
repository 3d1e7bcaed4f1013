/*
 * Implements a checkbox drawn from an icon image. Pointer events update the hover and press flags,
 * and OnUpdateState turns those flags and the checked flag into a frame index. A button release
 * over the enabled widget flips the checked flag and reports Changed. Events go first to the
 * owning form, then to the listener delegate. The one own attribute, "tooltip", stores the tooltip
 * text id.
 */
using UnityEngine;
using Geom2d;
using Graphics;

namespace Gui
{
    public class CheckboxWidget : IconWidget, IToolTipOwner
    {
        public const string TypeName = "checkbox";

        protected CheckboxState mState = CheckboxState.Normal;
        protected CheckboxListener mListener;

        protected bool mChecked;
        protected object _userData = null;

        [Widget.Bind("sound")]
        public string sound;

        protected ToolTipData mToolTip = new ToolTipData();

        /// <summary>
        /// Reset runs only for this exact type; derived classes call their own Reset after their
        /// setup.
        /// </summary>
        public CheckboxWidget() {
            if (GetType() == typeof(CheckboxWidget)) {
                Reset();
            }
        }

        protected static readonly string[] mAttrNames = new string[] {
            "tooltip"
        };

        /// <summary>
        /// Invalidates only on a real change. MouseButtonUp flips mChecked directly and relies on
        /// its own Invalidate call.
        /// </summary>
        public bool Checked { get { return mChecked; } set { if (mChecked != value) { mChecked = value; Invalidate(); } } }
        // интерфейс IToolTipOwner
        public ToolTipData ToolTip { get { return mToolTip; } }
        public CheckboxListener Listener { get { return mListener; } set { mListener = value; } }
        public object UserData { get { return _userData; } set { _userData = value; } }

        public override string GetTypeName() {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget) {
            // базовые свойства
            base.Copy(theWidget);
            // свойства конкртеного виджета
            CheckboxWidget aSrc = theWidget as CheckboxWidget;
            if (aSrc != null) {
               
            }
            return this;
        }

        /// <summary>
        /// Clears the state, listener and checked flag. UserData and the tooltip text id are left
        /// as they are.
        /// </summary>
        public override void Reset() {
            base.Reset();
            mState = CheckboxState.Normal;
            mListener = null;
            mChecked = false;
        }

        public override Widget Clone() {
            return new CheckboxWidget().Copy(this);
        }

        /// <summary>
        /// The state is computed first because GetStateFrame builds the frame index from it
        /// together with the checked flag.
        /// </summary>
        public override void OnUpdateState() {
            base.OnUpdateState();
            mState = GetState();
            mFrame = GetStateFrame(mState);
        }

        public override void MouseEnter() {
            base.MouseEnter();
            Invalidate();
            raiseCheckboxEvent(CheckboxEvent.MouseEnter);
        }

        public override void MouseLeave() {
            base.MouseLeave();
            Invalidate();
            raiseCheckboxEvent(CheckboxEvent.MouseLeave);
        }

        public override void MouseButtonDown(KeyCode theKey, Vector thePos) {
            base.MouseButtonDown(theKey, thePos);
            Invalidate();
        }

        /// <summary>
        /// Toggles only if the pointer is still over the widget on release and the widget is
        /// enabled in the world, so moving off before releasing cancels the toggle.
        /// </summary>
        public override void MouseButtonUp(KeyCode theKey, Vector thePos) {
            base.MouseButtonUp(theKey, thePos);
            Invalidate();
            if (mIsMouseOver && mWorldEnabled) {
                mChecked = !mChecked;
                raiseCheckboxEvent(CheckboxEvent.Changed);
            }            
        }

        public override int GetAttributeIndex(string theName) {
            for (int i = 0; i < mAttrNames.Length; i++) {
                if (mAttrNames[i] == theName) {
                    return (int)CheckboxWidgetAttributes.begin + i;
                }
            }
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex) {
            if (theIndex >= (int)CheckboxWidgetAttributes.begin &&
                theIndex < (int)CheckboxWidgetAttributes.end) {
                return mAttrNames[theIndex - (int)CheckboxWidgetAttributes.begin];
            }
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount() {
            return (int)CheckboxWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue) {
            CheckboxWidgetAttributes aIndex = (CheckboxWidgetAttributes)theIndex;
            switch (aIndex) {
                case CheckboxWidgetAttributes.begin:
                    mToolTip.TextId = theValue;
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue) {
            CheckboxWidgetAttributes aIndex = (CheckboxWidgetAttributes)theIndex;
            switch (aIndex) {
                case CheckboxWidgetAttributes.begin:
                    theValue = mToolTip.TextId;
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index) {
            CheckboxWidgetAttributes aIndex = (CheckboxWidgetAttributes)_index;
            switch (aIndex) {
                case CheckboxWidgetAttributes.begin:
                    return mToolTip.TextId == string.Empty;
            }
            return base.IsDefaultAttribute(_index);
        }

        /// <summary>
        /// Disabled takes priority over every other state. A press held while the pointer is
        /// outside gives Normal.
        /// </summary>
        protected CheckboxState GetState() {
            if (!mWorldEnabled) {
                return CheckboxState.Disable;
            }
            if (mIsMouseOver && !mIsMouseDown) {
                return CheckboxState.Active;
            }
            if (mIsMouseDown && mIsMouseOver) {
                return CheckboxState.Down;
            }
            return CheckboxState.Normal;
        }

        /// <summary>
        /// Frames come in pairs per state: index = state value × 2, plus 1 when checked. Example:
        /// state value 2 and checked gives frame 5. If the image lacks that frame, it falls back to
        /// frame 0 or 1, so a two-frame image still shows unchecked and checked.
        /// </summary>
        private uint GetStateFrame(CheckboxState theState) {
            uint aState = (uint)theState << 1;
            if (mChecked) {
                aState++;
            }

            if (!mImage.HasFrame(aState)) {
                aState = mChecked ? (uint)1 : (uint)0;
            }
            return aState;
        }

        /// <summary>
        /// The form is notified before the listener, and either may be absent.
        /// </summary>
        public void raiseCheckboxEvent(CheckboxEvent checkboxEvent) {
            if (form != null) {
                form.OnCheckboxEvent(this, checkboxEvent);
            }
            if (Listener != null) {
                Listener(this, checkboxEvent);
            }
        }

        /// <summary>
        /// Explicit interface member that reports the widget's own hover flag.
        /// </summary>
        bool IToolTipOwner.IsMouseOver { get { return this.IsMouseOver; } }
    } // CheckboxWidget class

} // Gui namespace
