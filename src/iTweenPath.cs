using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Script handling iTween paths.
/// </summary>

[ExecuteInEditMode]
public class iTweenPath : MonoBehaviour
{
    // Path nodes
    public List<Vector3> nodes;

    /// <summary>
    /// Spline is smooth curve through set of points.
    /// </summary>
    /// <remarks>
    /// Used function is Catmull-Rom spline.
    /// </remarks>
    public class Spline : IPath
    {
        // Path nodes
        private Vector3[] _nodes;

        /// <summary>
        /// Amounts of sections on the path.
        /// </summary>
        private int _sectionsCount;

        /// <summary>
        /// Constructs a spline with specified shape.
        /// </summary>
        /// <param name="nodes">Nodes that defines shape of the spline.</param>
        public Spline(params Vector3[] nodes)
        {
            _nodes = nodes;
            if (_nodes.Length < 2) return;

            // Create arrays to hold original and virtual points array.
            // We add two virtual nodes to support negative ank N + 1 indexes
            // used later in Spline function calculation
            Vector3[] newNodes = new Vector3[nodes.Length + 2];
            // Originals go to indices 1..N, and the ends are then mirrored. Example: nodes
            // (0,0,0),(1,0,0) give a virtual first node (-1,0,0), so the curve leaves each end
            // heading along its end segment.
            Array.Copy(nodes, 0, newNodes, 1, nodes.Length);

            // Virtual nodes are calculated from existing ones. 
            // They are: first and last
            // Corner cases are handled separately using mentioned virtual nodes
            // first point always 1 = ( 2 + (2 -3))
            newNodes[0] = newNodes[1] + (newNodes[1] - newNodes[2]);
            // last point always last -1 = (last - 2) + (last - 2) - (last - 3)
            newNodes[newNodes.Length - 1] = newNodes[newNodes.Length - 2] + (newNodes[newNodes.Length - 2] - newNodes[newNodes.Length - 3]);

            // close loop
            if (newNodes[1] == newNodes[newNodes.Length - 2])
            {
                // For a closed path (first node equals last) the virtual nodes wrap to the
                // neighbours across the seam, so the tangent at the start matches the one at the
                // end.
                newNodes[0] = newNodes[newNodes.Length - 3];
                newNodes[newNodes.Length - 1] = newNodes[2];
            }
            _nodes = newNodes;
            // One section per pair of neighbouring original nodes: N originals give N - 1
            // sections.
            _sectionsCount = _nodes.Length - 3;
        }

        /// <summary>
        /// Gets point with coordinates on the path given its parameter.
        /// </summary>
        /// <param name="t">Scale factor of point on the path. Value is in range [0,1], 0 is the start, 1 is the end.</param>
        /// <returns>Point with coordinates on this path.</returns>
        public Vector3 getPoint(float t)
        {
            // clamp
            t = Mathf.Clamp01(t);

            // amount of sections
            var s = (_nodes.Length - 3);

            // Calculate index of the next node given parameter `t`.
            // Each section takes part of the path between nodes.
            // `dt` is the parameter that defines position of our node
            // given current section. It is in [0;1] range.
            int n = Mathf.Min(Mathf.FloorToInt(t * s), s - 1);
            // Example with 4 original nodes (3 sections): t = 0.5 gives n = 1, dt = 0.5, midway
            // between original nodes 1 and 2; t = 1 gives n = 2, dt = 1, exactly the last original
            // node. Min keeps n + 3 inside the padded array.
            float dt = t * s - n;

            // The formula returns p1 at dt = 0 and p2 at dt = 1, so the curve passes through every
            // original node.
            var p0 = _nodes[n];
            var p1 = _nodes[n + 1];
            var p2 = _nodes[n + 2];
            var p3 = _nodes[n + 3];

            // Catmull-Rom spline interpolation
            return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * (dt * dt * dt) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (dt * dt) + (-p0 + p2) * dt + 2f * p1);
        }
        /// <summary>
        /// Same curve as getPoint, but uses the section count fixed in the constructor and writes
        /// the clamped t back to the caller.
        /// </summary>
        public Vector3 getPointMod(ref float t)
        {
            // clamp
            t = Mathf.Clamp01(t);

            // Calculate index of the next node given parameter `t`.
            // Each section takes part of the path between nodes.
            // `dt` is the parameter that defines position of our node
            // given current section. It is in [0;1] range.
            int n = Mathf.Min(Mathf.FloorToInt(t * _sectionsCount), _sectionsCount - 1);
            float dt = t * _sectionsCount - n;

            // _Calc only reads the nodes passed by ref, so the path is never changed here.
            return _Calc(
                ref dt,
                ref _nodes[n+0],
                ref _nodes[n+1],
                ref _nodes[n+2],
                ref _nodes[n+3]
                );
        }
        private Vector3 _Calc(ref float u, ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 d)
        {
            var p0 = a;
            var p1 = b;
            var p2 = c;
            var p3 = d;

            // Catmull-Rom spline interpolation
            return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (-p0 + p2) * u + 2f * p1);
        }
        
        /// <summary>
        /// Gets path length as sum of small section's lengths.
        /// </summary>
        /// <returns>Path length.</returns>
        public float getLength()
        {
            if (_nodes == null) return 0;

            // path length
            float length = 0;
            // A bottom border of the short integration interval
            float step = 0.01f;

            // Chord sum at t steps of 0.01; it never exceeds the true curve length.
            var a = getPoint(0);
            
            var b = Vector3.zero;
            for (var p = step; p <= 1; p += step)
            {
                b = getPoint(p);
                length += Vector3.Distance(a, b);
                a = b;
            }

            return length;
        }
    }


    // Path name
    public string pathName = String.Empty;

    // Path color
    public Color color = Color.cyan;

    // Count of nodes
    public int nodeCount = 2;

    // Set to true to show nodes through Editor
    public bool bDrawNodePositions = true;

    // Path curve
    public Spline spline;


    public void OnEnable()
    {
        // Two default nodes give getSpline a list to copy; being equal, they make the Spline
        // constructor treat the path as closed.
        if (nodes == null) nodes = new List<Vector3>() { Vector3.zero, Vector3.zero};
        nodeCount = nodes.Count;
    }


    #region Public methods ____________________________________________________

    public Spline getSpline()
    {
        // Each call builds a new Spline from a copy of nodes, so a walker already using one is
        // unaffected by later edits.
        return new Spline(nodes.ToArray());
    }

    #endregion
}
