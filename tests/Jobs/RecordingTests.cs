using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static PlayTests;
using static SettingsTests;

// J21: with debug mode on, a level's input is recorded under playback/self; the recordings page replays it.
public class RecordingTests
{
    // A data folder whose settings have debug mode on (input recording is then on by default in a dev build).
    internal static string DebugData(string name)
    {
        // A random suffix gives each run a new folder, so the Single() below finds this run's
        // recording only.
        var dir = Path.Combine(Path.GetTempPath(), "miremex-tests", name + "-" + System.Guid.NewGuid().ToString("N").Substring(0, 6));
        Directory.CreateDirectory(dir);
        // Only debug_mode is set; every other pref keeps its default.
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), "{\"ints\":{\"debug_mode\":1}}");
        return dir;
    }

    // Steps n frames; on each frame the recorder counts, notes where the player is and which game inputs went down or up.
    internal static Dictionary<int, string> Track(int n)
    {
        var seen = new Dictionary<int, string>();
        for (int i = 0; i < n; i++)
        {
            Play.Frames(1);
            // Frames before the recorder exists are not tracked.
            if (InputRecorder.instance == null) continue;
            var changed = InputManager.instance.inputs.Values.Where(x => x.scope == InputAsset.Input.Scope.Game && (x.pressedThisFrame || x.releasedThisFrame));
            // Keyed by the recorder's own frame count, so play and replay line up by recorded
            // frame, not engine frame.
            seen[InputRecorder.instance.frameCount] = At + string.Concat(changed.Select(x => " " + x.type + (x.pressedThisFrame ? "+" : "-")));
        }
        return seen;
    }

    [Fact]
    public void ALevelPlayedInDebugModeIsRecordedAndTheRecordingsPageReplaysItFrameForFrame()
    {
        var dir = Play.ToGame("j21-record", 0, 1, DebugData("j21-record"));
        Hold(KeyCode.LeftArrow, 150);
        // These delays count from now, so all three taps fall while LeftArrow is still held.
        Tap(KeyCode.Z, 40);
        Tap(KeyCode.X, 70);
        Tap(KeyCode.Z, 110);
        var played = Track(200);
        Keys(KeyCode.Escape);
        Choose(PauseMenu.instance.mainSelectionGroup, "BackToMenu");
        MenuTests.WaitFor<ChaptersPageRedesign>();
        var file = Directory.GetFiles(Path.Combine(dir, "playback", "self"), "*.recording").Single();
        var recording = JsonUtility.FromJson<InputRecorder.Recording>(File.ReadAllText(file));
        Assert.Equal((0, 1), (recording.chapterID, recording.levelID));
        Assert.Equal("4 PlayerLeft Pressed", recording.events.Select(e => e.frame + " " + e.input + " " + e.type).First());

        Keys(KeyCode.X, KeyCode.X);                                       // back to the slots, back home
        Choose(MenuTests.WaitFor<HomePage>().selectionGroup, "Recordings");
        var page = MenuTests.WaitFor<RecordingsPage>();
        var name = Path.GetFileNameWithoutExtension(file);
        // At most five steps down to find this recording by its file name.
        for (int i = 0; i < 5 && page.selectionGroup.selectedItem.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text != name; i++) Keys(KeyCode.DownArrow);
        // Pressed directly, so that Track runs from the frame right after the press.
        EngineLoop.PressKey(KeyCode.Return, Time.frameCount + 1);
        // More frames than were played, to cover the replay's load.
        var replayed = Track(230);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // Every frame seen in play must match the replay at the same recorder frame; extra
        // replayed frames are ignored.
        Assert.Equal(played, played.ToDictionary(kv => kv.Key, kv => replayed[kv.Key]));
        Assert.Empty(Play.Errors);
    }
}
