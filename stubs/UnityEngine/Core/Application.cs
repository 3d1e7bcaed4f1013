// Stand-in for the Unity engine's Application, Screen and SystemInfo: player state, level loading and quitting go through PlayerLoop.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        static string s_root;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return false; } }

        public static RuntimePlatform platform
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Unix: return Directory.Exists("/System/Library") ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
                    case PlatformID.MacOSX: return RuntimePlatform.OSXPlayer;
                    default: return RuntimePlatform.WindowsPlayer;
                }
            }
        }

        // The project folder: the one holding Resources/ (and src/), as the editor's Assets folder holds Resources.
        public static string dataPath { get { return ProjectRoot; } }

        internal static string ProjectRoot
        {
            get
            {
                if (s_root != null)
                    return s_root;
                var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                if (!string.IsNullOrEmpty(env))
                    return s_root = Path.GetDirectoryName(Path.GetFullPath(env).TrimEnd('/', '\\'));
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                        if (Directory.Exists(Path.Combine(dir.FullName, "Resources")) && Directory.Exists(Path.Combine(dir.FullName, "src")))
                            return s_root = dir.FullName;
                return s_root = Directory.GetCurrentDirectory();
            }
        }

        internal static string ResourcesPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                return !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : Path.Combine(ProjectRoot, "Resources");
            }
        }

        /// <summary>
        /// OpenURL and ExternalCall only log their arguments here; Unity opens the address in the
        /// system's browser, and calls a script function of the page that hosts the web player.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => "" + a)) + ")");
        }

        /// <summary>
        /// Quit only sets PlayerLoop.QuitRequested, where Unity closes the player itself (and
        /// ignores the call in the editor).
        /// </summary>
        public static void Quit() { PlayerLoop.QuitRequested = true; }
        public static void CancelQuit() { PlayerLoop.s_quitCancelled = true; }

        public static void LoadLevel(string name) { PlayerLoop.RequestLevel(name); }
        public static AsyncOperation LoadLevelAsync(string levelName) { return PlayerLoop.RequestLevel(levelName); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7,
        IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
        /// <summary>
        /// dpi is fixed at 96 in this stub, where Unity reports the display's own value, or 0 when
        /// it cannot tell.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        // A stable id of this machine and user, in the engine's hex form.
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = SHA1.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
