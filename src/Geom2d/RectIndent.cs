using System;

namespace Geom2d
{
	/// <summary>
	/// Distances from the four edges of a rect inward: Rect - RectIndent shrinks a rect by them,
	/// Rect + RectIndent grows it.
	/// </summary>
	[Serializable]
	public struct RectIndent
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectIndent(int _left,int _right,int _top,int _bottom)
		{
			left=_left;right=_right;top=_top;bottom=_bottom;
		}

		public static readonly RectIndent Empty;

		public int Left {
			get {return left;}
			set {left=value;}
		}

		public int Right {
			get {return right;}
			set {right=value;}
		}

		public int Top {
			get {return top;}
			set {top=value;}
		}

		public int Bottom {
			get {return bottom;}
			set {bottom=value;}
		}

		public bool IsEmpty { get { return left==0 && right==0 && top==0 && bottom==0; } }

		public void Set(int _left,int _right,int _top,int _bottom)
		{
			left=_left;right=_right;top=_top;bottom=_bottom;
		}

		public override bool Equals(object _c)
		{
			if (_c is RectIndent)
				return this==(RectIndent)_c;
			return false;
		}

		public override int GetHashCode()
		{
			return ( ( left & 0xff ) << 24 ) + ( ( right & 0xff ) << 16 ) + ( ( top & 0xff ) << 8 ) + ( bottom & 0xff );
		}

		/// <summary>
		/// "left;right;top;bottom", the order of the constructor.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0};{1};{2};{3}",left,right,top,bottom);
		}

		/// <summary>
		/// Accepts four numbers separated by ';', ',' or spaces in the order left, right, top,
		/// bottom. Any other count yields Empty.
		/// </summary>
		public static RectIndent Parse(string value)
		{
			string[] token = value.Split(new char[]{';',',',' '}, StringSplitOptions.RemoveEmptyEntries);
			if (token.Length==4)
				return new RectIndent(int.Parse(token[0]),int.Parse(token[1]),int.Parse(token[2]),int.Parse(token[3]));
			return RectIndent.Empty;
		}

		public static bool operator ==(RectIndent _l,RectIndent _r)
		{
			return _l.left==_r.left && _l.right==_r.right && _l.top==_r.top && _l.bottom==_r.bottom;
		}
		public static bool operator !=(RectIndent _l,RectIndent _r) {return !(_l==_r);}
	}
}
