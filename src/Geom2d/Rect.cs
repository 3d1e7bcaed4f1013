using System;

namespace Geom2d
{
	/// <summary>
	/// An integer rect from the corner pt00 (left, top) to the corner pt11 (right, bottom); y
	/// grows downward as in the GUI.
	/// </summary>
	[Serializable]
	public struct Rect
	{
		public Vector pt00;
		public Vector pt11;

		public Rect(Vector _pt00,Vector _pt11) {pt00=_pt00;pt11=_pt11;}
		public Rect(Vector _pos,Size _sz)
		{
			pt00=_pos;
			pt11=new Vector(_pos.x+_sz.width,_pos.y+_sz.height);
		}
		public Rect(int _x,int _y,int _width,int _height)
		{
			pt00=new Vector(_x,_y);
			pt11=new Vector(_x+_width,_y+_height);
		}

		public static readonly Rect Empty;

		public Vector Pt00 {
			get {return pt00;}
			set {pt00=value;}
		}

		public Vector Pt11 {
			get {return pt11;}
			set {pt11=value;}
		}

		/// <summary>
		/// The right top corner, as VertexRect.Pt01: x from pt11, y from pt00.
		/// </summary>
		public Vector Pt01 {
			get {return new Vector(pt11.x,pt00.y);}
			set {pt11.x=value.x;pt00.y=value.y;}
		}

		/// <summary>
		/// The left bottom corner: x from pt00, y from pt11.
		/// </summary>
		public Vector Pt10 {
			get {return new Vector(pt00.x,pt11.y);}
			set {pt00.x=value.x;pt11.y=value.y;}
		}

		/// <summary>
		/// Setting X or Y moves the rect and keeps its size.
		/// </summary>
		public int X {
			get {return pt00.x;}
			set {pt11.x+=value-pt00.x;pt00.x=value;}
		}

		public int Y {
			get {return pt00.y;}
			set {pt11.y+=value-pt00.y;pt00.y=value;}
		}

		public int Width {
			get {return pt11.x-pt00.x;}
			set {pt11.x=pt00.x+value;}
		}

		public int Height {
			get {return pt11.y-pt00.y;}
			set {pt11.y=pt00.y+value;}
		}

		public int xMin {
			get {return pt00.x;}
			set {pt00.x=value;}
		}

		public int xMax {
			get {return pt11.x;}
			set {pt11.x=value;}
		}

		public int yMin {
			get {return pt00.y;}
			set {pt00.y=value;}
		}

		public int yMax {
			get {return pt11.y;}
			set {pt11.y=value;}
		}

		/// <summary>
		/// Setting the position moves the rect and keeps its size.
		/// </summary>
		public Vector Position {
			get {return pt00;}
			set {pt11.x+=value.x-pt00.x;pt11.y+=value.y-pt00.y;pt00=value;}
		}

		/// <summary>
		/// Setting the size keeps pt00.
		/// </summary>
		public Size Size {
			get {return new Size(Width,Height);}
			set {pt11.x=pt00.x+value.width;pt11.y=pt00.y+value.height;}
		}

		/// <summary>
		/// Truncated toward zero: (0, 0)..(3, 3) has centre (1, 1).
		/// </summary>
		public Vector Center {
			get {return new Vector((pt00.x+pt11.x)/2,(pt00.y+pt11.y)/2);}
		}

		/// <summary>
		/// Only zero counts as empty, as for VertexRect.
		/// </summary>
		public bool IsEmpty { get{ return ( Width == 0 )||( Height == 0 ); } }

		public override bool Equals(object _c)
		{
			if (_c is Rect)
				return this==(Rect)_c;
			return false;
		}

		public override int GetHashCode()
		{
			return ( ( pt00.GetHashCode() >> 16  ) |  (pt11.GetHashCode() << 16 ) );
		}

		/// <summary>
		/// "x;y;width;height", the form Parse reads.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0};{1};{2};{3}",pt00.x,pt00.y,Width,Height);
		}

		public void Set(int _x,int _y,int _width,int _height)
		{
			pt00.Set(_x,_y);
			pt11.Set(_x+_width,_y+_height);
		}

		public Rect Copy(Rect _rc)
		{
			pt00=_rc.pt00;
			pt11=_rc.pt11;
			return this;
		}

		public void Offset(int _x,int _y)
		{
			pt00.Offset(_x,_y);
			pt11.Offset(_x,_y);
		}

