/*
 * Implements a single-line text edit control. mText holds the text with word wrap off, and
 * mTextCursorIndex is the caret's character index. OnUpdateState turns text and caret into a pixel
 * caret offset and a scrolled text rectangle, which OnUpdateSequence renders as text and OnDraw as
 * a caret in its own geometry. Keys, typed characters, mouse clicks and the touch-screen keyboard
 * edit the text and move the caret, and the listener hears changes, caret moves, keys and hover.
 * An IME composition string is kept spliced into mText just before the caret; TextWithoutIme and
 * ImeString add and strip it so edits keep the caret after it.
 */
using System;
using UnityEngine;
using Geom2d;
using Graphics;
using Rect = Geom2d.Rect;
using Font = Graphics.Font;

namespace Gui
{
    public class EditWidget : AnchorWidget
    {

        /// <summary>
        /// Returned by GetTypeName and also used in the key for the caret geometry id.
        /// </summary>
        public const string TypeName = "edit";

        /// <summary>
        /// Caret position as a character index into mText, which includes any IME composition; 0 is
        /// before the first character.
        /// </summary>
        protected int mTextCursorIndex;
        /// <summary>
        /// Caret offset in pixels from the text's left edge: the summed glyph widths of the
        /// characters before mTextCursorIndex, recomputed by UpdateTextCursor.
        /// </summary>
        protected int mTextCursorPos;
        protected bool mTextCursorVisibility;
        /// <summary>
        /// Text bounds relative to the widget. The size comes from the measured text; the position
        /// is chosen by UpdateTextPos and goes left of the indent when long text is scrolled.
        /// </summary>
        protected Rect mTextRect;
        /// <summary>
        /// Blink clock in seconds, wrapped to 0 at twice mTextCursorDelay; mTextCursorDelay is the
        /// length of each visible or hidden phase.
        /// </summary>
        protected float mTextCursorTime;
        protected float mTextCursorDelay;
        protected EditListener mListener;

        protected string mFontId = string.Empty;
        protected string mTextId = string.Empty;
        protected FormattedText mText = new FormattedText();
        protected RectIndent mTextIndent = new RectIndent(0, 0, 0, 0);
        /// <summary>
        /// Touch-screen keyboard opened on focus or click; OnUpdate copies its text back and drops
        /// it once it reports done.
        /// </summary>
        protected TouchScreenKeyboard TouchKeyboard = null;
		/// <summary>
		/// IME composition text currently spliced into mText immediately before the caret; empty
		/// when there is none.
		/// </summary>
		private string imeString = string.Empty;

        /// <summary>
        /// Maximum text length, where 0 means no limit. TextWithoutIme truncates to it, and KeyChar
        /// stops accepting characters once mText reaches it.
        /// </summary>
        public int LengthLimit { get; set;}

        public EditWidget()
        {
            // Reset runs here only for an exact EditWidget instance; a derived type does not get
            // it from this constructor.
            if (this.GetType() == typeof(EditWidget))
                Reset();

            mText.WordWrap = false;
            mText.Width = 0;
        }

        public string FontId
        {
            get
            {
                return mFontId;
            }
            set
            {
                mFontId = value;
                // Resolves the id through ResourceManager right away; the Font property sets the
                // font object without touching this id.
                mText.DefaultFont = ResourceManager.Singleton.GetFont(mFontId);
                Invalidate();
            }
        }

        public Font Font
        {
            get
            {
                return mText.DefaultFont;
            }
            set
            {
                mText.DefaultFont = value;
                Invalidate();
            }
        }

        public string TextId
        {
            get
            {
                return mTextId;
            }
            set
            {
                mTextId = value;
                // Looks the text up by id in TextManager and sets it directly, so LengthLimit and
                // the Changed event are not applied here; UpdateTextCursor clamps the caret on the
                // next state update.
                mText.SetText(Common.TextManager.Singleton[mTextId]);
                Invalidate();
            }
        }

