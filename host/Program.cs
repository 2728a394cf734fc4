// The host: plays the engine's part for the game. It builds the scene's objects in code (the bootstrap
// object with FBootstrap, the prefab templates the code asks the prefab pool for), runs the frame loop,
// feeds standard input to the stand-in keyboard and mouse (keys, typed lines, taps and drags), and prints
// the page on top of the HUD each time it changes. Usage: dotnet run --project host [-- --data DIR]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

public static class HostProgram
{
    const float FrameTime = 1.0f / 60.0f;
    const int DragFrames = 6;

    public static int Main(string[] args)
    {
        string data = "persistent";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") data = args[i + 1];
        }
        EngineLoop.Init(FindProjectRoot(), data);
        BuildScene();
        FConsoleCore.AddOutputEventListener(text => Console.WriteLine("> " + text));
        FConsoleCore.AddWarningEventListener(text => Console.WriteLine("> Warning: " + text));
        FConsoleCore.AddErrorEventListener(text => Console.WriteLine("> Error: " + text));

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        string shown = null, seen = null;
        int quietFrames = 0;
        while (!EngineLoop.QuitRequested)
        {
            EngineLoop.Step(FrameTime);
            // A page is shown once it has stood still for a few frames (its transition is over).
            string page = DescribeTopPage();
            if (page != seen)
            {
                seen = page;
                quietFrames = 0;
            }
            else if (++quietFrames == 3 && page != null && page != shown)
            {
                Console.WriteLine(page);
                shown = page;
            }
            if (FApp.HUD == null || !FApp.InitComplete || quietFrames < 30) continue;
            string next;
            if (lines.TryTake(out next, lines.IsCompleted ? 0 : 15))
            {
                Feed(next);
                quietFrames = 3;
            }
            else if (lines.IsCompleted)
            {
                break;
            }
        }
        EngineLoop.Shutdown();
        return 0;
    }

    static string FindProjectRoot()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
            }
        }
        return Directory.GetCurrentDirectory();
    }

    // The scene's objects and the prefab templates that the data files name.
    public static void BuildScene()
    {
        Screen.SetSize(720, 1280); // a portrait phone
        GameObject hud = Resources.NewTemplate("HUD");
        hud.AddComponent<FHUD>();
        Resources.AddTemplate("Prefabs/HUD", hud);

        GameObject audio = Resources.NewTemplate("AudioHelper");
        audio.AddComponent<AudioSource>();
        audio.AddComponent<FAudioHelper>();
        Resources.AddTemplate("Prefabs/AudioHelper", audio);

        // Art prefabs the game-over page shows: blank placeholders.
        for (int i = 1; i <= 3; i++)
        {
            Resources.AddTemplate("Prefabs/World/FXScore" + i + "Star", Resources.NewTemplate("FXScore" + i + "Star"));
        }

        new GameObject("Bootstrap").AddComponent<FBootstrap>();
    }

    // "Name: Button@(x,y) ..." for the page on top of the HUD; screen pixels, origin at the bottom left.
    public static string DescribeTopPage()
    {
        FUIPage top = FApp.HUD != null ? FApp.HUD.TopPage : null;
        if (top == null) return null;
        StringBuilder sb = new StringBuilder(top.Name);
        foreach (FUIButton button in FindButtons(top))
        {
            Vector2 c = button.LocalToScreen(Vector2.zero);
            string label = string.IsNullOrEmpty(button.Text) ? button.Name : button.Text.Replace("\n", " ");
            sb.AppendFormat(" | {0} @ {1:0} {2:0}", label, c.x, c.y);
        }
        return sb.ToString();
    }

    public static List<FUIButton> FindButtons(FNode node)
    {
        List<FUIButton> found = new List<FUIButton>();
        for (int i = 0; i < node.GetChildCount(); i++)
        {
            FNode child = node.GetChildAt(i);
            if (!child.Visible) continue;
            FUIButton button = child as FUIButton;
            if (button != null) found.Add(button);
            found.AddRange(FindButtons(child));
        }
        return found;
    }

    static Vector2 Point(string[] parts, int at)
    {
        return new Vector2(float.Parse(parts[at]), float.Parse(parts[at + 1]));
    }

    // A line is typed as its characters followed by Return; {Key} presses a key, {Click X Y} taps the screen,
    // {Drag X1 Y1 X2 Y2} presses at X1,Y1, moves to X2,Y2 over a few frames and releases there.
    public static void Feed(string line)
    {
        bool typed = false;
        foreach (Match m in Regex.Matches(line, @"\{([^}]*)\}|[^{]+"))
        {
            if (!m.Groups[1].Success)
            {
                Input.FeedText(m.Value);
                EngineLoop.Step(FrameTime);
                typed = true;
                continue;
            }
            string[] parts = m.Groups[1].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            KeyCode key;
            if (parts.Length == 3 && parts[0] == "Click")
            {
                Vector2 p = Point(parts, 1);
                Input.FeedMouse(p, true);
                EngineLoop.Step(FrameTime);
                Input.FeedMouse(p, false);
                EngineLoop.Step(FrameTime);
            }
            else if (parts.Length == 5 && parts[0] == "Drag")
            {
                Vector2 from = Point(parts, 1), to = Point(parts, 3);
                for (int i = 0; i <= DragFrames; i++)
                {
                    Input.FeedMouse(Vector2.Lerp(from, to, (float)i / DragFrames), true);
                    EngineLoop.Step(FrameTime);
                }
                Input.FeedMouse(to, false);
                EngineLoop.Step(FrameTime);
            }
            else if (parts.Length == 1 && Enum.TryParse(parts[0], out key))
            {
                Input.FeedKey(key);
                EngineLoop.Step(FrameTime);
            }
            else
            {
                Console.WriteLine("Unknown key: " + m.Value);
            }
        }
        if (typed)
        {
            Input.FeedKey(KeyCode.Return);
            EngineLoop.Step(FrameTime);
        }
    }
}