		public void Offset(Vector _pt)
		{
			pt00.Offset(_pt);
			pt11.Offset(_pt);
		}

		/// <summary>
		/// Edges count as inside: both pt00 and pt11 are contained.
		/// </summary>
		public bool Contains(Vector _pt)
		{
			return _pt.x>=pt00.x && _pt.x<=pt11.x && _pt.y>=pt00.y && _pt.y<=pt11.y;
		}

		/// <summary>
		/// True when the whole of _rc lies inside this rect; shared edges count as inside.
		/// </summary>
		public bool Contains(Rect _rc)
		{
			return _rc.pt00.x>=pt00.x && _rc.pt11.x<=pt11.x && _rc.pt00.y>=pt00.y && _rc.pt11.y<=pt11.y;
		}

		/// <summary>
		/// Half-open test for hit checks: pt00 is inside, pt11 is not, so neighbouring rects never
		/// both claim a point.
		/// </summary>
		public bool Contains10(Vector _pt)
		{
			return _pt.x>=pt00.x && _pt.x<pt11.x && _pt.y>=pt00.y && _pt.y<pt11.y;
		}

		/// <summary>
		/// Comparisons are strict, so rects that only share an edge do not intersect.
		/// </summary>
		public bool IsIntersect(Rect _rc)
		{
			return _rc.pt11.x>pt00.x && pt11.x>_rc.pt00.x && _rc.pt11.y>pt00.y && pt11.y>_rc.pt00.y;
		}

		/// <summary>
		/// Returns the common part of both rects, or Empty when they do not intersect; this rect is
		/// left as it is.
		/// </summary>
		public Rect Intersect(Rect _rc)
		{
			if (!IsIntersect(_rc))
				return Rect.Empty;
			return new Rect(new Vector(Math.Max(pt00.x,_rc.pt00.x),Math.Max(pt00.y,_rc.pt00.y)),
			                new Vector(Math.Min(pt11.x,_rc.pt11.x),Math.Min(pt11.y,_rc.pt11.y)));
		}

		/// <summary>
		/// Grows this rect to the bound of both and returns it. An empty rect still counts with its
		/// corners, so callers start from the first rect rather than from Empty.
		/// </summary>
		public Rect Union(Rect _rc)
		{
			pt00.Set(Math.Min(pt00.x,_rc.pt00.x),Math.Min(pt00.y,_rc.pt00.y));
			pt11.Set(Math.Max(pt11.x,_rc.pt11.x),Math.Max(pt11.y,_rc.pt11.y));
			return this;
		}

		/// <summary>
		/// Reads "x;y;width;height" (';', ',' or spaces between the numbers). Any other count of
		/// numbers yields Empty; a non-numeric token makes int.Parse throw.
		/// </summary>
		public static Rect Parse(string value)
		{
			string[] token = value.Split(new char[]{';',',',' '}, StringSplitOptions.RemoveEmptyEntries);
			if (token.Length==4)
				return new Rect(int.Parse(token[0]),int.Parse(token[1]),int.Parse(token[2]),int.Parse(token[3]));
			return Rect.Empty;
		}

		/// <summary>
		/// Shrinks the rect by the indent on each side.
		/// </summary>
		public static Rect operator -(Rect _rc,RectIndent _ind)
		{
			_rc.pt00.x+=_ind.left;
			_rc.pt00.y+=_ind.top;
			_rc.pt11.x-=_ind.right;
			_rc.pt11.y-=_ind.bottom;
			return _rc;
		}

		/// <summary>
		/// Grows the rect by the indent on each side.
		/// </summary>
		public static Rect operator +(Rect _rc,RectIndent _ind)
		{
			_rc.pt00.x-=_ind.left;
			_rc.pt00.y-=_ind.top;
			_rc.pt11.x+=_ind.right;
			_rc.pt11.y+=_ind.bottom;
			return _rc;
		}

		public static bool operator ==(Rect _l,Rect _r) {return (_l.pt00==_r.pt00) && (_l.pt11==_r.pt11); }
		public static bool operator !=(Rect _l,Rect _r) {return (_l.pt00!=_r.pt00) || (_l.pt11!=_r.pt11); }

		public static explicit operator UnityEngine.Rect(Rect _rc)
		{
			return new UnityEngine.Rect(_rc.pt00.x,_rc.pt00.y,_rc.Width,_rc.Height);
		}
	}
}
