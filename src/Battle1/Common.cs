/*
 * Holds two battle-side value types. Point is a float 2D vector with component-wise add and
 * subtract, plus per-axis tolerance comparisons against a single float. CLayer turns a numeric
 * layer name and a comma-separated string of integers into a Layers value and a list of ints,
 * logging and skipping entries that do not parse.
 */
namespace Battle1
{
    #region Usings

    using Common.Logger;

    #endregion

    #region Point

    public struct Point
    {
        public float x;
        public float y;

        public Point(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return string.Format("x={0}, y={1}.", x, y);
        }

        public static Point operator -(Point p1, Point p2)
        {
            return new Point(p1.x - p2.x, p1.y - p2.y);
        }

        public static Point operator +(Point p1, Point p2)
        {
            return new Point(p1.x + p2.x, p1.y + p2.y);
        }

        /// <summary>
        /// True only when both |x| and |y| are within epsilon; e.g. (0.1, -0.2) &lt;= 0.25 is true,
        /// so this works as a per-axis near-zero test on the difference of two points.
        /// </summary>
        public static bool operator <=(Point p, float epsilon)
        {
            return System.Math.Abs(p.x) <= epsilon && System.Math.Abs(p.y) <= epsilon;
        }

        /// <summary>
        /// Both components must reach epsilon, so (0.5, 0.1) &gt;= 0.25 is false; this is not the
        /// negation of &lt;=.
        /// </summary>
        public static bool operator >=(Point p, float epsilon)
        {
            return System.Math.Abs(p.x) >= epsilon && System.Math.Abs(p.y) >= epsilon;
        }
    }

    #endregion Point

    #region CLayer

    public class CLayer
    {
        #region Fields

        private static readonly Logger _log = Logger.get(typeof(CLayer));

        #endregion

        #region Properties

        public readonly Layers name;
        public readonly System.Collections.Generic.List<int> items;

        #endregion

        #region Constructor

        public CLayer(string name, string data)
        {
            // int.Parse throws on a non-numeric name, and the cast accepts any integer, even one
            // with no named Layers member.
            this.name = (Layers)(int.Parse(name));

            string[] dataSplited = data.Split(new char[] { ',' });

            items = new System.Collections.Generic.List<int>(dataSplited.Length);
            for (int index = 0; index < dataSplited.Length; ++index)
            {
                // A bad piece, such as the empty one after a trailing comma in "1,2,", is logged
                // and skipped, so items can be shorter than the number of pieces.
                try
                {
                    items.Add(int.Parse(dataSplited[index]));
                }
                catch (System.Exception e)
                {
                    _log.Error("Error parse layer '{0}' - " + e.Message, this.name);
                }
            }
        }

        #endregion
    }

    #endregion CLayer
}
