// Stand-in for the Unity engine's player loop. This is the host's hook, not part of the engine's game-facing API:
// the player program runs frames, feeds input, builds levels and quits through it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static int frameCount;
        internal static bool s_quitCancelled;
        static string s_pendingLevel;
        static readonly List<AsyncOperation> s_levelOps = new List<AsyncOperation>();

        // Set by Application.Quit; the host then calls Quit().
        public static bool QuitRequested { get; set; }

        // Called with a level's name once Application.LoadLevel has destroyed the old scene; the host builds the level's root objects.
        public static Action<string> LoadLevelRequested;

        // Called by Resources.Load with a path that no file under Resources/ matches (prefabs and materials are no files the
        // stand-in can read); the host hands out the asset it provides for that path, or null.
        public static Func<string, Object> ResourceRequested;

        // Called when a downloaded asset bundle is opened (WWW.assetBundle), with the bundle's name (its file name less the
        // extension); the host hands out the assets that bundle holds, or null.
        public static Func<string, Object[]> AssetBundleRequested;

        // The name of the last level loaded.
        public static string loadedLevelName { get; private set; }

        public static void SetMousePosition(float x, float y) { Input.QueueMouse(x, y); }
        public static void MouseButton(int button, bool down) { Input.QueueKey(KeyCode.Mouse0 + button, down); }
        public static void KeyDown(KeyCode key) { Input.QueueKey(key, true); }
        public static void KeyUp(KeyCode key) { Input.QueueKey(key, false); }
        public static void AddInputString(string text) { Input.QueueText(text); }

        static bool Runs(MonoBehaviour b)
        {
            return !b.m_destroyed && b.m_enabled && b.m_awoken && b.m_gameObject.activeInHierarchy;
        }

        static void Send(MonoBehaviour[] all, string message, bool started)
        {
            foreach (var b in all)
                if (Runs(b) && b.m_started == started)
                    Scene.Call(b, message, null, false);
        }

        // One frame: Start, the mouse events on colliders (MouseEvents), Update, Invoke timers, coroutines, animations, LateUpdate, camera scripts' OnPreRender/OnPostRender, OnGUI,
        // then the Destroy calls that are due and a requested level load.
        public static void Step(float dt)
        {
            frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            Input.BeginFrame();

            foreach (var b in Scene.behaviours.ToArray())
                if (Runs(b) && !b.m_started)
                {
                    b.m_started = true;
                    Scene.Call(b, "Start", null, false);
                }
            MouseEvents.Send();
            Send(Scene.behaviours.ToArray(), "Update", true);
            InvokeTimer.RunDue();
            Coroutine.ResumeAll();
            Animation.UpdateAll(Time.deltaTime);
            Send(Scene.behaviours.ToArray(), "LateUpdate", true);

            foreach (var camera in Object.FindObjectsOfType(typeof(Camera)))
            {
                if (!((Camera)camera).enabled)
                    continue;
                var scripts = ((Camera)camera).GetComponents<MonoBehaviour>();
                Send(scripts, "OnPreRender", true);
                Send(scripts, "OnPostRender", true);
            }
            Send(Scene.behaviours.ToArray(), "OnGUI", true);

            Scene.ProcessDestroys();
            if (s_pendingLevel != null)
                LoadPendingLevel();
        }

        internal static AsyncOperation RequestLevel(string name)
        {
            s_pendingLevel = name;
            var op = new AsyncOperation();
            s_levelOps.Add(op);
            return op;
        }

        // Destroys every root object not kept by DontDestroyOnLoad or HideFlags.DontSave, then lets the host build the new level.
        static void LoadPendingLevel()
        {
            string name = s_pendingLevel;
            s_pendingLevel = null;
            foreach (var go in Scene.gameObjects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad && (go.hideFlags & HideFlags.DontSave) == 0)
                    Scene.DestroyNow(go);
            loadedLevelName = name;
            if (LoadLevelRequested != null)
                LoadLevelRequested(name);
            foreach (var op in s_levelOps)
                op.m_done = true;
            s_levelOps.Clear();
        }

        // Sends OnApplicationQuit to every script and saves PlayerPrefs; false when a script called Application.CancelQuit.
        public static bool Quit()
        {
            s_quitCancelled = false;
            Scene.Broadcast("OnApplicationQuit", null, false, false);
            QuitRequested = false;
            if (s_quitCancelled)
                return false;
            PlayerPrefs.Save();
            return true;
        }
    }
}