        public string Text
        {
            get
            {
                // The returned string includes any IME composition currently in mText.
                return mText.ToString();
            }
            set
            {
                // The caret goes to 0 first, so TextWithoutIme reinserts a pending composition at
                // the start and leaves the caret after it; composition "ka" and value "xyz" give
                // "kaxyz" with the caret at 2.
                mTextCursorIndex = 0;
                TextWithoutIme = value;
            }
        }

		private string TextWithoutIme {
			get {
				string kText = mText.ToString ();
				// The composition occupies the imeString.Length characters just before the caret,
				// so it is cut out there; text "abXY", composition "XY" and caret 4 give "ab". If
				// the caret index is smaller than the composition length, nothing is removed.
				if (imeString.Length > 0 && kText.Length > 0 && mTextCursorIndex >= imeString.Length) {
					kText = kText.Remove (mTextCursorIndex - imeString.Length, imeString.Length);
				}
				return kText;
			}
			set {
				if (imeString.Length > 0) {
					// Puts the composition back before the caret, clamped to index 0, and moves
					// the caret past it so the composition stays attached to the caret.
					value = value.Insert (Math.Max (0, mTextCursorIndex - imeString.Length), imeString);	
					mTextCursorIndex += imeString.Length;
				}
                // Truncation happens after the composition is inserted, so the limit counts it.
                // The caret clamp, redraw and Changed event happen only when SetText returns true.
                if (mText.SetText(LengthLimit == 0 ? value : value.Substring(0, Math.Min(LengthLimit, value.Length))))
                {
                    // Truncation can leave the caret past the end, so it is pulled back to the new
                    // length.
                    mTextCursorIndex = Math.Min(mTextCursorIndex, mText.Length);
                    Invalidate();
                    if (mListener != null)
                        mListener(this, EditEvent.Changed,Text);
                }
			}
		}

        public Color TextColor
        {
            get
            {
                return mText.DefaultColor;
            }
            set
            {
                // Invalidate runs only when the value actually differs; the alignment, indent and
                // spacing setters below follow the same rule.
                if (mText.DefaultColor != value)
                {
                    mText.DefaultColor = value;
                    Invalidate();
                }
            }
        }

        public HorzAlign TextHorzAlign
        {
            get
            {
                return mText.HAlign;
            }
            set
            {
                if (mText.HAlign != value)
                {
                    mText.HAlign = value;
                    Invalidate();
                }
            }
        }

        public VertAlign TextVertAlign
        {
            get
            {
                return mText.VAlign;
            }
            set
            {
                if (mText.VAlign != value)
                {
                    mText.VAlign = value;
                    Invalidate();
                }
            }
        }

        public RectIndent TextIndent
        {
            get
            {
                return mTextIndent;
            }
            set
            {
                if (mTextIndent != value)
                {
                    mTextIndent = value;
                    Invalidate();
                }
            }
        }

        public int LineSpacing
        {
            get
            {
                return mText.DefaultLineSpacing;
            }
            set
            {
                if (mText.DefaultLineSpacing != value)
                {
                    mText.DefaultLineSpacing = value;
                    Invalidate();
                }
            }
        }

        public int TextCursorIndex
        {
            get
            {
                return mTextCursorIndex;
            }
            set
            {
                // Values below 0 or past mText.Length are ignored with no event; a valid value
                // fires CursorChanged even when it equals the current index.
                if (value >= 0 && value <= mText.Length)
                {
                    mTextCursorIndex = value;
                    if (mListener != null)
                        mListener(this, EditEvent.CursorChanged, mTextCursorIndex);
                    Invalidate();
                }
            }
        }

