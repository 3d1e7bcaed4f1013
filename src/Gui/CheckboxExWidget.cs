/*
 * Extends the checkbox with a rich-text label held in a child RichTextWidget. The label's text
 * properties, its attributes and Format are all forwarded to that child, while the checkbox keeps
 * drawing the state image. On each state update the label gets the widget's local rect minus a
 * strip the size of image frame 0, cut from the side the alignment puts the image on.
 * GetActualSize grows the text size by the same strip. Label attributes are numbered from
 * CheckboxExWidgetAttributes.begin, and any index outside them is handled by CheckboxWidget.
 */
using UnityEngine;
using System;
using Geom2d;
using Graphics;
using Rect = Geom2d.Rect;
using Font = Graphics.Font;
using Color = UnityEngine.Color;

namespace Gui
{
	public class CheckboxExWidget : CheckboxWidget
	{
		public const string TypeName = "checkboxex";

		/// <summary>
		/// Created by the field initializer, which C# runs before the base constructor, so the
		/// label already exists when Reset or other overrides run during construction.
		/// </summary>
		protected RichTextWidget mTextWidget = new RichTextWidget();

		/// <summary>
		/// Reset runs here only for this exact type, so a subclass calls it itself after its own
		/// setup. The label is attached as a child in every case, after Reset.
		/// </summary>
		public CheckboxExWidget() {
            if (GetType() == typeof(CheckboxExWidget)) {
                Reset();
            }
            AddChild(mTextWidget);
		}
		
		/// <summary>
		/// Label attribute names in index order: position i has index
		/// CheckboxExWidgetAttributes.begin + i. This order must match the enum cases in
		/// SetAttribute and GetAttribute, where begin stands for the font.
		/// </summary>
		protected static readonly string[] mAttrNames = new string [] {
            "font", "text", "text_horz_align", "text_vert_align",  "text_color", 
            "text_indent", "line_spacing", "wordwrap"};

		public RichTextWidget RichTextWidget { get { return mTextWidget; } }

        public Font Font { get { return mTextWidget.Font; } set { mTextWidget.Font = value; } }
        public string FontId { get { return mTextWidget.FontId; } set { mTextWidget.FontId = value; } }
        public string Text { get { return mTextWidget.Text; } set { mTextWidget.Text = value; } }
        public string TextId { get { return mTextWidget.TextId; } set { mTextWidget.TextId = value; } }
        public Color TextColor { get { return mTextWidget.TextColor; } set { mTextWidget.TextColor = value; } }
        public HorzAlign TextHorzAlign { get { return mTextWidget.TextHorzAlign; } set { mTextWidget.TextHorzAlign = value; } }
        public VertAlign TextVertAlign { get { return mTextWidget.TextVertAlign; } set { mTextWidget.TextVertAlign = value; } }
        public RectIndent TextIndent { get { return mTextWidget.TextIndent; } set { mTextWidget.TextIndent = value; } }
        public int LineSpacing { get { return mTextWidget.LineSpacing; } set { mTextWidget.LineSpacing = value; } }
        public bool WordWrap { get { return mTextWidget.WordWrap; } set { mTextWidget.WordWrap = value; } }

		public override string GetTypeName() {
			return TypeName;
		}

        /// <summary>
        /// Base properties are copied first. When the source is not a CheckboxExWidget, only those
        /// are taken.
        /// </summary>
        public override Widget Copy(Widget theWidget) {
            // базовые свойства
            base.Copy(theWidget);
            // свойства конкртеного виджета
            CheckboxExWidget aSrc = theWidget as CheckboxExWidget;
            if (aSrc != null) {
                Text = aSrc.Text;
                // TextId is taken only when the source has a non-empty one; otherwise only the
                // literal Text copied above applies.
                if (!string.IsNullOrEmpty(aSrc.TextId)) {
                    TextId = aSrc.TextId;
                }
                FontId = aSrc.FontId;
                TextColor = aSrc.TextColor;
                TextHorzAlign = aSrc.TextHorzAlign;
                TextVertAlign = aSrc.TextVertAlign;
                TextIndent = aSrc.TextIndent;
                LineSpacing = aSrc.LineSpacing;
                WordWrap = aSrc.WordWrap;
            }
            return this;
        }
		
