/*
 * A vertex with x, y, z, a color and a single u,v pair, used as the slot type of the Render batch
 * buffer. Every constructor and Set overload fills all six fields, and the overloads that take no
 * texture coordinates set u and v to zero. Set rewrites a vertex in place, so buffer slots can be
 * reused without creating new values.
 */
using Geom2d;
using UnityEngine;


namespace Graphics
{
	/// <summary>
	/// Том сорт вершин, отдаем предпочтение рендерам не поддреживающим вертсы в вектор3
	/// </summary>
	public struct Vertex6
	{
		public float x;
		public float y;
		public float z;
		public Color color;
		public float u0;
		public float v0;

		public Vertex6(Geom2d.Vector thePos, float theZ, Color theColor, float theU0, float theV0)
		{
			// Takes x and y from the 2D vector; depth comes only from theZ.
			x = thePos.X;
			y = thePos.Y;
			z = theZ;
			color = theColor;
			u0 = theU0;
			v0 = theV0;
		}

		public Vertex6(Geom2d.Vector thePos, float theZ, Color theColor)
		{
			x = thePos.X;
			y = thePos.Y;
			z = theZ;
			color = theColor;
			u0 = 0;
			v0 = 0;
		}

		public Vertex6(float theX, float theY, float theZ, Color theColor, float theU0, float theV0)
		{
			x = theX;
			y = theY;
			z = theZ;
			color = theColor;
			u0 = theU0;
			v0 = theV0;
		}

		public Vertex6(float theX, float theY, float theZ, Color theColor)
		{
			x = theX;
			y = theY;
			z = theZ;
			color = theColor;
			u0 = 0;
			v0 = 0;
		}

		/// <summary>
		/// Always returns an empty string, whatever the vertex holds.
		/// </summary>
		public override string ToString()
		{
			return string.Empty;
		}


		public void Set(Geom2d.Vector thePos, float theZ, Color theColor, float theU0, float theV0)
		{
			x = thePos.X;
			y = thePos.Y;
			z = theZ;
			color = theColor;
			u0 = theU0;
			v0 = theV0;
		}

		/// <summary>
		/// Overwrites every field, so no texture coordinate is left over from an earlier use of the
		/// slot.
		/// </summary>
		public void Set(Geom2d.Vector thePos, float theZ, Color theColor)
		{
			x = thePos.X;
			y = thePos.Y;
			z = theZ;
			color = theColor;
			u0 = 0;
			v0 = 0;
		}

		public void Set(float theX, float theY, float theZ, Color theColor, float theU0, float theV0)
		{
			x = theX;
			y = theY;
			z = theZ;
			color = theColor;
			u0 = theU0;
			v0 = theV0;
		}

		public void Set(float theX, float theY, float theZ, Color theColor)
		{
			x = theX;
			y = theY;
			z = theZ;
			color = theColor;
			u0 = 0;
			v0 = 0;
		}

	}
}
