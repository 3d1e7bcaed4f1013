/*
 * Represents an axis-aligned rectangle by two opposite corner vertices, pt00 and pt11, each
 * carrying texture coordinates, so clipping the rectangle against a Geom2d.Rect also trims its
 * texture region in proportion. Width, Height and their texture counterparts are differences pt11
 * minus pt00, and their setters move only pt11. The (Rect, Rect) constructor copies texture values
 * as given; NormalizeTexCoords divides them by a texture size, and TexRect hands them to Unity
 * with the vertical axis mirrored.
 */
using System;

namespace Geom2d
{
    [Serializable]
	public struct VertexRect
	{
		public Vertex pt00;
		public Vertex pt11;
		
		public VertexRect( VertexRect theRect )
		{
			pt00 = theRect.pt00;
			pt11 = theRect.pt11;
		}		
		
	    public VertexRect( Vertex thePt00, Vertex thePt11 )
	    {
	    	pt00 = thePt00;
	    	pt11 = thePt11;	
	    }
		
        /// <summary>
        /// Texture coordinates start at zero; a negative width or height puts pt11 before pt00 and
        /// makes Width or Height negative.
        /// </summary>
        public VertexRect( int theX, int theY, int theWidth, int theHeight )
	    {
	    	pt00.x = theX;
	    	pt00.y = theY;	
	    	pt00.tx = 0;
	    	pt00.ty = 0;
	    	pt11.x = theX + theWidth;
	    	pt11.y = theY + theHeight;
	    	pt11.tx = 0;
	    	pt11.ty = 0;
	    }
		
		public VertexRect( Rect theRect, Rect theTexRect )
		{
			pt00.x = theRect.pt00.x;
			pt00.y = theRect.pt00.y;
			pt11.x = theRect.pt11.x;
			pt11.y = theRect.pt11.y;	
			pt00.tx = theTexRect.pt00.x;
			pt00.ty = theTexRect.pt00.y;
			pt11.tx = theTexRect.pt11.x;
			pt11.ty = theTexRect.pt11.y;
		}
		
		public Vertex Pt00
		{
			set { pt00 = value; }
			get { return pt00; }
		}
		
		public Vertex Pt11
		{
			set { pt11 = value; }
			get { return pt11; }
		}
		
		/// <summary>
		/// Mixed corners are synthesized: Pt01 takes x from pt11 and y from pt00, so its setter
		/// writes into both stored corners rather than into a third point.
		/// </summary>
		public Vertex Pt01
		{
			set	
			{
				pt11.x = value.x;
				pt00.y = value.y;
				pt11.tx = value.tx;
				pt00.ty = value.ty;
			}
			get
			{
				return new Vertex( pt11.x, pt00.y, pt11.tx, pt00.ty );	
			}
		}
		public Vertex Pt10
		{
			set	
			{
				pt00.x = value.x;
				pt11.y = value.y;
				pt00.tx = value.tx;
				pt11.ty = value.ty;
			}
			get
			{
				return new Vertex( pt00.x, pt11.y, pt00.tx, pt11.ty );	
			}
		}
		
		public int Width
		{
			set	{ pt11.x = pt00.x + value; }			
			get { return pt11.x - pt00.x; }
		}
		
		public int Height
		{
			set	{ pt11.y = pt00.y + value;  }
			get { return pt11.y - pt00.y;  }
		}
		
		public float TexWidth
		{
			set	{ pt11.tx = pt00.tx + value; }			
			get { return pt11.tx - pt00.tx; }
		}
		
		public float TexHeight
		{
			set	{ pt11.ty = pt00.ty + value;  }
			get { return pt11.ty - pt00.ty;  }
		}
		
		/// <summary>
		/// Either size being zero counts as empty; negative sizes do not.
		/// </summary>
		public bool IsEmpty { get{ return ( Width == 0 )||( Height == 0 ); } }
		
		public UnityEngine.Rect TexRect{
			// Vertical texture coordinates are mirrored as 1 - v: ty of 0 at pt00 and 0.25 at pt11
			// give yMin 0.75 and yMax 1.0.
			get{return new UnityEngine.Rect(){xMin = pt00.tx, xMax = pt11.tx, yMax = 1.0f - pt00.ty, yMin = 1.0f - pt11.ty };}
		}
		
		public override string ToString( )
		{
			return string.Format( "{0}; {1}; {2}; {3} {4}; {5}; {6}; {7}", pt00.x, pt00.y, Width, Height, pt00.tx, pt00.ty, TexWidth, TexHeight );
		}
		
		public override bool Equals( object _obj )
		{
		 	if( _obj is VertexRect )
		 		return (VertexRect)_obj == this;
			return false;
		}
		
		public override int GetHashCode()
		{
			return ( ( pt00.GetHashCode() >> 16  ) |  (pt00.GetHashCode() << 16 ) );
		}
			
        /// <summary>
        /// Overwrites this value's corners, then returns a copy of the struct, not a reference to
        /// it.
        /// </summary>
        public VertexRect Copy( VertexRect theRect )
        {
        	pt00 = theRect.pt00;
        	pt11 = theRect.pt11;
        	return this;
        }
        
