/*
 * Extends the button with an icon image and a separate text color for each button state. The icon
 * is drawn aligned inside the button's world rect reduced by an indent. On each state update its
 * own step runs before the base button's: entering Pressed shifts the icon indent by the icon
 * press offset, and leaving Pressed undoes it. On any state change the text color switches to the
 * new state's entry. Icon settings and the four colors are also exposed as numbered string
 * attributes in the order of the name table.
 */
using System;
using UnityEngine;

namespace Gui
{
    public class ButtonExWidget : ButtonWidget
    {
        #region members

        public new const string TypeName = "buttonex";

        protected String mIconId = String.Empty;
        /// <summary>
        /// The icon is filled by copying into this instance rather than replaced, so a reference
        /// obtained from Icon keeps seeing later changes.
        /// </summary>
        protected Graphics.Image mIcon = new Graphics.Image();
        protected Graphics.HorzAlign mIconHorzAlign;
        protected Graphics.VertAlign mIconVertAlign;
        protected Geom2d.RectIndent mIconIndent = Geom2d.RectIndent.Empty;
        /// <summary>
        /// This is added to the icon indent only while pressed. It is separate from the base
        /// button's press offset, which moves the text and children.
        /// </summary>
        protected Geom2d.Vector mIconPressOffset = Geom2d.Vector.Empty;

        /// <summary>
        /// Holds one color per button state, indexed by the state's numeric value. There are four
        /// entries, all white after Reset.
        /// </summary>
        protected Color[] mTextColors = { Color.white, Color.white, Color.white, Color.white };
        #endregion

        #region properties
        /// <summary>
        /// The setter looks the id up in the ResourceManager singleton and copies that image into
        /// mIcon. The Icon setter, by contrast, leaves the id as it is.
        /// </summary>
        public String IconId
        {
            get { return mIconId; }
            set
            {
                mIconId = value;
                mIcon.Copy(ResourceManager.Singleton.GetImage(mIconId));
                Invalidate();
            }
        }
        public Graphics.Image Icon
        {
            get { return mIcon; }
            set
            {
                mIcon.Copy(value);
                Invalidate();
            }
        }
        public Graphics.HorzAlign IconHorzAlign
        {
            get { return mIconHorzAlign; }
            set
            {
                if (mIconHorzAlign != value)
                {
                    mIconHorzAlign = value;
                    Invalidate();
                }
            }
        }
        public Graphics.VertAlign IconVertAlign
        {
            get { return mIconVertAlign; }
            set
            {
                if (mIconVertAlign != value)
                {
                    mIconVertAlign = value;
                    Invalidate();
                }
            }
        }

        public Geom2d.RectIndent IconIndent
        {
            get { return mIconIndent; }
            set
            {
                if (mIconIndent != value)
                {
                    mIconIndent = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// The setter copies element by element up to the shorter length. A two-element array
        /// changes only the first two colors, and extra elements are ignored. The getter returns
        /// the live array, so writing into it changes the colors directly. Neither path updates
        /// TextColor until the next state change.
        /// </summary>
        public Color[] TextColors
        {
            get
            {
                return mTextColors;
            }
            set
            {
                int maxCpy = Math.Min(value.Length, mTextColors.Length);

                for (int i = 0; i < maxCpy; ++i)
                {
                    mTextColors[i] = value[i];
                }
            }
        }
        #endregion

        public ButtonExWidget()
        { 
            if (this.GetType() == typeof(ButtonExWidget))
                Reset(); 
        }

        public override string GetTypeName() { return TypeName; }
        /// <summary>
        /// The colors are copied through the TextColors setter, so this widget keeps its own array
        /// instead of sharing the source's. The copied indent includes any press shift currently
        /// applied on the source.
        /// </summary>
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            ButtonExWidget btnex = theWidget as ButtonExWidget;

            if (btnex != null)
            {
                mIconId = btnex.IconId;
                mIcon.Copy(btnex.Icon);
                mIconHorzAlign = btnex.IconHorzAlign;
                mIconVertAlign = btnex.IconVertAlign;
                mIconIndent = btnex.mIconIndent;
                mIconPressOffset = btnex.mIconPressOffset;
                TextColors = btnex.TextColors;
            }

            return this;
        }
        
        /// <summary>
        /// The base reset runs first, then the icon and colors are restored. The centred alignment
        /// and white colors set here are the values IsDefaultAttribute treats as defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            mIconId = String.Empty;
            mIcon.Reset();
            mIconHorzAlign = Graphics.HorzAlign.center;
            mIconVertAlign = Graphics.VertAlign.center;
            mIconIndent = Geom2d.RectIndent.Empty;
            mIconPressOffset = Geom2d.Vector.Empty;

            for (int i = 0, n = mTextColors.Length; i < n; i++)
            {
                mTextColors[i] = Color.white;
            }
        }
        
        public override Widget Clone()
        {
            return new ButtonExWidget().Copy(this);
        }

        #region IWidgetEventHandler implementation
        /// <summary>
        /// Order matters here. UpdateButtonExState compares GetState with mState before the base
        /// OnUpdateState stores the new state. If it ran afterwards both values would match, and
        /// neither the icon shift nor the text color change would ever happen.
        /// </summary>
        public override void OnUpdateState() { UpdateButtonExState(); base.OnUpdateState(); }
        /// <summary>
        /// The text color is set after the base call, so a widget added while already in some state
        /// starts with that state's color instead of waiting for a change.
        /// </summary>
        public override void OnAddedToParent() 
        { 
            base.OnAddedToParent();
            TextColor = GetTextColor(GetState());
        }
        /// <summary>
        /// The base button draws first. The icon is pushed afterwards into the world rect minus the
        /// current indent, using the frame for the current state.
        /// </summary>
        public override void OnUpdateSequence()
        {
            base.OnUpdateSequence();

            if (mIcon.IsValid)
            {
                Graphics.Sequencer.PushAlignImage(
                    mSequence, 
                    WorldRect - mIconIndent, 
                    mIcon, 
                    GetIconStateRect(mState),
                    mIconHorzAlign,
                    mIconVertAlign);
            }
        }
        #endregion

        #region IWidgetAttributed implementation
        /// <summary>
        /// Table position fixes each attribute's index: the name at position i maps to
        /// ButtonExWidgetAttributes.begin + i. The switches below depend on this order, so a new
        /// name must be appended in step with the enum.
        /// </summary>
        protected static readonly string[] mAttrNames = 
        { 
            "icon",
            "icon_rows", 
            "icon_cols",
            "icon_horz_align",
            "icon_vert_align",
            "icon_indent",
            "icon_press_offset",
            "text_color_normal",
            "text_color_active",
            "text_color_pressed",
            "text_color_disable"
        };

        /// <summary>
        /// If no name in this table matches, lookup falls through to the base classes.
        /// </summary>
        public override int GetAttributeIndex(String theName)
        {
            for (int index = 0; index < mAttrNames.Length; ++index)
            {
                if (mAttrNames[index] == theName)
                {
                    return (int)ButtonExWidgetAttributes.begin + index;
                }
            }

            return base.GetAttributeIndex(theName);
        }

        public override String GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)ButtonExWidgetAttributes.begin && theIndex < (int)ButtonExWidgetAttributes.end)
            {
                return mAttrNames[theIndex - (int)ButtonExWidgetAttributes.begin];
            }