        public EditListener Listener
        {
            get
            {
                return mListener;
            }
            set
            {
                mListener = value;
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            // The edit-specific fields are copied only when the source is an EditWidget; other
            // widgets get just the base copy.
            var aEdit = theWidget as EditWidget;
            if (aEdit != null)
            {
                // mFontId is assigned directly and the font object is taken from the source, so no
                // ResourceManager lookup happens; mText is cloned rather than reloaded from
                // mTextId.
                this.mFontId = aEdit.FontId;
                this.Font = aEdit.Font;
                this.mTextId = aEdit.TextId;
                this.mText.Clone(aEdit.mText);
                this.mTextIndent = aEdit.TextIndent;
            }

            return this;
        }

        public override void Reset()
        {
            base.Reset();

            // mWantFocus lets the widget take focus; KeyChar drops characters while it is
            // unfocused.
            mWantFocus = true;
            mFontId = string.Empty;
            mTextId = string.Empty;
            mText.Clear();
            mText.IgnoreFormat = true;
            mTextIndent = RectIndent.Empty;
            mTextCursorTime = 0.0f;
            // 0.25 s per blink phase, giving a full visible-plus-hidden cycle of 0.5 s.
            mTextCursorDelay = 0.25f;
            mTextRect = Rect.Empty;
        }

        public override Widget Clone()
        {
            return new EditWidget().Copy(this);
        }

        /// <summary>
        /// Geometry id for the caret rectangle, or -1 while none is allocated.
        /// </summary>
        protected int mCursorGeometry = -1;

        public override void CreateGeometry()
        {
            // Requested only once. The key joins type name, widget name and hash code, so each
            // instance asks for its own id.
            if (mCursorGeometry == -1)
                mCursorGeometry = BatchedRender.Instance.RequestGeometryId(GetTypeName() + ":" + Name + "-" + GetHashCode());

            base.CreateGeometry();
        }

        public override void FreeGeometry()
        {
            if (mCursorGeometry != -1)
            {
                BatchedRender.Instance.FreeGeometryId(mCursorGeometry);
                // Reset to -1 so a later CreateGeometry requests a fresh id and OnDraw stops using
                // the freed one.
                mCursorGeometry = -1;
            }

            base.FreeGeometry();
        }

        public override void OnGrayingChanged(bool bNewGraying)
        {
            if (mCursorGeometry != -1)
            {
                // The factors 0.5 for graying and 2.0 for ungraying are reciprocals, so graying
                // followed by ungraying applies a net factor of 1.
                float aColorFactor = bNewGraying ? 0.5f : 2.0f;
                BatchedRender.Instance.AdjustColor(mCursorGeometry, new Color(aColorFactor, aColorFactor, aColorFactor));
            }

            base.OnGrayingChanged(bNewGraying);
        }

        public override int OnDraw(int nPreviousGeometry)
        {
            int aGeom = base.OnDraw(nPreviousGeometry);

            if (mCursorGeometry != -1)
            {               
                // The caret is one pixel wide and placed at the text origin in world space plus
                // the pixel offset. It is moved one pixel left to sit just before the glyph at the
                // caret, spans the text height, and has WorldRect passed as the clip.
                var aPos = mTextRect.pt00 + mWorldPosition;
                aPos.x += mTextCursorPos - 1;
                // Drawn only in the visible blink phase while focused. Otherwise the geometry is
                // emptied rather than freed, so its id and order remain.
                if (mTextCursorVisibility && mHasFocus)
                {
                    BatchedRender.Instance.SetFillRect(mCursorGeometry, new Rect(aPos.x, aPos.y, 1, mTextRect.Height), Color.white, null, WorldRect);
                }
                else
                {
                    BatchedRender.Instance.SetEmpty(mCursorGeometry);
                }
                // Ordered after the base geometry and returned as this widget's last geometry, so
                // later draws are placed after the caret.
                BatchedRender.Instance.PlaceAfter(mCursorGeometry, aGeom);
                return mCursorGeometry;
            }

            return aGeom;
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            // Order matters: UpdateTextPos needs both the measured size and the caret offset, and
            // UpdateTextCursor clamps the index before summing widths.
            mTextRect.Size = mText.GetTextSize();
            UpdateTextCursor();
            UpdateTextPos();
        }

        public override void OnUpdateSequence()
        {
            // Grows the sequence to at least one entry per character before the text is pushed
            // into it.
            if (mText.Length > mSequence.Capacity)
                mSequence.Capacity = mText.Length;

            var aRect = mTextRect;
            // mTextRect is widget-relative, so it is moved to world space. The pushed text is then
            // clipped to the widget minus the indent, which cuts off scrolled-out parts.
            aRect.Offset(mWorldPosition);
            mText.PushToSequence(mSequence, aRect);
            Sequencer.Clip(mSequence, WorldRect - mTextIndent);

            base.OnUpdateSequence();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // With a 0.25 s delay the caret is visible while the clock is in [0, 0.25) and hidden
            // in [0.25, 0.5). The clock resets to 0 at 0.5, dropping any overshoot.
            mTextCursorTime += theDelta;
            if (mTextCursorTime >= mTextCursorDelay && mTextCursorVisibility)
            {
                mTextCursorVisibility = false;
            }
            if (mTextCursorTime < mTextCursorDelay && !mTextCursorVisibility)
            {
                mTextCursorVisibility = true;
            }
            if (mTextCursorTime >= mTextCursorDelay * 2)
            {
                mTextCursorTime = 0;
            }
            // When the touch keyboard finishes, its text replaces the content through Text, which
            // moves the caret to 0. The listener then receives a Return key event.
            if (TouchKeyboard!=null && TouchKeyboard.done)
            {
                Text = TouchKeyboard.text;
                TouchKeyboard = null;
                if (mListener != null)
                   mListener.Invoke(this, EditEvent.Key, KeyCode.Return);
            }
			// Polled every frame so composition changes show up even without a key event.
			UpdateImeString ();
        }

        public override void MouseEnter()
        {
            base.MouseEnter();

            if (mListener != null)
                mListener(this, EditEvent.MouseEnter, null);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();

            if (mListener != null)
                mListener(this, EditEvent.MouseLeave, null);
        }

        public override void KeyChar(char theChar)
        {
            if (!HasFocus)
                return;

            // Control characters are ignored. The listener first sees each other character as
            // EditEvent.Char and can reject it by returning false.
            if (char.IsControl(theChar) || mListener != null && !mListener(this, EditEvent.Char, theChar))
            {
                return;
            }
            // mText.Length includes any composition, so pending IME text counts against the limit.
            if (LengthLimit != 0 && mText.Length >= LengthLimit)
                return;
			// Worked case: text "abx" with composition "x" and caret 3. Clearing leaves "ab" with
			// caret 2, typing 'c' makes "abc" with caret 3, and the composition "x" is reinserted
			// to give "abcx" with caret 4.
			ImeString = string.Empty;
            // The character is inserted while no composition is in the text, so the caret index
            // refers to committed text only.
            var aResult = mText.ToString().Insert(mTextCursorIndex, theChar.ToString());
            mText.SetText(aResult);
            mTextCursorIndex++;
			// Reads the current composition back in after the new character; the Changed event
			// below reports aResult, which does not contain it.
			ImeString = Input.compositionString;
            if (mListener != null)
            {
                mListener(this, EditEvent.Changed, aResult);
                mListener(this, EditEvent.CursorChanged, mTextCursorIndex);
            }
            Invalidate();
        }

        public override void KeyDown(KeyCode keyCode)
        {
            switch(keyCode)
            {
                case KeyCode.Backspace:
                {
						// The caret moves back first. Removal happens only while the new index is
						// below mText.Length minus the composition length; with no composition
						// that always holds, so the character before the original caret is
						// deleted.
						if (mTextCursorIndex > 0) {
							mTextCursorIndex--;
							if (mTextCursorIndex < mText.Length - imeString.Length) {
								TextWithoutIme = TextWithoutIme.Remove (mTextCursorIndex, 1);
							}
							Invalidate ();
						}
                }
                break;
                case KeyCode.Delete:
                    {
						// Removes the character at the caret without moving the caret, under the
						// same composition-length bound as Backspace; at the end of the text
						// nothing happens.
						if (mTextCursorIndex < mText.Length) {

							if (mTextCursorIndex < mText.Length - imeString.Length) {
								TextWithoutIme = TextWithoutIme.Remove (mTextCursorIndex, 1);
							}
							Invalidate ();
						}
                    }
                    break;
                case KeyCode.LeftArrow:
                {
                    if (mTextCursorIndex > 0)
                    {
                        // The property is used so CursorChanged fires; the bound check keeps the
                        // property from silently ignoring the value.
                        TextCursorIndex--;
                        Invalidate();
                    }
                }
                break;
                case KeyCode.RightArrow:
                {
                    if (mTextCursorIndex < mText.Length)
                    {
                        TextCursorIndex++;
                        Invalidate();
                    }
                }
                break;
                case KeyCode.Home:
                {
                    TextCursorIndex = 0;
                    Invalidate();
                }
                break;
                case KeyCode.End:
                {
                    TextCursorIndex = mText.Length;
                    Invalidate();
                }
                break;
                case KeyCode.Escape:
                {
                    // Escape hands focus to form; the listener still gets the Key event below.
                    Manager.Singleton.SetFocus(form);
                }
                break;
            }
            // Every key, handled or not, is reported to the listener as EditEvent.Key after the
            // switch.
            if (mListener != null)
                mListener(this, EditEvent.Key, keyCode);
        }

        public override void KeyPress(KeyCode keyCode)
        {
            // Repeats are treated exactly like fresh presses, so a held key keeps editing or
            // moving the caret.
            KeyDown(keyCode);
        }

        public override void KeyUp(KeyCode keyCode)
        {
        }

        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);

