/*
 * Holds a texture used as a pointer image, together with a hot spot vector and a name. Reset
 * clears all three. Copy takes them from another cursor, or resets on null, and Clone builds a
 * fresh cursor through Copy.
 */
using Geom2d;
using UnityEngine;
using Rect = Geom2d.Rect;

namespace Graphics
{
	/// <summary>
	/// 标准化光标
	/// 
	/// </summary>
	/// 
    public class Cursor
    {
		protected Texture mTexture;
		protected Vector mHotSpot = new Vector();
		protected string mName = string.Empty;

		public Cursor()
        {
            Reset();
        }
        public Cursor(Texture theTexture)
        {
            Reset();
            mTexture = theTexture;
        }
		public string Name
		{
			get { return mName;	}
			set	{ mName = value; }
		}

		public Texture Texture
		{
			get	{ return mTexture; }
		}

		public Vector HotSpot
		{
			get { return mHotSpot; }
			set { mHotSpot = value; }
		}
		public bool IsValid
		{
			// Only the texture decides validity; hot spot and name play no part.
			get { return Texture != null; }
		}

		public void Reset()
		{
			mHotSpot = Vector.Empty;
			mTexture = null;
			mName = string.Empty;
		}
		public Cursor Copy(Cursor theCursor)
        {
            if (theCursor == null)
            {
                Reset();
                return this;
            }
			mHotSpot = theCursor.mHotSpot;
			mTexture = theCursor.mTexture;
			mName = theCursor.mName;

            return this;
        }

        public Cursor Clone()
        {
            return new Cursor().Copy(this);
        }

		/// <summary>
		/// Gives texture-sized bounds at the origin, e.g. a 32x24 texture yields (0, 0, 32, 24);
		/// without a texture it yields Rect.Empty.
		/// </summary>
		public Rect GetRect()
        {
            if (IsValid == false)
            {
                return Rect.Empty;
            }
            return new Rect(0, 0, mTexture.width, mTexture.height);
        }
    }
}
