/*
 * Builds bitmap fonts from XML: font-level attributes, a table of glyphs keyed by character, and
 * optional kerning entries per glyph, while LoadTexture fetches the texture separately from
 * "fonts/" plus the file name. Load resets the font and hands the reader to ReadFont, which reads
 * the font element's attributes, then the next three nodes as more font attributes, then the chars
 * block through ReadGlyphs, ReadGlyph, ReadKernings and ReadKerning. Glyphs keep a reference to
 * the Font that created them and derive offset and width from its border width and HD flag on
 * every read. After the glyphs, ReadFont widens the metrics by the border and halves them in HD
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Geom2d;
using Common;
using UnityEngine;
using Rect = Geom2d.Rect;

namespace Graphics
{
	/// <summary>
	/// 字距　可以扩展成更复杂的字距，此处只处理char匹配
	/// </summary>
	public class Kerning : IAttributes
	{
		protected char mChar;
		protected int mAdvance;

		public Kerning()
		{
		}
		public int Advance
		{
			get { return mAdvance; }
			set { mAdvance = value; }
		}

		public char Char
		{
			get { return mChar; }
			set { mChar = value; }
		}

		/// <summary>
		/// Accepts "id" as the paired character and "advance" as an integer; Convert.ToChar needs a
		/// one-character string and throws otherwise, and any other name returns false.
		/// </summary>
		public override bool SetAttribute(string theName, string theValue)
		{
			if (theName == "id")
			{
				mChar = System.Convert.ToChar(theValue);
				return true;
			}
			else if (theName == "advance")
			{
				mAdvance = System.Convert.ToInt32(theValue);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Nothing can be read back: every name reports false.
		/// </summary>
		public override bool GetAttribute(string theName, ref string theValue)
		{
			return false;
		}

		public override string ToString()
		{
			return GetType().ToString()
				+ " { char: " + mChar
				+ ", advance: " + mAdvance
				+ " } ";
		}
	}
	/// <summary>
	/// 标准化字形
	/// 
	/// </summary>
	/// 
	public class Glyph : IAttributes
	{
		/// <summary>
		/// None is -1, so the two packing modes take the values 0 and 1 that the "pack" attribute
		/// is parsed into.
		/// </summary>
		public enum PackCannels
		{
			None = -1,
			Pack_RA_to_RG,
			Pack_BA_to_BA,
		};

		protected char mChar;
		protected Rect mRect = new Rect(0, 0, 0, 0);
		protected Vector mOffset = new Vector(0, 0);
		protected int mWidth;
		/// <summary>
		/// Stays null until the first kerning element for this glyph is read.
		/// </summary>
		protected Dictionary<char, Kerning> mKerningList;
		protected PackCannels mPack = PackCannels.None;
		/// <summary>
		/// The font that created this glyph; Offset and Width read its border width and HD flag
		/// each time, so later changes to the font show up here.
		/// </summary>
		protected Font mOwner;
        
        public Glyph(Font owner)
        {
            mOwner = owner;
        }
		public Rect Rect
		{
			get { return mRect; }
			// Copies the value into the stored rect through Copy rather than assigning it.
			set { mRect.Copy(value);}
		}

		public Vector Offset
		{
			// The stored offset is the raw value; the border is added only on read, so stored (3,
			// 5) with border 2 reads as (5, 5).
			get { return new Vector(mOffset.x + mOwner.BorderWidth, mOffset.y); }
			set { mOffset.Copy(value); }
		}
		
		public int Width
		{
			// Advance plus the border on both sides, halved with integer division in HD mode:
			// advance 21 and border 2 give 25, or 12 in HD.
			get { return mOwner.HD ? (mWidth + mOwner.BorderWidth * 2) / 2 : mWidth + mOwner.BorderWidth * 2; }
		}

		public char Char
		{
			get { return mChar; }
			set { mChar = value; }
		}

		public PackCannels Pack
		{
			get { return mPack; }
			set { mPack = value; }
		}

		public Dictionary<char, Kerning> KerningList
		{
			get { return mKerningList; }
			set { mKerningList = value; }
		}

		//===
		public override bool SetAttribute(string theName, string theValue)
		{
			if (theName == "id")
			{
				mChar = System.Convert.ToChar(theValue);
				return true;
			}
			else if (theName == "advance")
			{
				mWidth = System.Convert.ToInt32(theValue);
				return true;
			}
			else if (theName == "offset")
			{
				// Goes through the Offset setter, so the stored offset stays unadjusted.
				Offset = Common.Convert.ToVector(theValue);
				return true;
			}
			else if (theName == "rect")
			{
				Rect = Common.Convert.ToRect(theValue);
				return true;
			}
			else if (theName == "pack")
			{
				// The integer is cast directly: 0 gives Pack_RA_to_RG, 1 gives Pack_BA_to_BA, -1
				// gives None.
				mPack = (PackCannels)System.Convert.ToInt32(theValue);
				return true;
			}

			return false;
		}

		public override bool GetAttribute(string theName, ref string theValue)
		{
			return false;
		}

		public override string ToString()
		{
			return GetType().ToString()
				+ " { char: " + mChar
				+ ", width: " + mWidth
				+ ", offset: " + mOffset
				+ ", rect: " + mRect
				+ " } ";
		}
	}
	/// <summary>
	// 标准化矢量字体
	/// 
	/// </summary>
	public class Font : IAttributes
	{
        protected int mSize;
        protected int mHeight;
        protected int mAscent;
        protected int mDescent;
        protected int mBorderWidth;
		protected string mTag = string.Empty;
		protected string mType = string.Empty;
		protected string mAliasTag = string.Empty;
		protected string mFamily = string.Empty;
		protected string mStyle = string.Empty;
		protected string mFileName = string.Empty;

		protected Texture mTexture;
		/// <summary>
		/// Glyphs keyed by character; GetGlyph falls back to the '*' entry.
		/// </summary>
		protected Dictionary<char, Glyph> mGlyphs = new Dictionary<char, Glyph>();
		protected bool mHD;
        
        public Font()
        {
            
        }
		public string Tag
		{
			get { return mTag; }
			set { mTag = value; }
		}

        public string Type
        {
            get { return mType; }
            set { mType = value; }
        }

		public string AliasName
		{
			get { return mAliasTag; }
			set { mAliasTag = value; }
		}

		public Texture Texture
		{
			get { return mTexture; }
			set { mTexture = value; }
		}

        public int Height
        {
            get { return mHeight; }
			set { mHeight = value; }
        }

        public int Size
        {
            get { return mSize; }
			set { mSize = value; }
        }

        public int Ascent
        {
            get { return mAscent; }
			set { mAscent = value; }
        }

        public int Descent
        {
            get { return mDescent; }
			set { mDescent = value; }
        }

        public int BorderWidth
        {
            get { return mBorderWidth; }
            set { mBorderWidth = value; }
        }
        
		/// <summary>
		/// Returns the ascent alone, including any border and HD adjustment ReadFont applied.
		/// </summary>
		public int VerticalExtent
		{
			get { return mAscent; }
		}

		public string Family
		{
			get{ return mFamily;}
			set{ mFamily = value;}
		}

		public string Style
		{
			get{ return mStyle;}
			set{ mStyle = value;}
		}
		public string FileName
		{
			get{ return mFileName;}
			set{ mFileName = value;}
		}
        public bool HasBorder
        {
            get { return mBorderWidth != 0; }
        }

		/// <summary>
		/// Set by ReadFont from GuiSystem.HDMode, cleared by Reset and taken over by Copy.
		/// </summary>
		public bool HD
		{
			get { return mHD; }
		}

		public Dictionary<char, Glyph> Glyphs
		{
			get{ return mGlyphs;}
			set{ mGlyphs = value;}
		}

		public Glyph this[char theChar]
		{
			get { return GetGlyph(theChar); }
		}
		public bool IsValid
		{
			get{ return mTexture != null;}
		}

		public virtual void Reset()
		{
			mTag = string.Empty;
			mType = string.Empty;
			mSize = 0;
			mHeight = 0;
			mAscent = 0;
			mDescent = 0;
			mBorderWidth = 0;
			mFamily = string.Empty;
			mStyle = string.Empty;
			mTexture = null;
			mFileName = string.Empty;
			mHD = false;
			mGlyphs.Clear();
		}

		/// <summary>
		/// A null argument resets this font. Otherwise the glyph table is refilled with the same
		/// Glyph objects, so both fonts share them, and those glyphs still read border width and HD
		/// from the font that loaded them.
		/// </summary>
		public virtual Font Copy(Font theFont)
		{
			if (theFont == null)
			{
				Reset();
				return this;
			}

			mTag = theFont.Tag;
			mType = theFont.mType;
			mSize = theFont.Size;
			mHeight = theFont.Height;
			mAscent = theFont.Ascent;
			mDescent = theFont.Descent;
			mBorderWidth = theFont.BorderWidth;
			mFamily = theFont.Family;
			mStyle = theFont.Style;
			mTexture = theFont.Texture;
			mFileName = theFont.mFileName;
			mHD = theFont.mHD;
			mGlyphs.Clear();

			Dictionary<char, Glyph>.Enumerator it = theFont.Glyphs.GetEnumerator();
			while (it.MoveNext())
			{
				mGlyphs.Add(it.Current.Key, it.Current.Value);
			}

			return this;
		}
		/// <summary>
		/// MemberwiseClone copies only references, so the clone shares the glyph dictionary and
		/// texture with this font; a Reset on either clears the glyphs of both.
		/// </summary>
		public Font ShallowClone()
		{
			return (Font)this.MemberwiseClone();
		}
		public override bool SetAttribute(string theName, string theValue)
		{
			if (theName == "type")
			{
				mType = theValue;
				return true;
			}
			else if (theName == "name")
			{
				mTag = theValue;
				return true;
			}
			else if (theName == "size")
			{
				mSize = System.Convert.ToInt32(theValue);
				return true;
			}
			else if (theName == "family")
			{
				mFamily = theValue;
				return true;
			}
			else if (theName == "style")
			{
				mStyle = theValue;
				return true;
			}
			else if (theName == "ascender")
			{
				mAscent = System.Convert.ToInt32(theValue);
				return true;
			}
			else if (theName == "descender")
			{
				mDescent = System.Convert.ToInt32(theValue);
				return true;
			}
			else if (theName == "height")
			{
				// Only the first height seen after Reset is kept; later height attributes from the
				// extra font nodes are accepted but ignored.
				if (mHeight == 0)
				{	
					mHeight = System.Convert.ToInt32(theValue);
				}
				return true;
			}
			else if (theName == "border")
			{
				mBorderWidth = System.Convert.ToInt32(theValue);
				return true;
			}
			else if (theName == "file")
			{
				mFileName = theValue;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks up the character, then the '*' glyph as a fallback; returns null when neither
		/// exists.
		/// </summary>
		public Glyph GetGlyph(char theChar)
		{
			Glyph aGlyph;

			if (!mGlyphs.TryGetValue(theChar, out aGlyph))
			{
				mGlyphs.TryGetValue('*', out aGlyph);
			}

			return aGlyph;
		}
        //***
		public bool LoadTexture()
		{
            // Without a file name no load is attempted, and the current texture is left as it is.
            if (string.IsNullOrEmpty(FileName))
            {
                return false;
            }
            mTexture= ResourcesEx.LoadResources<Texture>("fonts/" + FileName);

			return mTexture != null;
		}

		/// <summary>
		/// Always returns true, even when ReadFont rejects the element.
		/// </summary>
		public bool Load(XmlTextReader theReader)
		{
			Reset();
			
			ReadFont(theReader);

			return true;
		}

		public bool ReadFont(XmlTextReader theReader)
		{
			// The reader must already be positioned on the font element.
			if (theReader.Name != "font")
			{
				return false;
			}
            
            XmlAttributes.ReadAttributes(theReader, this);

            // An empty font element has no glyphs and returns before the border and HD
            // adjustments.
            if (theReader.IsEmptyElement)
                return true;

			// Each Read moves to the next node. ReadFontAttributes reads that node as font
			// attributes unless it is named chars. The three calls expect three such nodes before
			// chars.
			theReader.Read();
			ReadFontAttributes(theReader);            

			theReader.Read();
			ReadFontAttributes(theReader);        

			theReader.Read();
			ReadFontAttributes(theReader);				

			// This node must be the chars element, or ReadGlyphs returns false and no glyphs are
			// loaded.
			theReader.Read();
            ReadGlyphs(theReader);
            
            // Widens the metrics by the border on both sides: ascent 20, descent -5, height 25 and
            // border 2 become 22, -7 and 29.
            Ascent += mBorderWidth; 
            Descent -= mBorderWidth;            
            Height += mBorderWidth * 2;
            //===
			mHD = GuiSystem.HDMode;
            // Halves ascent and height, then derives descent again from them: 22 and 29 become 11
            // and 14, giving descent -3.
            if (mHD)
            {
                Ascent /= 2;
                Height /= 2;
                Descent = Ascent - Height;
            }

            return true;
		}
        
		/// <summary>
		/// Returns false on the chars element without reading its attributes.
		/// </summary>
		private bool ReadFontAttributes(XmlTextReader theReader)
		{
			if (theReader.Name == "chars")
			{
				return false;
			}
			XmlAttributes.ReadAttributes(theReader, this);
			return true;
		}

		private bool ReadGlyphs(XmlTextReader theReader)
		{
			if (theReader.Name != "chars")
			{
				return false;
			}

			if (theReader.IsEmptyElement)
			{
				return true;
			}

			// Reads until the reader comes back to the depth of chars, which is its end tag; only
			// elements are passed on, and each ReadGlyph call consumes that glyph's own children
			// first.
			int anDepth = theReader.Depth;
			while (theReader.Read())
			{
				if (anDepth >= theReader.Depth)
				{
					break;
				}
				if (theReader.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				ReadGlyph(theReader);
			}

			return true;
		}

		private bool ReadGlyph(XmlTextReader theReader)
		{
			if (theReader.Name != "char")
			{
				return false;
			}

			Glyph aGlyph = new Glyph(this);
			XmlAttributes.ReadAttributes(theReader, aGlyph);
			
			// Indexing by character means a repeated id replaces the earlier glyph; a glyph
			// without an id is stored under the null character.
			mGlyphs[aGlyph.Char] = aGlyph;
			
			ReadKernings(theReader, aGlyph);
			
			return true;
		}

		private bool ReadKernings(XmlTextReader theReader, Glyph theGlyph)
		{
			if (theReader.Name != "char")
			{
				return false;
			}

			if (theReader.IsEmptyElement)
			{
				return true;
			}

			// Stops at the char element's end tag, so the loop in ReadGlyphs resumes after this
			// glyph.
			int anDepth = theReader.Depth;
			while (theReader.Read())
			{
				if (anDepth >= theReader.Depth)
				{
					break;
				}
				if (theReader.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				ReadKerning(theReader, theGlyph);
			}

			return true;
		}

		private bool ReadKerning(XmlTextReader theReader, Glyph theGlyph)
		{
			if (theReader.Name != "kerning")
			{
				return false;
			}

			if (theGlyph.KerningList == null)
			{
				theGlyph.KerningList = new Dictionary<char, Kerning>();
			}

			Kerning aKerning = new Kerning();
			XmlAttributes.ReadAttributes(theReader, aKerning);

			// Add throws if the same kerning character appears twice under one glyph.
			theGlyph.KerningList.Add(aKerning.Char, aKerning);
			return true;
		}

		/// <summary>
		/// Sums Glyph.Width per character, so border and HD are included. A character with neither
		/// its own glyph nor a '*' glyph adds nothing, and kerning is not applied. For example,
		/// widths 10 and 12 give 22 for "ab".
		/// </summary>
		public int GetTextWidth(string theText)
		{
			Int32 iWidth = 0;
			for (int i = 0; i < theText.Length; ++i)
			{
				char aChar = theText[i];
				Glyph aGlyph = GetGlyph(aChar);
				if (aGlyph == null)
				{
					continue;
				}
				iWidth += aGlyph.Width;
			}
			return iWidth;
		}
		//static 
		public static implicit operator Texture(Font theFont)
		{
			if (theFont == null)
			{
				return null;
			}
			// Lets a Font be used wherever a Texture is expected, yielding its texture, or null
			// for a null font.
			return theFont.mTexture;
		}
    }
}
