// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: parts attached to a GameObject; scripts get messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        /// <summary>
        /// Any construction takes Scene.s_newOwner as the game object and logs nothing; Unity warns
        /// when a MonoBehaviour is made with new and leaves it without a game object.
        /// </summary>
        public Component()
        {
            m_gameObject = Scene.s_newOwner;
        }

        internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }
        internal override void SetName(string value)
        {
            if (m_gameObject != null) m_gameObject.name = value;
            else base.SetName(value);
        }

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject != null ? m_gameObject.m_transform : null; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type) { return m_gameObject.GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && m_gameObject != null && m_gameObject.activeInHierarchy)
                {
                    if (value) Scene.Activate(mb);
                    else Scene.Deactivate(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken, m_onEnableSent, m_started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = Scene.Call(this, methodName, value, value != null) as IEnumerator;
            return routine != null ? Coroutine.Start(this, routine, methodName) : null;
        }

        public void StopCoroutine(string methodName) { Coroutine.Stop(this, c => c.m_methodName == methodName); }
        public void StopCoroutine(IEnumerator routine) { Coroutine.Stop(this, c => c.m_routine == routine); }
        public void StopCoroutine(Coroutine routine) { Coroutine.Stop(this, c => c == routine); }
        public void StopAllCoroutines() { Coroutine.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { InvokeTimer.Add(this, methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { InvokeTimer.Add(this, methodName, time, repeatRate); }
        public void CancelInvoke() { InvokeTimer.Cancel(this, null); }
        public void CancelInvoke(string methodName) { InvokeTimer.Cancel(this, methodName); }
    }
}