        public bool IsIntersect( Rect theRect )
        {
        	// Each difference measures overlap from one side; all four must be strictly positive,
        	// so rectangles that only share an edge, such as x ranges [0,10] and [10,20], give 0
        	// and do not intersect.
        	int _X0 = theRect.pt11.x - pt00.x;
        	int _X1 = pt11.x - theRect.pt00.x;
        	int _Y0 = theRect.pt11.y - pt00.y;
        	int _Y1 = pt11.y - theRect.pt00.y;
			
			if( _X0 > 0 && _X1 > 0 && _Y0 > 0 && _Y1 > 0 )
				return true;
			return false;
        }
        
        public VertexRect Intersect( Rect theRect )
        {
        	// No overlap yields an all-zero rectangle.
        	if( !IsIntersect( theRect ) )
        		return new VertexRect( 0, 0, 0, 0 );
			
			VertexRect _Rect = new VertexRect( this );
			Rect _Binder = theRect;
			float _for_texcoord_op = 0.0f;
			
			// Each edge lying inside the clip is moved onto the clip edge, and its texture
			// coordinate moves by the same fraction of the span. Left and top go first, so the
			// right and bottom ratios are measured from the already moved corner: x 0..100 with tx
			// 0..1 clipped to 25..50 gives tx 0.25 on the left, then (50-25)/(100-25) = 1/3 of the
			// remaining 0.75, so tx 0.5 on the right.
			if( _Binder.pt00.x > _Rect.pt00.x )
			{
				_for_texcoord_op = ( _Binder.pt00.x - _Rect.pt00.x ) / (float)( _Rect.pt11.x - _Rect.pt00.x );
				_Rect.pt00.tx += ( _Rect.pt11.tx - _Rect.pt00.tx ) * _for_texcoord_op;
				_Rect.pt00.x = _Binder.pt00.x;
			}
			if( _Binder.pt00.y > _Rect.pt00.y )
			{
				_for_texcoord_op = ( _Binder.pt00.y - _Rect.pt00.y ) / (float)( _Rect.pt11.y - _Rect.pt00.y );
				_Rect.pt00.ty += ( _Rect.pt11.ty - _Rect.pt00.ty ) * _for_texcoord_op;
				_Rect.pt00.y = _Binder.pt00.y;
			}
			if( _Binder.pt11.x < _Rect.pt11.x )
			{
				_for_texcoord_op = ( _Binder.pt11.x - _Rect.pt00.x ) / System.Convert.ToSingle( _Rect.pt11.x - _Rect.pt00.x );
				_Rect.pt11.tx = _Rect.pt00.tx + (_Rect.pt11.tx - _Rect.pt00.tx) * _for_texcoord_op;
				_Rect.pt11.x = _Binder.pt11.x;
			}
			if( _Binder.pt11.y < _Rect.pt11.y )
			{
				_for_texcoord_op = ( _Binder.pt11.y - _Rect.pt00.y ) / (float)( _Rect.pt11.y - _Rect.pt00.y );
				_Rect.pt11.ty = _Rect.pt00.ty + (_Rect.pt11.ty - _Rect.pt00.ty) * _for_texcoord_op;
				_Rect.pt11.y = _Binder.pt11.y;
			}
			return _Rect;
        }
		
		/// <summary>
		///	归一化纹理坐标
		/// </summary>
		/// <param name="theTexWidth">
		/// A <see cref="System.Single"/> 纹理宽度
		/// </param>
		/// <param name="theTexHeight">
		/// A <see cref="System.Single"/> 纹理高度
		/// </param>
		public void NormalizeTexCoords(float theTexWidth, float theTexHeight)
		{
			// Turns texture coordinates in texture units into fractions: tx 64 with a width of 256
			// becomes 0.25. A zero size gives infinity or NaN under float division.
			pt00.tx /= theTexWidth;
			pt00.ty /= theTexHeight;
			pt11.tx /= theTexWidth;
			pt11.ty /= theTexHeight;	
		}
		
		public void Offset(int theX, int theY)
		{
			pt00.Offset(theX,theY);
			pt11.Offset(theX,theY);
		}
		
		public void Offset(Vector theVec)
		{
			pt00.Offset(theVec);
			pt11.Offset(theVec);
		}
		
		public void Offset(Size theSize)
		{
			pt00.Offset(theSize.Width,theSize.Height);
			pt11.Offset(theSize.Width, theSize.Height);
		}
		
		// Implicit conversions
		public static implicit operator Geom2d.Rect(VertexRect theRect)
		{
			return new Rect( theRect.Pt00, theRect.Pt11 );	
		}
		
		public static implicit operator UnityEngine.Rect(VertexRect theRect)
		{
			// Unity's Rect takes an origin and a size, so the corners become x, y, width and
			// height; texture coordinates are not carried over.
			return new UnityEngine.Rect{x = theRect.Pt00.x, y = theRect.Pt00.y, width = theRect.Pt11.x - theRect.Pt00.x, height = theRect.Pt11.y - theRect.Pt00.y} ;
		}
		
		public static bool operator == ( VertexRect theLeft, VertexRect theRight )
		{
			return ( theLeft.pt00 == theRight.pt00 ) && ( theLeft.pt11 == theRight.pt11 );
		}
		
		public static bool operator != ( VertexRect theLeft, VertexRect theRight )
		{
			return ( theLeft.pt00 != theRight.pt00 ) || ( theLeft.pt11 != theRight.pt11 );
		}
        	
	}
}
