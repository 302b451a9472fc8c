using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

// Starts the game through the host's scenes, in a data folder of the test's own, and runs the engine loop.
public static class Play
{
    public static readonly List<string> Errors = new List<string>();
    static bool hooked;

    // A fresh data folder, the save slots read from it, and the scene loaded.
    public static string Boot(string name, string scene = "Loader")
    {
        var dir = Path.Combine(Path.GetTempPath(), "miremex-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
        Directory.CreateDirectory(dir);
        if (!hooked)
        {
            hooked = true;
            EngineLoop.LogToConsole = false;
            Application.logMessageReceived += (c, s, t) => { if (t == LogType.Error || t == LogType.Exception) Errors.Add(c); };
        }
        Errors.Clear();
        EngineLoop.PersistentDataPath = dir;
        Time.timeScale = 1;
        State.states.Clear();
        typeof(State).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Host.Program.Start(scene);
        State.LoadStates();
        return dir;
    }

    // Boots and runs until the "Menus" scene is up.
    public static string ToMenus(string name)
    {
        var dir = Boot(name);
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Menus", 600, "the Menus scene");
        return dir;
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Step(); }

    // Steps until the condition holds; fails the test past the frame limit.
    public static void Until(Func<bool> done, int maxFrames, string what = null)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done()) return;
            EngineLoop.Step();
        }
        if (!done()) throw new Exception("not reached in " + maxFrames + " frames: " + (what ?? "condition") + (Errors.Count > 0 ? "; errors: " + string.Join(" | ", Errors.Take(5)) : ""));
    }

    // Presses a key from the next frame on, then runs the frames it is held plus a few.
    public static void Press(KeyCode key, int hold = 1, int after = 12)
    {
        EngineLoop.PressKey(key, Time.frameCount + 1, hold);
        Frames(hold + after);
    }
}
