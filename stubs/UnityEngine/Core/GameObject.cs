// Stand-in for the Unity engine's GameObject: a named, activatable holder of components with a Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = (Transform)Scene.CreateComponent(this, typeof(Transform));
            Scene.gameObjects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components)
                AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any value is stored here; Unity refuses layers outside 0 to 31 and logs an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_destroyed)
                    return false;
                var p = m_transform.m_parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        // The 4.x form: reads whether the object is active in the scene, writes its own state.
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf != value)
                Scene.ChangeActive(this, () => m_activeSelf = value);
        }

        public void SetActiveRecursively(bool state)
        {
            Scene.ChangeActive(this, () =>
            {
                foreach (var go in Scene.Subtree(this))
                    go.m_activeSelf = state;
            });
        }

        public Component AddComponent(Type componentType) { return Scene.AddComponent(this, componentType); }
        public T AddComponent<T>() where T : Component { return (T)Scene.AddComponent(this, typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type type) { return (Component[])Scene.Collect(new[] { this }, type, typeof(Component)); }
        public T[] GetComponents<T>() { return (T[])Scene.Collect(new[] { this }, typeof(T), typeof(T)); }

        public Component GetComponentInChildren(Type type)
        {
            var all = Scene.Collect(Scene.Subtree(this, false), type, typeof(Component));
            return all.Length > 0 ? (Component)all.GetValue(0) : null;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return (T[])Scene.Collect(Scene.Subtree(this, includeInactive), typeof(T), typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return (Component[])Scene.Collect(Scene.Subtree(this, includeInactive), type, typeof(Component));
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Scene.SendMessage(this, methodName, value, options);
        }

        // Finds an active object by name, or by a path of names from a root object ("a/b/c").
        public static GameObject Find(string name)
        {
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (var go in Scene.gameObjects.ToArray())
                {
                    if (go.m_transform.m_parent != null || go.name != first || !go.activeInHierarchy)
                        continue;
                    if (slash < 0)
                        return go;
                    var t = go.m_transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            foreach (var go in Scene.gameObjects.ToArray())
                if (go.name == name && go.activeInHierarchy)
                    return go;
            return null;
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
    }
}
