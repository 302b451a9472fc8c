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

    // A fresh data folder (or dir again: the next start), the save slots read from it, and the scene loaded.
    public static string Boot(string name, string scene = "Loader", string dir = null)
    {
        // Six hex characters of a new GUID keep each run's folder apart. Passing dir back in boots
        // again on the same saves, as a restart would.
        dir ??= Path.Combine(Path.GetTempPath(), "miremex-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
        Directory.CreateDirectory(dir);
        // The handlers are static and outlive each test. Adding them on every boot would record
        // each error once per earlier boot.
        if (!hooked)
        {
            hooked = true;
            EngineLoop.LogToConsole = false;
            Application.logMessageReceived += (c, s, t) => { if (t == LogType.Error || t == LogType.Exception) Errors.Add(c); };
            // Levels run as fast as they can: the Game scene's ForceRenderRate would hold each frame to 1/60 s of real time.
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += (p, n) => { if (UnityEngine.Object.FindObjectOfType<ForceRenderRate>() is ForceRenderRate f) f.frameRate = 0; };
        }
        Errors.Clear();
        EngineLoop.ClearKeys();
        EngineLoop.PersistentDataPath = dir;
        Time.timeScale = 1;
        QualitySettings.vSyncCount = 0; // no frame waits for the display until the game turns vsync on
        EngineLoop.Quit = false;
        // Tests share one process, so states, settings, language and input left by an earlier test
        // are reset before the next start reads the folder.
        State.states.Clear();
        typeof(State).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        foreach (var f in typeof(UserSettings).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
            f.SetValue(null, f.Name == "vsyncCount" ? -1 : f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        typeof(Translator).GetField("_lang", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Translator.Language.Empty);
        typeof(Translator).GetField("asset", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((Action<Translator.Language>)typeof(Translator).GetField("ChangeLanguage", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Invoke(Translator.Lang);
        if (typeof(InputManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) is InputManager im && im)
            foreach (var input in im.inputs.Values) input.Init();
        InputManager.usePreviousConfig = false;
        InputRecorder.playback = null;
        FModMusicPlayer.Stop();
        Host.Program.Start(scene);
        State.LoadStates();
        return dir;
    }

    // Boots and runs until the "Menus" scene is up.
    public static string ToMenus(string name, string dir = null)
    {
        dir = Boot(name, "Loader", dir);
        // At 1/60 s a frame, 600 frames is ten seconds of game time.
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Menus" && MenuManager.instance != null, 600, "the Menus scene");
        return dir;
    }

    // Boots to the menus, picks slot 0 and starts the given level of a chapter the way the chapter page does.
    public static string ToGame(string name, int chapter = 0, int level = 0, string dir = null)
    {
        dir = ToMenus(name, dir);
        State.SelectState(0);
        State.Current.ChapterIndex = chapter;
        State.Current.chapter.LevelIndex = level;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game" && UnityEngine.Object.FindObjectOfType<Miremex.LevelManager>() != null, 10, "the Game scene");
        Frames(3);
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
        // Checked once more because the last step may be the one that makes the condition true.
        if (!done()) throw new Exception("not reached in " + maxFrames + " frames: " + (what ?? "condition") + (Errors.Count > 0 ? "; errors: " + string.Join(" | ", Errors.Take(5)) : ""));
    }

    // Presses a key from the next frame on, then runs the frames it is held plus a few.
    public static void Press(KeyCode key, int hold = 1, int after = 12)
    {
        // Starting the press at the next frame makes the current frame run as it was.
        EngineLoop.PressKey(key, Time.frameCount + 1, hold);
        Frames(hold + after);
    }

    // Feeds keys-file lines ("<frame> Click <path>", "<frame> Type <text>", ...) whose frames count from now, then
    // runs past the last of them.
    public static void Keys(params string[] lines)
    {
        var file = Path.Combine(EngineLoop.PersistentDataPath, "keys.txt");
        // Each offset is made absolute. At frame 100, "5 Click Start" is written as "105 Click
        // Start". A line whose first word is not a number throws.
        File.WriteAllLines(file, lines.Select(l => Time.frameCount + int.Parse(l.Split(' ')[0]) + l.Substring(l.IndexOf(' '))));
        EngineLoop.LoadKeys(file);
        // With no lines, Max throws.
        Frames(lines.Max(l => int.Parse(l.Split(' ')[0])) + 5);
    }
}
