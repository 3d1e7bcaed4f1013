// Stand-in for the Unity player: builds the startup scene, runs frames at a fixed step of 1/30 s and feeds input read
// from standard input or --input FILE, one event a line:
//   frames N      run N frames
//   move X Y      move the mouse to X Y (the engine's screen coordinates: origin bottom left)
//   click X Y     move there, button 0 down for one frame, then up for one frame
//   press X Y     move the mouse to X Y and hold button 0 down (a `move` while it is held drags)
//   release X Y   move the mouse to X Y and let button 0 go
//   wheel D       turn the mouse wheel by D (positive: away from the player)
//   touch PHASE X Y   the one finger on the touch screen: PHASE down, move or up, at X Y
//   tap X Y       a finger's tap at X Y as the device reports it: the touch and button 0 down in one frame, up in the next
//   key KEYCODE   a KeyCode name, down for one frame, then up for one frame
//   text STRING   typed text, seen by the next frame
//   show          print what the screen shows: each open form and the texts of its visible widgets
//   component NAME   a new GameObject with the game's component NAME, as the editor places one in a scene
//   quit          send OnApplicationQuit and exit 0
// --frames N runs N frames with no input. When the input ends, the player quits as on `quit`.
// Levels (Levels.cs) builds the startup scene and each level the game loads, and hands out the prefabs and bundle assets.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
    const float FrameStep = 1f / 30f;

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

        Levels.Install();
        var built = Levels.BuildStartup();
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
            case "press":
            case "release":
                PlayerLoop.SetMousePosition(Coord(words, 0), Coord(words, 1));
                PlayerLoop.MouseButton(0, cmd == "press");
                return RunFrames(1);
            case "wheel":
                Input.QueueWheel(Coord(words, 0));
                return RunFrames(1);
            case "touch":
                Input.QueueTouch(words[0] == "down" ? TouchPhase.Began : words[0] == "move" ? TouchPhase.Moved : TouchPhase.Ended,
                    Coord(words, 1), Coord(words, 2));
                return RunFrames(1);
            case "tap":
                Input.QueueTouch(TouchPhase.Began, Coord(words, 0), Coord(words, 1));
                PlayerLoop.MouseButton(0, true);
                if (!RunFrames(1))
                    return false;
                Input.QueueTouch(TouchPhase.Ended, Coord(words, 0), Coord(words, 1));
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
            case "show":
                Show();
                return true;
            case "component":
                Console.WriteLine("Player: object " + rest + " with " + string.Join(", ", Levels.BuildObject(rest, new[] { rest })));
                return true;
            case "quit":
                Quit();
                return false;
            default:
                Console.WriteLine("Player: unknown command " + line);
                return true;
        }
    }

    // The headless player's look at the screen: the open forms, front last, each with the visible texts it shows.
    static void Show()
    {
        var forms = (System.Collections.IEnumerable)typeof(Gui.Manager).GetField("mForms", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Gui.Manager.Singleton);
        foreach (Gui.FormData data in forms)
        {
            var form = data.Form;
            if (!form.Visible)
                continue;
            Console.WriteLine("Screen: " + form.GetType().Name);
            ShowTexts(form, "  ");
        }
    }

    static void ShowTexts(Gui.Widget widget, string indent)
    {
        for (var it = widget.FirstChild; it != null; it = it.Next)
        {
            if (!it.Value.Visible)
                continue;
            var text = it.Value as Gui.RichTextWidget;
            var button = it.Value as Gui.ButtonWidget;
            string shown = text != null ? text.Text : button != null ? button.Text : null;
            if (!string.IsNullOrEmpty(shown))
                Console.WriteLine(indent + it.Value.Name + ": " + shown.Replace("\n", " "));
            ShowTexts(it.Value, indent);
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
}
