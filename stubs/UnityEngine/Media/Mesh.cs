// Stand-in for the Unity engine's meshes and renderers: Mesh (keeps its arrays), MeshFilter, Renderer, MeshRenderer, ParticleEmitter, ParticleRenderer (nothing is drawn).
using System;

namespace UnityEngine
{
    // Arrays are handed out and taken in as copies, as the engine does; setting triangles recalculates the bounds.
    public class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private Vector3[] mNormals = new Vector3[0];
        private Vector2[] mUv = new Vector2[0];
        private Vector2[] mUv1 = new Vector2[0];
        private Vector2[] mUv2 = new Vector2[0];
        private Color[] mColors = new Color[0];
        private int[] mTriangles = new int[0];

        public Vector3[] vertices { get { return Copy(mVertices); } set { mVertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(mNormals); } set { mNormals = Copy(value); } }
        public Vector2[] uv { get { return Copy(mUv); } set { mUv = Copy(value); } }
        public Vector2[] uv1 { get { return Copy(mUv1); } set { mUv1 = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(mUv2); } set { mUv2 = Copy(value); } }
        public Color[] colors { get { return Copy(mColors); } set { mColors = Copy(value); } }
        /// <summary>
        /// No index check here: Unity refuses triangles that point past the vertex array and logs
        /// an error, but this stub stores them.
        /// </summary>
        public int[] triangles { get { return Copy(mTriangles); } set { mTriangles = Copy(value); RecalculateBounds(); } }

        public int vertexCount { get { return mVertices.Length; } }

        public Bounds bounds { get; set; }

        public void Clear()
        {
            mVertices = new Vector3[0];
            mNormals = new Vector3[0];
            mUv = new Vector2[0];
            mUv1 = new Vector2[0];
            mUv2 = new Vector2[0];
            mColors = new Color[0];
            mTriangles = new int[0];
        }

        /// <summary>
        /// Unity reorders the vertices and triangles for drawing speed; here the arrays are left as
        /// they are.
        /// </summary>
        public void Optimize() { }

        public void RecalculateBounds()
        {
            if (mVertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = mVertices[0], max = mVertices[0];
            foreach (Vector3 v in mVertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Triangle soup of the mesh for hit tests.
        internal Vector3[] rawVertices { get { return mVertices; } }
        internal int[] rawTriangles { get { return mTriangles; } }

        private static T[] Copy<T>(T[] array)
        {
            return array == null ? new T[0] : (T[])array.Clone();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // Unity's mesh getter gives the filter its own copy of the shared mesh on first
            // access; here the shared mesh itself comes back, so a change reaches every filter
            // that shares it.
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    // The materials array is replaced, never changed in place, so a shallow clone (Instantiate) keeps its own.
    public class Renderer : Component
    {
        private Material[] mMaterials = new Material[0];
        private bool mInstanced;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
            set
            {
                Material[] mats = mMaterials.Length == 0 ? new Material[1] : (Material[])mMaterials.Clone();
                mats[0] = value;
                mMaterials = mats;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mMaterials.Clone(); }
            set { mMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The first access gives the renderer its own copies of its shared materials.
        public Material material
        {
            get { InstanceMaterials(); return sharedMaterial; }
            set { mInstanced = true; sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { InstanceMaterials(); return sharedMaterials; }
            set { mInstanced = true; sharedMaterials = value; }
        }

        // World-space box around the mesh of the MeshFilter beside it (a point at the position without one).
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -local.extents.x : local.extents.x,
                        (i & 2) == 0 ? -local.extents.y : local.extents.y, (i & 4) == 0 ? -local.extents.z : local.extents.z);
                    Vector3 p = transform.TransformPoint(corner);
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        private void InstanceMaterials()
        {
            if (mInstanced) return;
            mInstanced = true;
            Material[] mats = new Material[mMaterials.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                if (mMaterials[i] == null) continue;
                mats[i] = new Material(mMaterials[i]);
                mats[i].name = mMaterials[i].name + " (Instance)";
            }
            mMaterials = mats;
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleRenderer : Renderer { }

    public class ParticleEmitter : Component
    {
        public bool emit { get; set; } = true;
        public float maxEnergy { get; set; }
    }
}
