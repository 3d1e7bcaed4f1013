using System;
using System.Collections.Generic;
using UnityEngine;
using Geom2d;

namespace Gui
{
    public partial class FormattedText
    {
        /// <summary>
        /// Paragraph contains the sequence of substrings that shares the same WrapFormat
        /// </summary>
        private class Paragraph
        {
//////////////////////////////////////////////////////////////////////////
//Parameters
//////////////////////////////////////////////////////////////////////////
            #region Parameters
            private TextFormat                  mInitialTextFormat;
            /// <summary>
            /// This is the format after applying the tags still open from earlier paragraphs, and
            /// it is handed on as the start format of the next paragraph.
            /// </summary>
            private TextFormat                  mFinalTextFormat;
            private WrapFormat                  mInitialWrapFormat;
            private WrapFormat                  mFinalWrapFormat;
            private TokenizedText               mText;
            /// <summary>
            /// When this is set, SetStartFormat keeps the initial text format, so a cloned
            /// paragraph keeps its own look after it is appended elsewhere; the wrap format is
            /// still replaced.
            /// </summary>
            private bool                        mConstantInitialTextFormat;
            /// <summary>
            /// A null value means the layout is stale. RebuildSequence fills it lazily on the next
            /// size or emptiness query.
            /// </summary>
            private List<Line>                  vLines;
            private Size                        mSize;
            #endregion //Parameters

//////////////////////////////////////////////////////////////////////////
//Public operations
//////////////////////////////////////////////////////////////////////////
            #region Methods
            /// <summary>
            /// Construct paragraph
            /// </summary>
            /// <param name="textFormat">Text format at the beginning of paragraph</param>
            /// <param name="wrapFormat">Wrap format</param>
            public Paragraph(TextFormat textFormat, WrapFormat wrapFormat)
            {
                mInitialTextFormat = textFormat;
                mFinalTextFormat = textFormat;
                mInitialWrapFormat = wrapFormat;
                mFinalWrapFormat = wrapFormat;
                mText = new TokenizedText(String.Empty, new List<TokenizedText.Token>(), true);
                mConstantInitialTextFormat = false;
                vLines = null;
            }
            /// <summary>
            /// Set text and invalidate formatting
            /// </summary>
            /// <param name="sText">Text string</param>
            /// <param name="vOpenedTags">List of not closed tags</param>
            /// <param name="bIgnoreFormat">True if no formatting should be applied</param>
            public void SetText(string sText, List<TokenizedText.Token> vOpenedTags, bool bIgnoreFormat)
            {
                mText = new TokenizedText(sText, vOpenedTags, bIgnoreFormat);
                // A forced update is needed because the open tags that came in with the new text
                // change the final format even when the start format is unchanged.
                SetStartFormat(mInitialTextFormat, mInitialWrapFormat, true);
                vLines = null;
            }
            /// <summary>
            /// Retrive list of tags that should be closed
            /// </summary>
            /// <returns>List of not closed tags</returns>
            public List<TokenizedText.Token> GetOpenedTags()
            {
                return mText.GetOpenedTags();
            }
            /// <summary>
            /// Set the format at the start of paragraph and invalidate formatting
            /// </summary>
            /// <param name="textFormat">Text formatting info at the beginning of paragraph</param>
            /// <param name="wrapFormat">Wrap formatting into at the beginning of paragraph</param>
            public void SetStartFormat(TextFormat textFormat, WrapFormat wrapFormat)
            {
                SetStartFormat(textFormat, wrapFormat, false);
            }
            /// <summary>
            /// Set the format at the start of paragraph and invalidate formatting
            /// </summary>
            /// <param name="textFormat">Text formatting info at the beginning of paragraph</param>
            /// <param name="wrapFormat">Wrap formatting into at the beginning of paragraph</param>
            /// <param name="bForceUpdate"> Update formats even if they are equal to the old ones</param>
            private void SetStartFormat(TextFormat textFormat, WrapFormat wrapFormat, bool bForceUpdate)
            {
                // Because && binds tighter than ||, a change in wrap format always forces an
                // update, while a change in text format counts only when the text format is not
                // locked.
                if (bForceUpdate || (!mConstantInitialTextFormat && !mInitialTextFormat.Equal(textFormat) || !mInitialWrapFormat.Equal(wrapFormat)))
                {
                    if (!mConstantInitialTextFormat)
                    {
                        mInitialTextFormat = textFormat;
                        mFinalTextFormat = textFormat;
                    }

                    mInitialWrapFormat = wrapFormat;
                    mFinalWrapFormat = wrapFormat;

                    // The final format is the start format with every tag still open at the end of
                    // this paragraph applied in order.
                    List<TokenizedText.Token>.Enumerator iter = mText.GetOpenedTagsEnumerator();
                    while (iter.MoveNext())
                    {
                        TokenizedText.Token theToken = iter.Current;
                        theToken.ApplyToFormat(ref mFinalTextFormat, ref mFinalWrapFormat);
                    }
                    vLines = null;
                }
            }
            /// <summary>
            /// Returns current text format
            /// </summary>
            /// <returns></returns>
            public TextFormat GetFinalTextFormat()
            {
                return mFinalTextFormat;
            }
            public WrapFormat GetFinalWrapFormat()
            {
                return mFinalWrapFormat;
            }
            /// <summary>
            /// Clone paragraph
            /// </summary>
            public Paragraph Clone()
            {
                // Makes a deep copy whose text format is locked, with the cached line layout
                // copied so that no relayout is needed.
                Paragraph rRes = new Paragraph(mInitialTextFormat, mInitialWrapFormat);
                rRes.mConstantInitialTextFormat = true; //useful for Empty text in dialog merges
                // An empty opened-tag list is passed, so the clone tracks only the tags that open
                // inside its own text.
                rRes.mText = mText.Clone(new List<TokenizedText.Token>());
                if (vLines != null)
                {
                    rRes.vLines = new List<Gui.FormattedText.Line>();
                    for (int i = 0; i < vLines.Count; i++)
                    {
                        rRes.vLines.Add(vLines[i].Clone());
                    }
                }
                rRes.mSize = mSize;
                rRes.mFinalTextFormat = mFinalTextFormat;
                rRes.mFinalWrapFormat = mFinalWrapFormat;
                return rRes;
            }
            /// <summary>
            /// Makes a copy that is laid out again from the given start formats and the tags still
            /// open at the destination. The layout is left stale.
            /// </summary>
            public Paragraph Clone(TextFormat textFormat, WrapFormat wrapFormat, List<TokenizedText.Token> vOpenedTags)
            {
                Paragraph rRes = new Paragraph(textFormat, wrapFormat);
                rRes.mText = mText.Clone(vOpenedTags);
                rRes.SetStartFormat(textFormat, wrapFormat, true);
                rRes.vLines = null;
                return rRes;
            }
            /// <summary>
            /// Returns the size of resultant paragraph
            /// </summary>
            /// <returns>The size of text</returns>
            public Size GetSize()
            {
                RebuildSequence();
                return mSize;
            }
            public bool IsEmpty()
            {
                RebuildSequence();
                // After a rebuild there is always at least one line, so an empty paragraph is a
                // single line that holds no placers.
                return vLines.Count == 1 && vLines[0].mSequence.Count == 0;
            }
            /// <summary>
            /// Push all the sequence of images to resultant path
            /// </summary>
            /// <param name="sequence">The resultant sequence</param>
            /// <param name="theDstRect">Paragraph rectangle. Final sequence coords will be offseted by rect's pos</param>
            /// <param name="vertExtent">Vertical extent - an acculumator of heights of all previous paragraphs. Must be inited </param>
            public void PushSequence(List<Graphics.ImageRect> sequence, Geom2d.Rect theDstRect, ref int vertExtent)
            {
                for (int i = 0; i < vLines.Count; i++)
                {
                    Graphics.HorzAlign align = vLines[i].mAlign;
                    int hPos = 0;
                    // Alignment uses the final wrap width of the paragraph. A line wider than that
                    // width gets a negative offset and sticks out to the left.
                    if (align == Graphics.HorzAlign.center)
                        hPos = (mFinalWrapFormat.Width - vLines[i].mSize.mWidth) / 2;
                    else if (align == Graphics.HorzAlign.right)
                        hPos = mFinalWrapFormat.Width - vLines[i].mSize.mWidth;

                    int topLine = vertExtent + theDstRect.Position.Y;
                    int baseLine = vertExtent + theDstRect.Position.Y + vLines[i].mSize.mBaseLinePos;
                    int bottomLine = vertExtent + theDstRect.Position.Y + vLines[i].mSize.mHeight;
                    int offsetX = theDstRect.Position.X + hPos;

                    List<Line.Placer> placers = vLines[i].mSequence;
                    for (int j = 0, count = placers.Count; j < count; j++)
                    {
                        Graphics.ImageRect theImg = placers[j].Place(topLine, baseLine, bottomLine);
                        theImg.OffsetX(offsetX);
                        sequence.Add(theImg);
                    }

                    // Line spacing is added after every line, the last one included. The caller
                    // subtracts the final spacing when it sums up the whole text.
                    vertExtent += vLines[i].mSize.mHeight;
                    vertExtent += vLines[i].mLineSpacing;
                }
            }
            #endregion
//////////////////////////////////////////////////////////////////////////
//Utility operations
//////////////////////////////////////////////////////////////////////////
            #region Utility
            private void RebuildSequence()
            {
                if (vLines != null)
                    return;

                vLines = new List<Line>();

                // This pass walks the tokens again from the start format. Tags opened in earlier
                // paragraphs are already part of mInitialTextFormat through the caller.
                TextFormat curTextFormat = mInitialTextFormat;
                WrapFormat curWrapFormat = mInitialWrapFormat;

                List<TokenizedText.Tag> openedTags = new List<TokenizedText.Tag>();
                List<TextFormat> openedTagsTextFormatHistory = new List<TextFormat>();
                List<WrapFormat> openedTagsWrapFormatsHistory = new List<WrapFormat>();

                Line curLine = null;

                List<TokenizedText.Token>.Enumerator iter = mText.GetTokensEnumerator();
                while (iter.MoveNext())
                {
                    TokenizedText.Token theToken = iter.Current;
                    if (theToken != null)
                    {
                        //Change format
                        if (theToken.GetTokenType() == TokenizedText.Token.TokenType.Tag)
                        {
                            theToken.ApplyToFormat(ref curTextFormat, ref curWrapFormat);
                            openedTags.Add((theToken as TokenizedText.Tag));
                            // Each history entry holds the format as it stands right after that
                            // tag was applied, which allows a closing tag to go back to an earlier
                            // state.
                            openedTagsTextFormatHistory.Add(curTextFormat);
                            openedTagsWrapFormatsHistory.Add(curWrapFormat);
                        }
                        else if (theToken.GetTokenType() == TokenizedText.Token.TokenType.ClosedTag)
                        {
                            int nTagPos = openedTags.Count - 1;
                            while (nTagPos >= 0 && openedTags[nTagPos].GetTagType() != (theToken as TokenizedText.Tag).GetTagType())
                                nTagPos--;

                            // The closing tag matches the first opened tag or none at all, so
                            // every tag is dropped and the paragraph start format comes back.
                            if (nTagPos <= 0)
                            {
                                curTextFormat = mInitialTextFormat;
                                curWrapFormat = mInitialWrapFormat;

                                openedTags.Clear();
                                openedTagsTextFormatHistory.Clear();
                                openedTagsWrapFormatsHistory.Clear();
                            }
                            else
                            {
                                // The matched tag and every tag opened after it are popped, and
                                // the format returns to the state recorded just before the matched
                                // tag.
                                int nCount = openedTags.Count - nTagPos;

                                openedTags.RemoveRange(nTagPos, nCount);
                                openedTagsTextFormatHistory.RemoveRange(nTagPos, nCount);
                                openedTagsWrapFormatsHistory.RemoveRange(nTagPos, nCount);

                                curTextFormat = openedTagsTextFormatHistory[nTagPos - 1];
                                curWrapFormat = openedTagsWrapFormatsHistory[nTagPos - 1];
                            }
                        }

                        //Render 
                        if (theToken.Renderable)
                        {
                            if (curLine == null)
                                curLine = new Line();

                            Line pNextOuterLine = curLine;
                            // A token that completes a line returns a new Line. The finished line
                            // has then already been pushed to vLines.
                            curLine = theToken.Process(curLine, ref curTextFormat, ref curWrapFormat, vLines);
                            //New line
                            if (pNextOuterLine != curLine)
                                ProcessNewLine(pNextOuterLine);
                        }
                    }
                } //while-loop

                //Ensure that text ends with last rendered line
                if (curLine != null && curLine.mSequence != null && curLine.mSequence.Count > 0)
                    ProcessNewLine(curLine);

                // Text that held no renderable token still needs one line, sized from the current
                // font, so the height of an empty paragraph matches one line of text.
                if (curLine == null)
                    curLine = new Line();

                if (curLine.mSequence.Count == 0)
                {
                    curLine.mSize.mHeight = curTextFormat.Font.Height;
                    curLine.mSize.mBaseLinePos = curTextFormat.Font.Ascent;
                    curLine.mSize.mWidth = 0;
                }
                curLine.mLineSpacing = curTextFormat.LineSpacing;
                curLine.mAlign = curWrapFormat.HAlign;
                // If the last line had placers, ProcessNewLine has already run on it, and it is
                // still added here exactly once.
                vLines.Add(curLine); //There always should be at least one line. 

                //Trailing empty lines are folded into the spacing of the previous line. 
                while (vLines.Count > 1 && vLines[vLines.Count - 1].mSequence.Count == 0)
                {
                    // For example, a text line with height 20 and spacing 4, followed by an empty
                    // line with height 20 and spacing 4, becomes one line whose spacing is 4 + 4 +
                    // 20 = 28.
                    vLines[vLines.Count - 2].mLineSpacing += vLines[vLines.Count - 1].mLineSpacing + vLines[vLines.Count - 1].mSize.mHeight;
                    vLines.RemoveAt(vLines.Count - 1);
                }

                mSize = Geom2d.Size.Empty;
                for (int i = 0, count = vLines.Count; i < count; i++)
                {
                    mSize.Width = Math.Max(mSize.Width, vLines[i].mSize.mWidth);
                    // The paragraph height counts the spacing after every line.
                    mSize.Height += vLines[i].mSize.mHeight + vLines[i].mLineSpacing;
                }
            }
            public int GetLastLineSpacing()
            {
                RebuildSequence();
                return vLines[vLines.Count - 1].mLineSpacing;
            }
            /// <summary>
            /// Correct last line properties
            /// </summary>
            /// <param name="line">Line that ends </param>
            private void ProcessNewLine(Line line)
            {
                //Fix only @ new line that contains only image rects
                //@ other cases it should be fixed dynamically
                bool bProcessed = true;
                int nSequenceSize = line.mSequence.Count;
                for (int i = 0; i < nSequenceSize; i++)
                {
                    if ((line.mSequence[i] as Line.ImagePlacer) == null)
                    {
                        bProcessed = false;
                        break;
                    }
                }

                if (bProcessed)
                {
                    line.mSize.mHeight = 0;
                    for (int i = 0; i < nSequenceSize; i++)
                    {
                        line.mSize.mHeight = Math.Max(line.mSize.mHeight, (line.mSequence[i] as Line.ImagePlacer).Height);
                    }
                    line.mSize.mBaseLinePos = line.mSize.mHeight;
                }
            }
            #endregion //Utility
        }
    }
}