            // A click first places the caret at the character boundary nearest the click.
            TextCursorIndex = GetIndexAt(thePos);

            // An existing but inactive keyboard is reactivated; otherwise a new one opens with the
            // current text, including any composition.
            if (TouchKeyboard != null && !TouchKeyboard.active)
                TouchKeyboard.active = true;
            else
            {
                TouchKeyboard = TouchScreenKeyboard.Open(Text, TouchScreenKeyboardType.Default);
            }

        }

        public override void GotFocus()
        {
            base.GotFocus();
           
            // imeCompositionMode is cycled Off and On only if it is already On. A touch keyboard
            // then opens unless TouchManager.bMove is true.
            if (UnityEngine.Input.imeCompositionMode == UnityEngine.IMECompositionMode.On) {
                UnityEngine.Input.imeCompositionMode = UnityEngine.IMECompositionMode.Off;
                UnityEngine.Input.imeCompositionMode = UnityEngine.IMECompositionMode.On;
            }
            if (TouchManager.bMove == false)
            {
                TouchKeyboard = TouchScreenKeyboard.Open(Text, TouchScreenKeyboardType.Default);
            }
        }

#region Attribute
        /// <summary>
        /// Names in index order. GetAttributeIndex returns the position here, and SetAttribute,
        /// GetAttribute and IsDefaultAttribute cast that same index to EditWidgetAttributes, with
        /// the font handled under begin.
        /// </summary>
        protected static readonly string[] mAttrNames = { 
            "font", 
            "text", 
            "horz_align",
            "vert_align",
            "color",
            "indent",
            "line_spacing",
            "length_limit"
        };

