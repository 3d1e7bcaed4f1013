// Stand-in for the Unity engine's Object: base of every engine object, with name, instance id, Destroy/Instantiate/Find and Unity's fake null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        static readonly List<WeakReference> s_all = new List<WeakReference>();
        static int s_purgeAt = 4096;

        int m_instanceId;
        string m_name = "";
        internal bool m_destroyed;

        public Object()
        {
            Register(this);
        }

        static void Register(Object o)
        {
            lock (s_all)
            {
                o.m_instanceId = ++s_nextId;
                if (s_all.Count >= s_purgeAt)
                {
                    s_all.RemoveAll(w => !w.IsAlive);
                    s_purgeAt = Math.Max(4096, s_all.Count * 2);
                }
                s_all.Add(new WeakReference(o));
            }
        }

        // Every live object (scene objects and assets), for Resources.FindObjectsOfTypeAll.
        internal static List<Object> AllAlive(Type type)
        {
            var result = new List<Object>();
            lock (s_all)
            {
                foreach (var w in s_all)
                {
                    var o = w.Target as Object;
                    if (o != null && !o.m_destroyed && type.IsInstanceOfType(o))
                        result.Add(o);
                }
            }
            return result;
        }

        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.m_destroyed;
        }

        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value; }

        public string name { get { return GetName(); } set { SetName(value); } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_instanceId; }

        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            Register(copy);
            return copy;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return IsAlive(o); }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && (object)o == null)
                return false;
            return this == o;
        }

        public override int GetHashCode() { return m_instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
                Scene.ScheduleDestroy(obj, t);
        }

        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        public static void DestroyImmediate(Object obj) { Scene.DestroyNow(obj); }
        /// <summary>
        /// The flag is ignored here; Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Scene.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject;
            var c = target as Component;
            if (c != null) go = c.gameObject;
            if (IsAlive(go))
                go.transform.Root().gameObject.m_dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Scene.Clone(original); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = Scene.Clone(original);
            var go = copy as GameObject;
            var c = copy as Component;
            var t = go != null ? go.transform : (c != null ? c.transform : null);
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Scene.Clone(original); }

        public static Object FindObjectOfType(Type type)
        {
            var all = Scene.FindActive(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type) { return Scene.FindActive(type); }

        public static Object[] FindSceneObjectsOfType(Type type) { return Scene.FindActive(type); }
    }
}