		/// <summary>
		/// The label's MouseVisible is cleared as the last step, after its own Reset, so it ends
		/// false whatever that Reset sets.
		/// </summary>
		public override void Reset() {
			base.Reset();
			mTextWidget.Reset();
			mTextWidget.MouseVisible = false;
		}
		
        /// <summary>
        /// Starts from the label's own size and adds image frame 0 on the side the image occupies:
        /// its width for left or right alignment, its height for center with top or bottom. Center
        /// with any other vertical alignment adds nothing. Each dimension is then raised to at
        /// least the image's. Example: text 100x20, image 24x32, left alignment gives width 124 and
        /// height 32.
        /// </summary>
        public override Size GetActualSize() {
            Size aTextSize = mTextWidget.GetActualSize();

            if (mImage.IsValid) {
                Rect aImageRect = mImage.GetFrameRect(0);
                switch (mHorzAlign) {
                    case HorzAlign.left:
                    case HorzAlign.right:
                        aTextSize.Width += aImageRect.Width;
                        break;
                    case HorzAlign.center:
                        switch (mVertAlign) {
                            case VertAlign.top:
                            case VertAlign.bottom:
                                aTextSize.Height += aImageRect.Height;
                                break;
                        }
                        break;
                }

                // гарантируем что ширина/высота всегда будет как у картинки
                if (aImageRect.Height > aTextSize.Height) {
                    aTextSize.Height = aImageRect.Height;
                }
                if (aImageRect.Width > aTextSize.Width) {
                    aTextSize.Width = aImageRect.Width;
                }
            }
            
            return aTextSize;
        }
		
        public override Widget Clone() {
            return new CheckboxExWidget().Copy(this);
        }

