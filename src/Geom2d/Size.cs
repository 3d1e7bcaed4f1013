/*
 * Holds an integer width and height that compare by value. Parse reads through Vector.Parse, and
 * ToString writes "width;height", which Parse reads back. The float scale operator works on a copy
 * of the struct, so the caller's size is left unchanged.
 */
using System;

namespace Geom2d
{
	[Serializable]
	public struct Size
	{
		public int width;
		public int height;

		public Size(int _width,int _height){width=_width;height=_height;}
		public Size(Vector _pt) {width=_pt.x;height=_pt.y;}

		public static readonly Size Empty;

		public int Width {
			get {return width;}
			set {width=value;}
		}

		public int Height {
			get {return height;}
			set {height=value;}
		}

		/// <summary>
		/// Only zero counts as empty, as for VertexRect.
		/// </summary>
		public bool IsEmpty { get { return ( width == 0 )||( height == 0 ); } }

		public override bool Equals(object _c)
		{
			if (_c is Size)
				return this==(Size)_c;
			return false;
		}

		public override int GetHashCode()
		{
			// Width is shifted into the upper bits and only the low 16 bits of height are kept.
			return ( ( width<<16 ) +  ( (height) &  0xffff  ) );
		}

		public override string ToString()
		{
			return string.Format("{0};{1}",width,height);
		}

		public void Set(int _width,int _height) {width=_width;height=_height;}

		/// <summary>
		/// Accepts "w;h" or "w h", as Vector.Parse does; anything else yields Empty.
		/// </summary>
		public static Size Parse(string value)
		{
			Vector _pt = Vector.Parse(value);
			return new Size(_pt.x,_pt.y);
		}

		public static Size operator *(Size size, float factor)
		{
			// The cast truncates toward zero, so a width of 3 times 0.5 becomes 1.
			size.width = (int)(size.width*factor);
			size.height = (int)(size.height*factor);
			return size;
		}
		public static bool operator ==(Size _l,Size _r) {return (_l.width==_r.width) && (_l.height==_r.height); }
		public static bool operator !=(Size _l,Size _r) {return (_l.width!=_r.width) || (_l.height!=_r.height); }
	}
}
