/*
 * Plane geometry helpers for the hex board: Euclidean length, vectors for the six neighbor
 * directions, snapping a vector to the nearest direction, angles to the x axis, sector tests and
 * segment intersection. ArenaBoardBase combines getDirectionByPoints, getVectorFromDirection and
 * cosBetweenVector to count the steps between cells. Angles are in radians, and the sector helpers
 * normalize them with correctAngle before comparing.
 */
using System;
using Common.Logger;

namespace Battle1
{
	public static class Geometry 
	{
		private static readonly Logger _log = Logger.get(typeof(Geometry));
		/// <summary>
		/// One vector per Neighbors value below MAX_VAL, filled once by the static constructor:
		/// RIGHT at (1, 0) and the others spaced 60 degrees apart.
		/// </summary>
		private static readonly Point[] _neighbors2dirPoint = null;

		static Geometry()
		{
			_neighbors2dirPoint = new Point[(int)Neighbors.MAX_VAL];
			_neighbors2dirPoint[(int)Neighbors.RIGHT_UP] = new Point(0.5f, SharedConsts.SIN_ANGLE_60);
			_neighbors2dirPoint[(int)Neighbors.RIGHT] = new Point(1.0f, 0.0f);
			_neighbors2dirPoint[(int)Neighbors.RIGHT_DOWN] = new Point(0.5f, -SharedConsts.SIN_ANGLE_60);
			_neighbors2dirPoint[(int)Neighbors.LEFT_DOWN] = new Point(-0.5f, -SharedConsts.SIN_ANGLE_60);
			_neighbors2dirPoint[(int)Neighbors.LEFT] = new Point(-1.0f, 0.0f);
			_neighbors2dirPoint[(int)Neighbors.LEFT_UP] = new Point(-0.5f, SharedConsts.SIN_ANGLE_60);
		}

		public static float getLength(Point p1, Point p2)
		{
			Point p = p2 - p1;
			return (float)Math.Sqrt(p.x*p.x + p.y*p.y);
		}

		/// <summary>
		/// Copies the table entry into vect; for a value outside [0, MAX_VAL) vect is left
		/// untouched and false is returned.
		/// </summary>
		public static bool getVectorFromDirection(Neighbors dir, ref Point vect)
		{
			if ((0<=(int)dir) && ((int)dir<(int)Neighbors.MAX_VAL))
			{
				vect.x = _neighbors2dirPoint[(int)dir].x;
				vect.y = _neighbors2dirPoint[(int)dir].y;
				return true;
			}

			_log.ErrorA("Unknown value from enum 'Battle.Neighbors' = {0}"
				, dir);
			return false;
		}

		/// <summary>
		/// Returns NaN for an infinite ratio or for one outside [-1, 1], including a small rounding
		/// overshoot such as 1.0000001; a zero-length vector makes 0/0, which is itself NaN.
		/// </summary>
		public static float cosBetweenVector(Point p1, Point p2)
		{
			float numerator = (p1.x * p2.x) + (p1.y * p2.y);
			float denominator = (float)(Math.Sqrt(p1.x * p1.x + p1.y * p1.y)
				* Math.Sqrt(p2.x * p2.x + p2.y * p2.y));
			float ret = (numerator/denominator);
			if (float.IsInfinity(ret))
			{
				ret = float.NaN;
				_log.ErrorA("'denominator == 0.0f', p1={0}, p2={1}", p1.ToString(), p2.ToString());
			}
			if (ret > 1.0f)
			{
				ret = float.NaN;
				_log.ErrorA("'(positive)numerator > denominator', p1={0}, p2={1}"
					, p1.ToString(), p2.ToString());
			}
			if (ret < -1.0f)
			{
				ret = float.NaN;
				_log.ErrorA("'(negative)numerator > denominator', p1={0}, p2={1}"
					, p1.ToString(), p2.ToString());
			}
			return ret;
		}

		/// <summary>
		/// Cosine of the angle at o between oa and ob; if either point coincides with o it logs and
		/// returns 1, as for a zero angle.
		/// </summary>
		public static float getCosAngleByPoint(Point o, Point a, Point b)
		{
			float ax = (b.x - o.x);
			float ay = (b.y - o.y);
			float bx = (a.x - o.x);
			float by = (a.y - o.y);
			double denominator = Math.Sqrt((bx * bx + by * by) * (ax * ax + ay * ay));
			if (double.Epsilon > denominator)
			{
				_log.ErrorA("Point 'a' and/or 'b' coincides with a point 'o'");
				return 1.0f;
			}

			return (float)((ax * bx + ay * by) / denominator);
		}

