/*
 * Describes images and textured quads for 2D drawing. Image pairs a texture with a source rect
 * that can be split into a grid of Cols by Rows equal frames, which GetFrameRect maps to sub-rects
 * offset by the rect's origin. ImageRect is a value type holding two corner vertices, each with a
 * position and texture coordinates, plus a texture, color, type and z-order. Intersect clips it to
 * a rect while interpolating texture coordinates, NormalizeTexCoords turns pixel texture
 * coordinates into fractions of the texture size, and EngineTexRect flips the vertical axis for
 * UnityEngine.
 */
using System;
using UnityEngine;
using Geom2d;
using Rect = Geom2d.Rect;

namespace Graphics
{
	/// <summary>
	/// 图片资源 Object2d.d
	/// </summary>
	public class Image
	{
		protected string mTag = string.Empty;      
		protected string mPath = string.Empty;
		protected Texture mTexture; 
		protected Rect mRect = Rect.Empty;
		/// <summary>
		/// Frame grid size; FrameWidth, FrameHeight and GetFrameRect divide by these, so they must
		/// stay nonzero.
		/// </summary>
		protected uint mCols = 1;
		protected uint mRows = 1;

		public Image()
        {
            Reset();
        }
		public Image(Texture theTexture)
        {
            Reset();
            mTexture = theTexture;
            if (mTexture != null)
            {
                mRect.Set(0, 0, theTexture.width, theTexture.height);
            }          
        }

		public string Tag
		{
			get{return mTag;}
			set{mTag = value;}
		}
		
		public Texture Texture
		{
			get{return mTexture;}
			// Assigning a texture resets the rect to the whole texture, or to empty for null, so a
			// custom Rect must be set afterwards.
			set{
				mTexture = value;
				if (mTexture != null)
				{
					mRect.Set(0, 0, mTexture.width, mTexture.height);
				}
				else
				{
					mRect = Rect.Empty;
				}
			}
		}
		public uint Cols
		{
			get{return mCols;}
			set
			{
				mCols = value;
			}
		}
		public uint Rows
		{
			get
			{
				return mRows;
			}
			set
			{
				mRows = value;
			}
		}
		public int Width
		{
			get{return mRect.Width;}
		}
		public int Height
		{
			get{return mRect.Height;}
		}
		public int FrameWidth
		{
			// Integer division drops the remainder: a rect 100 pixels wide with 3 columns gives
			// 33.
			get{return mRect.Width / (int)mCols;}
		}
		public int FrameHeight
		{
			get{return mRect.Height / (int)mRows;}
		}

		public Rect Rect
		{
			get{return mRect;}
			set{
				mRect = value;
			}
		}
		public bool IsValid
		{
			// Needs both a texture and a rect different from Rect.Empty.
			get{return mTexture != null && mRect != Rect.Empty;}
		}
		public void Reset()
		{
			mRect = Rect.Empty;
			mTag = string.Empty;
			mTexture = null;
			mCols = 1;
			mRows = 1;
		}

		public Image Copy(Image theImage)
        {
            if (theImage == null)
            {
                Reset();
				return this;
            }
			//===			
			mRect = theImage.mRect;	
			mTag = theImage.mTag;

			mTexture = theImage.mTexture;
			mCols = theImage.mCols;
			mRows = theImage.mRows;
            //===

            return this;
        }
		public Image Clone()
		{
			return new Image().Copy(this);
		}

		public Rect GetFrameRect(uint theCol, uint theRow)
		{
			// A column or row outside the grid yields Rect.Empty.
			if (theRow >= mRows || theCol >= mCols)
			{
				return Rect.Empty;
			}

			// Example: a rect at (10, 20) sized 128 by 64 with 4 columns and 2 rows gives 32 by 32
			// frames, and column 1, row 1 starts at (42, 52).
			uint nHeight = (uint)mRect.Height / mRows;
			uint nWidth = (uint)mRect.Width / mCols;
			return new Rect((int)(nWidth * theCol) + mRect.pt00.x, (int)(nHeight * theRow) + mRect.pt00.y, (int)nWidth, (int)nHeight);
		}

		public Rect GetFrameRect(uint theFrame)
		{
			// Frames run through each row before the next and wrap past the last frame: with 4
			// columns and 2 rows, frame 9 maps to column 1, row 0, the same as frame 1.
			UInt32 nCol = theFrame % mCols;
			UInt32 nRow = (theFrame / mCols) % mRows;
			return GetFrameRect(nCol, nRow);
		}

