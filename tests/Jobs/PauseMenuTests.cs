/*
 * Plays chapter one from level index 2 and drives the pause menu from the keys. Pausing freezes
 * time and the player, plays the paused music snapshot and switches the split mode. Retry, the
 * level select, restart chapter, the assists and back to menu are each checked against the live
 * state, the save file and SplitInfo. Choose picks a main-page button by name, and Reloaded waits
 * until a level reload has finished.
 */
using System.IO;
using System.Linq;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static PlayTests;
using static SettingsTests;

// J15 through the keys: Escape pauses, the main page's buttons, the level select, the assists; J22 along the way.
public class PauseMenuTests
{
    internal static PauseMenu Pause => PauseMenu.instance;
    internal static void Choose(string button) => SettingsTests.Choose(Pause.mainSelectionGroup, button);
    internal static LevelSelectItem[] Items => PauseMenuLevelSelect.instance.container.GetComponentsInChildren<LevelSelectItem>(true);
    /// <summary>
    /// A reload is finished when the transition is hidden, the player is back in the regular state
    /// and time runs again.
    /// </summary>
    internal static void Reloaded() => Play.Until(() => !Transition.instance.visible && Player.state == Player.states.regular && Time.timeScale == 1, 300, "the level reloaded");

    [Fact]
    public void EscapePausesTheButtonsDoWhatTheySayAndTheLevelSelectJumpsToAReachedLevel()
    {
        var dir = Play.ToGame("j15-pause", 0, 2);
        var p = Player;
        var at = At;
        // Escape sets time to 0, plays the paused snapshot and sets the split mode to Paused; a
        // second Escape undoes all three.
        Keys(KeyCode.Escape);
        Assert.True(Pause.visible);
        Assert.Equal((0f, PLAYBACK_STATE.PLAYING, SplitInfo.Mode.Paused), (Time.timeScale, FModMusicPlayer.snapshotPaused.PlaybackState, SplitInfo.instance.mode));
        Hold(KeyCode.RightArrow, 30);
        Play.Frames(40);
        Assert.Equal(at, At);                                             // the game stands still
        Keys(KeyCode.Escape);
        Assert.False(Pause.visible);
        Assert.Equal((1f, PLAYBACK_STATE.STOPPED, SplitInfo.Mode.Game), (Time.timeScale, FModMusicPlayer.snapshotPaused.PlaybackState, SplitInfo.instance.mode));

        Keys(KeyCode.Escape);
        Choose("Retry");
        Play.Until(() => p.state == p.states.death, 30, "the retry");
        Reloaded();
        // Retry counts one death and puts the player back at the level's start position.
        Assert.Equal((1, at), (State.Current.chapter.deaths, At));

        // The level select: levels up to the highest reached; an earlier one is a jump that counts as a death
        Keys(KeyCode.Escape);
        Choose("LevelSelect");
        Assert.Equal(LevelData.chapters[0].levels.Select((l, i) => "1-" + (i + 1)), Items.Select(i => i.label.text));
        // Only 1-1 to 1-3 are open because the highest level reached is index 2, where play
        // started, and that item carries the current mark.
        Assert.Equal(Items.Select((item, i) => i > 2), Items.Select(i => i.lockSprite.gameObject.activeSelf));
        Assert.True(Items[2].current.gameObject.activeSelf);
        Keys(KeyCode.RightArrow, KeyCode.Return);                         // the locked level: nothing happens
        Assert.True(ModalPopup.activePopup == null);
        // Two steps left from the locked 1-4 select 1-2, which asks for confirmation because it is
        // an earlier level.
        Keys(KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.Return);
        Assert.Equal(ButtonModal.instance, ModalPopup.activePopup);     // "selecting a level will count as a death"
        Keys(KeyCode.Return);
        Reloaded();
        // The jump loads index 1, saves it as the checkpoint, adds the second death and gives
        // SplitInfo the level, without marking a skip ahead.
        Assert.Equal((1, 1, 2, 1), (PlayTests.Level.levelIndex, State.Current.LevelIndex, State.Current.chapter.deaths, SplitInfo.instance.level));
        Assert.False(State.Current.chapter.skippedAhead);
        Assert.Equal((SplitInfo.Mode.Game, 0, 0), (SplitInfo.instance.mode, SplitInfo.instance.saveSlot, SplitInfo.instance.chapter));

        Keys(KeyCode.Escape);
        Choose("RestartChapter");
        Keys(KeyCode.LeftArrow, KeyCode.Return);                          // "are you sure?": yes
        Reloaded();
        // Restarting the chapter returns it to level 0 and resets the chapter's death count to 0.
        Assert.Equal((0, 0, 0), (PlayTests.Level.levelIndex, State.Current.LevelIndex, State.Current.chapter.deaths));
        Assert.Contains("\"deaths\":2", File.ReadAllText(Path.Combine(dir, "slot_0.miremex")));  // the game's count stays

        // The assists: each toggle is kept in the save and marks the chapter as assisted
        Keys(KeyCode.Escape);
        Choose("Accessibility");
        var assists = PauseMenuAccessibilityPage.instance.selectionGroup;
        // Each choice toggles one assist: invincibility and higher jumps go on, and infinite
        // dashes stays off.
        SettingsTests.Choose(assists, "Invincibility");
        SettingsTests.Choose(assists, "HigherJumps");
        Assert.Equal((true, true, false), (State.Current.invincibility, State.Current.higherJumps, State.Current.infiniteDashes));
        Assert.True(State.Current.usedInvincibility && State.Current.usedAccessibility && State.Current.chapter.UsedAccessibility);
        Keys(KeyCode.X);
        Assert.True(PauseMenuMainPage.instance.gameObject.activeSelf);
        Choose("BackToMenu");
        // Back to menu lands on the chapter page, with the split mode set to Menus and the assist
        // already written to the save.
        Play.Until(() => SceneManager.GetActiveScene().name == "Menus" && MenuManager.instance != null, 300, "the menus");
        Play.Frames(5);
        Assert.True(Object.FindObjectOfType<ChaptersPageRedesign>().gameObject.activeInHierarchy);
        Assert.Equal(SplitInfo.Mode.Menus, SplitInfo.instance.mode);
        Assert.Contains("\"invincibility\":true", File.ReadAllText(Path.Combine(dir, "slot_0.miremex")));
        Assert.Empty(Play.Errors);
    }
}
