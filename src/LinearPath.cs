using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// LinearPath stores path data.

[ExecuteInEditMode]
public class LinearPath : MonoBehaviour
{
    // Nodes that defines shape of the line.
    public List<Vector3> nodes;

    // Line path
    public Line line;

    // Name for the path
    public string pathName = String.Empty;

    // Count of nodes
    public int nodeCount = 2;

    // Set to true to show nodes through Editor
    public bool drawNodePositions = true;

    /// <summary>
    /// Line is shortest connector between two points.
    /// </summary>
    public class Line : IPath
    {
        // Nodes that defines shape of the line.
        private Vector3[] _nodes;

        /// <summary>
        /// Amounts of sections on the line.
        /// </summary>
        private int _sectionsCount;

        /// <summary>
        /// Constructs a line with specified shape.
        /// </summary>
        /// <param name="nodes">Nodes that defines shape of the line.</param>
        public Line(params Vector3[] nodes)
        {
            _nodes = nodes;

            // If there's less than two nodes, do nothing 
            if (_nodes.Length < 2) return;

            _nodes = nodes;
        }

        /// <summary>
        /// Gets point with coordinates on the path given its parameter.
        /// </summary>
        /// <param name="t">Scale factor of point on the path. Value is in range [0,1].</param>
        /// <returns>Point with coordinates on this path.</returns>
        public Vector3 getPoint(float t)
        {
            // clamp
            t = Mathf.Clamp01(t);

            // amount of sections
            var s = (_nodes.Length - 1);

            // calculate index of the next node given parameter `t`
            int n = Mathf.Min(Mathf.FloorToInt(t * s), s - 1);

            // check if our calculations are correct
            if (n < 0 || n > s)
            {
                // Only reached with a single node: s is 0 and n comes out as -1.
                return _nodes[0];
            }

            // Min keeps t = 1 in the last section instead of reading past the end. With 3 nodes s
            // = 2: t = 0.75 gives n = 1 and a point halfway from node 1 to node 2; t = 1 gives n =
            // 1 with fraction 1, the last node.
            var p1 = _nodes[n];
            var p2 = _nodes[n + 1];

            // position of the object we should put on the path
            var pos = Vector3.Lerp(p1, p2, t * s - n);
            return pos;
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

            // Sums chords at t steps of 0.01, so the result never exceeds the true length of the
            // path.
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

        public Vector3 getPointMod(ref float t)
        {
            return Vector3.zero;
        }
    }


    #region Unity interface ____________________________________________________
    public void OnEnable()
    {
        // Two default nodes give getLine a list to copy; nodeCount follows the list, not the other
        // way round.
        if (nodes == null) nodes = new List<Vector3>() { Vector3.zero, Vector3.zero};
        nodeCount = nodes.Count;
    }
    #endregion


    #region Public methods ____________________________________________________

    public Line getLine()
    {
        // ToArray copies, so node edits after this call do not change the returned line.
        return new Line(nodes.ToArray());
    }

    #endregion
}