		public bool HasFrame(uint theFrame)
		{
			// Unlike GetFrameRect, this rejects indices past the last frame instead of wrapping
			// them.
			return theFrame < mRows * mCols;
		}

		public static implicit operator Texture(Image theTexture)
		{
			if (theTexture == null)
			{
				return null;
			}
			return theTexture.mTexture;
		}
	}

	/// <summary>
	/// 图像矩形
	/// Object2d.cs
	/// </summary>
	public struct ImageRect
	{
		/// <summary>
		/// A quad with no texture and both corners at Vertex.Empty.
		/// </summary>
		public static readonly ImageRect Empty = new ImageRect((Texture)null);

		public Geom2d.Vertex pt00;
		public Geom2d.Vertex pt11;
		public Texture texture;
		public Color color;
		public ImageRectType type;
		public int zOrder;

		/// <summary>
		/// 拷贝构造
		/// </summary>
		public ImageRect(ImageRect theRect)
		{
			pt00 = theRect.pt00;
			pt11 = theRect.pt11;
			texture = theRect.Texture;
			color = theRect.color;
			type = theRect.type;
			zOrder = theRect.zOrder;
		}
		public ImageRect(Texture theTexture)
		{
			pt00 = Geom2d.Vertex.Empty;
			pt11 = Geom2d.Vertex.Empty;
			texture = theTexture;
			color = Color.white;
			type = ImageRectType.Image;
			zOrder = 0;
		}
		public ImageRect(Geom2d.Vertex thePt00, Geom2d.Vertex thePt11)
		{
			pt00 = thePt00;
			pt11 = thePt11;
			texture = null;
			color = Color.white;
			type = ImageRectType.Image;
			zOrder = 0;
		}
        /// <summary>
        /// Positions come from the origin and size in pixels; texture coordinates start at zero.
        /// </summary>
        public ImageRect(int theX, int theY, int theWidth, int theHeight)
        {
			pt00.x = theX;
			pt00.y = theY;
			pt00.tx = 0;
			pt00.ty = 0;
			pt11.x = theX + theWidth;
			pt11.y = theY + theHeight;
			pt11.tx = 0;
			pt11.ty = 0;
			//===
			texture = null;
			color = Color.white;
			type = ImageRectType.Image;
			zOrder = 0;

		}
		public ImageRect(Geom2d.Rect theRect, Geom2d.Rect theTexRect)
		{
			pt00.x = theRect.pt00.x;
			pt00.y = theRect.pt00.y;
			pt11.x = theRect.pt11.x;
			pt11.y = theRect.pt11.y;

			// The texture rect's corners go into the vertices' tx and ty, so they stay in pixels
			// until NormalizeTexCoords.
			pt00.tx = theTexRect.pt00.x;
			pt00.ty = theTexRect.pt00.y;
			pt11.tx = theTexRect.pt11.x;
			pt11.ty = theTexRect.pt11.y;

			//===
			texture = null;
			color = Color.white;
			type = ImageRectType.Image;
			zOrder = 0;
		}

		public ImageRect(Geom2d.Rect theRect, Geom2d.Rect theTexRect, Texture theTexture)
        {
			pt00.x = theRect.pt00.x;
			pt00.y = theRect.pt00.y;
			pt11.x = theRect.pt11.x;
			pt11.y = theRect.pt11.y;

			pt00.tx = theTexRect.pt00.x;
			pt00.ty = theTexRect.pt00.y;
			pt11.tx = theTexRect.pt11.x;
			pt11.ty = theTexRect.pt11.y;
			//===
			texture = theTexture;
			color = Color.white;
			type = ImageRectType.Image;
			zOrder = 0;
		}		

		public Texture Texture
		{
			get 
			{ 
				return texture; 
			}
			set 
			{ 
				texture = value;
			}
		}

