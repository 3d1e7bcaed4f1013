// Stand-in for the Unity engine's scene bookkeeping (internal): object lists, component creation, activation, messages, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        [ThreadStatic] internal static GameObject s_newOwner;
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // ---- components and activation

        internal static Component CreateComponent(GameObject go, Type type)
        {
            Component c;
            var saved = s_newOwner;
            s_newOwner = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            finally { s_newOwner = saved; }
            c.m_gameObject = go;
            go.m_components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null)
                behaviours.Add(mb);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.GetComponent(t) == null)
                        AddComponent(go, t);
            var c = CreateComponent(go, type);
            var mb = c as MonoBehaviour;
            if (mb != null && go.activeInHierarchy)
                Activate(mb);
            return c;
        }

        // Awake once, then OnEnable; called when a script's object becomes active or it is enabled.
        internal static void Activate(MonoBehaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake", null, false);
            }
            if (b.m_enabled && !b.m_onEnableSent && !b.m_destroyed && b.m_gameObject.activeInHierarchy)
            {
                b.m_onEnableSent = true;
                Call(b, "OnEnable", null, false);
            }
        }

        internal static void Deactivate(MonoBehaviour b)
        {
            if (!b.m_onEnableSent)
                return;
            b.m_onEnableSent = false;
            Call(b, "OnDisable", null, false);
        }

        internal static List<GameObject> Subtree(GameObject root, bool includeInactive = true)
        {
            var list = new List<GameObject>();
            AddSubtree(root, includeInactive, list);
            return list;
        }

        static void AddSubtree(GameObject go, bool includeInactive, List<GameObject> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            list.Add(go);
            foreach (var child in go.m_transform.m_children.ToArray())
                AddSubtree(child.gameObject, includeInactive, list);
        }

        // Runs a change of active state (SetActive, parent change) and sends Awake/OnEnable/OnDisable where it changed.
        internal static void ChangeActive(GameObject root, Action change)
        {
            var tree = Subtree(root);
            var was = tree.ConvertAll(go => go.activeInHierarchy);
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                var go = tree[i];
                bool now = go.activeInHierarchy;
                if (now == was[i])
                    continue;
                foreach (var c in go.m_components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed)
                        continue;
                    if (now)
                        Activate(mb);
                    else
                    {
                        Deactivate(mb);
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        // Components of the given type on the given objects, as an array of elementType.
        internal static Array Collect(IEnumerable<GameObject> objects, Type type, Type elementType)
        {
            var found = new List<object>();
            foreach (var go in objects)
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c))
                        found.Add(c);
            var result = Array.CreateInstance(elementType, found.Count);
            for (int i = 0; i < found.Count; i++)
                result.SetValue(found[i], i);
            return result;
        }

        // Active scene objects of a type, as an array of that type (FindObjectsOfType).
        internal static Object[] FindActive(Type type)
        {
            var found = new List<Object>();
            foreach (var go in gameObjects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c))
                        found.Add(c);
            }
            return ToArray(found, type);
        }

        internal static Object[] ToArray(List<Object> list, Type type)
        {
            var result = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
            list.CopyTo(result);
            return result;
        }

        // ---- messages

        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            MethodInfo m;
            lock (s_methods)
            {
                if (!s_methods.TryGetValue(type, out byName))
                    s_methods[type] = byName = new Dictionary<string, MethodInfo>();
                if (byName.TryGetValue(name, out m))
                    return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0))
                            m = mi;
                byName[name] = m;
            }
            return m;
        }

        // Calls a message method by name; an exception it throws is logged and swallowed, as the engine does.
        // A Start that is a coroutine is started as one.
        internal static object Call(MonoBehaviour b, string name, object arg, bool hasArg)
        {
            var m = FindMethod(b.GetType(), name);
            if (m == null)
                return null;
            return Invoke(b, m, arg, hasArg);
        }

        internal static object Invoke(MonoBehaviour b, MethodInfo m, object arg, bool hasArg)
        {
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { hasArg ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            object result;
            try { result = m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            catch (ArgumentException e) { Debug.LogException(e); return null; }
            var routine = result as IEnumerator;
            // Here an Awake that returns an IEnumerator is also started as a coroutine, but Unity
            // never runs Awake as one. Unity does run other event functions, such as
            // OnCollisionEnter, as coroutines when they return IEnumerator; this stub does that
            // only for Start and Awake.
            if (routine != null && (m.Name == "Start" || m.Name == "Awake"))
                b.StartCoroutine(routine);
            return result;
        }

        internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in go.m_components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed)
                    continue;
                var m = FindMethod(mb.GetType(), name);
                if (m == null)
                    continue;
                received = true;
                Invoke(mb, m, value, true);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // Sends a message to every live script (OnApplicationQuit, OnLevelWasLoaded...).
        internal static void Broadcast(string name, object arg, bool hasArg, bool activeOnly)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.m_destroyed && (!activeOnly || (b.m_enabled && b.m_gameObject.activeInHierarchy)))
                    Call(b, name, arg, hasArg);
        }

        // ---- destruction

        internal static void ScheduleDestroy(Object o, float delay)
        {
            lock (s_pendingDestroy)
                s_pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }

        // At frame end: destroys the objects whose delay has passed.
        internal static void ProcessDestroys()
        {
            List<Object> due = new List<Object>();
            lock (s_pendingDestroy)
            {
                for (int i = 0; i < s_pendingDestroy.Count; i++)
                    if (s_pendingDestroy[i].Value <= Time.time)
                    {
                        due.Add(s_pendingDestroy[i].Key);
                        s_pendingDestroy.RemoveAt(i--);
                    }
            }
            foreach (var o in due)
                DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.IsAlive(o))
                return;
            var go = o as GameObject;
            var c = o as Component;
            if (go != null)
            {
                var parent = go.m_transform.m_parent;
                DestroyTree(go);
                if (parent != null)
                    parent.m_children.Remove(go.m_transform);
            }
            else if (c is Transform)
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'. Destroy the GameObject instead.");
            else if (c != null)
                DestroyComponent(c);
            else
                o.m_destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.m_transform.m_children.ToArray())
                DestroyTree(child.gameObject);
            var components = go.m_components.ToArray();
            for (int i = components.Length - 1; i >= 0; i--)
                if (!(components[i] is Transform))
                    DestroyComponent(components[i]);
            go.m_transform.m_destroyed = true;
            go.m_destroyed = true;
            gameObjects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                Deactivate(mb);
                if (mb.m_awoken)
                    Call(mb, "OnDestroy", null, false);
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                behaviours.Remove(mb);
            }
            c.m_destroyed = true;
            if (c.m_gameObject != null)
                c.m_gameObject.m_components.Remove(c);
        }

        // ---- cloning (Instantiate)

        internal static Object Clone(Object original)
        {
            if (!Object.IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject;
            var srcComp = original as Component;
            if (srcComp != null)
                srcGo = srcComp.gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            var root = CloneTree(srcGo, null, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
            foreach (var go in Subtree(root, false))
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour && !c.m_destroyed)
                        Activate((MonoBehaviour)c);
            return srcComp != null ? (Object)map[srcComp] : root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name);
            dst.m_activeSelf = src.m_activeSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.hideFlags = src.hideFlags;
            var st = src.m_transform;
            var dt = dst.m_transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            dt.SetParentRaw(parent);
            map[src] = dst;
            map[st] = dt;
            foreach (var c in src.m_components.ToArray())
                if (!(c is Transform) && !c.m_destroyed)
                    map[c] = CreateComponent(dst, c.GetType());
            foreach (var child in st.m_children.ToArray())
                CloneTree(child.gameObject, dt, map);
            return dst;
        }

        // Copies what the engine would serialize: public or [SerializeField] fields of scripts, every field of engine parts;
        // references into the cloned tree point at the copies, lists and arrays are copied.
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized)
                        continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                        continue;
                    // Remap copies a field of any other reference type, such as a plain
                    // [Serializable] class or a Dictionary, as the same reference, so the clone
                    // shares that instance with the original. Unity instead gives the clone its
                    // own copy of a serializable class and does not copy a field whose type it
                    // cannot serialize.
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (value == null)
                return null;
            if (value is Object)
                return map.TryGetValue(value, out mapped) ? mapped : value;
            var array = value as Array;
            if (array != null)
            {
                var copy = (Array)array.Clone();
                // Arrays of rank above one are cloned here without remapping their elements. Unity
                // does not serialize multidimensional arrays, so its clones do not get them at
                // all.
                if (array.Rank == 1)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            var type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    list.Add(Remap(item, map));
                return list;
            }
            return value;
        }
    }
}
