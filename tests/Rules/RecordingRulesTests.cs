using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static PlayTests;

// J21's rules: each life is a recording of its own; a replay plays from the save the recording holds, writes
// nothing and hands the slot back; without debug mode a chosen recording is dropped.
public class RecordingRulesTests
{
    // Back to the menus, then as a recording's button on the recordings page does.
    static void Replay(string file)
    {
        // The menus load first, so the Game scene picks up the playback set next, as it does from
        // the recordings page.
        SceneManager.LoadScene("Menus");
        Play.Frames(2);
        InputRecorder.playback = JsonUtility.FromJson<InputRecorder.Recording>(File.ReadAllText(file));
        SceneManager.LoadScene("Game");
        Play.Frames(1);
    }

    [Fact]
    public void AReplayPlaysFromTheRecordedSaveWritesNothingAndWithoutDebugModeIsDropped()
    {
        // Debug data turns debug mode on, which a replay needs.
        var dir = Play.ToGame("rules-replay", 0, 3, RecordingTests.DebugData("rules-replay"));
        var self = Path.Combine(dir, "playback", "self");
        var entrance = At;
        Hold(KeyCode.LeftArrow, 80);
        Play.Until(() => Player.state == Player.states.death, 120, "dying on the spikes");
        // This is the frame of death; the replay must die on this same frame.
        int died = InputRecorder.instance.frameCount;
        // A life is written only at the reload after dying.
        Play.Until(() => Directory.Exists(self) && Directory.GetFiles(self).Length == 1, 200, "the first life written at the reload");
        var first = Directory.GetFiles(self).Single();

        Replay(first);                                                    // the second life was written as the level was left
        Assert.Equal(2, Directory.GetFiles(self).Length);
        var slot = File.ReadAllText(Path.Combine(dir, "slot_0.miremex"));
        Assert.Contains("\"deaths\":1", slot);
        // The recording's save was taken at the level's entry, before the death, so the replay
        // starts with no deaths and saving off.
        Assert.Equal((true, 0), (State.Current.disableSaving, State.Current.chapter.deaths));
        Play.Until(() => Player.state == Player.states.death, 200, "the replayed death");
        Assert.Equal(died, InputRecorder.instance.frameCount);
        Play.Until(() => Player.state == Player.states.regular && At == entrance, 200, "the replay's reload");
        // The replayed death is counted in memory only.
        Assert.Equal(1, State.Current.chapter.deaths);
        SceneManager.LoadScene("Menus");
        Play.Frames(2);
        // Leaving the level gives the slot's state back, and the file on disk is unchanged.
        Assert.Same(State.states[0], State.Current);
        Assert.Equal(slot, File.ReadAllText(Path.Combine(dir, "slot_0.miremex")));

        UserSettings.debugMode = false;
        Replay(first);
        // This runs twenty frames past the recorded death, by which time a replay would have died.
        Play.Frames(died + 20);
        Assert.Null(InputRecorder.playback);
        Assert.Equal((entrance, 1), (At, State.Current.chapter.deaths));  // the slot's save, standing still
        Assert.Same(State.states[0], State.Current);
        Assert.Empty(Play.Errors);
    }
}
