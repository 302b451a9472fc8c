using System.IO;
using Miremex;
using UnityEngine;
using Xunit;

// J11: a gem is collected on touch, kept in the save at the checkpoint, counted by the HUD, and unlocks hard mode.
public class GemTests
{
    [Fact]
    public void AGemTouchedIsSavedAtTheCheckpointCountedOnTheHudAndUnlocksHardMode()
    {
        var dir = Play.ToGame("j11-gem", 0, 0);
        State.Current.chapter.timesCompleted = 1;                         // chapter one was finished without its gem
        string gem = LevelData.chapters[0].gems[0];
        PlayTests.Hold(KeyCode.RightArrow, 400);
        Play.Until(() => PlayTests.Level.gems.Contains(gem), 200, "touching the gem");
        // On touch the gem only joins the level's list. The save takes it at the checkpoint.
        Assert.DoesNotContain(gem, State.Current.gems);                  // collected, not yet saved
        Play.Until(() => PlayTests.Level.levelIndex == 1, 300, "the exit");
        Assert.Contains(gem, State.Current.chapter.gemsPersistent);
        Assert.Equal("1/1", CubeCollectionWidget.instance.label.text);
        // With the chapter already completed, this gem brings the hard mode toast.
        Assert.Equal("Hard Mode Unlocked!", Toast.instance.label.text);

        // The chapter page's check unlocks chapter one's hard mode, with the gems counted, and saves
        var unlock = Assert.Single(LevelData.CheckUnlocks());
        Assert.Same(LevelData.chapters[0], unlock.chapter.hardModeFor);
        Assert.Equal(1, unlock.cubes);
        // The gem's id is written to the slot file.
        Assert.Contains(gem, File.ReadAllText(Path.Combine(dir, "slot_0.miremex")));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void AGemCollectedIsLostToADeathBeforeTheCheckpointAndComesBack()
    {
        Play.ToGame("j11-lost", 0, 0);
        string gem = LevelData.chapters[0].gems[0];
        var p = PlayTests.Player;
        PlayTests.Hold(KeyCode.RightArrow, 100);
        Play.Until(() => PlayTests.Level.gems.Contains(gem), 200, "touching the gem");
        PlayTests.Tap(KeyCode.R);                                          // Retry
        Play.Until(() => p.state == p.states.death, 10, "the retry");
        Play.Until(() => p.state == p.states.regular, 200, "the respawn");
        // A death before the checkpoint empties the level's gem list and puts the gem back.
        Assert.Empty(PlayTests.Level.gems);
        Assert.DoesNotContain(gem, State.Current.gems);
        Assert.NotNull(Object.FindObjectOfType<Gem>());                   // back in its place
        Assert.Empty(Play.Errors);
    }
}
