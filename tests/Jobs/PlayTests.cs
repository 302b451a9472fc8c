/*
 * Plays chapter one from the shipped data using key presses scheduled in the engine loop, and
 * follows the player's state machine and pixel position. It checks movement, level changes, the
 * checkpoint save, death, the blood splatter and the first death script. The static helpers find
 * the live Player and LevelManager by type and queue keys from the next frame onward; the gem,
 * hazard, HUD and pause tests use them too. Play.Until waits on a condition within a frame limit
 * and describes what it waits for.
 */
using System.IO;
using Miremex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Playing chapter one of the shipped data from the keys: J5 movement, J6 level to level, J7 death and respawn.
public class PlayTests
{
    internal static Player Player => Object.FindObjectOfType<Player>();
    internal static LevelManager Level => Object.FindObjectOfType<LevelManager>();
    /// <summary>
    /// The body's position in whole pixels, so positions compare exactly.
    /// </summary>
    internal static Vector2Int At => Player.body.pixelPosition;
    /// <summary>
    /// The key goes down on the next frame and stays down for the given number of frames; Tap holds
    /// it for one frame, after an optional delay in frames.
    /// </summary>
    internal static void Hold(KeyCode key, int frames) => EngineLoop.PressKey(key, Time.frameCount + 1, frames);
    internal static void Tap(KeyCode key, int after = 0) => EngineLoop.PressKey(key, Time.frameCount + 1 + after, 1);

    [Fact]
    public void TheCourseIsWalkedClimbedHungOnAndDashedAcrossFromTheKeys()
    {
        Play.ToGame("j5-course", 0, 1);
        var p = Player;
        Assert.Equal(new Vector2Int(592, 24), At);                       // at the entrance, facing left
        Hold(KeyCode.LeftArrow, 1000);
        Play.Until(() => p.state == p.states.climbing, 90, "climbing over the step");
        Play.Until(() => p.states.regular.pushing, 120, "walking into the ledge");
        Tap(KeyCode.Z);
        Play.Until(() => p.state == p.states.hanging, 60, "hanging on the ledge");
        Play.Until(() => p.state == p.states.climbing, 30, "climbing over the ledge");
        Play.Until(() => p.state == p.states.regular && p.states.regular.grounded, 60, "standing on the ledge");
        Assert.Equal(88, At.y);
        Play.Until(() => At.x <= 376, 60, "at the plateau's edge");
        Tap(KeyCode.Z);
        Play.Until(() => p.state == p.states.railHanging, 60, "hanging on the rail");
        int x = At.x;
        Play.Frames(10);
        Assert.Equal(p.states.railHanging, p.state);
        Assert.True(At.x < x);                                            // moving along the rail
        // Holding left all the way carries the player through this level's exit to index 2.
        Play.Until(() => Level.levelIndex == 2, 300, "the exit");

        // Level 3: a pit under a low ceiling; jumping and double jumping fall short of the other side
        Hold(KeyCode.RightArrow, 1000);
        Play.Until(() => At.x >= 196, 200, "the pit's edge");
        Tap(KeyCode.Z);
        // X three frames after the jump starts a dash in the air, and that dash is what clears the
        // pit.
        Tap(KeyCode.X, 3);
        Play.Until(() => p.states.regular.modifier == p.states.regular.modifiers.dash, 10, "dashing");
        Play.Until(() => p.states.regular.grounded, 60, "landing");
        // Landing past x 344 at the floor height of 24 means the far side was reached.
        Assert.True(At.x > 344 && At.y == 24, "across the pit at " + At);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheExitLeadsToTheNextLevelInPlaceKeepingTheGemAndTheCoursesLastExitFlashesOn()
    {
        Play.ToGame("j6-exit", 0, 0);
        string gem = LevelData.chapters[0].gems[0];
        Hold(KeyCode.RightArrow, 300);
        Play.Until(() => Level.levelIndex == 1, 300, "the next level");
        Assert.Equal(1, State.Current.LevelIndex);                        // the checkpoint
        Assert.Contains(gem, State.Current.gems);
        Assert.Contains(gem, State.Current.chapter.gems);
        Assert.True(At.x > 560, "still where the exit was: " + At);      // the level changed around the player
        Play.Frames(60);
        // The level is still index 1 sixty frames later, so the exit did not fire a second time.
        Assert.Equal(1, Level.levelIndex);

        // The course's last exit flashes and reloads into the story levels (the chapter's last level: StoryTests)
        Play.ToGame("j6-last", 0, 3);
        // This is a new run in its own folder, starting at level index 3.
        Hold(KeyCode.LeftArrow, 300);
        Play.Until(() => At.x <= 400, 100, "before the spikes");
        Tap(KeyCode.Z);
        Play.Until(() => FlashTransition.instance.gameObject.activeSelf, 300, "the exit's flash");
        Play.Until(() => Level.levelIndex == 4, 100, "the next level");
        Assert.Equal(4, State.Current.LevelIndex);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void SpikesKillThePlayerWhoRespawnsAtTheEntranceAndTheRetryKeyDoesTheSame()
    {
        var dir = Play.ToGame("j7-death", 0, 3);
        var p = Player;
        var entrance = At;
        Hold(KeyCode.LeftArrow, 80);
        Play.Until(() => p.state == p.states.death, 120, "dying on the spikes");
        Assert.Equal(1, State.Current.chapter.deaths);
        // Each death adds one blood splatter to the saved state.
        Assert.Single(State.Current.bloodSplatters);
        Play.Until(() => p.state == p.states.regular && At == entrance, 200, "back at the entrance");
        Assert.Single(BloodManager.instance.splatters);                  // the splatter stays on the wall
        Assert.Contains("\"deaths\":1", File.ReadAllText(Path.Combine(dir, "slot_0.miremex")));

        // After the first death of chapter one, Miremex and Boomer talk about it
        Play.Until(() => Object.FindObjectOfType<Dialog>() != null, 60, "the death script");
        Assert.Equal("That was weird...", Object.FindObjectOfType<Dialog>().label.text);
        Assert.True(State.Current.deathScript1Shown);
        // Three Z taps, sixty frames apart, step through the dialog.
        for (int i = 0; i < 3; i++)
        {
            Play.Frames(60);
            Tap(KeyCode.Z);
        }
        Play.Until(() => !Level.executingScript, 120, "the end of the script");

        Tap(KeyCode.R);                                                   // Retry
        Play.Until(() => p.state == p.states.death, 10, "the retry");
        Play.Until(() => p.state == p.states.regular && At == entrance, 200, "back at the entrance");
        // Retry counts as a death, just like the spikes.
        Assert.Equal(2, State.Current.chapter.deaths);
        Assert.Empty(Play.Errors);
    }
}
