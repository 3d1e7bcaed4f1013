/*
 * Builds and edits lists of ImageRect quads that describe 2D images, color fills and nine-slice
 * frames. It also measures the pixel size of text for a font. The Push methods add quads with
 * their texture coordinates normalized. Offset, OverlayColor and Clip rewrite every element of a
 * list in place, and the two Push overloads copy one list into another at an offset. SequenceState
 * groups the text settings (font, color, alignment, line spacing, wrap) in one mutable struct. The
 * three static lists at the end are shared by all callers.
 */
using Geom2d;
using System;
using System.Collections.Generic;
using UnityEngine;
using Rect = Geom2d.Rect;


namespace Graphics
{
	/// <summary>
	/// Plain holder of text-layout settings; every field is set through the constructor and can be
	/// changed through its property.
	/// </summary>
	public struct SequenceState
	{
		private string mTagName;
		private Font mFont;
		private Color mColor;
		private HorzAlign mHorzAligment;
		private VertAlign mVertAligment;
		private int mLineSpacing;
		private bool mWordWrap;

		public SequenceState(string theTagName, Font theFont, Color theColor, HorzAlign theHorzAligment, VertAlign theVertAligment, int theLineSpacing, bool theWordWrap)
		{
			mTagName = theTagName;
			mFont = theFont;
			mColor = theColor;
			mHorzAligment = theHorzAligment;
			mVertAligment = theVertAligment;
			mLineSpacing = theLineSpacing;
			mWordWrap = theWordWrap;
		}

		public string TagName
		{
			get { return mTagName; }
			set { mTagName = value; }
		}

		public Font Font
		{
			get { return mFont; }
			set { mFont = value; }
		}

		public Color Color
		{
			get { return mColor; }
			set { mColor = value; }
		}

		public HorzAlign HorzAligment
		{
			get { return mHorzAligment; }
			set { mHorzAligment = value; }
		}

		public VertAlign VertAligment
		{
			get { return mVertAligment; }
			set { mVertAligment = value; }
		}

		public int LineSpacing
		{
			get { return mLineSpacing; }
			set { mLineSpacing = value; }
		}

		public bool WordWrap
		{
			get { return mWordWrap; }
			set { mWordWrap = value; }
		}
	}

	public class Sequencer
	{
		/// <summary>
		/// Adds one quad that stretches theTexRect over theRect, converting the texture coordinates
		/// with NormalizeTexCoords.
		/// </summary>
		public static void PushImage(List<ImageRect> theSequence, Rect theRect, Texture theTexture, Rect theTexRect)
		{
			ImageRect aRect = ImageRect.Empty;
			aRect.Rect = theRect;
			aRect.TexRect = theTexRect;
			aRect.Texture = theTexture;
			aRect.NormalizeTexCoords();
			theSequence.Add(aRect);
		}

		/// <summary>
		/// The image keeps the size of its texture rect and is only positioned inside theRect. For
		/// example, with theRect starting at x 10 and 100 wide, a 40-wide image centered
		/// horizontally gets x = 10 + (100 - 40) / 2 = 40.
		/// </summary>
		public static void PushAlignImage(List<ImageRect> theSequence, Rect theRect, Texture theTexture, Rect theTexRect, HorzAlign theHorzAlign, VertAlign theVertAlign)
		{
			ImageRect aRect = ImageRect.Empty;
			aRect.Rect = new Rect(0, 0, theTexRect.Width, theTexRect.Height);
			aRect.TexRect = theTexRect;
			aRect.Texture = theTexture;
			aRect.NormalizeTexCoords();
			Vector aVector = Vector.Empty;
			switch (theHorzAlign)
			{
				case HorzAlign.left:
					aVector.x = theRect.pt00.x;
					break;
				case HorzAlign.center:
					aVector.x = theRect.pt00.x + (theRect.Width - aRect.Width) / 2;
					break;
				case HorzAlign.right:
					aVector.x = theRect.pt11.x - aRect.Width;
					break;
			}
			switch (theVertAlign)
			{
				case VertAlign.top:
					aVector.y = theRect.pt00.y;
					break;
				case VertAlign.center:
					aVector.y = theRect.pt00.y + (theRect.Height - aRect.Height) / 2;
					break;
				case VertAlign.bottom:
					aVector.y = theRect.pt11.y - aRect.Height;
					break;
			}
			aRect.Offset(aVector);
			theSequence.Add(aRect);
		}