		/// <summary>
		/// When o equals b the length is zero and the result is NaN.
		/// </summary>
		public static float getSinAngleToOX(Point o, Point b)
		{
			b.x -= o.x;
			b.y -= o.y;
			float len = (float)Math.Sqrt(b.x*b.x + b.y*b.y);
			return (b.y / len);
		}

		/// <summary>
		/// The tangent is y/|x|, so vectors on the left mirror onto the right and only the sign of
		/// x picks the side. Above tan 30° gives an upper diagonal, between ±tan 30° a horizontal,
		/// and below that a lower diagonal; a vertical vector's infinite tangent maps to RIGHT_UP
		/// or LEFT_DOWN. Example: b - o = (-1, 1) has tangent 1, above 0.577, with x negative, so
		/// LEFT_UP.
		/// </summary>
		public static Neighbors getDirectionByPoints(Point o, Point b)
		{
			float angl = getTgAngleToOX(o, b);
			if (float.IsPositiveInfinity(angl))
			{ return Neighbors.RIGHT_UP; }
			if (float.IsNegativeInfinity(angl))
			{ return Neighbors.LEFT_DOWN; }

			bool positiveX = (b.x - o.x) > 0.0f;
			if (angl > SharedConsts.TG_ANGLE_30)
			{ return positiveX ? Neighbors.RIGHT_UP : Neighbors.LEFT_UP; }
			if (angl > -SharedConsts.TG_ANGLE_30)
			{ return positiveX ? Neighbors.RIGHT : Neighbors.LEFT; }
			return positiveX ? Neighbors.RIGHT_DOWN : Neighbors.LEFT_DOWN;
		}

		public static float getTgAngleToOX(Point o, Point b)
		{
			b -= o;
			return getTgAngleToOX(b);
		}	

		/// <summary>
		/// x = 0 gives ±infinity, or NaN when y is also 0.
		/// </summary>
		public static float getTgAngleToOX(Point b)
		{
			return b.y / Math.Abs(b.x);
		}

		/// <summary>
		/// Direction angle from p1 to p2, counterclockwise from +x, built from atan and the sign of
		/// x; PI2 is taken as 2π. Example: (-1, -1) gives atan(-1) = -π/4, then π/4 + π = 5π/4, and
		/// (1, -1) gives -π/4 + 2π = 7π/4.
		/// </summary>
		public static float getAngle(Point p1, Point p2)
		{
			p2 -= p1;
			float tg = getTgAngleToOX(p2);
			float ret = (float)Math.Atan(tg);

			bool isPositiveX = p2.x >= 0.0f;
			if (isPositiveX)
			{ if (ret < 0.0f) { ret += SharedConsts.PI2; } }
			else
			{
				if (ret < 0.0f) { ret = (Math.Abs(ret) + (float)Math.PI); }
				else { ret = ((float)Math.PI - ret); }
			}
			return ret;
		}
		
		/// <summary>
		/// Segment intersection by Cramer's rule. If all three determinants are zero the segments
		/// are collinear, and overlap is tested along x, or along y when both are vertical.
		/// </summary>
		public static bool Cross(Point p11, Point p12, Point p21, Point p22)
		{
			float d = p12.y - p11.y;
			float a = p21.x - p22.x;
			float b = p21.y - p22.y;
			float c = p12.x - p11.x;

			// d1 is the determinant of the system, up to sign; d2 and d3 are the numerators that
			// Cramer's rule gives for the two segment parameters.
			float d1 = d * a - b * c;
			float d2 = d * (p21.x - p11.x) - (p21.y - p11.y) * c;
			float d3 = (p21.y - p11.y) * a 
				- (p21.y - p22.y) * (p21.x - p11.x);

			if (   (d1 == 0.0f)
				&& (d2 == 0.0f)
				&& (d3 == 0.0f)
				)
			{
				if ((p11.x == p12.x) && (p21.x == p22.x))
				{ return rangesOverlap(p11.y, p12.y, p21.y, p22.y); }
				if (p11.x <= p12.x) 
				{
					if (   ((p11.x <= p21.x) && (p21.x <= p12.x))
						|| ((p11.x <= p22.x) && (p22.x <= p12.x))
						|| ((p21.x <= p11.x) && (p11.x <= p22.x))
						|| ((p22.x <= p11.x) && (p11.x <= p21.x)))
					{ return true; }
				}
				else
				{
					if (   ((p12.x <= p21.x) && (p21.x <= p11.x))
						|| ((p12.x <= p22.x) && (p22.x <= p11.x))
						|| ((p21.x <= p11.x) && (p11.x <= p22.x))
						|| ((p22.x <= p11.x) && (p11.x <= p21.x)))
					{ return true; }
				}
				return false;
			}

			// A zero determinant with a nonzero numerator means parallel, distinct lines, so there
			// is no crossing.
			if (d1 == 0.0f) { return false; }

			{
				// k and l are where the crossing falls along the two segments, each as a fraction
				// of its segment; both in [0, 1], endpoints included, means it lies on both.
				float k = d2 / d1;
				float l = d3 / d1;
				if (     (0.0f <= k) && (k <= 1.0f)
					&& (0.0f <= l) && (l <= 1.0f))
				{ return true; }
			}

			return false;
		}

