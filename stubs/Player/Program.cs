// Stand-in for the Unity player: builds the startup scene, runs frames at a fixed step of 1/30 s and feeds input read
// from standard input or --input FILE, one event a line:
//   frames N      run N frames
//   move X Y      move the mouse to X Y (the engine's screen coordinates: origin bottom left)
//   click X Y     move there, button 0 down for one frame, then up for one frame
//   key KEYCODE   a KeyCode name, down for one frame, then up for one frame
//   text STRING   typed text, seen by the next frame
//   quit          send OnApplicationQuit and exit 0
// --frames N runs N frames with no input. When the input ends, the player quits as on `quit`.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Program
{
    const float FrameStep = 1f / 30f;

    // The startup scene: one GameObject "GameCore" with these components (type names in the game's assembly).
    static readonly string[] StartupScene = { "PermissionsChecker", "GuiInit", "GuiSystem", "GameCore" };

    // The components each level's scene holds, one root GameObject each (the levels BundleLoader knows).
    static readonly Dictionary<string, string[]> Levels = new Dictionary<string, string[]>
    {
        { "startup", StartupScene },
        { "void_scene", new[] { "VoidSceneScript" } },
        { "island_1", new[] { "Location" } },
        { "adarion1_forest2", new[] { "Arena" } }, { "adarion1_forest2_add1", new[] { "Arena" } },
        { "aellinia_1_forest_1", new[] { "Arena" } }, { "aellinia_1_forest_1_add1", new[] { "Arena" } },
        { "adarion_1_forest_4", new[] { "Arena" } }, { "adarion_1_forest_4_add1", new[] { "Arena" } },
        { "adarion_1_forest_6", new[] { "Arena" } }, { "adarion_1_forest_6_add1", new[] { "Arena" } },
        { "abolo_02", new[] { "Arena" } }, { "abolo_02_add1", new[] { "Arena" } },
        { "city", new[] { "Arena" } }, { "city_add1", new[] { "Arena" } },
        { "akordar_dungeon", new[] { "Arena" } }, { "akordar_dungeon_add1", new[] { "Arena" } },
        { "seaport", new[] { "Arena" } }, { "seaport_add1", new[] { "Arena" } },
        { "beach", new[] { "Arena" } }, { "beach_add1", new[] { "Arena" } },
        // The castle is loaded as a location (LocationClient's LoadSceneTask, Adventure mode: InitSceneTask finds
        // Location.instance); its siege is a battle scene (BattleClient's arenaSceneName: FindObjectOfType(Arena)).
        { "castle", new[] { "Location" } },
        { "acastle_01_siege_01", new[] { "Arena" } },
    };

    static Assembly s_game;

    static int Main(string[] args)
    {
        int frames = -1;
        TextReader input = Console.In;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length)
                frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--input" && i + 1 < args.Length)
                input = new StreamReader(args[++i]);
            else
            {
                Console.Error.WriteLine("usage: Player [--frames N] [--input FILE]");
                return 2;
            }
        }

        try { s_game = Assembly.Load("Game"); }
        catch (Exception e) { Console.WriteLine("Player: no game assembly (" + e.Message + ")"); }

        PlayerLoop.LoadLevelRequested = BuildLevel;
        var built = Build("GameCore", StartupScene);
        Console.WriteLine("Player: startup scene built (" + string.Join(", ", built) + ")");

        if (frames >= 0)
            return RunFrames(frames) ? Quit() : 0;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (!Execute(line.Trim()))
                return 0;
        }
        return Quit();
    }

    // Runs one input line; false once the player has quit.
    static bool Execute(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
            return true;
        int space = line.IndexOf(' ');
        string cmd = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1);
        string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        KeyCode key;
        switch (cmd)
        {
            case "frames":
                return RunFrames(int.Parse(rest, CultureInfo.InvariantCulture));
            case "move":
                PlayerLoop.SetMousePosition(Coord(words, 0), Coord(words, 1));
                return true;
            case "click":
                PlayerLoop.SetMousePosition(Coord(words, 0), Coord(words, 1));
                PlayerLoop.MouseButton(0, true);
                if (!RunFrames(1))
                    return false;
                PlayerLoop.MouseButton(0, false);
                return RunFrames(1);
            case "key":
                if (!Enum.TryParse(rest, true, out key))
                {
                    Console.WriteLine("Player: unknown key " + rest);
                    return true;
                }
                PlayerLoop.KeyDown(key);
                if (!RunFrames(1))
                    return false;
                PlayerLoop.KeyUp(key);
                return RunFrames(1);
            case "text":
                PlayerLoop.AddInputString(rest);
                return true;
            case "quit":
                Quit();
                return false;
            default:
                Console.WriteLine("Player: unknown command " + line);
                return true;
        }
    }

    static float Coord(string[] words, int i) { return float.Parse(words[i], CultureInfo.InvariantCulture); }

    // Runs frames at the fixed step, paced to real time; false once the game has quit.
    static bool RunFrames(int count)
    {
        var clock = new Stopwatch();
        for (int i = 0; i < count; i++)
        {
            clock.Restart();
            PlayerLoop.Step(FrameStep);
            if (PlayerLoop.QuitRequested && PlayerLoop.Quit())
            {
                Console.WriteLine("Player: quit");
                return false;
            }
            int wait = (int)(FrameStep * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
                Thread.Sleep(wait);
        }
        return true;
    }

    static int Quit()
    {
        PlayerLoop.Quit();
        Console.WriteLine("Player: quit");
        return 0;
    }

    static void BuildLevel(string level)
    {
        string[] components;
        if (!Levels.TryGetValue(level, out components))
        {
            Console.WriteLine("Player: level " + level + " is not in the level table, loaded empty");
            return;
        }
        foreach (var name in components)
            Build(name, new[] { name });
        Console.WriteLine("Player: level " + level + " built (" + string.Join(", ", components) + ")");
    }

    // A root GameObject with the named components; a type missing from the game's assembly is skipped with a log line.
    static List<string> Build(string objectName, string[] typeNames)
    {
        var go = new GameObject(objectName);
        var added = new List<string>();
        foreach (var typeName in typeNames)
        {
            var type = FindType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Console.WriteLine("Player: component type " + typeName + " not found, skipped");
                continue;
            }
            go.AddComponent(type);
            added.Add(typeName);
        }
        return added;
    }

    static Type FindType(string name)
    {
        if (s_game == null)
            return null;
        var type = s_game.GetType(name);
        if (type != null)
            return type;
        Type[] all;
        try { all = s_game.GetTypes(); }
        catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
        return all.FirstOrDefault(t => t.Name == name);
    }
}
