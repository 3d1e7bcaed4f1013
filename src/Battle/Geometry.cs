/*
 * Provides hex-grid geometry on the XZ plane. It maps the six Neighbors directions to unit
 * vectors, angles in degrees and their opposites, and turns a vector into an angle in radians. It
 * picks a neighbour direction from two points by the slope against the X axis. It also has Bezier,
 * angle-normalisation and epsilon-comparison helpers. Vectors are indexed by the enum's integer
 * value: 0 up-right, 1 right, 2 down-right, 3 down-left, 4 left, 5 up-left.
 */
using Common.Logger;
using UnityEngine;
using Battle1;


namespace Battle
{
	public static class Geometry
	{
		private static readonly Logger _log = Logger.get(typeof(Geometry));

		public const float PI2 = 2 * Mathf.PI;
		public const float PIhalf = Mathf.PI / 2;

		// направление до клетки соседа
		// 'для шестиугольной сетки'
		// схема:
		/*
                 \ /
                -| |-
                 / \
		*/
		// индексация построена циклически:
		// если сложить смещение(индекс смещения) и номер направления 
		// будем получать обратное направление

		// Начало системы координат клетки находится в ее центре
		// Смещение к соседней клетке всегда по прямой соединющии
		// центры клетки
		static Vector3[] _dirVectors = new Vector3[6];
		/// <summary>
		/// Each vector has x ±0.5 or ±1 and z ±SIN_ANGLE_60 or 0, so neighbouring entries are 60°
		/// apart and entries i and i+3 point opposite ways.
		/// </summary>
		static Geometry()
		{
			_dirVectors[0] = new Vector3(0.5f, 0, SharedConsts.SIN_ANGLE_60);
			_dirVectors[1] = Vector3.right;
			_dirVectors[2] = new Vector3(0.5f, 0, -SharedConsts.SIN_ANGLE_60);
			_dirVectors[3] = new Vector3(-0.5f, 0, -SharedConsts.SIN_ANGLE_60);
			_dirVectors[4] = Vector3.left;
			_dirVectors[5] = new Vector3(-0.5f, 0, SharedConsts.SIN_ANGLE_60);
		}

		public static float dir2angle(Neighbors dir)
		{
			switch (dir)
			{
				case Neighbors.RIGHT_UP: return 60;
				case Neighbors.RIGHT: return 0;
				case Neighbors.RIGHT_DOWN: return 300;
				case Neighbors.LEFT_DOWN: return 240;
				case Neighbors.LEFT: return 180;
				case Neighbors.LEFT_UP: return 120;
				default:
					_log.Error("Unknown value='{0}' in enum 'Battle.Neighbors'.", dir);
					break;
			}
			// Unknown values are logged and return float.Epsilon rather than throwing.
			return float.Epsilon;
		}

		public static Neighbors invertDir(Neighbors dir)
		{
			if ((int)dir >= 0 && (int)dir < 6)
			{
				// Adding 3 mod 6 gives the opposite index, e.g. 1 → 4 and 5 → 2; out-of-range
				// values return MAX_VAL.
				return (Neighbors)((3 + (int)dir) % 6);
			}
			return Neighbors.MAX_VAL;
		}

		public static Vector3 neighborDir2VectorDir(Neighbors dir)
		{
			if ((int)dir >= 0 && (int)dir < 6)
			{
				return _dirVectors[(int)dir];
			}
			return Vector3.zero;
		}

		public static float vectorDir2Angle(Vector3 dir)
		{
			dir = dir.normalized;
			// Atan covers only -90° to 90°. Vectors with x < 0 get π added to reach the left half,
			// and right-half vectors with z ≤ 0 get 2π, so results land in [0, 2π). Example:
			// (0,0,-1) gives -π/2 + 2π = 3π/2. A zero vector yields NaN.
			float angle = Mathf.Atan(dir.z / dir.x);
			if (dir.x < 0)
			{
				angle += Mathf.PI;
			}
			else if (dir.z <= 0)
			{
				angle += Geometry.PI2;
			}
			// The modulo brings (1,0,0), which reached 2π above, back to 0.
			angle = angle % PI2;
			return angle;
		}

		// quadratic Bezier curve:
		// b(t) = (1-t)^2p0 + 2t(1-t)p1 + t^2p2
		public static Vector3 getBezierPoint(ref Vector3 p0, ref Vector3 p1, ref Vector3 p2, float time)
		{
			// time 0 returns p0 and time 1 returns p2; p1 only pulls the curve toward itself.
			float t = 1.0f - time;
			return t * t * p0 + 2 * time * t * p1 + time * time * p2;
		}

		public static float normalizeAngle(float angle)
		{
			// Adds 2π until the angle is non-negative, then the modulo reduces large values,
			// giving [0, 2π). For example, -7 becomes about 5.566.
			for (; angle < 0; angle += PI2)
			{ }
			angle = angle % Geometry.PI2;
			return angle;
		}

		public static bool equals(float val, float epsilon)
		{
			return Mathf.Abs(val) <= epsilon;
		}

		public static bool equals(Vector3 val1, Vector3 val2, float epsilon)
		{
			// Compares each axis separately, a box test rather than a Euclidean distance.
			Vector3 abs = val1 - val2;
			return (Mathf.Abs(abs.x) <= epsilon) && (Mathf.Abs(abs.y) <= epsilon) && (Mathf.Abs(abs.z) <= epsilon);
		}

        public static float deg2rad(float deg)
        {
            return Mathf.PI / 180.0f * deg;
        }

        public static float rad2deg(float rad)
        {
            return 180.0f / Mathf.PI * rad;
        }

		// считать, что 'o и osX' от центра, то берем:
		// движение в одну из шестерых сторон
		public static Neighbors getDirectionByPoints(Vector3 o, Vector3 b)
		{
			// The slope is z/|x|, so left and right give the same value and the sign of x is
			// checked separately. Straight +Z gives +∞ (RIGHT_UP) and straight -Z gives -∞
			// (LEFT_DOWN). Slopes above tan 30° pick the upper diagonals, those within ±tan 30°
			// the horizontals, and the rest the lower diagonals. Identical points give NaN, which
			// fails every test and ends as LEFT_DOWN.
			float tgPA = getTgAngleToOX(o, b);
			if (float.IsPositiveInfinity(tgPA))
			{
				return Neighbors.RIGHT_UP;
			}
			if (float.IsNegativeInfinity(tgPA))
			{
				return Neighbors.LEFT_DOWN;
			}
			bool leftToRight = (b.x - o.x > 0);
			if (tgPA > SharedConsts.TG_ANGLE_30)
			{
				return leftToRight ? Neighbors.RIGHT_UP : Neighbors.LEFT_UP;
			}
			if (tgPA > -SharedConsts.TG_ANGLE_30)
			{
				return leftToRight ? Neighbors.RIGHT : Neighbors.LEFT;
			}
			_log.Assert(tgPA > float.NegativeInfinity, "Need comment"); ;
			return leftToRight ? Neighbors.RIGHT_DOWN : Neighbors.LEFT_DOWN;
		}

		public static float getTgAngleToOX(Vector3 o, Vector3 b)
		{
			b -= o;
			// Height is dropped, so only the XZ offset counts.
			b.y = 0;
			return getTgAngleToOX(b);
		}

		public static float getTgAngleToOX(Vector3 b)
		{
			return b.z / Mathf.Abs(b.x);
		}
	}
}