        public override int GetAttributeIndex(string theName)
        {
            // Linear search of this widget's own names; unknown names go to the base.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName)
                    return i;

            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= 0 && theIndex < mAttrNames.Length)
                return mAttrNames[theIndex];

            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // Counts only this widget's own names.
            return mAttrNames.Length;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((EditWidgetAttributes)theIndex)
            {
                // FontId and TextId go through their properties, which look the id up and
                // invalidate; the remaining cases assign fields directly without calling
                // Invalidate.
                case EditWidgetAttributes.begin:
                    {
                        FontId = theValue;
                        return true;
                    }
                case EditWidgetAttributes.text:
                    {
                        TextId = theValue;
                        return true;
                    }
                case EditWidgetAttributes.horz_align:
                    {
                        // Alignments are stored as integers. Convert.ToInt32 throws
                        // FormatException for non-numeric text, as it also does for line_spacing
                        // and length_limit.
                        mText.HAlign = (HorzAlign)Convert.ToInt32(theValue);
                        return true;
                    }
                case EditWidgetAttributes.vert_align:
                    {
                        mText.VAlign = (VertAlign)Convert.ToInt32(theValue);
                        return true;
                    }
                case EditWidgetAttributes.color:
                    {
                        mText.DefaultColor = Common.Convert.ToColor(theValue);
                        return true;
                    }
                case EditWidgetAttributes.indent:
                    {
                        mTextIndent = Common.Convert.ToRectIndent(theValue);;
                        return true;
                    }
                case EditWidgetAttributes.line_spacing:
                    {
                        mText.DefaultLineSpacing = Convert.ToInt32(theValue);
                        return true;
                    }
                case EditWidgetAttributes.length_limit:
                    {
                        LengthLimit = Convert.ToInt32(theValue);
                        return true;
                    }
            }
            // Indices matching no case fall through to the base.
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((EditWidgetAttributes)theIndex)
            {
                case EditWidgetAttributes.begin:
                    {
                        theValue = mFontId;
                        return true;
                    }
                case EditWidgetAttributes.text:
                    {
                        theValue = mTextId;
                        return true;
                    }
                case EditWidgetAttributes.horz_align:
                    {
                        // Alignments are written back as integers, matching what SetAttribute
                        // parses.
                        theValue = Convert.ToInt32(mText.HAlign).ToString();
                        return true;
                    }
                case EditWidgetAttributes.vert_align:
                    {
                        theValue = Convert.ToInt32(mText.VAlign).ToString();
                        return true;
                    }
                case EditWidgetAttributes.color:
                    {
                        theValue = Common.Convert.ToString(mText.DefaultColor);
                        return true;
                    }
                case EditWidgetAttributes.indent:
                    {
                        theValue = Common.Convert.ToString(mTextIndent);
                        return true;
                    }
                case EditWidgetAttributes.line_spacing:
                    {
                        theValue = mText.DefaultLineSpacing.ToString();
                        return true;
                    }
                case EditWidgetAttributes.length_limit:
                    {
                        theValue = LengthLimit.ToString();
                        return true;
                    }
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            EditWidgetAttributes index = (EditWidgetAttributes)_index;
            switch (index)
            {
                // Defaults are no font or text id, left and top alignment, white colour, an empty
                // indent, line spacing 0 and no length limit.
                case EditWidgetAttributes.begin:
                    return mFontId == string.Empty;
                case EditWidgetAttributes.text:
                    return mTextId == string.Empty;
                case EditWidgetAttributes.horz_align:
                    return mText.HAlign == HorzAlign.left;
                case EditWidgetAttributes.vert_align:
                    return mText.VAlign == VertAlign.top;
                case EditWidgetAttributes.color:
                    return mText.DefaultColor == Color.white;
                case EditWidgetAttributes.indent:
                    return mTextIndent.IsEmpty;
                case EditWidgetAttributes.line_spacing:
                    return mText.DefaultLineSpacing == 0;
                case EditWidgetAttributes.length_limit:
                    return LengthLimit == 0;
            }
            return base.IsDefaultAttribute(_index);
        }

#endregion
        private void UpdateTextCursor()
        {
            mTextCursorPos = 0;
            // Clamped here because TextId can replace the text without adjusting the caret.
            if (mTextCursorIndex > mText.Length)
                mTextCursorIndex = mText.Length;
            var aFont = mText.DefaultFont;
            string aText = mText.ToString();
            // Sums the glyph widths of the characters before the caret; widths 5 and 7 with the
            // caret at 2 give an offset of 12.
            for (int a = 0; a < mTextCursorIndex; a++)
                mTextCursorPos += aFont.GetGlyph(aText[a]).Width;
        }

