/*
 * Moves a position along a timed polyline. reset takes points ordered from destination back to
 * start, gives each an arrival time in proportion to its path distance from the destination, and
 * points a back index at the start. Each consume call moves that index past every point whose time
 * has come and interpolates linearly between the last passed point and the next. drop and reset
 * replace the path, logging a warning if unfinished points are discarded.
 */
using System;
using System.Collections.Generic;

using Common.Logger;
using Vertex = AI.WorldGraph.Vertex;
using MultiLink = AI.WorldGraph.MultiLink;

namespace AI
{
    public class MoveProcessor
    {
        public const double EPSILON = 1e-12;
        private static readonly Logger _log = Logger.get(typeof(MoveProcessor));
        public MultiLink multiLink { get; private set; }
        public MoveProcessor()
        {
            reset(null, new List<Vec3>(), 0, 0);
        }
        /// <summary>
        /// The vertex at the end of the current multi-link, or null when reset was given no link.
        /// </summary>
        public Vertex destVertex
        {
            get
            {
                return multiLink != null ? multiLink.to : null;
            }
        }
        /// <summary>
        /// Clears the points and marks the processor finished; multiLink and both times are left as
        /// they were.
        /// </summary>
        public void drop()
        {
            if (!isFinished())
                _log.Warn("Non-empty player's path has been dropped");
            isReseted = false;
            _backIndex = -1;
            _points.Clear();
        }
        public void reset(MultiLink multiLink, List<Vec3> points, double departureTime, double arrivalTime)   
        {
            if (!isFinished())
                _log.Warn("Non-empty player's path has been reseted");
            this.multiLink = multiLink;
            if (points.Count == 0)
            {
                isReseted = false;
                return;
            }
            else
                isReseted = true;

            _points.Clear();
            // Holds the cumulative distance from points[0] at each index; segment lengths 4 and 6
            // give 0, 4 and 10.
            List<float> path = new List<float>(points.Count);
            path.Add(0.0f);
            for (int i =1; i < points.Count;++i)
            {
                Vec3 distancePoints = points[i] - points[i - 1];
                path.Add(path[path.Count -1] + distancePoints.length );
            }

            double distance = path[path.Count -1];
            // A path longer than 1,000,000 units is rejected, which leaves the processor finished.
            if (distance > 1000000)
            {
                _log.Error("Path broken");
                isReseted = false;
                _backIndex = -1;
                return;
            }

            double deltaTime = arrivalTime - departureTime;
            // A path of near-zero length adds no points, so the check below marks the processor
            // finished.
            if (distance > EPSILON)
            {
                for (int i = 0; i < points.Count; ++i)
                {
                    // Time runs backwards from arrival. With distances 0, 4 and 10, departure 0
                    // and arrival 10, the times are 10, 6 and 0, so the last point is the start.
                    double time = arrivalTime - deltaTime * path[i] / distance;
                    PathPoint pathPoint = new PathPoint(points[i], time, path[i]);
                    _points.Add(pathPoint);
                }
            }

            if (_points.Count == 0)
            {
                isReseted = false;
                return;
            }

            // Begins at the last point, which is the earliest; consume walks the index down toward
            // 0.
            _backIndex = _points.Count - 1;
            this.departureTime = departureTime;
            this.arrivalTime = arrivalTime;
        }

        public Vec3 consume(double currentTime, ref bool outPointPassed)
        {
            outPointPassed = false;
            if (isFinished())
                return _getPathDestination().p;
            // The 1e-5 tolerance counts a point as passed just before its exact time.
            while (!isFinished() && currentTime + 1e-5f > _getPathBackPoint().arrivalTime)
            {
                _cutPathPoint();
                outPointPassed = true;
            }

            if (isFinished())
                return _getPathDestination().p;

            // Interpolation needs an already passed point at _backIndex + 1.
            if (_backIndex + 1 < _points.Count)
            {
                double  deltaTime = _getPathBackPoint().arrivalTime - _getPathPassedPoint().arrivalTime;
                double t = 0.0;
                // A segment with near-zero duration keeps t at 0, which snaps to the back point.
                if (deltaTime > 1e-5f)
                {
                    double deltaTime1= Math.Max(0, _getPathBackPoint().arrivalTime - currentTime);
                    // t is the share of the segment still to travel: 1 at the passed point, 0 at
                    // the back point. In the example, consume(3) cuts the start, leaving the
                    // middle point (time 6) as back, so t = 3/6 = 0.5, the midpoint.
                    t = Math.Min(deltaTime1/deltaTime, 1.0);
                }

                Vec3 vec = _getPathBackPoint().p - _getPathPassedPoint().p;

                Vec3 vecKeyb = (_getPathBackPoint().p) - (float)t * vec;
                return vecKeyb;
            }

            // Reached only before the departure time, while still at the start point; it returns
            // the start point and reports a point as passed.
            outPointPassed = true;
            return _getPathBackPoint().p;
        }
        public bool isFinished()
        {
            return _backIndex < 0 || !isReseted;
        }
        private PathPoint _getPathBackPoint()
        {
            return _points[_backIndex];
        }
        private PathPoint _getPathPassedPoint()
        {
            return _points[_backIndex+1];
        }
        private PathPoint _getPathDestination()
        {
            return _points[0];
        }
        private void _cutPathPoint()
        {
            _backIndex--;
        }
        /// <summary>
        /// False after a reset with empty, overlong or zero-length input, or after drop; isFinished
        /// is then true whatever _backIndex holds.
        /// </summary>
        public bool isReseted { get; private set; }
        public double arrivalTime { get; private set; } 
        public double departureTime { get; private set; }

        public long staminaHave = 0;
        public long staminaToSpeedUp = 0;
        public bool isStaminaBoosted { get { return true; } }

        public override string ToString()
        {
            return String.Format(this.GetType().FullName + Environment.NewLine +
                                    "isReseted={0}" + Environment.NewLine +
                                    "arrivalTime={1}" + Environment.NewLine +
                                    "departureTime={2}" + Environment.NewLine +
                                    "_backIndex={3}" + Environment.NewLine +
                                    "isStaminaBoosted={4}" + Environment.NewLine,
                                    isReseted,
                                    arrivalTime,
                                    departureTime,
                                    _backIndex,
                                    isStaminaBoosted);
        }
        private List<PathPoint> _points = new List<PathPoint>();
        /// <summary>
        /// Index of the next point still to be reached, or -1 when none is left.
        /// </summary>
        private int _backIndex = -1;     
    }
}