        /// <summary>
        /// The base update runs first and picks the state frame. The label is then laid over
        /// LocalRect with the checkbox's own alignment, so label alignment set through
        /// TextHorzAlign or TextVertAlign is replaced here on every update.
        /// </summary>
        public override void OnUpdateState() {
            base.OnUpdateState();
            mTextWidget.Rect = LocalRect;
            mTextWidget.TextHorzAlign = mHorzAlign;
            mTextWidget.TextVertAlign = mVertAlign;

            // The indent removes the image strip from the side the image sits on, mirroring
            // GetActualSize. For example, a left image 24 wide moves the label's left edge right
            // by 24. Center with a vertical alignment other than top or bottom leaves the label
            // over the image.
            if (mImage.IsValid) {
                Rect aImageRect = mImage.GetFrameRect(0);
                switch (mHorzAlign) {
                    case HorzAlign.left:
                        mTextWidget.Rect -= new RectIndent(aImageRect.Width, 0, 0, 0);
                        break;
                    case HorzAlign.right:
                        mTextWidget.Rect -= new RectIndent(0, aImageRect.Width, 0, 0);
                        break;
                    case HorzAlign.center:
                        switch (mVertAlign) {
                            case VertAlign.top:
                                mTextWidget.Rect -= new RectIndent(0, 0, aImageRect.Height, 0);
                                break;
                            case VertAlign.bottom:
                                mTextWidget.Rect -= new RectIndent(0, 0, 0, aImageRect.Height);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Linear search over the label names; an unknown name goes to the base lookup.
        /// </summary>
        public override int GetAttributeIndex(string theName) {
            for (int i = 0; i < mAttrNames.Length; i++) {
                if (mAttrNames[i] == theName) {
                    return (int)CheckboxExWidgetAttributes.begin + i;
                }
            }
            return base.GetAttributeIndex(theName);
        }

        /// <summary>
        /// Only indexes in [begin, end) map into mAttrNames; any other index is resolved by the
        /// base.
        /// </summary>
        public override string GetAttributeName(int theIndex) {
            if (theIndex >= (int)CheckboxExWidgetAttributes.begin &&
                theIndex < (int)CheckboxExWidgetAttributes.end) {
                return mAttrNames[theIndex - (int)CheckboxExWidgetAttributes.begin];
            }
            return base.GetAttributeName(theIndex);
        }

        /// <summary>
        /// Returns the end value of CheckboxExWidgetAttributes itself, not end minus begin.
        /// </summary>
        public override int GetAttrubuteCount() {
            return (int)CheckboxExWidgetAttributes.end;
        }

        /// <summary>
        /// Parses the string form: alignments are numeric enum values, wordwrap is any nonzero
        /// integer, and color and indent go through Common.Convert. Convert.ToInt32 throws on
        /// non-numeric text. An index matching no case goes to the base.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue) {
            CheckboxExWidgetAttributes aIndex = (CheckboxExWidgetAttributes)theIndex;
            switch (aIndex) {
                case CheckboxExWidgetAttributes.begin:
                    FontId = theValue;
                    return true;
                case CheckboxExWidgetAttributes.text:
                    TextId = theValue;
                    return true;
                case CheckboxExWidgetAttributes.text_horz_align:
                    TextHorzAlign = (HorzAlign)Convert.ToInt32(theValue);
                    return true;
                case CheckboxExWidgetAttributes.text_vert_align:
                    TextVertAlign = (VertAlign)Convert.ToInt32(theValue);
                    return true;
                case CheckboxExWidgetAttributes.text_color:
                    TextColor = Common.Convert.ToColor(theValue);
                    return true;
                case CheckboxExWidgetAttributes.text_indent:
                    TextIndent = Common.Convert.ToRectIndent(theValue);
                    return true;
                case CheckboxExWidgetAttributes.line_spacing:
                    LineSpacing = Convert.ToInt32(theValue);
                    return true;
                case CheckboxExWidgetAttributes.wordwrap:
                    WordWrap = Convert.ToInt32(theValue) != 0;
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        /// <summary>
        /// Writes the same forms SetAttribute reads, with wordwrap as "1" or "0", so values
        /// round-trip.
        /// </summary>
        public override bool GetAttribute(int theIndex, ref string theValue) {
            CheckboxExWidgetAttributes aIndex = (CheckboxExWidgetAttributes)theIndex;
            switch (aIndex) {
                case CheckboxExWidgetAttributes.begin:
                    theValue = FontId;
                    return true;
                case CheckboxExWidgetAttributes.text:
                    theValue = TextId;
                    return true;
                case CheckboxExWidgetAttributes.text_horz_align:
                    theValue = Convert.ToInt32(TextHorzAlign).ToString();
                    return true;
                case CheckboxExWidgetAttributes.text_vert_align:
                    theValue = Convert.ToInt32(TextVertAlign).ToString();
                    return true;
                case CheckboxExWidgetAttributes.text_color:
                    theValue = Common.Convert.ToString(TextColor);
                    return true;
                case CheckboxExWidgetAttributes.text_indent:
                    theValue = Common.Convert.ToString(TextIndent);
                    return true;
                case CheckboxExWidgetAttributes.line_spacing:
                    theValue = LineSpacing.ToString();
                    return true;
                case CheckboxExWidgetAttributes.wordwrap:
                    theValue = WordWrap ? "1" : "0";
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        /// <summary>
        /// Defaults are empty font and text ids, left and top alignment, white color, an empty
        /// indent and zero spacing. Word wrap defaults to on, the value held in result.
        /// </summary>
        public override bool IsDefaultAttribute(int _index) {
            bool result = true;

            CheckboxExWidgetAttributes aIndex = (CheckboxExWidgetAttributes)_index;
            switch (aIndex) {
                case CheckboxExWidgetAttributes.begin:
                    return FontId == string.Empty;
                case CheckboxExWidgetAttributes.text:
                    return TextId == string.Empty;
                case CheckboxExWidgetAttributes.text_horz_align:
                    return TextHorzAlign == HorzAlign.left;
                case CheckboxExWidgetAttributes.text_vert_align:
                    return TextVertAlign == VertAlign.top;
                case CheckboxExWidgetAttributes.text_color:
                    return TextColor == Color.white;
                case CheckboxExWidgetAttributes.text_indent:
                    return TextIndent.IsEmpty;
                case CheckboxExWidgetAttributes.line_spacing:
                    return LineSpacing == 0;
                case CheckboxExWidgetAttributes.wordwrap:
                    return WordWrap == result;
            }

            return base.IsDefaultAttribute(_index);
        }
		
		/// <summary>
		/// Passes the arguments to the label's own Format.
		/// </summary>
		public void Format(params object[] theArgs) {
			mTextWidget.Format(theArgs);
		}
	} // CheckboxExWidget class

} // Gui namespace
