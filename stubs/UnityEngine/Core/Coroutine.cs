// Stand-in for the Unity engine's coroutines and timers: YieldInstruction, Coroutine, WaitForSeconds, AsyncOperation and Invoke's timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        public bool isDone { get { return m_done; } }
    }

    // A running coroutine: resumed by PlayerLoop after Update when what it yielded is over.
    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal bool m_done;
        object m_wait;
        float m_resumeAt;
        int m_resumeFrame;

        Coroutine() { }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                return null;
            if (owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
            s_running.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_running.ToArray())
                if (c.m_owner == (object)owner && !c.m_done && match(c))
                    c.m_done = true;
        }

        // Resumes every coroutine whose wait is over (once per frame).
        internal static void ResumeAll()
        {
            foreach (var c in s_running.ToArray())
                if (!c.m_done)
                {
                    if (c.m_owner.m_destroyed)
                        c.m_done = true;
                    else if (c.Ready())
                        c.Step();
                }
            s_running.RemoveAll(c => c.m_done);
        }

        bool Ready()
        {
            if (PlayerLoop.frameCount < m_resumeFrame)
                return false;
            if (m_wait is WaitForSeconds)
                return Time.time >= m_resumeAt;
            if (m_wait is Coroutine)
                return ((Coroutine)m_wait).m_done;
            if (m_wait is WWW)
                return ((WWW)m_wait).isDone;
            if (m_wait is AsyncOperation)
                return ((AsyncOperation)m_wait).isDone;
            // Any other yielded value, null included, resumes on the frame after the yield
            // (m_resumeFrame); Unity resumes WaitForEndOfFrame at the end of the same frame and
            // WaitForFixedUpdate after the physics step.
            return true;
        }

        void Step()
        {
            bool more;
            try { more = m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || m_done)
            {
                m_done = true;
                return;
            }
            var y = m_routine.Current;
            m_resumeFrame = PlayerLoop.frameCount + 1;
            m_wait = y;
            if (y is WaitForSeconds)
                m_resumeAt = Time.time + ((WaitForSeconds)y).m_seconds;
            else if (y is IEnumerator)
                m_wait = Start(m_owner, (IEnumerator)y, null);
        }
    }

    // Timers of MonoBehaviour.Invoke/InvokeRepeating.
    internal sealed class InvokeTimer
    {
        static readonly List<InvokeTimer> s_timers = new List<InvokeTimer>();

        MonoBehaviour m_owner;
        string m_method;
        float m_at, m_repeat;
        bool m_cancelled;

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_timers.Add(new InvokeTimer { m_owner = owner, m_method = method, m_at = Time.time + delay, m_repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var t in s_timers)
                if (t.m_owner == (object)owner && (method == null || t.m_method == method))
                    t.m_cancelled = true;
        }

        internal static void RunDue()
        {
            foreach (var t in s_timers.ToArray())
            {
                if (t.m_cancelled || t.m_at > Time.time)
                    continue;
                if (t.m_owner.m_destroyed)
                {
                    t.m_cancelled = true;
                    continue;
                }
                if (t.m_repeat > 0f)
                    t.m_at += t.m_repeat;
                else
                    t.m_cancelled = true;
                if (Scene.FindMethod(t.m_owner.GetType(), t.m_method) == null)
                    Debug.LogError("Trying to Invoke method: " + t.m_owner.GetType().Name + "." + t.m_method + " couldn't be called.");
                else
                    Scene.Call(t.m_owner, t.m_method, null, false);
            }
            s_timers.RemoveAll(t => t.m_cancelled);
        }
    }
}
