/*
 * Describes one sub-image of an atlas: its lookup path, a rectangle within the texture, and a
 * rows-by-columns grid count, defaulting to empty, Empty, 1 and 1. Values arrive as strings
 * through SetAttribute while the atlas XML is read. GetAttribute and IsDefaultAttribute let the
 * same four fields be written back out and compared with their defaults.
 */
using System;
using Common;

namespace Graphics
{
	public class AtlasElement : IAttributes
	{
		public const string TypeName = "element";
		protected string mPath = string.Empty;
		protected Geom2d.Rect mRect = Geom2d.Rect.Empty;
		protected UInt32 mRows = 1;
		protected UInt32 mCols = 1;
        protected static readonly string[] mAttrNames
            = new string[]
            {
				"path",
				"rect",
				"rows",
				"cols"
            };
        
		public AtlasElement()
		{
			// Only an exact AtlasElement resets here; a subclass instance keeps the field
			// initializers.
			if ( this.GetType() == typeof( AtlasElement ) )
				Reset();
		}

		public AtlasElement(AtlasElement theItem)
		{
			// The copy happens only for an exact AtlasElement; a subclass instance keeps the field
			// initializers.
			if ( this.GetType() == typeof( AtlasElement ) )
				Copy(theItem);
		}
		
		public string Path { get{ return mPath; } }
		public Geom2d.Rect Rect { get{ return mRect; } }
		public UInt32 Rows { get{ return mRows; } }
		public UInt32 Cols { get{ return mCols; } }
		
		
		public virtual void Reset()
		{
			mPath = string.Empty;
			mRect = Geom2d.Rect.Empty;
			mRows = 1;
			mCols = 1;
		}
		
		public virtual AtlasElement Copy(AtlasElement theItem)
		{
			// A null source resets to defaults instead of throwing.
			if (theItem == null)
			{
				this.Reset();
				return this;
			}
			
			mPath = theItem.Path;
			mRect = theItem.Rect;
			mRows = theItem.Rows;
			mCols = theItem.Cols;
			
			return this;
		}

		public virtual AtlasElement Clone()
		{
			// Relies on the copy constructor, which copies only for an exact AtlasElement.
			return new AtlasElement(this);
		}

		public virtual string GetTypeName() { return TypeName; }

        public override string GetAttributeName(int theIndex)
        {
            // The bound 4 matches the entries of mAttrNames; other indices fall to the base class.
            if (theIndex >= 0 && theIndex < 4)
                return mAttrNames[theIndex];
            else
                return base.GetAttributeName( theIndex );
        }

        public override int GetAttributeIndex(string theName)
        {
            for (int aCnt = 0; aCnt < mAttrNames.Length; aCnt++)
                if (mAttrNames[aCnt] == theName)
                    return aCnt;
            return base.GetAttributeIndex( theName );
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ( (AtlasElementAttributes)theIndex )
            {
                case AtlasElementAttributes.begin:
                    mPath = theValue;
                    return true;
                case AtlasElementAttributes.rect:
                    mRect = Common.Convert.ToRect( theValue );
                    return true;
                case AtlasElementAttributes.rows:
                    // Convert.ToUInt32 throws FormatException on non-numeric text and
                    // OverflowException on negatives, so "-1" fails rather than wrapping.
                    mRows = System.Convert.ToUInt32( theValue );
                    return true;
                case AtlasElementAttributes.cols:
                    mCols = System.Convert.ToUInt32( theValue );
                    return true;
                default:
                    return base.SetAttribute( theIndex, theValue );
            }
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ( (AtlasElementAttributes)theIndex )
            {
            case AtlasElementAttributes.begin:
				theValue = mPath;
					return true;
            case AtlasElementAttributes.rect:
				theValue = mRect.ToString();
				return true;
            case AtlasElementAttributes.rows:
				theValue = mRows.ToString();
				return true;
			case AtlasElementAttributes.cols:
				theValue = mCols.ToString();
				return true;
            // Unknown indices return false without asking the base class, unlike SetAttribute.
            default:
                    return false;
            }
        }

        public override bool IsDefaultAttribute(int theIndex)
        {
            switch ( (AtlasElementAttributes)theIndex )
            {
            case AtlasElementAttributes.begin:
                // Each field counts as default when it still equals its Reset value, so rows
                // explicitly set to 1 also reads as default.
                return mPath == string.Empty;
            case AtlasElementAttributes.rect:
                return mRect == Geom2d.Rect.Empty;
            case AtlasElementAttributes.rows:
                return mRows == 1;
            case AtlasElementAttributes.cols:
                return mCols == 1;
			default: return false;
            }
        }

        public override int GetAttrubuteCount()
        {
            return 4;
        }
	}
}