		public Rect Rect
		{
			get 
			{ 
				return new Rect((Vector)pt00, (Vector)pt11); 
			}
			// Changes positions only; texture coordinates are kept.
			set 
			{
				pt00.x = value.pt00.x;
				pt00.y = value.pt00.y;
				pt11.x = value.pt11.x;
				pt11.y = value.pt11.y;
			}
		}
		public Rect TexRect
		{
			get { 
				// Casting to int drops fractional parts, so normalized coordinates between 0 and 1
				// read as 0.
				return new Rect((int)pt00.tx, (int)pt00.ty, (int)(pt11.tx - pt00.tx), (int)(pt11.ty - pt00.ty)); }
			set {
				pt00.tx = value.pt00.x;
				pt00.ty = value.pt00.y;
				pt11.tx = value.pt11.x;
				pt11.ty = value.pt11.y;
			}
		}
		public UnityEngine.Rect EngineTexRect
		{
			get
			{
				// Flips v by subtracting from 1, so normalized ty 0 to 0.25 becomes yMin 0.75 and
				// yMax 1.
				return new UnityEngine.Rect() { xMin = pt00.tx, xMax = pt11.tx, yMax = (1 - pt00.ty), yMin = (1 - pt11.ty) };
			}
		}
		public Geom2d.Vector Position
		{
			get { return new Geom2d.Vector((Geom2d.Vector)pt00); }
			set
			{
				// pt11 moves by the same delta first, using the old pt00, so the size is kept.
				pt11.Offset(value - (Geom2d.Vector)pt00);
				pt00.Set(value);
			}
		}

		public Size Size
		{
			get { return new Size(pt11.x - pt00.x, pt11.y - pt00.y); }
			// Moves only pt11, keeping pt00 fixed.
			set { pt11.Set((Vector)pt00 + new Vector(value)); }
		}
		public Color Color
		{
			get { return color; }
			set { color = value; }
		}

		public Geom2d.Vertex Pt00
		{
			get { return pt00; }
			set { pt00 = value; }
		}

		public Geom2d.Vertex Pt11
		{
			get { return pt11; }
			set { pt11 = value; }
		}

		public Geom2d.Vertex Pt01
		{
			// Builds the mixed corner from pt11's x and tx and pt00's y and ty; setting it writes
			// those parts back into the two stored corners.
			get { return new Geom2d.Vertex(pt11.x, pt00.y, pt11.tx, pt00.ty); }
			set
			{
				pt11.x = value.x;
				pt00.y = value.y;
				pt11.tx = value.tx;
				pt00.ty = value.ty;
			}
		}

		public Geom2d.Vertex Pt10
		{
			get { return new Geom2d.Vertex(pt00.x, pt11.y, pt00.tx, pt11.ty); }
			set
			{
				pt00.x = value.x;
				pt11.y = value.y;
				pt00.tx = value.tx;
				pt11.ty = value.ty;
			}
		}

		public int Width
		{
			get { return pt11.x - pt00.x; }
			set { pt11.x = pt00.x + value; }
		}

		public int Height
		{
			get { return pt11.y - pt00.y; }
			set { pt11.y = pt00.y + value; }
		}

		public float TexWidth
		{
			get { return pt11.tx - pt00.tx; }
			set { pt11.tx = pt00.tx + value; }
		}

		public float TexHeight
		{
			get { return pt11.ty - pt00.ty; }
			set { pt11.ty = pt00.ty + value; }
		}

		public bool IsEmpty
		{
			// Only zero width or height counts as empty; corners in reversed order do not.
			get { return Width == 0 || Height == 0; }
		}

		public override string ToString()
		{
			return string.Format("{0}; {1}; {2}; {3} {4}; {5}; {6}; {7}",
							pt00.x, pt00.y,
							Width,
							Height,
							pt00.tx,
							pt00.ty,
							TexWidth,
							TexHeight);
		}