        private void UpdateTextPos()
        {
            // aRect is the inner area. Text that fits is aligned normally; otherwise it is
            // scrolled so the caret stays between the left indent and Width - right - 1.
            var aRect = LocalRect - mTextIndent;
            if (mTextRect.Width <= aRect.Width)
                mTextRect.Position = GetAlignTextPos();
            else if (mTextRect.pt00.x + mTextCursorPos >= Width - mTextIndent.right - 1)
            {
                // Past the right edge, the caret is put on that edge and the text moves further
                // left by the width right of the caret, capped at half the inner width. Width 100,
                // no indent, text 300 wide at x 0, caret 150: x = 99 - 150 = -51, then -101,
                // leaving the caret at 49.
                var aPos = new Vector(Width - mTextIndent.right - 1 - mTextCursorPos, mTextRect.pt00.y);
                var aX = mTextRect.Width - mTextCursorPos;
                if (aX > 0)
                {
                    if (aX > aRect.Width >> 1)
                        aX = aRect.Width >> 1;
                    aPos.x -= aX;
                }
                mTextRect.Position = aPos;
            }
            else if (mTextCursorPos + mTextRect.pt00.x <= mTextIndent.left)
            {
                // Mirror case at the left edge: the caret goes to the left inner edge and the text
                // moves right by the caret offset, capped at half the inner width, to show text
                // before it.
                var aPos = new Vector(mTextIndent.left - mTextCursorPos, mTextRect.pt00.y);
                var aX = mTextCursorPos;
                if (aX > 0)
                {
                    if (aX > aRect.Width >> 1)
                        aX = aRect.Width >> 1;
                    aPos.x += aX;
                }
                mTextRect.Position = aPos;
            }
            else if (mTextRect.pt00.x >= mTextIndent.left)
                mTextRect.Position = new Vector(mTextIndent.left, mTextRect.pt00.y);
            else if (mTextRect.pt11.x <= Width - mTextIndent.right - 1)
                mTextRect.Position = new Vector(Width - mTextIndent.right - 1 - mTextRect.Width, mTextRect.pt00.y);
        }

