/*
 * Holds a markup string and lays it out as a list of positioned image rects for glyphs and inline
 * images. SetText splits the text on '\n' into paragraphs and chains each paragraph's start format
 * and still-open tags from the one before it. Default-format setters do no layout; they only set
 * bits in a refresh mask. GetTextSize and PushToSequence call RefreshTextFormat. When anything
 * other than the text changed, it reapplies the chained start formats to every paragraph, and then
 * it recomputes the total size. PushTo offsets the text for vertical alignment and lets each
 * paragraph emit its lines in order, sharing a running vertical position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Сборник формат инфы
    /// </summary>
    public partial class FormattedText
    {
        #region Constructors
        public FormattedText()
        {
            Clear();
        }
        /// <summary>
        /// Clear runs first, so the given formats override its defaults. The setters mark what
        /// changed, so the paragraph built by Clear picks up the new formats on the next refresh.
        /// </summary>
        public FormattedText(WrapFormat defaultWrapFormat, TextFormat defaultTextFormat)
        {
            Clear();
            DefaultTextFormat = defaultTextFormat;
            DefaultWrapFormat = defaultWrapFormat;
        }
        /// <summary>
        /// The text is parsed with the defaults that Clear set.
        /// </summary>
        public FormattedText(string sText)
        {
            Clear();
            SetText(sText);
        }
        #endregion //Constructors

        #region Properies
        /// <summary>
        /// Static, so it affects every instance. When true, WordToken adds translucent rects
        /// showing each glyph's ascent and descent areas.
        /// </summary>
        public static bool DrawTextArea = false; //For debug purposes

        /// <summary>
        /// Read only by SetText, so a change takes effect at the next SetText or Rebuild, not for
        /// text already parsed.
        /// </summary>
        public bool IgnoreFormat
        {
            get { return ignoreFormat; }
            set { ignoreFormat = value; }
        }

        /// <summary>
        /// Goes through the single-field setters, so only fields that really differ set mask bits,
        /// and Width is clamped to at least 1.
        /// </summary>
        public WrapFormat DefaultWrapFormat
        {
            get { return defaultWrapFormat; }
            // Width, word wrap and alignment are copied.
            set
            {
                Width = value.Width;
                WordWrap = value.WordWrap;
                HAlign = value.HAlign;
                VAlign = value.VAlign;
            }
        }
        /// <summary>
        /// Only color, font and line spacing are taken; the strike settings of value are not
        /// copied.
        /// </summary>
        public TextFormat DefaultTextFormat
        {
            get { return defaultTextFormat; }
            set
            {
                DefaultColor = value.Color;
                DefaultFont = value.Font;
                DefaultLineSpacing = value.LineSpacing;
            }
        }
        public Graphics.Font DefaultFont
        {
            set
            {
                // Fonts are compared with ResourceManager.CompareFonts rather than by reference;
                // only a difference marks the font as changed.
                if (!ResourceManager.CompareFonts(defaultTextFormat.Font, value))
                {
                    defaultTextFormat.Font = value;
                    defaultFormatRefreshMask |= RefreshMask.UPDATE_FONT;
                }
            }
            get
            {
                return defaultTextFormat.Font;
            }
        }
        public Color DefaultColor
        {
            set
            {
                if (defaultTextFormat.Color != value)
                {
                    defaultTextFormat.Color = value;
                    defaultFormatRefreshMask |= RefreshMask.UPDATE_COLOR;
                }
            }
            get
            {
                return defaultTextFormat.Color;
            }
        }
        public int DefaultLineSpacing
        {
            set
            {
                if (defaultTextFormat.LineSpacing != value)
                {
                    defaultTextFormat.LineSpacing = value;
                    defaultFormatRefreshMask |= RefreshMask.UPDATE_LINE_SPACING;
                }
            }
            get
            {
                return defaultTextFormat.LineSpacing;
            }
        }

        public bool WordWrap
        {
            set
            {
                if (defaultWrapFormat.WordWrap != value)
                {
                    defaultWrapFormat.WordWrap = value;
                    defaultFormatRefreshMask |= RefreshMask.UPDATE_WORD_WRAPPING;
                }
            }
            get { return defaultWrapFormat.WordWrap; }
        }
        public int Width
        {
            set 
            {
                // Clamped before the comparison, so setting 0 when the width is already 1 marks
                // nothing.
                value = Math.Max(value, 1);
                if (defaultWrapFormat.Width != value)
                {
                    defaultWrapFormat.Width = value;
                    defaultFormatRefreshMask |= RefreshMask.UPDATE_WIDTH;
                }
            }
            get { return defaultWrapFormat.Width; }
        }

        public Graphics.HorzAlign HAlign
        {
            set
            {
                if (defaultWrapFormat.HAlign != value)
                {
                    defaultWrapFormat.HAlign = value;
                    defaultFormatRefreshMask |= RefreshMask.UPDATE_ALIGNMENT;
                }
            }
            get
            {
                return defaultWrapFormat.HAlign;
            }
        }
        public Graphics.VertAlign VAlign
        {
            set
            {
                if (defaultWrapFormat.VAlign != value)
                {
                    defaultWrapFormat.VAlign = value;
                    defaultFormatRefreshMask |= RefreshMask.UPDATE_ALIGNMENT;
                }
            }
            get
            {
                return defaultWrapFormat.VAlign;
            }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        /// Clone the formatting parameters only
        /// </summary>
        /// <param name="text">Source of formatting parameters</param>
        public void CloneFormat(FormattedText text)
        {
            // Copies only the default formats; the text and paragraphs stay as they are.
            DefaultTextFormat = text.DefaultTextFormat;
            DefaultWrapFormat = text.DefaultWrapFormat;
        }
        /// <summary>
        /// Clone the text formatting
        /// </summary>
        /// <param name="text">Text with desired formatting</param>
        public void Clone(FormattedText text)
        {
            // Clear empties the text first, so Append adds no leading '\n' and replaces the single
            // empty paragraph.
            Clear();
            CloneFormat(text);
            Append(text, false);
        }
        /// <summary>
        /// Reset class to inital state
        /// </summary>
        public void Clear()
        {
            // Each setter marks the mask only when its value differs, so calling Clear on an
            // already cleared object leaves little to refresh.
            DefaultFont = ResourceManager.Singleton.GetFont("default");
            DefaultColor = Color.white;
            DefaultLineSpacing = 0;
            WordWrap = true;
            Width = 1;
            HAlign = Graphics.HorzAlign.left;
            VAlign = Graphics.VertAlign.top;
            ignoreFormat = false; //Parse tags in the text
            // When the current text is already empty, this returns without re-parsing, and the
            // existing paragraph is kept.
            SetText(string.Empty); //Just to cleanup bottom textures
        }
        /// <summary>
        /// Set text formatting that would be applied during any consequent rebuild (@Prepare or @PushToSequence)
        /// </summary>
        /// <param name="sText">Formatted string</param>
        /// <returns>Text is updated or not</returns>
        public bool SetText(string sText)
        {
            return SetText(sText, false);
        }
        /// <summary>
        /// Update text
        /// </summary>
        /// <param name="sText">New text</param>
        /// <param name="bForced">Update text even if it's not changed</param>
        /// <returns></returns>
        public bool SetText(string sText, bool bForced)
        {
            // Unchanged text returns false and keeps the existing paragraphs unless a re-parse is
            // forced.
            if (this.sText != null && !bForced && sText == this.sText.ToString())
                return false;

            this.sText = new StringBuilder(sText);

            // Each '\n' starts a paragraph: "a\nb" gives two paragraphs, and a trailing '\n' gives
            // an empty last one. Split returns at least one element, so there is always at least
            // one paragraph.
            string[] sTokens = sText.Split('\n');

            List<TokenizedText.Token> openedTags = new List<TokenizedText.Token>();
            TextFormat curTextFormat = defaultTextFormat;
            WrapFormat curWrapFormat = defaultWrapFormat;

            vParagraphsList.Clear();

            int nCountTokens = sTokens.Length;
            for (int i = 0; i < nCountTokens; i++)
            {
                // Each paragraph starts with the format and open tags left by the previous one, so
                // in "<color=...>a\nb" the line b keeps that color.
                Paragraph pParagraph = new Paragraph(curTextFormat, curWrapFormat);
                pParagraph.SetText(sTokens[i], openedTags, IgnoreFormat);
                
                //Retrieve settings to next paragraphs
                openedTags = pParagraph.GetOpenedTags();
                curTextFormat = pParagraph.GetFinalTextFormat();
                curWrapFormat = pParagraph.GetFinalWrapFormat();

                vParagraphsList.Add(pParagraph);
            }

            // The size is recomputed on the next GetTextSize or PushToSequence; the start formats
            // are not reapplied, because only the text bit is set.
            defaultFormatRefreshMask |= RefreshMask.UPDATE_TEXT;
            return true;
        }
        /// <summary>
        /// Append the text to the existing formatted string
        /// </summary>
        /// <param name="text">Text to be concatenated</param>
        /// <param name="useDstTextFormat">Use the format of dst text and ignore all the format commands in src.</param>
        public void Append(FormattedText text, bool useDstTextFormat)
        {
            // The raw markup texts are joined with '\n', which matches the paragraph split that
            // SetText would do on the result.
            if(sText.Length != 0)
                sText.Append("\n");
            sText.Append(text.ToString());

            //Overwrite text
            if (vParagraphsList.Count == 1 && vParagraphsList[0].IsEmpty())
            {
                // A destination that holds only one empty paragraph is replaced instead of leaving
                // a blank first line.
                vParagraphsList.Clear();
            }

            // When true, the source paragraphs are re-parsed from their tokens, starting from this
            // text's end format and open tags, and chained one after another. Otherwise they are
            // copied with their own computed formats. Those copies keep their text format
            // constant, so later refreshes change only their wrap format.
            if (useDstTextFormat) //Then use destination text format
            {
                // The open tags at the end of this text's last paragraph, or none if the list was
                // just cleared.
                List<TokenizedText.Token> vNewParagraphTags = vParagraphsList.Count > 0 ? vParagraphsList[vParagraphsList.Count - 1].GetOpenedTags() : new List<TokenizedText.Token>();
                TextFormat newParagraphTextFormat;
                WrapFormat newParagraphWrapFormat;
                GetFormatAfterLastSymbol(out newParagraphTextFormat, out newParagraphWrapFormat);

                int nCountParagraphsInText = text.vParagraphsList.Count;
                for (int i = 0; i < nCountParagraphsInText; i++)
                {
                    // Each cloned paragraph continues from the format and open tags left by the
                    // previous clone.
                    Paragraph pNewParagraph = text.vParagraphsList[i].Clone(newParagraphTextFormat, newParagraphWrapFormat, vNewParagraphTags);
                    vNewParagraphTags = pNewParagraph.GetOpenedTags();
                    newParagraphTextFormat = pNewParagraph.GetFinalTextFormat();
                    newParagraphWrapFormat = pNewParagraph.GetFinalWrapFormat();

                    vParagraphsList.Add(pNewParagraph);
                }
            }
            else //Just copy
            {
                int nCountParagraphs = text.vParagraphsList.Count;
                for (int i = 0; i < nCountParagraphs; i++)
                {
                    // The copy keeps the source's line layout and formats as they are.
                    Paragraph pNewParagraph = text.vParagraphsList[i].Clone();
                    vParagraphsList.Add(pNewParagraph);
                }
            }

            defaultFormatRefreshMask |= RefreshMask.UPDATE_TEXT;
        }
        /// <summary>
        /// Converts formatted text to the plain text
        /// </summary>
        /// <returns>Plain text</returns>
        public override string ToString()
        {
            // Returns the raw markup, tags included.
            return sText.ToString();
        }
        /// <summary>
        /// Rebuilds current formatting. Useful if you're going to push formatted text multiline renders.
        /// </summary>
        public void Prepare()
        {
            // Runs the layout in advance so that later size and push calls find nothing left to
            // refresh.
            GetTextSize();
        }
    	public void PushToSequence(List<Graphics.ImageRect> sequence, Geom2d.Rect dstRect)
    	{
            // The wrap width follows the destination rect's width, and it sets the width bit only
            // when the width changed.
            Width = dstRect.Width;
            RefreshTextFormat();
            PushTo(sequence, dstRect);
    	} //PushToSequence
        public Geom2d.Size GetTextSize()
        {
            RefreshTextFormat();
            return mSize;
        }
        #endregion //Methods

        #region Utility classes, properties and methodss
        /// <summary>
        /// Bit flags combined into defaultFormatRefreshMask. Any bit triggers a size recomputation;
        /// any bit other than UPDATE_TEXT also reapplies the start formats. Changing only the color
        /// sets 0x02 and does both, while SetText sets 0x40 and only recomputes the size.
        /// </summary>
        private enum RefreshMask
        {
            UPDATE_FONT = 0x01,
            UPDATE_COLOR = 0x02,
            UPDATE_LINE_SPACING = 0x04,
            UPDATE_WORD_WRAPPING = 0x08,
            UPDATE_ALIGNMENT = 0x10,
            UPDATE_WIDTH = 0x20,
            UPDATE_TEXT = 0x40,
        }
        /// <summary>
        /// Re-parses the current text, then fetches the default font again by its alias name. The
        /// font is assigned directly, bypassing the setter, so UPDATE_FONT is set here to make the
        /// next refresh push it into every paragraph.
        /// </summary>
        internal void Rebuild()
        {
            SetText(sText.ToString(), true);
            defaultFormatRefreshMask |= RefreshMask.UPDATE_TEXT | RefreshMask.UPDATE_FONT;
            defaultTextFormat.Font = ResourceManager.Singleton.GetFont(DefaultTextFormat.Font.AliasName);
        }
        /// <summary>
        /// Counts characters of the raw markup, tags included.
        /// </summary>
        public int Length 
        {
            get { return sText.Length; }
        }

        /// <summary>
        /// The format in effect after the last symbol is the last paragraph's final format, or the
        /// defaults when there are no paragraphs.
        /// </summary>
        private void GetFormatAfterLastSymbol(out TextFormat outTextFormat, out WrapFormat outWrapFormat)
        {
            if (vParagraphsList.Count > 0)
            {
                Paragraph lastParagraph = vParagraphsList[vParagraphsList.Count - 1];
                outTextFormat = lastParagraph.GetFinalTextFormat();
                outWrapFormat = lastParagraph.GetFinalWrapFormat();
            }
            else
            {
                outTextFormat = defaultTextFormat;
                outWrapFormat = defaultWrapFormat;
            }
        }

        /// <summary>
        /// Logs, field by field, every differing pair of rects and returns true when at least one
        /// pair differs. When the counts differ, it logs and returns false without comparing.
        /// </summary>
        private bool CompareSequences(string sText, List<Graphics.ImageRect> seq1, List<Graphics.ImageRect> seq2)
        {
            if (seq1.Count != seq2.Count)
            {
                Debug.LogError("Sequences have different size " + seq1.Count + " vs " + seq2.Count + ": \n" + sText);
                return false;
            }

            System.Text.StringBuilder str = new System.Text.StringBuilder();
            bool bTotallyDifferent = false;
            for (int i = 0; i < seq1.Count; i++)
            {
                Graphics.ImageRect first = seq1[i];
                Graphics.ImageRect second = seq2[i];
                bool bDifferent = false;

                if (first.Color != second.Color)
                {
                    bDifferent = true;
                    str.AppendLine("COLOR: " + first.Color + " vs " + second.Color);
                }
                if (first.EngineTexRect != second.EngineTexRect)
                {
                    bDifferent = true;
                    str.AppendLine("EngineTextRect: " + first.EngineTexRect + " vs " + second.EngineTexRect);
                }
                if (first.Height != second.Height)
                {
                    bDifferent = true;
                    str.AppendLine("Height: " + first.Height + " vs " + second.Height);
                }
                if (first.Width != second.Width)
                {
                    bDifferent = true;
                    str.AppendLine("Width: " + first.Width + " vs " + second.Width);
                }
                if (first.Position != second.Position)
                {
                    bDifferent = true;
                    str.AppendLine("Position: " + first.Position + " vs " + second.Position);
                }
                if (first.Pt00 != second.Pt00)
                {
                    bDifferent = true;
                    str.AppendLine("Pt00: " + first.Pt00 + " vs " + second.Pt00);
                }
                if (first.Pt11 != second.Pt11)
                {
                    bDifferent = true;
                    str.AppendLine("Pt11: " + first.Pt11 + " vs " + second.Pt11);
                }
                if (first.Rect != second.Rect)
                {
                    bDifferent = true;
                    str.AppendLine("Rect: " + first.Rect + " vs " + second.Rect);
                }
                if (first.Size != second.Size)
                {
                    bDifferent = true;
                    str.AppendLine("Size: " + first.Size + " vs " + second.Size);
                }
                if (first.TexHeight != second.TexHeight)
                {
                    bDifferent = true;
                    str.AppendLine("TexHeight: " + first.TexHeight + " vs " + second.TexHeight);
                }
                if (first.TexWidth != second.TexWidth)
                {
                    bDifferent = true;
                    str.AppendLine("TexWidth: " + first.TexWidth + " vs " + second.TexWidth);
                }
                if (first.TexRect != second.TexRect)
                {
                    bDifferent = true;
                    str.AppendLine("TexRect: " + first.TexRect + " vs " + second.TexRect);
                }
                if (first.Texture != second.Texture)
                {
                    bDifferent = true;
                    str.AppendLine("Texture: " + first.Texture + " vs " + second.Texture);
                }
                if (seq1[i].type != seq2[i].type)
                {
                    bDifferent = true;
                    str.AppendLine("ImageRectType: " + seq1[i].type + " vs " + seq2[i].type);
                }

                if (bDifferent)
                {
                    str.AppendLine("----------" + i + "------------");
                }

                bTotallyDifferent |= bDifferent;
            }
            if (bTotallyDifferent)
            {
                Debug.LogError("COMPARE:\n" + sText);
                Debug.LogError(str.ToString());
                Debug.LogError(defaultTextFormat.ToString() + "\n" + defaultWrapFormat.ToString());
            }
            return bTotallyDifferent;
        }
        /// <summary>
        /// Does nothing when the mask is empty, so repeated size queries are cheap.
        /// </summary>
        private void RefreshTextFormat()
        {
            if (defaultFormatRefreshMask == 0) //Nothing has changed
                return;

            // Each paragraph's SetStartFormat ignores formats equal to its current ones, so only
            // paragraphs whose start actually changed drop their lines.
            if ((defaultFormatRefreshMask & ~RefreshMask.UPDATE_TEXT) != 0)
            {
                //Update paragraphs format info
                TextFormat textFormat = defaultTextFormat;
                WrapFormat wrapFormat = defaultWrapFormat;
                int nCount = vParagraphsList.Count;
                for (int i = 0; i < nCount; i++)
                {
                    vParagraphsList[i].SetStartFormat(textFormat, wrapFormat);
                    textFormat = vParagraphsList[i].GetFinalTextFormat();
                    wrapFormat = vParagraphsList[i].GetFinalWrapFormat();
                }
            }

            //Update paragraphs themselves
            if (defaultFormatRefreshMask != 0)
                RefreshTextSize();
            
            // Cleared only after the refresh finishes, so a refresh never runs twice for the same
            // change.
            defaultFormatRefreshMask = 0;
        }
        /// <summary>
        /// Recalculate the size of the whole text
        /// </summary>
        private void RefreshTextSize()
        {
            // Sums the paragraph heights (each includes its own line spacing) and takes the widest
            // paragraph. The last line's spacing is then removed: heights 30 and 20 with a final
            // spacing of 4 give 46. This relies on there being at least one paragraph.
            int nCount = vParagraphsList.Count;
            mSize = Geom2d.Size.Empty;
            for (int i = 0; i < nCount; i++)
            {
                mSize.Height += vParagraphsList[i].GetSize().Height;
                mSize.Width = Math.Max(mSize.Width, vParagraphsList[i].GetSize().Width);
            }
            //No spacing after the last line
            mSize.Height -= vParagraphsList[nCount - 1].GetLastLineSpacing();
        }
        /// <summary>
        /// Push all paragraphs to the sequence, aligned vertically inside the rect
        /// </summary>
        private void PushTo(List<Graphics.ImageRect> sequence, Geom2d.Rect theDstRect)
        {
            // Vertical alignment comes from the format after the last symbol, so a valign tag
            // anywhere in the text applies to the whole block unless it is closed before the end.
            TextFormat lastTextFormat;
            WrapFormat lastWrapFormat;
            GetFormatAfterLastSymbol(out lastTextFormat, out lastWrapFormat);

            int vertExtent = 0;
            // With a rect height of 100 and a text height of 40, center starts at 30 and bottom at
            // 60. Text taller than the rect gives a negative start.
            if (lastWrapFormat.VAlign == Graphics.VertAlign.center)
                vertExtent = (theDstRect.Height - mSize.Height) / 2;
            else if (lastWrapFormat.VAlign == Graphics.VertAlign.bottom)
                vertExtent = theDstRect.Height - mSize.Height;

            int nCount = vParagraphsList.Count;
            for (int i = 0; i < nCount; i++)
            {
                // vertExtent is passed by ref, so each paragraph starts below the one before it.
                vParagraphsList[i].PushSequence(sequence, theDstRect, ref vertExtent);
            }
        }

        /// <summary>
        /// The raw markup with tags. It stays null until the first SetText, which every constructor
        /// reaches through Clear.
        /// </summary>
        private StringBuilder sText; //Full text(with tags in it)
        private TextFormat defaultTextFormat = new TextFormat();
        private WrapFormat defaultWrapFormat = new WrapFormat();
        private bool ignoreFormat;
        /// <summary>
        /// One entry per '\n'-separated part of the text, in order.
        /// </summary>
        private List<Paragraph> vParagraphsList = new List<Paragraph>();
        /// <summary>
        /// Accumulates RefreshMask bits between refreshes.
        /// </summary>
        private RefreshMask defaultFormatRefreshMask;
        
        private Geom2d.Size mSize = Geom2d.Size.Empty;

        #endregion //Utility
    }
}
