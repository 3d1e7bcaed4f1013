// Stand-in for the Unity engine's physics queries: Collider, MeshCollider, RaycastHit, Physics (rays against collider boxes and mesh triangles).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    // A box of the kept size around the GameObject's position.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Vector3 size { get; set; } = Vector3.one;

        public virtual Bounds bounds
        {
            // Ignores the transform's rotation and scale, while Unity's bounds of a rotated or
            // scaled collider include them.
            get { return new Bounds(transform.position, size); }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Vector3 min = bounds.min, max = bounds.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            float distance;
            hitInfo = new RaycastHit();
            if (!Hit(ray, out distance) || distance > maxDistance)
                return false;
            hitInfo.collider = this;
            hitInfo.distance = distance;
            hitInfo.point = ray.GetPoint(distance);
            return true;
        }

        // Slab test; a ray starting inside the box does not hit it.
        internal virtual bool Hit(Ray ray, out float distance)
        {
            Bounds b = bounds;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            float near = 0f, far = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return !b.Contains(ray.origin);
        }
    }

    // With a mesh, hits are tested against its triangles (both faces) in world space.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null || sharedMesh.vertexCount == 0)
                    return base.bounds;
                Vector3[] v = sharedMesh.rawVertices;
                Vector3 min = transform.TransformPoint(v[0]), max = min;
                foreach (Vector3 local in v)
                {
                    Vector3 p = transform.TransformPoint(local);
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        /// <summary>
        /// Unity's raycasts skip a mesh's back faces unless Physics.queriesHitBackfaces is set, but
        /// here a triangle counts from either side.
        /// </summary>
        internal override bool Hit(Ray ray, out float distance)
        {
            distance = float.PositiveInfinity;
            if (sharedMesh == null)
                return base.Hit(ray, out distance);
            Vector3[] v = sharedMesh.rawVertices;
            int[] tri = sharedMesh.rawTriangles;
            Vector3[] world = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++)
                world[i] = transform.TransformPoint(v[i]);
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = world[tri[i]], e1 = world[tri[i + 1]] - a, e2 = world[tri[i + 2]] - a;
                Vector3 pv = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, pv);
                if (Math.Abs(det) < 1e-9f) continue;
                Vector3 tv = ray.origin - a;
                float u = Vector3.Dot(tv, pv) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 qv = Vector3.Cross(tv, e1);
                float w = Vector3.Dot(ray.direction, qv) / det;
                if (w < 0f || u + w > 1f) continue;
                float t = Vector3.Dot(e2, qv) / det;
                if (t >= 0f && t < distance) distance = t;
            }
            return !float.IsPositiveInfinity(distance);
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            RaycastHit[] hits = RaycastAll(ray);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        // Every enabled collider on an active GameObject that the ray hits, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Object obj in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider collider = (Collider)obj;
                RaycastHit hit;
                // No layer is checked here, unlike Unity, whose default queries skip the Ignore
                // Raycast layer.
                if (collider.enabled && collider.gameObject.activeInHierarchy && collider.Raycast(ray, out hit, float.PositiveInfinity))
                    hits.Add(hit);
            }
            // Unity promises no order for RaycastAll's hits, so this sort belongs to the stub
            // only.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }
}