		/// <summary>
		/// Closed ranges given in either order overlap when the larger low end is not above the
		/// smaller high end. Example: [0, 1] and [1, 2] touch, 1 &lt;= 1, so true.
		/// </summary>
		private static bool rangesOverlap(float a1, float a2, float b1, float b2)
		{
			return Math.Max(Math.Min(a1, a2), Math.Min(b1, b2))
				<= Math.Min(Math.Max(a1, a2), Math.Max(b1, b2));
		}

		/// <summary>
		/// Example: bisector 0.1 and sector 1 give left 0.6 and right -0.4, which correctAngle
		/// turns into about 5.883.
		/// </summary>
		public static void getSectorAngle(float bisector, float sectorAngle
			, out float angleLeft, out float angleRight)
		{
			correctAngle(ref bisector);
			angleLeft = bisector + (sectorAngle / 2.0f);
			angleRight = bisector - (sectorAngle / 2.0f);
			correctAngle(ref angleLeft);
			correctAngle(ref angleRight);
		}

		/// <summary>
		/// An angle of at least 2π in magnitude is reduced with %, which keeps its sign; one
		/// between -2π and 0 has 2π added. Example: 7 becomes about 0.717 and -0.4 about 5.883;
		/// both the ref and the return value carry the result.
		/// </summary>
		public static float correctAngle(ref float angle)
		{
			if (Math.Abs(angle) >= SharedConsts.PI2)
			{ angle = angle % SharedConsts.PI2; }
			else if (angle < 0.0f)
			{
				angle = angle % SharedConsts.PI2;
				angle = angle + SharedConsts.PI2;
			}
			return angle;
		}

		/// <summary>
		/// All inputs are asserted to lie in [0, 2π). Left is raised above the bisector and right
		/// lowered below it, so the sector becomes one unwrapped span, and angleLeft is reused as
		/// its width. Example: left 0.6, right 5.883, bisector 0.1 give right -0.4 and width 1.0;
		/// angle 6.0 becomes 6.4, corrected to about 0.117, so it is inside.
		/// </summary>
		public static bool angleIsBetween(float angle, float angleLeft
			, float angleRight, float bisector)
		{
			_log.Assert((!float.IsNaN(angle)) 
				&& ((angle>=0.0f) && (angle < SharedConsts.PI2))
				, "Incorrect incoming data 'angle'"
				);
			_log.Assert((!float.IsNaN(angleLeft)) 
				&& ((angleLeft>=0.0f) && (angleLeft < SharedConsts.PI2))
				, "Incorrect incoming data 'angleLeft'"
				);
			_log.Assert((!float.IsNaN(angleRight)) 
				&& ((angleRight>=0.0f) && (angleRight < SharedConsts.PI2))
				, "Incorrect incoming data 'angleRight'"
				);
			_log.Assert((!float.IsNaN(bisector)) 
				&& ((bisector>=0.0f) && (bisector < SharedConsts.PI2))
				, "Incorrect incoming data 'bisector'"
				);

			if (angleLeft < bisector) { angleLeft = angleLeft + SharedConsts.PI2; }
			if (angleRight > bisector) { angleRight = angleRight - SharedConsts.PI2; }
			angleLeft = angleLeft - angleRight;
			// angle is measured from the right edge and brought into [0, 2*PI).
			angle = angle - angleRight;
			correctAngle(ref angle);
			return ((angleLeft >= angle) && (angle >= 0.0f));
		}
	}
}
