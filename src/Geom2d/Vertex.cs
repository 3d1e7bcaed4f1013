/*
 * Pairs an integer screen position with float texture coordinates, so rectangles built from
 * vertices can be clipped while their texture mapping follows. Equality compares all four fields
 * exactly, while the implicit conversion to Vector keeps only the position.
 */
using System;

namespace Geom2d
{
	[Serializable]
	public struct Vertex
	{
		public int x;
		public int y;
		/// <summary>
		/// The (Vector, Vector) constructor fills tx and ty from integer values, so they hold whole
		/// units until VertexRect.NormalizeTexCoords divides them.
		/// </summary>
		public float tx;
		public float ty;
		
		public Vertex( Vertex theVert )
		{
			x = theVert.x;
			y = theVert.y;
			tx = theVert.tx;
			ty = theVert.ty;
		}		
		
		public Vertex(Vector thePos)
		{
			x = thePos.x;
			y = thePos.y;
			tx = 0;
			ty = 0;	
		}
		
		public Vertex(Vector thePos, Vector theTexPos)
		{
			x = thePos.x;
			y = thePos.y;
			tx = theTexPos.x;
			ty = theTexPos.y;
		}
		
        public Vertex( int aX, int aY, float aTx, float aTy )
        {
            x = aX;
            y = aY;
            tx = aTx;
            ty = aTy;
        }
		
		public static readonly Vertex Empty = new Vertex(0,0,0.0f,0.0f);
		public override bool Equals( object _obj )
		{
			if( _obj is Vertex )
				return (Vertex)_obj == this;
			return false;	
		}
		
		public override int GetHashCode()
		{
			return ( (x & 255) << 24 ) + 
			       ( (y & 255) << 16 ) + 
			       ( (tx.GetHashCode() & 255) << 8 ) + 
			       ( (tx.GetHashCode() & 255) ) ;
		}
        
        /// <summary>
        /// Unlike Vector.Lerp, aRatio is not clamped, so values outside [0,1] extrapolate; position
        /// steps are truncated but texture steps are not: (0,0,0,0) to (3,3,1,1) at 0.5 gives
        /// (1,1,0.5,0.5).
        /// </summary>
        public static Vertex Interpolate( Vertex thePos0, Vertex thePos1, float aRatio )
		{
        	return new Vertex(){x = thePos0.x + (int)((thePos1.x - thePos0.x)*aRatio),
				y = thePos0.y + (int)((thePos1.y-thePos0.y)*aRatio),
				tx = thePos0.tx + (thePos1.tx-thePos0.tx)*aRatio,
				ty = thePos0.ty + (thePos1.ty-thePos0.ty)*aRatio};		
		}
		
		public void Offset(int theX, int theY)
		{
			x +=theX;
			y +=theY;
		}
		
		public void Offset(Vector theVec)
		{
			x += theVec.x;
			y += theVec.y;
		}
		
		public void OffsetX(int theX)
		{
			x+=theX;	
		}
		
		public void OffsetY(int theY)
		{
			y += theY;	
		}
		
		public void Set(Vector theVec)
		{
			x = theVec.x;
			y = theVec.y;	
		}
		
		// Implicit conversions
		public static implicit operator Vector(Vertex theVertex)
		{
			// Drops tx and ty.
			return new Vector( theVertex.x, theVertex.y );	
		}
		
		public static bool operator == ( Vertex theLeft, Vertex theRight )
		{
			// Float fields are compared exactly, so texture coordinates that differ only by
			// rounding make two vertices unequal.
			return	( theLeft.x == theRight.x ) &&
					( theLeft.y == theRight.y ) &&	
					( theLeft.tx == theRight.tx ) &&
					( theLeft.ty == theRight.ty );	
		}
		
		public static bool operator != ( Vertex theLeft, Vertex theRight )
		{
			return	( theLeft.x != theRight.x ) ||
					( theLeft.y != theRight.y ) ||	
					( theLeft.tx != theRight.tx ) ||
					( theLeft.ty != theRight.ty );	
		}
	}	
}
