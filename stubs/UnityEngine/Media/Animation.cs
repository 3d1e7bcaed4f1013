// Stand-in for the Unity engine's legacy animation: Animation, AnimationClip, AnimationState, WrapMode.
// Clips have no curves; each frame (PlayerLoop.Step, after coroutines and before LateUpdate) advances the time of the playing
// states by deltaTime x speed and wraps it by the wrap mode (Once stops and rewinds at the end, ClampForever holds, Loop and
// PingPong go on).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get; set; }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal AnimationState Copy()
        {
            return (AnimationState)MemberwiseClone();
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> mStates = new List<AnimationState>();
        private AnimationClip mClip;
        private int mOwnerId; // instance id of the object whose states these are; a clone (Instantiate) copies them on first use

        public Animation() { mOwnerId = GetInstanceID(); }

        public bool playAutomatically { get; set; } = true;

        public AnimationClip clip
        {
            get { return mClip; }
            set
            {
                mClip = value;
                if (value != null && this[value.name] == null)
                    AddClip(value, value.name);
            }
        }

        public AnimationState this[string name]
        {
            get { return States().Find(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState state = this[newName];
            if (state == null)
            {
                state = new AnimationState();
                state.name = newName;
                States().Add(state);
            }
            state.clip = clip;
            state.wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public bool isPlaying
        {
            get { return States().Exists(s => s.enabled); }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        public bool Play()
        {
            return mClip != null && Play(mClip.name);
        }

        // Stops (and rewinds) the others; the state keeps its time, so a state already playing goes on and one whose time was
        // set before Play starts there.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return false;
            foreach (AnimationState s in States())
            {
                if (s != state)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in States())
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Rewind()
        {
            foreach (AnimationState s in States())
                s.time = 0f;
        }

        public IEnumerator GetEnumerator()
        {
            return States().ToArray().GetEnumerator();
        }

        private List<AnimationState> States()
        {
            if (mOwnerId != GetInstanceID())
            {
                mStates = mStates.ConvertAll(s => s.Copy());
                mOwnerId = GetInstanceID();
            }
            return mStates;
        }

        // One frame of every enabled Animation on an active object (PlayerLoop.Step).
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Animation a in FindObjectsOfType(typeof(Animation)))
                if (a.enabled)
                    a.Step(deltaTime);
        }

        private void Step(float deltaTime)
        {
            foreach (AnimationState s in States())
            {
                if (!s.enabled)
                    continue;
                s.time += deltaTime * s.speed;
                WrapMode mode = s.wrapMode == WrapMode.Default ? WrapMode.Once : s.wrapMode;
                if (mode == WrapMode.Once && (s.time >= s.length || s.time <= 0f))
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }
    }
}
