using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameServer;
using Gui;
using UnityEngine;
using Xunit;

// The game keeps its state in statics (engine scene, GUI manager, GameCore, session), as the engine's one process does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    static class StartupScene
    {
        // The startup scene's one GameObject as the player builds it (PermissionsChecker, GuiInit, GuiSystem, GameCore);
        // a core left by an earlier test goes first, as in a new process.
        public static GameObject Build()
        {
            Play.Settings();
            if (GameCore.instance != null)
            {
                UnityEngine.Object.DestroyImmediate(GameCore.instance.gameObject);
                GameCore.instance = null;
            }
            Levels.BuildStartup();
            return GameCore.instance.gameObject;
        }
    }

    // One login for a test class (IClassFixture<LoggedIn>): its tests share the hero's session, logged in to the map.
    public sealed class LoggedIn : IDisposable
    {
        public LoggedIn() { Play.LogIn(); }
        public void Dispose() { Play.Stop(); }
    }

    // The game with its server stand-in, as a person runs the two: the server (stubs/Server) in this process, on free
    // ports of this machine that the GAME_<KEY> settings give the game and the server alike; the player's levels
    // (stubs/Player's Levels); the startup scene; the player's clicks on Start, the EULA's tick and its accept (the guest
    // sign-in follows by itself); frames until the map is up. Each frame also gives the server its turn.
    static class Play
    {
        public const float Frame = 1f / 30f;
        static bool s_settings;

        public static ServerHost Server { get; private set; }

        // The game's and the server's addresses: free ports on 127.0.0.1, set once for the whole test run.
        public static void Settings()
        {
            if (s_settings)
                return;
            s_settings = true;
            int relay = FreePort(), web = FreePort();
            Environment.SetEnvironmentVariable("GAME_RELAY", "127.0.0.1:" + relay);
            Environment.SetEnvironmentVariable("GAME_RELAYINT", "127.0.0.1:" + relay);
            Environment.SetEnvironmentVariable("GAME_HTTPRELAY", "127.0.0.1:" + relay);
            Environment.SetEnvironmentVariable("GAME_GAMECANVAS", "http://127.0.0.1:" + web + "/");
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // A new server (the hero as its data file has it) and a new start, through the login to the map.
        public static void LogIn()
        {
            Stop();
            Settings();
            Server = new ServerHost(GameConfig.Load());
            Server.Start();
            Start();
            Assert.True(Until(() => IsActive("AdventurePanel") && GameCore.getSession().sceneState == Logic.SceneState.Normal, 60), "the map did not come up");
            // The panel's widgets take their data on the frames after it opens.
            Frames(10);
        }

        // The player's start on a new install: the startup scene, then Start, the EULA's tick and its accept.
        public static void Start()
        {
            PlayerPrefs.DeleteKey("login_sn");
            PlayerPrefs.DeleteKey("eula_read");
            Levels.Install();
            StartupScene.Build();
            Frames(30);
            Click(Manager.Singleton.FindForm(LoginForm.TypeName).FindWidget("btnStartGame"));
            Form eula = Manager.Singleton.FindForm(EulaForm.TypeName);
            Click(eula.FindWidget("cbxAccept"));
            Click(eula.FindWidget("btnClose"));
        }

        public static bool IsActive(string form)
        {
            Form f = Manager.Singleton.FindForm(form);
            return f != null && f.isActive;
        }

        // The end of a play: the game drops its session and connection as its restart does, the server stops.
        public static void Stop()
        {
            if (GameCore.instance != null && (GameCore.getSession() != null || GameCore.getNetworkClient() != null))
                GameCore.instance.RestartApplication(true);
            if (Server != null)
                Server.Stop();
            Server = null;
            Gui.Manager.Singleton.DeactivateAllForms();
            Levels.Remove();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Step();
        }

        static void Step()
        {
            PlayerLoop.Step(Frame);
            if (Server != null)
                Server.Service();
            Thread.Sleep(2);
        }

        // Frames until the condition holds, at most the given seconds of real time.
        public static bool Until(Func<bool> done, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                Step();
            }
            return true;
        }

        // Clicked as a person does: the pointer comes to the widget, the button goes down and up.
        public static void Click(Widget theWidget)
        {
            Geom2d.Rect r = theWidget.WorldRect;
            PlayerLoop.SetMousePosition(r.X + r.Width / 2, Screen.height - (r.Y + r.Height / 2));
            Step();
            PlayerLoop.MouseButton(0, true);
            Step();
            PlayerLoop.MouseButton(0, false);
            Step();
        }
    }
}