		/// <summary>
		/// A fill quad has a color and no texture or texture rect.
		/// </summary>
		public static void PushFill(List<ImageRect> theSequence, Rect theRect, Color theColor)
		{
			ImageRect aRect = ImageRect.Empty;
			aRect.Rect = theRect;
			aRect.Color = theColor;
			theSequence.Add(aRect);
		}

		/// <summary>
		/// Splits the image into nine quads by pairing outer and inner coordinates; the inner rects
		/// are the outer rects minus theBorder, in both screen and texture space. Corners keep
		/// their size, edges stretch along one axis and the center stretches along both. Quads are
		/// added row by row from the pt00 corner to the pt11 corner.
		/// </summary>
		public static void PushImageFrame(List<ImageRect> theSequence, Rect theRect, Texture theTexture, Rect theTexRect, RectIndent theBorder)
		{
			if (!theBorder.IsEmpty)
			{
				// Raises capacity to at least nine before the nine Add calls.
				if (theSequence.Capacity < 9)
				{
					theSequence.Capacity = 9;
				}
				Rect aTexRect = theTexRect;
				Rect aTexBordRect = aTexRect - theBorder;
				Rect aRect = theRect;
				Rect aBordRect = aRect - theBorder;
				ImageRect aInfo = new ImageRect(theTexture);
				// aInfo is reused for all nine pieces; each Add stores its values at that moment,
				// then both corners are overwritten for the next piece.
				aInfo.pt00 = new Vertex(aRect.pt00, aTexRect.pt00);
				aInfo.pt11 = new Vertex(aBordRect.pt00, aTexBordRect.pt00);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aBordRect.Pt00.x, aRect.Pt00.y, aTexBordRect.Pt00.x, aTexRect.Pt00.y);
				aInfo.pt11 = new Vertex(aBordRect.Pt01, aTexBordRect.Pt01);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aBordRect.Pt11.x, aRect.Pt00.y, aTexBordRect.Pt11.x, aTexRect.Pt00.y);
				aInfo.pt11 = new Vertex(aRect.pt11.x, aBordRect.pt00.y, aTexRect.pt11.x, aTexBordRect.pt00.y);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aRect.pt00.x, aBordRect.pt00.y, aTexRect.pt00.x, aTexBordRect.pt00.y);
				aInfo.pt11 = new Vertex(aBordRect.Pt10, aTexBordRect.Pt10);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aBordRect.Pt00, aTexBordRect.Pt00);
				aInfo.pt11 = new Vertex(aBordRect.Pt11, aTexBordRect.Pt11);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aBordRect.pt11.x, aBordRect.pt00.y, aTexBordRect.pt11.x, aTexBordRect.pt00.y);
				aInfo.pt11 = new Vertex(aRect.pt11.x, aBordRect.pt11.y, aTexRect.pt11.x, aTexBordRect.pt11.y);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aRect.pt00.x, aBordRect.pt11.y, aTexRect.pt00.x, aTexBordRect.pt11.y);
				aInfo.pt11 = new Vertex(aBordRect.pt00.x, aRect.pt11.y, aTexBordRect.pt00.x, aTexRect.pt11.y);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aBordRect.Pt10, aTexBordRect.Pt10);
				aInfo.pt11 = new Vertex(aBordRect.pt11.x, aRect.pt11.y, aTexBordRect.pt11.x, aTexRect.pt11.y);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
				aInfo.pt00 = new Vertex(aBordRect.pt11, aTexBordRect.pt11);
				aInfo.pt11 = new Vertex(aRect.pt11, aTexRect.pt11);
				aInfo.NormalizeTexCoords();
				theSequence.Add(aInfo);
			}
			else
			{
				// With no border the frame is a single stretched quad, the same as PushImage.
				ImageRect aRect = ImageRect.Empty;
				aRect.Rect = theRect;
				aRect.TexRect = theTexRect;
				aRect.Texture = theTexture;
				aRect.NormalizeTexCoords();
				theSequence.Add(aRect);
			}
		}

		/// <summary>
		/// Each element is read, offset and stored back, so the list holds the moved value.
		/// </summary>
		public static void Offset(List<ImageRect> theSequence, Vector thePos)
		{
			int nCount = theSequence.Count;
			for (int i = 0; i < nCount; ++i)
			{
				ImageRect aInfo = theSequence[i];
				aInfo.Offset(thePos);
				theSequence[i] = aInfo;
			}
		}

		/// <summary>
		/// Keeps the per-channel minimum of the two colors and replaces alpha. For example, an item
		/// (1, 0.5, 0.2, 1) overlaid with (0.8, 0.8, 0.8, 0.3) becomes (0.8, 0.5, 0.2, 0.3).
		/// </summary>
		public static void OverlayColor(List<ImageRect> theSequence, Color theColor)
		{
			ImageRect aInfo = ImageRect.Empty;
			int nCount = theSequence.Count;
			for (int i = 0; i < nCount; ++i)
			{
				aInfo = theSequence[i];
				aInfo.Color = new Color(
					Math.Min(theColor.r, aInfo.Color.r),
					Math.Min(theColor.g, aInfo.Color.g),
					Math.Min(theColor.b, aInfo.Color.b),
					theColor.a);
				theSequence[i] = aInfo;
			}
		}

		/// <summary>
		/// Replaces every element with its intersection with theRect, so the list keeps its length
		/// and order.
		/// </summary>
		public static void Clip(List<ImageRect> theSequence, Rect theRect)
		{
			int nCount = theSequence.Count;
			for (int i = 0; i < nCount; ++i)
			{
				theSequence[i] = theSequence[i].Intersect(theRect);
			}
		}

		/// <summary>
		/// Clips only the element at theIndex; an index outside the list throws.
		/// </summary>
		public static void Clip(List<ImageRect> theSequence, int theIndex, Rect theRect)
		{
			theSequence[theIndex] = theSequence[theIndex].Intersect(theRect);
		}

		/// <summary>
		/// Copies the source at an offset and then always empties the source list.
		/// </summary>
		public static void Push(List<ImageRect> theDstSequence, List<ImageRect> theSrcSequence, Vector theOffset)
		{
			foreach (ImageRect it in theSrcSequence)
			{
				ImageRect aRect = it;
				aRect.Offset(theOffset);
				theDstSequence.Add(aRect);
			}
			theSrcSequence.Clear();
		}

		/// <summary>
		/// The same as the overload above, but the source is cleared only when theClearSrc is true.
		/// </summary>
		public static void Push(List<ImageRect> theDstSequence, List<ImageRect> theSrcSequence, Vector theOffset, bool theClearSrc)
		{
			foreach (ImageRect it in theSrcSequence)
			{
				ImageRect aRect = it;
				aRect.Offset(theOffset);
				theDstSequence.Add(aRect);
			}
			if (theClearSrc)
			{
				theSrcSequence.Clear();
			}
		}

		/// <summary>
		/// Uses the same space and word breaking as text layout to find the widest line and the
		/// total height. aPos.x is the width placed on the current line, aWord.x is the width of
		/// the word still being collected, and nSpaceCount is the pixel width of the spaces before
		/// that word.
		/// </summary>
		public static Size GetTextSize(string theText, Font theFont, int theLineSpacing, int theWidth, bool theWordWrap)
		{
			if (theFont == null)
			{
				return Size.Empty;
			}
			// Text that is null or empty still has the height of one line.
			Size aResult = new Size(0, theFont.VerticalExtent);
			if (string.IsNullOrEmpty(theText))
			{
				return aResult;
			}
			Vector aPos = new Vector(0, 0);
			aPos.y += theFont.Ascent;
			Vector aWord = new Vector(0, 0);
			char aLastChar = '\0';
			char aChar = '\0';
			int nSpaceCount = 0;
			for (int j = 0; j < theText.Length; ++j)
			{
				aChar = theText[j];
				// A newline places the pending spaces and word, records the line width and starts
				// a new line; spaces that no word follows are dropped.
				if (aChar == '\n')
				{
					if (aWord.x > 0)
					{
						aPos.x += nSpaceCount;
						aPos.x += aWord.x;
						aWord.Set(0, 0);
					}
					if (aResult.width < aPos.x)
					{
						aResult.width = aPos.x;
					}
					aPos.y += theFont.VerticalExtent + theLineSpacing;
					aPos.x = 0;
					nSpaceCount = 0;
					aLastChar = aChar;
					continue;
				}
				Glyph aGlyph = theFont[aChar];
				// Characters with no glyph in the font add no width.
				if (aGlyph == null)
				{
					aLastChar = aChar;
					continue;
				}
				if (aPos.x > 0 || aWord.x > 0)
				{
					// Wraps only on a non-space glyph that would pass theWidth. For example, with
					// width 10 and every glyph 3 wide, "ab cd" places "ab" (6), and "c" makes 6 +
					// 3 + 3 = 12 > 10, so "cd" starts a second line. The result is width 6 and two
					// lines.
					if (aPos.x + aWord.x + aGlyph.Width + nSpaceCount > theWidth && !char.IsWhiteSpace(aChar) && theWordWrap)
					{
						if (aWord.x > 0 && aPos.x == 0)
						{
							aPos.x += aWord.x;
							aWord.Set(0, 0);
						}
						if (aResult.width < aPos.x)
						{
							aResult.width = aPos.x;
						}
						aPos.y += theFont.VerticalExtent + theLineSpacing;
						aPos.x = 0;
						nSpaceCount = 0;
						aWord.x += aGlyph.Width;
						aLastChar = aChar;
						continue;
					}
				}
				// The first space after a word places that word and the spaces before it on the
				// line.
				if (!char.IsWhiteSpace(aLastChar) && char.IsWhiteSpace(aChar))
				{
					aPos.x += nSpaceCount;
					aPos.x += aWord.x;
					if (aResult.width < aPos.x)
					{
						aResult.width = aPos.x;
					}
					aWord.Set(0, 0);
					nSpaceCount = 0;
				}
				// Whitespace glyph widths are held back and counted only if a word follows on the
				// same line.
				if (char.IsWhiteSpace(aChar))
				{
					nSpaceCount += aGlyph.Width;
				}
				else
				{
					aWord.x += aGlyph.Width;
				}
				aLastChar = aChar;
			}
			// Places the last word with its spaces, or the trailing spaces alone when the text
			// ends in whitespace.
			if (aWord.x > 0)
			{
				aPos.x += nSpaceCount;
				aPos.x += aWord.x;
				aWord.Set(0, 0);
				nSpaceCount = 0;
				if (aResult.width < aPos.x)
				{
					aResult.width = aPos.x;
				}
			}
			else if (nSpaceCount > 0)
			{
				aPos.x += nSpaceCount;
				nSpaceCount = 0;
				if (aResult.width < aPos.x)
				{
					aResult.width = aPos.x;
				}
			}
			// aPos.y started at the font ascent, so the height is the last baseline offset minus
			// the font descent.
			aResult.height = aPos.y - theFont.Descent;
			return aResult;
		}

		/// <summary>
		/// Shared static lists with preset capacities; as static state they are shared by every
		/// caller.
		/// </summary>
		protected static List<ImageRect> mWordSequence = new List<ImageRect>(64);
		protected static List<ImageRect> mLineSequence = new List<ImageRect>(128);
		protected static List<ImageRect> mTextSequence = new List<ImageRect>(256);
	}
}