            return base.GetAttributeName(theIndex);
        }

        /// <summary>
        /// This counts only the attributes declared here, end minus begin, not the inherited ones.
        /// </summary>
        public override int GetAttrubuteCount()
        {
            return ((int)ButtonExWidgetAttributes.end - (int)ButtonExWidgetAttributes.begin);
        }

        /// <summary>
        /// The begin case is the icon id and goes through IconId, so the image is loaded as well.
        /// Rows and columns are parsed as unsigned integers and alignments as integer enum values;
        /// the other settings go through Common.Convert. Colors are written only into the per-state
        /// table, so the displayed TextColor stays unchanged until the next state change.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)
        {
            ButtonExWidgetAttributes attr = (ButtonExWidgetAttributes)theIndex;

            switch (attr)
            {
                case ButtonExWidgetAttributes.begin:
                    IconId = theValue;
                    return true;
                case ButtonExWidgetAttributes.icon_rows:
                    mIcon.Rows = Convert.ToUInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_cols:
                    mIcon.Cols = Convert.ToUInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_horz_align:
                    mIconHorzAlign = (Graphics.HorzAlign)Convert.ToInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_vert_align:
                    mIconVertAlign = (Graphics.VertAlign)Convert.ToInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_indent:
                    mIconIndent = Common.Convert.ToRectIndent(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_press_offset:
                    mIconPressOffset = Common.Convert.ToVector(theValue);
                    return true;
                case ButtonExWidgetAttributes.text_color_normal:
                    SetTextColor(ButtonState.Normal, Common.Convert.ToColor(theValue));
                    return true;
                case ButtonExWidgetAttributes.text_color_active:
                    SetTextColor(ButtonState.Active, Common.Convert.ToColor(theValue));
                    return true;
                case ButtonExWidgetAttributes.text_color_pressed:
                    SetTextColor(ButtonState.Pressed, Common.Convert.ToColor(theValue));
                    return true;
                case ButtonExWidgetAttributes.text_color_disable:
                    SetTextColor(ButtonState.Disable, Common.Convert.ToColor(theValue));
                    return true;
            }

            return base.SetAttribute(theIndex, theValue);
        }

        /// <summary>
        /// This mirrors SetAttribute: alignments are written as their integer values, rows and
        /// columns as decimal numbers, and colors are read from the per-state table.
        /// </summary>
        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            ButtonExWidgetAttributes attr = (ButtonExWidgetAttributes)theIndex;

            switch (attr)
            {
                case ButtonExWidgetAttributes.begin:
                    theValue = mIconId;
                    return true;
                case ButtonExWidgetAttributes.icon_rows:
                    theValue = mIcon.Rows.ToString();
                    return true;
                case ButtonExWidgetAttributes.icon_cols:
                    theValue = mIcon.Cols.ToString();
                    return true;
                case ButtonExWidgetAttributes.icon_horz_align:
                    theValue = Convert.ToInt32(mIconHorzAlign).ToString();
                    return true;
                case ButtonExWidgetAttributes.icon_vert_align:
                    theValue = Convert.ToInt32(mIconVertAlign).ToString();
                    return true;
                case ButtonExWidgetAttributes.icon_indent:
                    theValue = Common.Convert.ToString(mIconIndent);
                    return true;
                case ButtonExWidgetAttributes.icon_press_offset:
                    theValue = Common.Convert.ToString(mIconPressOffset);
                    return true;
                case ButtonExWidgetAttributes.text_color_normal:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Normal));
                    return true;
                case ButtonExWidgetAttributes.text_color_active:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Active));
                    return true;
                case ButtonExWidgetAttributes.text_color_pressed:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Pressed));
                    return true;
                case ButtonExWidgetAttributes.text_color_disable:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Disable));
                    return true;
                default:
                    break;
            }

            return base.GetAttribute(theIndex, ref theValue);
        }

        /// <summary>
        /// Each attribute counts as default when it equals the value compared here. The alignments,
        /// indent, offset and colors match what Reset assigns. The indent check sees any press
        /// shift currently applied.
        /// </summary>
        public override bool IsDefaultAttribute(int _index)
        {
            ButtonExWidgetAttributes attr = (ButtonExWidgetAttributes)_index;
            switch (attr)
	        {
                case ButtonExWidgetAttributes.begin:
                    return mIconId == string.Empty;
                case ButtonExWidgetAttributes.icon_rows:
                    return mIcon.Rows == 1;
                case ButtonExWidgetAttributes.icon_cols:
                    return mIcon.Cols == 1;
                case ButtonExWidgetAttributes.icon_horz_align:
                    return mIconHorzAlign == Graphics.HorzAlign.center;
                case ButtonExWidgetAttributes.icon_vert_align:
                    return mIconVertAlign == Graphics.VertAlign.center;
                case ButtonExWidgetAttributes.icon_indent:
                    return mIconIndent == Geom2d.RectIndent.Empty;
                case ButtonExWidgetAttributes.icon_press_offset:
                    return mIconPressOffset == Geom2d.Vector.Empty;
                case ButtonExWidgetAttributes.text_color_normal:
                    return GetTextColor(ButtonState.Normal) == Color.white;
                case ButtonExWidgetAttributes.text_color_active:
                    return GetTextColor(ButtonState.Active) == Color.white;
                case ButtonExWidgetAttributes.text_color_pressed:
                    return GetTextColor(ButtonState.Pressed) == Color.white;
                case ButtonExWidgetAttributes.text_color_disable:
                    return GetTextColor(ButtonState.Disable) == Color.white;
                default:
                    return base.IsDefaultAttribute(_index);
	        }
        }
        #endregion

        /// <summary>
        /// Example: with icon press offset (2,3) and an empty indent, entering Pressed gives Left
        /// 2, Top 3, Right -2, Bottom -3, and leaving subtracts back to zero. The Left+Right and
        /// Top+Bottom sums never change. mState is not written here; the base update does that
        /// afterwards.
        /// </summary>
        protected void UpdateButtonExState()
        {
            ButtonState newState = GetState();
            if (newState != mState)
            {
                if (newState == ButtonState.Pressed && mState != ButtonState.Pressed)
                {
                    mIconIndent.Left += mIconPressOffset.x;
                    mIconIndent.Top += mIconPressOffset.y;
                    mIconIndent.Right -= mIconPressOffset.x;
                    mIconIndent.Bottom -= mIconPressOffset.y;
                }
                if (newState != ButtonState.Pressed && mState == ButtonState.Pressed)
                {
                    mIconIndent.Left -= mIconPressOffset.x;
                    mIconIndent.Top -= mIconPressOffset.y;
                    mIconIndent.Right += mIconPressOffset.x;
                    mIconIndent.Bottom += mIconPressOffset.y;
                }

                TextColor = GetTextColor(newState);
            }
        }

        /// <summary>
        /// The frame is chosen by the state's number. An empty rect falls back to frame 0, so a
        /// single-frame icon serves every state.
        /// </summary>
        private Geom2d.Rect GetIconStateRect(ButtonState theState)
        {
            Geom2d.Rect stateRect = mIcon.GetFrameRect((uint)theState);

            if (stateRect.IsEmpty)
            {
                return mIcon.GetFrameRect(0);
            }

            return stateRect;
        }

        /// <summary>
        /// A state whose number is beyond the table is written to entry 0. Only the table changes,
        /// not the current TextColor.
        /// </summary>
        public void SetTextColor(ButtonState theState, Color theColor)
        {
            int stateIdx = (int)theState;
            if (stateIdx >= mTextColors.Length)
                stateIdx = 0;

            mTextColors[stateIdx] = theColor;
        }

        /// <summary>
        /// This uses the same fallback: any state beyond the table reads entry 0.
        /// </summary>
        public Color GetTextColor(ButtonState theState)
        {
            int stateIdx = (int)theState;
            if (stateIdx >= mTextColors.Length)
                stateIdx = 0;

            return mTextColors[stateIdx];
        }
    }
}
