// Stand-in for the Unity engine's Input: keys, mouse, wheel and text fed by the host through PlayerLoop, and one finger
// on the touch screen fed through QueueTouch.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_events = new List<KeyValuePair<KeyCode, bool>>();
        static Vector3 s_mouse, s_pendingMouse, s_mouseDelta;
        static string s_pendingText = "";
        static float s_pendingWheel, s_wheel;
        static Touch[] s_touches = new Touch[0];
        static Touch? s_pendingTouch;

        // Host side: events queue up between frames and show in the next frame.
        internal static void QueueKey(KeyCode key, bool down) { s_events.Add(new KeyValuePair<KeyCode, bool>(key, down)); }
        internal static void QueueMouse(float x, float y) { s_pendingMouse = new Vector3(x, y, 0f); }
        internal static void QueueText(string text) { s_pendingText += text; }

        // Host side (the player program's and the tests'): the one finger goes down (Began), moves (Moved) or lifts (Ended)
        // at x y; the next frame shows the event, later frames show the finger Stationary until it lifts. The mouse position
        // follows the finger. The wheel turns by delta in the next frame.
        public static void QueueTouch(TouchPhase phase, float x, float y)
        {
            s_pendingTouch = new Touch { phase = phase, position = new Vector2(x, y) };
            QueueMouse(x, y);
        }

        public static void QueueWheel(float delta) { s_pendingWheel += delta; }

        internal static void BeginFrame()
        {
            s_down.Clear();
            s_up.Clear();
            foreach (var e in s_events)
            {
                if (e.Value)
                {
                    if (s_held.Add(e.Key)) s_down.Add(e.Key);
                }
                else if (s_held.Remove(e.Key))
                    s_up.Add(e.Key);
            }
            s_events.Clear();
            s_mouseDelta = s_pendingMouse - s_mouse;
            s_mouse = s_pendingMouse;
            inputString = s_pendingText;
            s_pendingText = "";
            s_wheel = s_pendingWheel;
            s_pendingWheel = 0f;
            if (s_pendingTouch.HasValue)
                s_touches = new[] { s_pendingTouch.Value };
            else if (s_touches.Length > 0 && (s_touches[0].phase == TouchPhase.Ended || s_touches[0].phase == TouchPhase.Canceled))
                s_touches = new Touch[0];
            else if (s_touches.Length > 0)
                s_touches[0].phase = TouchPhase.Stationary;
            s_pendingTouch = null;
        }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        // "Mouse X"/"Mouse Y" are the mouse movement this frame, "Mouse ScrollWheel" the wheel's; "Horizontal"/"Vertical"
        // the arrow and WASD keys.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return s_mouseDelta.x * 0.1f;
                case "Mouse Y": return s_mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_wheel;
                case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
                default: return 0f;
            }
        }

        static float Axis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        public static Vector3 mousePosition { get { return s_mouse; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static int touchCount { get { return s_touches.Length; } }
        public static string inputString { get; private set; } = "";
        public static string compositionString { get { return ""; } }
        public static IMECompositionMode imeCompositionMode { get; set; }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum IMECompositionMode { Auto, On, Off }
}
