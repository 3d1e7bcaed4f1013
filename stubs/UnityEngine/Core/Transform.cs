// Stand-in for the Unity engine's Transform: position, rotation and scale in a parent/child tree.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = new Vector3(1f, 1f, 1f);
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = Normalized(value); } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = Normalized(m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value); }
        }

        // The engine keeps rotations normalised; a zero quaternion (new Quaternion()) becomes the identity.
        static Quaternion Normalized(Quaternion q)
        {
            float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-5f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        // Setting the parent keeps the world position, rotation and (roughly) scale, as in the engine.
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (ReferenceEquals(value, m_parent))
                    return;
                for (var p = value; p != null; p = p.m_parent)
                    if (ReferenceEquals(p, this))
                    {
                        Debug.LogError("Transform.parent: can't make " + name + " a child of its own descendant");
                        return;
                    }
                Vector3 pos = position, scale = LossyScale();
                Quaternion rot = rotation;
                Scene.ChangeActive(gameObject, () => SetParentRaw(value));
                position = pos;
                rotation = rot;
                Vector3 ps = m_parent == null ? new Vector3(1f, 1f, 1f) : m_parent.LossyScale();
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        internal void SetParentRaw(Transform value)
        {
            if (m_parent != null)
                m_parent.m_children.Remove(this);
            m_parent = value;
            if (value != null)
                value.m_children.Add(this);
        }

        internal Transform Root()
        {
            var t = this;
            while (t.m_parent != null)
                t = t.m_parent;
            return t;
        }

        public int childCount { get { return m_children.Count; } }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException in this stub, while
        /// Unity throws a UnityException ("Transform child out of bounds").
        /// </summary>
        public Transform GetChild(int index) { return m_children[index]; }

        // Finds a child by name, or a descendant by a path of names ("a/b/c").
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (var c in t.m_children)
                    if (c.name == part) { next = c; break; }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_localPosition + m_localRotation * new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        /// <summary>
        /// This is internal in this stub, so code outside the assembly cannot call it. In Unity,
        /// InverseTransformPoint is public and also has an overload taking x, y and z.
        /// </summary>
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            q = Quaternion.Inverse(m_localRotation) * (q - m_localPosition);
            return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
        }

        /// <summary>
        /// This is an internal method here, while Unity exposes the same value as the public
        /// read-only property lossyScale.
        /// </summary>
        internal Vector3 LossyScale()
        {
            var s = m_localScale;
            for (var p = m_parent; p != null; p = p.m_parent)
                s = new Vector3(s.x * p.m_localScale.x, s.y * p.m_localScale.y, s.z * p.m_localScale.z);
            return s;
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void LookAt(Transform target) { LookAt(target.position); }

        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f)
                rotation = Quaternion.LookRotation(dir);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }
}
