/*
 * Parses a markup string into an ordered list of tokens: words, whitespace runs, opening tags,
 * closing tags, and renderable tags such as line breaks, indents and images. The constructor scans
 * left to right with ParseToken, which advances a shared position index; a stop_format tag
 * switches the rest of the string to literal text. ProcessOpenedTags then replays the tags on top
 * of the ones inherited from the preceding text, so GetOpenedTags reports what is still open at
 * the end and can seed the next text. During layout, ApplyToFormat lets tags change the current
 * TextFormat and WrapFormat. Renderable tokens then get Process, which either extends the current
 * line or pushes it to the output list and returns a fresh one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Geom2d;
using Graphics;

namespace Gui
{
    public partial class FormattedText
    {
        /// <summary>
        /// TokenizedText - provides API for text parsing to tokens, as well as regeneration of them after some change
        /// Depends on nothing
        /// </summary>
        private class TokenizedText
        {
            /// <summary>
            /// Base of every token. Renderable decides whether layout calls Process; GetTokenType
            /// decides whether the token opens a format scope, closes one, or is plain content.
            /// </summary>
            public abstract class Token
            {
                /// <summary>
                /// Object covers content that opens no scope (words, spaces, indent); Tag opens a
                /// scope; ClosedTag ends the nearest open scope of the same TagType.
                /// </summary>
                public enum TokenType
                {
                    Object = 0,
                    Tag = 1,
                    ClosedTag = 2
                }
                public abstract TokenType GetTokenType();
                public abstract bool Renderable { get; }
                public abstract FormattedText.TokenizedText.Token Clone();

                protected Token() {}
                /// <summary>
                /// No-op by default, so words and spaces never change the format.
                /// </summary>
                public virtual void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat) { }
                /// <summary>
                /// Contract: return the line that layout should continue on. Returning a different
                /// instance tells the caller that the passed line is finished and already added to
                /// pushToThisList.
                /// </summary>
                public virtual Line Process(Line line, ref TextFormat texFormat, ref WrapFormat wrapFormat, List<Line> pushToThisList) { return line; }
            };
            /// <summary>
            /// Tags are matched to their closing counterparts only by TagType. They are not
            /// renderable unless a subclass overrides that, so most only change format.
            /// </summary>
            public abstract class Tag : Token
            {
                public enum TagType
                {
                    div = 0,
                    color = 1,
                    font = 2,
                    strike = 3,
                    align = 4,
                    valign = 5,
                    line_spacing = 6,
                    indent = 7,
                    wordwrap = 8,
                    br = 9,
                    image = 10,
                    stop_format = 11
                };

                /// <summary>
                /// True only for ClosingTag.
                /// </summary>
                public abstract bool IsClosed { get; }
                private TagType tagType;

                protected Tag(TagType type) { tagType = type; }
                public override bool Renderable { get { return false; } }
                public TagType GetTagType() { return tagType; }
                /// <summary>
                /// Called with nPos just past the tag name and any whitespace after it. It must
                /// leave nPos on the closing '&gt;', because ParseToken steps over one character
                /// after it returns.
                /// </summary>
                public abstract void Parse(string sText, ref int nPos, int nLength);
                /// <summary>
                /// Parses tag values as 
                /// <tag>value</tag>
                /// </summary>
                /// <param name="sText">Parsing string</param>
                /// <param name="nPos">Curret pos</param>
                /// <param name="nLength">Total length</param>
                /// <returns></returns>
                protected string ParseSingleValueScheme(string sText, ref int nPos, int nLength)
                {
                    // An '=' that separates the value from the tag name is skipped. The whitespace
                    // skips have no bound check, so text that ends inside a tag runs past the end
                    // of the string.
                    if (sText[nPos] == '=')
                        nPos++;

                    //Skip spaces
                    while (Char.IsWhiteSpace(sText[nPos]))
                        nPos++;

                    //Store 
                    int nStart = nPos;
                    //Search till spaces or tag end
                    while (nPos < nLength && !Char.IsWhiteSpace(sText[nPos]) && sText[nPos] != '>')
                        nPos++;
                    // For the input "=ff0000>", the stored value is "ff0000", and nPos is left on
                    // '>'.
                    string sRes = sText.Substring(nStart, nPos - nStart); //Store result

                    //Skip spaces
                    while (Char.IsWhiteSpace(sText[nPos]))
                        nPos++;

                    // A value with no characters before '>' or whitespace comes back as an empty
                    // string.
                    return sRes;
                }
                /// <summary>
                /// Parses tag values of type 
                /// <tag_name att1 = "val1" att2 = "val2" ... >
                /// </summary>
                /// <param name="sText">Parsing string</param>
                /// <param name="nPos">Curret pos</param>
                /// <param name="nLength">Total length</param>
                /// <param name="sKey">key string</param>
                /// <param name="sValue">value string</param>
                protected bool ParseKeyValueScheme(string sText, ref int nPos, int nLength, out string sKey, out string sValue)
                {
                    // A '>' at the current position ends the attribute list. It yields false with
                    // empty key and value, which ends the callers' while loops.
                    if (sText[nPos] == '>' || nPos >= nLength)
                    {
                        sKey = String.Empty;
                        sValue = String.Empty;
                        return false;
                    }

                    //Try parse key
                    int nStart = nPos;
                    {
                        // The key ends at whitespace or at '=', so both "color=x" and "color = x"
                        // give the key "color".
                        while (nPos < nLength && !Char.IsWhiteSpace(sText[nPos]) && sText[nPos] != '=')
                            nPos++;
                        sKey = sText.Substring(nStart, nPos - nStart);	//Store result
                    }

                    //Skip ' = '
                    while (Char.IsWhiteSpace(sText[nPos]))
                        nPos++;
                    // Steps over the single separator character between key and value; for "color
                    // = ff0000" the surrounding skips land nPos on 'f'.
                    nPos++;
                    while (Char.IsWhiteSpace(sText[nPos]))
                        nPos++;

                    //Parse value
                    nStart = nPos;
                    {
                        // The value runs to whitespace or '>' and is not unquoted, so color="red"
                        // yields a value that keeps both quote characters.
                        while (nPos < nLength && !Char.IsWhiteSpace(sText[nPos]) && sText[nPos] != '>')
                            nPos++;
                        sValue = sText.Substring(nStart, nPos - nStart);	//Store result
                    }

                    //Skip spaces
                    while (Char.IsWhiteSpace(sText[nPos]))
                        nPos++;

                    // True tells the caller to try another key/value pair.
                    return true;
                }
            };

            /// <summary>
            /// Used only by Clone, which fills the lists directly instead of parsing.
            /// </summary>
            private TokenizedText() {}
            /// <summary>
            /// Constuct from plain text
            /// </summary>
            /// <param name="sText">Plain text</param>
            /// <param name="vNotClosedTags">Not closed tags in the begining of text</param>
            /// <param name="bIgnoreFormat">Right at the begining</param>
            public TokenizedText(string sText, List<Token> vNotClosedTags, bool bIgnoreFormat)
            {
                mOriginalText = sText;

                int nLength = sText.Length;
                int nPos = 0;

                // Tags still open from the preceding text go first, so ProcessOpenedTags applies
                // this text's tags on top of them.
                vOpenedTags.AddRange(vNotClosedTags);

                //Tokenization process
                while (nPos < nLength)
                {
                    // Every branch of ParseToken consumes at least one character, so this loop
                    // always ends.
                    Token pToken = ParseToken(sText, ref nPos, nLength, bIgnoreFormat);
                    if (pToken != null)
                    {
                        // From here on, tokens are parsed in ignore mode, so a '<' becomes
                        // ordinary word text. The stop_format token itself is a ClosingTag. No
                        // opening stop_format tag is ever created in ParseToken, so its lookup in
                        // ProcessOpenedTags finds no match and clears every opened tag.
                        if (pToken is Tag && (pToken as Tag).GetTagType() == Tag.TagType.stop_format)
                            bIgnoreFormat = true;

                        vTokens.Add(pToken);
                    }
                }

                ProcessOpenedTags();
            }
            /// <summary>
            /// Clone 
            /// </summary>
            /// <param name="vOpenedTags">Not closed tags of destination position</param>
            /// <returns></returns>
            public TokenizedText Clone(List<Token> vOpenedTags)
            {
                // Each token is copied with its own Clone, so tag settings carry over. The
                // opened-tag list starts from the destination's tags, not this text's, and is then
                // recomputed.
                TokenizedText pRes = new TokenizedText();
                pRes.mOriginalText = mOriginalText;
                
                int nTokensCount = vTokens.Count;
                for (int i = 0; i < nTokensCount; i++)
                {
                    pRes.vTokens.Add(vTokens[i].Clone());
                }

                // The destination's open tags must be in place before ProcessOpenedTags replays
                // this text's tags on top of them.
                pRes.vOpenedTags.AddRange(vOpenedTags);
                pRes.ProcessOpenedTags();

                return pRes;
            }
            /// <summary>
            /// Returns the list of not closed tags
            /// </summary>
            /// <returns></returns>
            public List<Token> GetOpenedTags()
            {
                // Returns the internal list itself. The next TokenizedText copies its entries with
                // AddRange, so that copy doesn't change this list.
                return vOpenedTags;
            }

            public List<Token>.Enumerator GetTokensEnumerator()
            {
                return vTokens.GetEnumerator();
            }
            public List<Token>.Enumerator GetOpenedTagsEnumerator()
            {
                return vOpenedTags.GetEnumerator();
            }
            /// <summary>
            /// Save opened tags after current range
            /// </summary>
            private void ProcessOpenedTags()
            {
                // Treats vOpenedTags as a stack. An opening tag is pushed. A closing tag removes
                // the nearest open tag of its type together with everything opened after it.
                // Object tokens are skipped. TagBr and TagImage report Tag, so they are pushed
                // too, while TagIndent reports Object and is not.
                int nTokenCount = vTokens.Count;
                for (int i = 0; i < nTokenCount; i++)
                {
                    if (vTokens[i].GetTokenType() == Token.TokenType.Tag)
                    {
                        vOpenedTags.Add((vTokens[i] as Tag));
                    }
                    else if (vTokens[i].GetTokenType() == Token.TokenType.ClosedTag)
                    {
                        Tag pNewToken = (vTokens[i] as Tag);

                        int nTagPos = vOpenedTags.Count - 1;
                        while (nTagPos >= 0 && (vOpenedTags[nTagPos] as Tag).GetTagType() != pNewToken.GetTagType())
                            nTagPos--;

                        // With no open tag of that type, the whole stack is cleared rather than
                        // left unchanged.
                        if (nTagPos < 0)
                            vOpenedTags.Clear();
                        else
                        {
                            // For the stack [color, font, color], a closing font tag finds index 1
                            // and removes two entries, leaving [color].
                            vOpenedTags.RemoveRange(nTagPos, (vOpenedTags.Count - nTagPos));
                        }
                    }
                }
            }

            /// <summary>
            /// All tokens in source order, including non-renderable tags.
            /// </summary>
            private List<Token> vTokens = new List<Token>();
            /// <summary>
            /// The tags open at the end of this text, including inherited ones that were not closed
            /// here.
            /// </summary>
            private List<Token> vOpenedTags = new List<Token>();
            private string      mOriginalText = string.Empty;

            #region Tokenization operations

            /// <summary>
            /// Determine type of token and return token. 
            /// Updates position accordingly.
            /// bIgnoreFormat = true will return unparsed tags as RenderObject
            /// </summary>
            /// <param name="sText">The text string that would be parsed</param>
            /// <param name="nPos">[in, out] Current position</param>
            /// <param name="nLength">Total string length (just to avoid calculations)</param>
            /// <param name="bIgnoreFormat">Ignore tags</param>		
            private Token ParseToken(string sText, ref int nPos, int nLength, bool bIgnoreFormat)
            {
                //Parse Tags if not bIgnoreTags
                if (!bIgnoreFormat && sText[nPos] == '<')
                {
                    // Whitespace is allowed after '<' and after '/', so "< / font>" parses as a
                    // closing font tag.
                    nPos++;
                    while (nPos < nLength && Char.IsWhiteSpace(sText[nPos]))
                        nPos++;

                    bool bClosed = false;
                    // A leading '/' marks a closing tag, which takes no value.
                    if (nPos < nLength && sText[nPos] == '/')
                    {
                        bClosed = true;
                        nPos++;
                        while (nPos < nLength && Char.IsWhiteSpace(sText[nPos]))
                            nPos++;
                    }

                    //Get tag name
                    int nStart = nPos;
                    // The tag name ends at whitespace, '=' or '>', so "<color=red>" gives the name
                    // "color".
                    while (nPos < nLength && !Char.IsWhiteSpace(sText[nPos]) && sText[nPos] != '=' && sText[nPos] != '>')
                        nPos++;
                    string sTagName = sText.Substring(nStart, nPos - nStart);

                    // Unknown names become a TagDiv, which opens a scope that changes no format.
                    Tag newToken = null;
                    //Construct corresponding TagToken
                    switch(sTagName)
                    {
                        case "div": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.div) : (Tag)new TagDiv(); break;
                        case "color": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.color) : (Tag)new TagColor(); break;
                        case "font": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.font) : (Tag)new TagFont(); break;
                        case "align": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.align) : (Tag)new TagAlign(); break;
                        case "valign": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.valign) : (Tag)new TagVAlign(); break;
                        case "line_spacing": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.line_spacing) : (Tag)new TagLineSpacing(); break;
                        // indent has no closing form. "</indent>" still yields a TagIndent, but
                        // Parse is skipped for it, so its size stays 0.
                        case "indent": newToken = (Tag)new TagIndent(); break;
                        case "wordwrap": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.wordwrap) : (Tag)new TagWordWrap(); break;
                        case "br": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.br) : (Tag)new TagBr(); break;
                        case "image": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.image) : (Tag)new TagImage(); break;
                        case "strike": newToken = bClosed ? (Tag)new ClosingTag(Tag.TagType.strike) : (Tag)new TagStrike(); break;
                        // bClosed is forced so no value is parsed. The constructor then sees this
                        // tag type and switches to ignore mode.
                        case "stop_format": newToken = (Tag)new ClosingTag(Tag.TagType.stop_format); bClosed = true; break;
                        default: newToken = (Tag)new TagDiv(); break;
                    }
                    //Skip spaces
                    while (nPos < nLength && Char.IsWhiteSpace(sText[nPos]))
                        nPos++;

                    // Parse is expected to leave nPos on '>'.
                    if (!bClosed)
                    {
                        //Parse value
                        newToken.Parse(sText, ref nPos, nLength);
                    }

                    // Steps over the '>' that ends the tag.
                    nPos++;
                    return newToken;
                }

                //Parse spaces
                if (Char.IsWhiteSpace(sText[nPos]))
                {
                    // A whole run of whitespace becomes one SpaceToken, so "a  b" yields the word
                    // "a", the space run "  " and the word "b".
                    int nSpaceCount = 0;
                    while (nPos < nLength && Char.IsWhiteSpace(sText[nPos]))
                    {
                        nPos++;
                        nSpaceCount++;
                    }
                    return new SpaceToken(sText.Substring(nPos - nSpaceCount, nSpaceCount));
                }

                //Parse words
                {
                    int nStart = nPos;
                    // In tag mode a word stops at '<', so "ab<br>" yields the word "ab" and then a
                    // br tag. In ignore mode '<' is part of the word.
                    while (nPos < nLength && !Char.IsWhiteSpace(sText[nPos]) && (sText[nPos] != '<' || bIgnoreFormat))
                        nPos++;

                    Token pRes = new WordToken(sText.Substring(nStart, nPos - nStart));
                    return pRes;
                }
            }
            #endregion //Tokenization operations

            #region Opening tags
            /// <summary>
            /// Opens a format scope; subclasses that are content, such as TagIndent, override the
            /// token type.
            /// </summary>
            private abstract class OpeningTag : Tag
            {
                public OpeningTag(Tag.TagType type) : base(type) { }
                public override Token.TokenType GetTokenType() { return Token.TokenType.Tag; }
                public override bool IsClosed { get { return false; } }
                public override string ToString()
                {
                    return "</" + GetTagType().ToString() + ">";
                }
            };
            #endregion //Opening tags
            #region Closing tags
            /// <summary>
            /// Carries only the TagType. Matching against open tags happens in ProcessOpenedTags
            /// and in the paragraph's layout loop.
            /// </summary>
            private class ClosingTag : Tag
            {
                public ClosingTag(Tag.TagType type) : base(type) { }
                public override Token.TokenType GetTokenType() { return Token.TokenType.ClosedTag; }
                public override bool IsClosed { get { return true; } }
                public override Token Clone() { return new ClosingTag(GetTagType()); }
                public override void Parse(string sText, ref int nPos, int nLength) { }
                public override string ToString()
                {
                    return "<" + GetTagType().ToString() + ">";
                }

            };
            #endregion //Closing tags
            #region Objects

            /// <summary>
            /// A run of non-whitespace characters, laid out glyph by glyph and wrapped as a unit.
            /// </summary>
            private class WordToken : Token
            {
                string mWord;
                public WordToken(string sWord)
                {
                    mWord = sWord;
                }

                public override Token.TokenType GetTokenType() { return Token.TokenType.Object; }
                public override bool Renderable { get { return true; } }
                public override Token Clone() { return new WordToken(mWord); }

                /// <summary>
                /// Builds the word's rects relative to the word's start, then places them on the
                /// line. If the word doesn't fit the remaining width, the current line is pushed
                /// and the word starts a new line. If even an empty line is too narrow, the word is
                /// split across lines at the glyph that overflows.
                /// </summary>
                public override Line Process(Line line, ref TextFormat textFormat, ref WrapFormat wrapFormat, List<Line> pushToThisList)
                {
                    bool bStrike = textFormat.Strike.Enabled;
                    // Every rect produced for the word, in order: glyph, then optional debug
                    // areas, then optional strike.
                    List<Graphics.ImageRect> vTempSubstring = new List<Graphics.ImageRect>();
                    // Parallel to vTempSubstring, one entry per rect, holding the word's
                    // cumulative width after that rect's glyph. Strike and debug rects repeat the
                    // glyph's entry so indices line up. For glyph widths 5 and 6 with strike on,
                    // the rects are [g1, s1, g2, s2] and the widths are [5, 5, 11, 11].
                    List<LineMetrics> vTempSizes = new List<LineMetrics>();
                    Geom2d.Size theSize = new Geom2d.Size(0, 0);

                    // The line takes at least this font's height and ascent even if none of the
                    // word's characters has a glyph.
                    line.mSize.mHeight = Math.Max(line.mSize.mHeight, textFormat.Font.Height);
                    line.mSize.mBaseLinePos = Math.Max(line.mSize.mBaseLinePos, textFormat.Font.Ascent);

                    // Characters missing from the font are skipped and don't advance the pen.
                    for (int i = 0; i < mWord.Length; i++)
                    {
                        Graphics.Font font = textFormat.Font;
                        // Glyph lookup by character in the current font; null means the font has
                        // no glyph for it.
                        Glyph symbol = font[mWord[i]];
                        if(symbol != null)
                        {
                            //Glyph
                            ImageRect img = new ImageRect(textFormat.Font);
                            // Packed glyphs get a different rect type, and a bordered font adds
                            // the border flag.
                            img.type = symbol.Pack == Glyph.PackCannels.None ? ImageRectType.Glyph : ImageRectType.StackedGlyph;
                            if (textFormat.Font.HasBorder)
                                img.type |= ImageRectType.GlyphWithBorder;
                            img.color = textFormat.Color;
                            img.pt00.x = symbol.Offset.x;
                            // The y offset is negated so the rect is placed relative to the
                            // baseline, which TextPlacer adds later.
                            img.pt00.y = -symbol.Offset.y;
                            img.pt00.tx = symbol.Rect.pt00.x;
                            img.pt00.ty = symbol.Rect.pt00.y;
                            img.pt11.x = img.pt00.x + symbol.Rect.Width;
                            img.pt11.y = img.pt00.y + symbol.Rect.Height;
                            img.pt11.tx = symbol.Rect.pt11.x;
                            img.pt11.ty = symbol.Rect.pt11.y;
                            // Only the model coordinates are halved; texture coordinates stay as
                            // read from the glyph.
                            if (font.HD)
                            {
                                //Halve model coords for hd fonts
                                img.pt00.x /= 2;
                                img.pt00.y /= 2;
                                img.pt11.x /= 2;
                                img.pt11.y /= 2;
                            }
                            img.NormalizeTexCoords();
                            // Shifts the glyph right by the pen position, which is the width of
                            // the word so far.
                            img.Offset(theSize);
                            vTempSubstring.Add(img);

                            // Debug-only rects: red over the ascent above the baseline and blue
                            // over the descent below it, spanning the glyph's advance width.
                            if (DrawTextArea)
                            {
                                //Symbol area
                                ImageRect w = new ImageRect(null);
                                w.zOrder = 0;
                                w.pt00.x = theSize.width;
                                w.pt00.y = -font.Ascent;
                                w.pt11.x = theSize.width + symbol.Width;
                                w.pt11.y = 0;
                                w.Color = new Color(1, 0, 0, 0.3f);
                                vTempSubstring.Add(w);

                                w.pt00.y = 0;
                                w.pt11.y = -font.Descent;
                                w.Color = new Color(0, 0, 1, 0.3f);
                                vTempSubstring.Add(w);
                            }

                            //Strike
                            if (bStrike)
                            {
                                // The strike image is shared by every strike and loaded on first
                                // use.
                                ImageRect strike = new ImageRect(TagStrike.StrikeImage);
                                strike.TexRect = TagStrike.StrikeImage.Rect;
                                strike.NormalizeTexCoords();
                                strike.zOrder = 1;
                                strike.pt00.x = theSize.width - 1;
                                // Centers a bar of Strike.Height around a point above the
                                // baseline. With ascent 20 and height 4, the center is (int)(20 ×
                                // 0.35) = 7 above, so the bar runs from y = -7 - 2 = -9 to y = -7
                                // + 2 = -5. The bar starts one pixel left of the glyph so that
                                // neighboring bars join.
                                strike.pt00.y = -(int)((float)textFormat.Font.Ascent * TagStrike.MagicStrikePos) - Math.Max(textFormat.Strike.Height/2, 1);
                                strike.pt11.x = theSize.width + symbol.Width;
                                strike.pt11.y = -(int)((float)textFormat.Font.Ascent * TagStrike.MagicStrikePos) + textFormat.Strike.Height/2;
                                strike.Color = textFormat.Strike.UseCustomColor ? textFormat.Strike.Color : textFormat.Color;
                                vTempSubstring.Add(strike);
                            }

                            // Advance by the glyph's width; the stored cumulative widths depend on
                            // this running total.
                            theSize.width += symbol.Width;
                            // Each glyph records the font height and ascent so a line that
                            // receives part of the word still grows to fit it.
                            vTempSizes.Add(new LineMetrics(theSize.Width, textFormat.Font.Height, textFormat.Font.Ascent));

                            // Duplicates the glyph's entry for the strike rect, keeping both lists
                            // the same length.
                            if (textFormat.Strike.Enabled)
                                vTempSizes.Add(vTempSizes[vTempSizes.Count - 1]);

                            if (DrawTextArea)
                            {
                                vTempSizes.Add(vTempSizes[vTempSizes.Count - 1]);
                                vTempSizes.Add(vTempSizes[vTempSizes.Count - 1]);
                            }
                        }
                    } //for(i..)

                    // A word with no renderable glyph adds nothing and leaves the line as it is,
                    // apart from the height update above.
                    if (vTempSizes.Count == 0)
                        return line;

                    int nLetter = 0;
                    int nPushedWidth = 0;
                    // The check uses the word's unplaced width plus the line width plus the
                    // pending whitespace. When the line already has content, the line is pushed
                    // unchanged and the next pass re-checks on a fresh line. That fresh line has
                    // no whitespace, so the space before a wrapped word is dropped.
                    while (wrapFormat.WordWrap && theSize.width - nPushedWidth + line.mSize.mWidth + line.mWhiteSpace > wrapFormat.Width)
                    {
                        // Only an empty line splits the word. This stops a word from being split
                        // just because earlier content took part of the line.
                        if (line.mSequence.Count == 0)
                        {
                            // At least one rect is placed on each pass, so a glyph wider than the
                            // whole wrap width still makes progress.
                            int nFrom = nLetter++;
                            if (nLetter < vTempSizes.Count)
                            {
                                // Takes rects while their cumulative width fits. For a wrap width
                                // of 10 and glyph widths 4, 4, 4 (cumulative 4, 8, 12), the first
                                // two fit and the third starts the next line. The loop stops
                                // before the end because the whole word was already known not to
                                // fit.
                                while (vTempSizes[nLetter].mWidth - nPushedWidth + line.mSize.mWidth + line.mWhiteSpace <= wrapFormat.Width)
                                    nLetter++;
                            }

                            PutLettersToLine(line, vTempSubstring, vTempSizes, nFrom, nLetter);

                            // Width of the part already placed. Later passes subtract it, so the
                            // remaining glyphs are measured from the new line's start; in the
                            // example above that is 8, leaving 4.
                            nPushedWidth = vTempSizes[nLetter - 1].mWidth;
                        }

                        // A line takes the spacing and alignment in effect at the moment it is
                        // pushed, not those in effect when it was started.
                        line.mLineSpacing = textFormat.LineSpacing;
                        line.mAlign = wrapFormat.HAlign;
                        pushToThisList.Add(line);
                        // The fresh line starts with zero width and whitespace, so the loop
                        // condition now tests only the remaining part of the word.
                        line = new Line();
                    }

                    //Try to fit string into line
                    PutLettersToLine(line, vTempSubstring, vTempSizes, nLetter, vTempSubstring.Count);
                    
                    return line;
                } //Process

                /// <summary>
                /// Appends rects nFrom up to (not including) nTill to the line, shifting them from
                /// word coordinates to line coordinates.
                /// </summary>
                private void PutLettersToLine(Line line, List<Graphics.ImageRect> sequence, List<LineMetrics> vSizesFrom, int nFrom, int nTill)
                {
                    // Pending whitespace becomes real width only when content follows it.
                    line.mSize.mWidth += line.mWhiteSpace; //Additional interval
                    line.mWhiteSpace = 0;

                    // The x shift is the line's width minus the width of the word part already
                    // placed. With line width 34 and an earlier part 8 wide, the shift is 26, so
                    // the glyph at word x 8 lands at 34.
                    Geom2d.Size theSize = new Geom2d.Size(line.mSize.mWidth, 0);
                    if (nFrom > 0)
                        theSize.Width -= vSizesFrom[nFrom - 1].mWidth;

                    for (int k = nFrom; k < nTill; k++)
                    {
                        Graphics.ImageRect img = sequence[k];
                        img.Offset(theSize);
                        line.mSequence.Add(new Line.TextPlacer(img));

                        //Update line's height and height up to baseline
                        line.mSize.mHeight = Math.Max(line.mSize.mHeight, vSizesFrom[k].mHeight);
                        line.mSize.mBaseLinePos = Math.Max(line.mSize.mBaseLinePos, vSizesFrom[k].mBaseLinePos);

                        //Update line's size info
                        line.mSizesList.Add(new Geom2d.Size(theSize.Width + vSizesFrom[k].mWidth, line.mSize.mHeight));
                    }
                    // The line grows by the width of the slice just placed: its end width minus
                    // its start width.
                    line.mSize.mWidth += vSizesFrom[nTill - 1].mWidth - (nFrom == 0 ? 0 : vSizesFrom[nFrom - 1].mWidth);
                }
            }; //class WordToken

            /// <summary>
            /// A run of whitespace. It adds no rects, only pending width on the line.
            /// </summary>
            private class SpaceToken : Token
            {
                string mSpaces;
                public SpaceToken(string sSpaces)
                {
                    mSpaces = sSpaces;
                }

                public override Token.TokenType GetTokenType() { return Token.TokenType.Object; }
                public override bool Renderable { get { return true; } }
                public override Token Clone() { return new SpaceToken(mSpaces); }

                /// <summary>
                /// Sums the glyph widths of the space characters into mWhiteSpace. Characters
                /// without a glyph add nothing.
                /// </summary>
                public override Line Process(Line line, ref TextFormat textFormat, ref WrapFormat wrapFormat, List<Line> pushToThisList)
                {
                    int nSize = mSpaces.Length;
                    for (int i = 0; i < nSize; i++)
                    {
                        Glyph pSymbol = textFormat.Font[mSpaces[i]];
                        if (pSymbol != null)
                            line.mWhiteSpace += pSymbol.Width;
                    }
                    return line;
                }
            };

            #endregion //Objects

            #region Renderable Tags

            /// <summary>
            /// Renderable, but reports the Object type, so it never joins the opened-tag stack and
            /// needs no closing tag.
            /// </summary>
            private class TagIndent : OpeningTag
            {
                public TagIndent() : base(Tag.TagType.indent) { }
                public override Token.TokenType GetTokenType() { return Token.TokenType.Object; }
                public override bool Renderable { get { return true; } }
                public override Token Clone()
                {
                    TagIndent rRes = new TagIndent();
                    rRes.mSize = mSize;
                    return rRes;
                }

                private int mSize;
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                    try
                    {
                        // "<indent=20>" adds 20 to the pending whitespace; a value that fails to
                        // convert gives 0.
                        mSize = Convert.ToInt32(sNewVal);
                    }
                    catch (System.Exception)
                    {
                        mSize = 0;
                    }
                }
                /// <summary>
                /// The indent is consumed like whitespace: the next word or image adds it to the
                /// width, while a wrap or line break drops it.
                /// </summary>
                public override Line Process(Line line, ref TextFormat textFormat, ref WrapFormat wrapFormat, List<Line> pushToThisList)
                {
                    line.mWhiteSpace += mSize;
                    return line;
                }
            };
            /// <summary>
            /// Opens a scope that changes no format. A closing div still removes it and every tag
            /// opened after it.
            /// </summary>
            private class TagDiv : OpeningTag
            {
                public TagDiv() : base(Tag.TagType.div) { }
                public override Token Clone()
                {
                    TagDiv rRes = new TagDiv();
                    return rRes;
                }
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                }
            };
            /// <summary>
            /// Enables strike-through for words laid out while it is open; WordToken draws a bar
            /// per glyph.
            /// </summary>
            private class TagStrike : OpeningTag
            {
                private int _strikeHeiht;
                private bool _useCustomColor;
                private Color _customColor;

                public TagStrike() : base(Tag.TagType.strike) { }

                /// <summary>
                /// Cached in a static field shared by all strike tags and fetched only on first
                /// access.
                /// </summary>
                static private Graphics.Image _StrikeImage = null;
                public static Graphics.Image StrikeImage { get { return _StrikeImage ?? (_StrikeImage = ResourceManager.Singleton.GetImage("text_strike")); } }
                /// <summary>
                /// Fraction of the font's ascent above the baseline where the bar is centered.
                /// </summary>
                public static float MagicStrikePos { get { return 0.35f; } }

                public override Token Clone()
                {
                    TagStrike rRes = new TagStrike();
                    rRes._strikeHeiht = _strikeHeiht;
                    rRes._useCustomColor = _useCustomColor;
                    rRes._customColor = _customColor;
                    return rRes;
                }
                //Strike [Strikewidth] [color=color] ...
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    try
                    {
                        // For "<strike=2 color=ff0000>", the first value is the bar height (2),
                        // followed by key/value pairs.
                        _strikeHeiht = int.Parse(ParseSingleValueScheme(sText, ref nPos, nLength));

                        _useCustomColor = false;
                        string sKey; 
                        string sValue;
                        // Only the "color" key is used; it switches the bar from the text color to
                        // its own color.
                        while (ParseKeyValueScheme(sText, ref nPos, nLength, out sKey, out sValue))
                        {
                            if ("color" == sKey)
                            {
                                _useCustomColor = true;
                                _customColor = Common.Convert.ToColor(sValue);
                            }
                        }
                    }
                    catch (System.Exception err)
                    {
                        Debug.LogError("Can't parse \"strike\" token at position " + nPos + " in: " + sText + ". " + err.ToString());
                    }
                }
                /// <summary>
                /// Copies the tag's settings into the current format so that WordToken can read
                /// them from textFormat.Strike.
                /// </summary>
                public override void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat)
                {
                    textFormat.Strike.Enabled = true;
                    textFormat.Strike.Height = _strikeHeiht;
                    textFormat.Strike.UseCustomColor = _useCustomColor;
                    textFormat.Strike.Color = _customColor;
                }
            };

            private class TagColor : OpeningTag
            {
                public TagColor() : base(Tag.TagType.color) { }
                public override Token Clone()
                {
                    TagColor rRes = new TagColor();
                    rRes.mColor = mColor;
                    return rRes;
                }

                private Color mColor;
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                    try
                    {
                        mColor = Common.Convert.ToColor(sNewVal);
                    }
                    catch (System.Exception)
                    {
                        // On failure mColor keeps its default value, and only an error is logged.
                        Debug.LogError("Can't parse \"color\" token at position " + nPos + " in: " + sText); 
                    }
                }

                public override void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat)
                {
                    textFormat.Color = mColor;
                }
            };
            /// <summary>
            /// Replaces the whole font of the current format.
            /// </summary>
            private class TagFont : OpeningTag
            {
                public TagFont() : base(Tag.TagType.font) { }
                public override Token Clone()
                {
                    TagFont rRes = new TagFont();
                    rRes.mFont = mFont;
                    return rRes;
                }

                private Graphics.Font mFont;
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                    // The font is looked up by name once, at parse time, and then reused for every
                    // layout pass.
                    mFont = ResourceManager.Singleton.GetFont(sNewVal);
                }

                public override void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat)
                {
                    textFormat.Font = mFont;
                }
            };
            /// <summary>
            /// Sets the horizontal alignment of the wrap format. The last value in effect when a
            /// line is pushed decides that line's alignment.
            /// </summary>
            private class TagAlign : OpeningTag
            {
                public TagAlign() : base(Tag.TagType.align) { }
                public override Token Clone()
                {
                    TagAlign rRes = new TagAlign();
                    rRes.hAlign = hAlign;
                    return rRes;
                }
                private HorzAlign hAlign;

                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                    switch (sNewVal)
                    {
                        case "left": hAlign = HorzAlign.left; break;
                        case "center": hAlign = HorzAlign.center; break;
                        case "right": hAlign = HorzAlign.right; break;
                        // Unknown values fall back to left.
                        default: hAlign = HorzAlign.left; break;
                    }
                }
                public override void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat)
                {
                    wrapFormat.HAlign = hAlign;
                }
            };
            /// <summary>
            /// Sets the vertical alignment. PushTo reads only the alignment in effect after the
            /// last symbol of the whole text.
            /// </summary>
            private class TagVAlign : OpeningTag
            {
                public TagVAlign() : base(Tag.TagType.valign) {}
                public override Token Clone()
                {
                    TagVAlign rRes = new TagVAlign();
                    rRes.vAlign = vAlign;
                    return rRes;
                }

                private VertAlign vAlign;
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                    switch (sNewVal)
                    {//top, center, bottom
                        case "top": vAlign = VertAlign.top; break;
                        case "center": vAlign = VertAlign.center; break;
                        case "bottom": vAlign = VertAlign.bottom; break;
                        // Unknown values fall back to top.
                        default: vAlign = VertAlign.top; break;
                    }
                }
                public override void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat)
                {
                    wrapFormat.VAlign = vAlign;
                }
            };
            /// <summary>
            /// Sets the extra spacing added below each line pushed while this tag is open.
            /// </summary>
            private class TagLineSpacing : OpeningTag
            {
                public TagLineSpacing() : base(Tag.TagType.line_spacing) {}
                public override Token Clone()
                {
                    TagLineSpacing rRes = new TagLineSpacing();
                    rRes.nLineSpacing = nLineSpacing;
                    return rRes;
                }

                private int nLineSpacing;
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                    // Convert.ToInt32 throws on a value that isn't a number, and nothing here
                    // catches it, so the error leaves the tokenizer.
                    nLineSpacing = Convert.ToInt32(sNewVal);
                }
                public override void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat)
                {
                    textFormat.LineSpacing = nLineSpacing;
                }
            };
            /// <summary>
            /// Turns word wrap on or off for lines laid out while it is open.
            /// </summary>
            private class TagWordWrap : OpeningTag
            {
                public TagWordWrap() : base(Tag.TagType.wordwrap) {}
                public override Token Clone()
                {
                    TagWordWrap rRes = new TagWordWrap();
                    rRes.bWrap = bWrap;
                    return rRes;
                }

                private bool bWrap;
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                    // Only the exact text "on" enables wrap; "ON", "1" or an empty value turn it
                    // off.
                    bWrap = (sNewVal == "on");
                }
                public override void ApplyToFormat(ref TextFormat textFormat, ref WrapFormat wrapFormat)
                {
                    wrapFormat.WordWrap = bWrap;
                }
            };
            /// <summary>
            /// Ends the current line on request; the value, if any, adds extra spacing below that
            /// line.
            /// </summary>
            private class TagBr : OpeningTag
            {
                public TagBr() : base(Tag.TagType.br) {}
                public override bool Renderable { get { return true; } }
                public override Token Clone()
                {
                    TagBr rRes = new TagBr();
                    rRes.nVExtent = nVExtent;
                    return rRes;
                }

                private int nVExtent;
                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    // ParseToken has already skipped the whitespace, so a bare "<br>" arrives at
                    // '>' and gets no extra extent.
                    if (sText[nPos] == '>')
                    {
                        nVExtent = 0;   
                    }
                    else
                    {
                        string sNewVal = ParseSingleValueScheme(sText, ref nPos, nLength);
                        nVExtent = Convert.ToInt32(sNewVal);
                    }
                }
                /// <summary>
                /// Finishes the current line and returns a new one; the paragraph treats the
                /// changed instance as a line end.
                /// </summary>
                public override Line Process(Line line, ref TextFormat textFormat, ref WrapFormat wrapFormat, List<Line> pushToThisList)
                {
                    line.mSize.mHeight = Math.Max(line.mSize.mHeight, textFormat.Font.Height);
                    line.mSize.mBaseLinePos = Math.Max(line.mSize.mBaseLinePos, textFormat.Font.Ascent);
                    // Pending whitespace at the end of a line is dropped rather than carried to
                    // the next line.
                    line.mWhiteSpace = 0;
                    // "<br=10>" with a line spacing of 2 leaves 12 pixels below this line.
                    line.mLineSpacing = textFormat.LineSpacing + nVExtent;
                    line.mAlign = wrapFormat.HAlign;
                    pushToThisList.Add(line);
                    // Pushed even when empty, so consecutive breaks create blank lines that are
                    // one font height tall.
                    line = new Line();

                    return line;
                }
            };

            /// <summary>
            /// Places an inline image on the line. It is renderable, and because it reports the Tag
            /// type it is also pushed onto the opened-tag stack.
            /// </summary>
            private class TagImage : OpeningTag
            {
                public TagImage() : base(Tag.TagType.image) {}

                public override bool Renderable { get { return true; } }
                public override Token Clone()
                {
                    TagImage pRes = new TagImage();
                    pRes.mImageRect = mImageRect;
                    pRes.mImageSize = mImageSize;
                    pRes.mOffset = mOffset;
                    return pRes;
                }

                private ImageRect mImageRect;
                private Geom2d.Size mImageSize;
                private int mOffset;

                public override void Parse(string sText, ref int nPos, int nLength)
                {
                    string sImgName = ParseSingleValueScheme(sText, ref nPos, nLength);
                    
                    // Defaults used when the tag doesn't give a key: no offset, frame 0, white
                    // tint and the frame's own size.
                    mOffset = 0;
                    uint nFrame = 0;
                    Color mColor = Color.white;
                    mImageSize = Geom2d.Size.Empty;

                    string sKey; string sValue;
                    // Unknown keys are ignored. A value that fails to convert is swallowed, and
                    // its field keeps its previous value.
                    while (ParseKeyValueScheme(sText, ref nPos, nLength, out sKey, out sValue))
                    {
                        try 
                        {
                            switch (sKey)
                            {
                                case "offset": mOffset = Convert.ToInt32(sValue); break;
                                case "frame": nFrame = Convert.ToUInt32(sValue); break;
                                case "color": mColor = Common.Convert.ToColor(sValue); break;
                                case "width": mImageSize.width = Convert.ToInt32(sValue); break;
                                case "height": mImageSize.height = Convert.ToInt32(sValue); break;
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    // If no image is found under that name, mImageRect is left unset and Process
                    // still reserves the given size.
                    Graphics.Image img = ResourceManager.Singleton.GetImage(sImgName);
                    if (img != null)
                    {
                        mImageRect = new ImageRect(img);
                        Geom2d.Rect imgRect = img.GetFrameRect(nFrame);
                        // A width or height of 0 means the frame's own size, so "width=32" alone
                        // keeps the frame's height.
                        if (mImageSize.width == 0) 
                        {
                            mImageSize.width = imgRect.Width;
                        }
                        if (mImageSize.height == 0)
                        {
                            mImageSize.height = imgRect.Height;
                        }

                        mImageRect.color = mColor;
                        mImageRect.TexRect = imgRect;
                        // The rect starts at the origin; Process adds the line x, and ImagePlacer
                        // adds the y.
                        mImageRect.Rect = new Geom2d.Rect(Geom2d.Vector.Empty, mImageSize);
                        mImageRect.NormalizeTexCoords();
                    }
                }

                /// <summary>
                /// Consumes pending whitespace, appends the image at the current line width and
                /// advances the width by the image width. No wrap check is made, so an image can
                /// extend past the wrap width.
                /// </summary>
                public override Line Process(Line line, ref TextFormat textFormat, ref WrapFormat wrapFormat, List<Line> pushToThisList)
                {
                    // Pending whitespace becomes width before the image, as it does before a word.
                    line.mSize.mWidth += line.mWhiteSpace;
                    line.mWhiteSpace = 0;

                    int nExternalOffset = mOffset;
                    
                    // The offset also raises the line: the line is at least the font height plus
                    // the offset.
                    line.mSize.mHeight = Math.Max(line.mSize.mHeight, textFormat.Font.Height + nExternalOffset);
                    line.mSize.mBaseLinePos = Math.Max(line.mSize.mBaseLinePos, textFormat.Font.Ascent);


                    Graphics.ImageRect img = mImageRect;
                    img.OffsetX(line.mSize.mWidth);
                    // The placer height includes twice the offset, which raises the image. In a
                    // 30-pixel line a 20-pixel image with offset 3 gets a placer height of 26 and
                    // lands at top + 2 instead of top + 5.
                    line.mSequence.Add(new Line.ImagePlacer(img, mImageSize.Height + nExternalOffset*2));

                    line.mSize.mWidth += mImageSize.Width;
                    // Records the image's right edge in line coordinates and the image's own
                    // height.
                    line.mSizesList.Add(new Geom2d.Size(line.mSize.mWidth, mImageSize.Height));
                    
                    return line;
                }
            };
            #endregion //Renderable Tags

        };  //class TokenizedText
    }
}
