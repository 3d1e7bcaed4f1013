/*
 * Holds an integer 2D vector used both as a point and as a displacement, with arithmetic
 * operators, dot and cross products, interpolation and text round-tripping. Float inputs are
 * truncated toward zero wherever they enter, so every result stays integral. ToString and Parse
 * share the "x;y" form, and implicit conversions hand the value to Unity's Vector2 or to Size.
 */
using System;

namespace Geom2d
{	
	[Serializable]
	public struct Vector
	{
		public int x;  
		public int y;
 
		public Vector(int _x,int _y){x=_x;y=_y;} 
		/// <summary>
		/// Casts truncate toward zero: (2.9f, -2.9f) becomes (2, -2).
		/// </summary>
		public Vector(float x,float y)
		{
			this.x = (int)x;
			this.y = (int)y;	
		}
		public Vector(Size _sz) {x=_sz.Width;y=_sz.Height;}
		public Vector(Vector _pt) {x=_pt.x;y=_pt.y;}
	
		/// <summary>
		/// Default struct value, (0,0); Parse also returns it on malformed input.
		/// </summary>
		public static readonly Vector Empty;
		public int X {
			get {return x;}
			set {x=value;}
		}
		
		public int Y {
			get {return y;}
			set {y=value;}	
		}
		
		public int magnitude
		{
			get
			{
				return Magnitude();	
			}
		}
		
		public override bool Equals(object _c)
		{
			if (_c is Vector)
				return this==(Vector)_c;
			return false;	
		}
		
		public override int GetHashCode()
		{
			// Packs x into the high half and the low 16 bits of y into the low half: (1, 2) gives
			// 65538, and y = -1 contributes 0xffff.
			return ( ( x<<16 ) +  ( (y) &  0xffff  ) );
		}
		
		public override string ToString()
		{
			return string.Format("{0};{1}",x,y);	
		}
		
		public void Set(int _x,int _y) {x=_x;y=_y;}
		
		public void Copy(Vector _pt)
		{
			x=_pt.x;y=_pt.y;				
		}
		
		public void Offset(int _x,int _y) 
		{
			x+=_x;
			y+=_y;
		}
		
		public void Offset(Vector _pt) 
		{
			x+=_pt.x;
			y+=_pt.y;
		}
		
		public string ToString(IFormatProvider _format_provider) 
		{
			return string.Format(_format_provider,"{0};{1}",x,y);	
		}
		
		public Vector Clone() { return new Vector(this);}
	
		public int Magnitude()
		{
			// The square root is truncated, so (3,4) gives 5 but (1,1) gives 1.
			return (int)(Math.Sqrt(x*x+y*y));	
		}
		
		public static int Scalar(Vector _v0,Vector _v1)
		{
			return _v0.x * _v1.x + _v0.y * _v1.y;
		}
 
		
		public static int Cross(Vector _v0,Vector _v1)
		{
			// The sign gives the turn direction from _v0 to _v1: (1,0) with (0,1) gives 1, and the
			// reverse order gives -1; zero means the vectors are parallel.
			return _v0.x * _v1.y - _v0.y * _v1.x;
		}
 
		
		public static Vector Lerp(Vector from, Vector to, float t)
        {
            // Clamps t to [0,1], then each step is truncated: from (0,0) to (10,5) at t = 0.5
            // gives (5,2).
            if (t < 0.0f)
                t = 0.0f;
            if (t > 1.0f)
                t = 1.0f;
		    return new Vector(from.x + (int)((to.x - from.x) * t), from.y + (int)((to.y - from.y) * t));
        }
		
		public static Vector Parse(string value)
		{
			Vector _pt = Vector.Empty;

			// Either separator splits, so "3;4" yields two tokens and (3,4), but "3; 4" yields
			// three ("3", "", "4") and falls through to Empty; int.Parse throws on non-numeric
			// tokens.
			string[] token = value.Split(';',' ');
			if (token.Length==2) 
			{
				_pt.Set(int.Parse(token[0]),int.Parse(token[1]));
				return _pt;
			}			
			
			return Vector.Empty;	
		}
		
		public static Vector operator - (Vector _pt) {return new Vector(-_pt.x,-_pt.y);}	
		public static Vector operator - (Vector _l,Vector _r)	{Vector _pt = new Vector(_l); _pt.x-=_r.x;_pt.y-=_r.y;return _pt;}
		public static Vector operator *(int _r, Vector _l) {Vector _pt = new Vector(_l); _pt.x*=_r;_pt.y*=_r;return _pt;}
		public static Vector operator *(Vector _r,int _l) {Vector _pt = new Vector(_r); _pt.x*=_l;_pt.y*=_l;return _pt;}
		public static Vector operator *(Vector vector, float factor)
		{
			// vector is a by-value copy, so editing it leaves the caller's value untouched; each
			// component is truncated after scaling.
			vector.x = (int)(vector.x*factor);	
			vector.y = (int)(vector.y*factor);
			return vector;
		}
		public static Vector operator /(int _r, Vector _l) {Vector _pt = new Vector(_l); _pt.x/=_r;_pt.y/=_r;return _pt;}
		public static Vector operator /(Vector _r,int _l) {Vector _pt = new Vector(_r); _pt.x/=_l;_pt.y/=_l;return _pt;}
		public static Vector operator + (Vector _l,Vector _r)	{Vector _pt = new Vector(_l); _pt.x+=_r.x;_pt.y+=_r.y;return _pt;}	
		public static bool operator ==(Vector _l,Vector _r) {return (_l.x==_r.x) && (_l.y==_r.y); }
		public static bool operator !=(Vector _l,Vector _r) {return (_l.x!=_r.x) || (_l.y!=_r.y); }
		public static implicit operator UnityEngine.Vector2( Vector theVec )
		{
			return new UnityEngine.Vector2(theVec.x, theVec.y);	
		}
		public static implicit operator Size( Vector vector )
		{
			return new Size(vector);
		}
	}
}