        private Vector GetAlignTextPos()
        {
            var aRect = LocalRect - mTextIndent;
            var aPos = aRect.pt00;

            switch (mText.HAlign)
            {
                case HorzAlign.left:
                    break;
                case HorzAlign.center:
                    // Shift binds looser than subtraction, so this is (inner width - text width)
                    // >> 1; an inner width of 100 and a text width of 40 give 30.
                    aPos.x += aRect.Width - mTextRect.Width >> 1;
                    break;
                case HorzAlign.right:
                    aPos.x += aRect.Width - mTextRect.Width;
                    break;
            }

            switch (mText.VAlign)
            {
                case VertAlign.top:
                    break;
                case VertAlign.center:
                    aPos.y += aRect.Height - mTextRect.Height >> 1;
                    break;
                case VertAlign.bottom:
                    aPos.y += aRect.Height - mTextRect.Height;
                    break;
            }

            return aPos;
        }

        private int GetIndexAt(Vector thePos)
        {
            var aFont = mText.DefaultFont;
            string aText = mText.ToString();
            // The click is made relative to the text's left edge, so scrolling is accounted for.
            thePos.x -= mTextRect.pt00.x;
            int aOfs = 0;
            int aCharWidth = 0;
            int aCount = mText.Length;
            for (int a = 0; a < aCount; a++)
            {
                aCharWidth = aFont.GetGlyph(aText[a]).Width;
                aOfs += aCharWidth;
                // Walks the glyphs until one whose right edge reaches the click; a click in its
                // left half returns the index before it, otherwise the index after. With two
                // 10-pixel glyphs, x 14 gives 1 and x 16 gives 2; clicks past the end return the
                // length.
                if (aOfs < thePos.x)
                    continue;
                if (aOfs - (aCharWidth >> 1) > thePos.x)
                    return a;
                return a + 1;
            }
            return aCount;
        }
		
		private void UpdateImeString() {
			// Runs only while focused and only when the composition differs, so an unchanged
			// composition causes no rewrite.
			if (HasFocus && imeString != Input.compositionString) {
				ImeString = Input.compositionString;
				Invalidate ();
			}
		}
		
		private string ImeString {
			get {
				return imeString;
			}
			set {
				// Strips the old composition from before the caret, shifts the caret by the length
				// change and inserts the new one before it; "ab" with caret 2 and new composition
				// "k" gives "abk" with caret 3. SetText is called directly, so the limit, events
				// and Invalidate are left to callers.
				string kText = mText.ToString ();
				if (imeString.Length > 0) {
					kText = kText.Remove (mTextCursorIndex - imeString.Length, imeString.Length);
				}
				mTextCursorIndex += (value.Length - imeString.Length);
				imeString = value;
				if (imeString.Length > 0) {
					kText = kText.Insert (mTextCursorIndex - imeString.Length, imeString);	
				}
				mText.SetText (kText);
			}
		}
	}
}