		public override bool Equals(object _obj)
		{
			if (_obj is ImageRect)
			{
				return (ImageRect)_obj == this;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Swaps the high and low halves of pt00's hash; pt11 does not take part.
			return (pt00.GetHashCode() >> 16) | (pt00.GetHashCode()<<16);
		}
		public bool IsIntersect(Geom2d.Rect theRect)
		{
			// Requires strict overlap on both axes: rects that only touch, such as x 0 to 10 and
			// 10 to 20, give n2 = 0 and do not intersect.
			int n0 = theRect.pt11.x - pt00.x;
			int n1 = theRect.pt11.y - pt00.y;
			int n2 = pt11.x - theRect.pt00.x;
			int n3 = pt11.y - theRect.pt00.y;
			if (n0 > 0 && n1 > 0 && n2 > 0 && n3 > 0)
			{
				return true;
			}

			return false;
		}
		public ImageRect Intersect(Geom2d.Rect theRect)
		{
			if (!IsIntersect(theRect))
			{
				// No overlap gives a zero-sized quad without a texture.
				return new ImageRect(0, 0, 0, 0);
			}

			// Copying keeps texture, color, type and zOrder; each clipped edge then moves its
			// texture coordinate by the same fraction as its position.
			ImageRect result = new ImageRect(this);
			Geom2d.Rect rect = theRect;

			Single fPercent;
			if (rect.pt00.x > result.pt00.x)
			{				
				fPercent = (Single)(rect.pt00.x - result.pt00.x) / (Single)(result.pt11.x - result.pt00.x);
				result.pt00.tx = result.pt00.tx + (result.pt11.tx - result.pt00.tx) * fPercent;
				result.pt00.x = rect.pt00.x;
			}

			if (rect.pt00.y > result.pt00.y)
			{
				fPercent = (Single)(rect.pt00.y - result.pt00.y) / (Single)(result.pt11.y - result.pt00.y);
				result.pt00.ty = result.pt00.ty + (result.pt11.ty - result.pt00.ty) * fPercent;
				result.pt00.y = rect.pt00.y;
			}

			// Right and bottom fractions are measured from the already clipped left and top. For x
			// 0 to 100 with tx 0 to 1, clipped to 25 to 75, the left edge gives tx 0.25 at x 25.
			// The right edge then gives (75-25)/(100-25) = 2/3 and tx 0.75 at x 75.
			if (rect.pt11.x < result.pt11.x)
			{
				fPercent = (Convert.ToSingle(rect.pt11.x) - result.pt00.x) / Convert.ToSingle(result.pt11.x - result.pt00.x);
				result.pt11.tx = result.pt00.tx + (result.pt11.tx - result.pt00.tx) * fPercent;
				result.pt11.x = rect.pt11.x;
			}

			if (rect.pt11.y < result.pt11.y)
			{
				fPercent = (Single)(rect.pt11.y - result.pt00.y) / (Single)(result.pt11.y - result.pt00.y);
				result.pt11.ty = result.pt00.ty + (result.pt11.ty - result.pt00.ty) * fPercent;
				result.pt11.y = rect.pt11.y;
			}

			return result;
		}

		public bool NormalizeTexCoords()
		{
			// Without a texture nothing changes and false is returned. Otherwise coordinates are
			// divided by the texture size, e.g. tx 64 on a texture 256 wide becomes 0.25, and a
			// second call divides again.
			if (texture == null)
			{
				return false;
			}

			//===
			pt00.tx = pt00.tx / texture.width;
			pt00.ty = pt00.ty / texture.height;
			pt11.tx = pt11.tx / texture.width;
			pt11.ty = pt11.ty / texture.height;

			return true;
		}

		public void Offset(int theX, int theY)
		{
			pt00.Offset(theX, theY);
			pt11.Offset(theX, theY);
		}

		public void Offset(Geom2d.Vector theVec)
        {
			pt00.Offset(theVec);
			pt11.Offset(theVec);
		}

		public void Offset(Geom2d.Size theSize)
        {
			pt00.Offset(theSize.Width, theSize.Height);
			pt11.Offset(theSize.Width, theSize.Height);
		}

		public void OffsetX(int theX)
        {
			pt00.OffsetX(theX);
			pt11.OffsetX(theX);
		}
		public void OffsetY(int theY)
        {
			pt00.OffsetY(theY);
			pt11.OffsetY(theY);
		}

		//============================================
		//static
		public static implicit operator Geom2d.Rect(ImageRect theRect)
		{
			// Keeps positions only; texture coordinates are dropped.
			return new Geom2d.Rect((Geom2d.Vector)theRect.Pt00, (Geom2d.Vector)theRect.Pt11);
		}
		public static implicit operator UnityEngine.Rect(ImageRect theRect)
		{
			// Turns the corners into origin plus width and height.
			return new UnityEngine.Rect(theRect.Pt00.x, theRect.Pt00.y, theRect.Pt11.x - theRect.Pt00.x, (theRect.Pt11.y - theRect.Pt00.y));
		}
		//===
		public static bool operator ==(ImageRect theLeft, ImageRect theRight)
		{
			// Compares only the two corner vertices; texture, color, type and zOrder are ignored.
			return theLeft.pt00 == theRight.pt00 && theLeft.pt11 == theRight.pt11;
		}

		public static bool operator !=(ImageRect theLeft, ImageRect theRight)
		{
			return theLeft.pt00 != theRight.pt00 || theLeft.pt11 != theRight.pt11;
		}
	}
}
