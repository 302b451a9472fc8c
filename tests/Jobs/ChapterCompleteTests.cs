using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static PlayTests;
using static SettingsTests;

// J14 through the keys: the complete screen, its buttons, the unlock popup before it, the credits; J22 along the way.
public class ChapterCompleteTests
{
    internal static ChapterComplete Done => ChapterComplete.instance;
    /// <summary>
    /// Index of a chapter's last level. An empty chapter gives -1.
    /// </summary>
    internal static int Last(int chapter) => LevelData.chapters[chapter].levels.Count - 1;

    // Straight into the exit of the level (its map may change): the last one ends the chapter.
    internal static void IntoTheExit(bool last = true)
    {
        int level = PlayTests.Level.levelIndex;
        // Puts the player on the goal instead of walking there, so the level's layout does not
        // matter.
        Player.body.position = PlayTests.Level.goal.transform.position;
        // The last level's exit opens a popup. Any other exit loads the next level instead.
        Play.Until(() => last ? ModalPopup.activePopup != null : PlayTests.Level.levelIndex > level, 300, "the exit");
        Play.Frames(30);
    }

    /// <summary>
    /// Waits for the Game scene on the given level with the transition gone, so that keys land in
    /// play.
    /// </summary>
    internal static void InGame(int chapter, int level) => Play.Until(() => SceneManager.GetActiveScene().name == "Game" && PlayTests.Level != null
        && PlayTests.Level.chapterIndex == chapter && PlayTests.Level.levelIndex == level && !Transition.instance.visible, 300, "level " + chapter + "-" + level);

    [Fact]
    public void TheCompleteScreenShowsTheRunAndItsButtonsRestartGoOnOrRollTheCredits()
    {
        Play.ToGame("j14-complete", 1, Last(1));
        IntoTheExit();
        Assert.Equal(Done, ModalPopup.activePopup);
        // Chapter index 1 is titled Chapter 2. This run has no deaths.
        Assert.Equal(("Chapter 2 COMPLETE", "0"), (Done.lblTitle.text, Done.lblDeathsCurrent.text));
        Assert.Equal(Utilities.FormatTicks(State.Current.chapters[1].latestTime).ToString(), Done.lblTimeCurrent.text);
        Assert.True(Done.flawless.activeSelf && !Done.skippedAhead.activeSelf && !Done.lblDeathsBest.enabled);
        Assert.Equal((true, false, true), (Done.nextChapter.activeSelf, Done.continueButton.activeSelf, Done.backToMenu.activeSelf));
        // While the complete screen shows, ChapterIndex already reads 2, the next chapter.
        Assert.Equal((SplitInfo.Mode.ChapterCompleted, 2), (SplitInfo.instance.mode, State.Current.ChapterIndex));
        Assert.False(PlayTests.Level.goal.collected.gameObject.activeSelf); // the exit's burst played and went

        Keys(KeyCode.RightArrow, KeyCode.RightArrow);                     // past the hidden Continue to Restart
        Assert.Equal("Restart", Done.selectionGroup.selectedItem.name);
        Keys(KeyCode.Return);
        InGame(1, 0);
        // Restart replays chapter 1 from level 0 and keeps the completion already counted.
        Assert.Equal((1, 1), (State.Current.ChapterIndex, State.Current.chapters[1].timesCompleted));

        // The last cube of a completed chapter (the others found before): a toast says its hard mode opens
        var gem = Object.FindObjectOfType<Gem>();
        // Marks every other gem of the chapter as found, in the save and in the chapter, so the
        // one in level 0 is the last.
        foreach (var id in LevelData.chapters[1].gems.Where(g => g != LevelData.chapters[1].levels[0].collectibleID)) { State.Current.gems.Add(id); State.Current.chapter.gemsPersistent.Add(id); }
        Player.body.position = gem.transform.position;
        Play.Until(() => PlayTests.Level.gems.Count == 1, 30, "the cube");
        IntoTheExit(false);
        Assert.Equal("Hard Mode Unlocked!", Toast.instance.label.text);
        Assert.True(Toast.instance.gameObject.activeSelf);
        Play.Frames(100);
        Assert.False(Toast.instance.gameObject.activeSelf);              // hidden by its clip's event
        // A completed chapter opens every level in the level select; going past the reached ones skips ahead
        Keys(KeyCode.Escape);
        PauseMenuTests.Choose("LevelSelect");
        for (int i = 1; i < Last(1); i++) Keys(KeyCode.RightArrow);
        Keys(KeyCode.Return, KeyCode.Return);
        InGame(1, Last(1));
        // Starting a level beyond the ones reached marks the chapter as skipped ahead, and the
        // complete screen shows it.
        Assert.True(State.Current.chapter.skippedAhead);
        IntoTheExit();
        Assert.Equal(ButtonModal.instance, ModalPopup.activePopup);    // the unlock first
        Assert.Equal(("Hard Mode Unlocked", "You unlocked Chapter 2 Hard Mode"), (ButtonModal.instance.lblHeader.text, ButtonModal.instance.lblText.text));
        // Index 8, chapter 1's hard mode, is unlocked before the complete screen opens.
        Assert.True(State.Current.chapters[8].unlocked);
        Keys(KeyCode.Return);
        Play.Frames(30);
        Assert.Equal(Done, ModalPopup.activePopup);
        Assert.True(Done.skippedAhead.activeSelf && !Done.flawless.activeSelf);
        // A skipped run shows its time in the skipped font.
        Assert.Equal(Done.skippedFontMaterial, Done.lblTimeCurrent.fontMaterial);

        Keys(KeyCode.Return);                                             // Next Chapter
        InGame(2, 0);
        Assert.Equal((2, 0, SplitInfo.Mode.Game), (SplitInfo.instance.chapter, SplitInfo.instance.level, SplitInfo.instance.mode));

        // After the last real chapter: Continue rolls the credits, then the menus open on the chapter select
        Play.ToGame("j14-credits", 5, Last(5));
        IntoTheExit();
        // After the last real chapter there is no Next Chapter button, and Continue takes its
        // place.
        Assert.Equal((false, true, false), (Done.nextChapter.activeSelf, Done.continueButton.activeSelf, Done.backToMenu.activeSelf));
        Assert.Equal("Continue", Done.selectionGroup.selectedItem.name);
        Keys(KeyCode.Return);
        Assert.True(Credits.instance.gameObject.activeSelf);
        Assert.False(Clocks.instance.gameObject.activeSelf);
        Assert.Equal((0f, false), (Time.timeScale, Player.enabled));     // the game stands behind them
        Hold(KeyCode.Return, 250);                                         // holding confirm speeds the roll up
        Play.Until(() => Credits.instance.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1, 600, "the end of the credits");
        Play.Frames(5);
        // Once the roll ends, a confirm leaves the credits.
        Keys(KeyCode.Return);
        Play.Until(() => SceneManager.GetActiveScene().name == "Menus" && MenuManager.instance != null, 300, "the menus");
        Play.Frames(5);
        Assert.True(Object.FindObjectOfType<ChaptersPageRedesign>().gameObject.activeInHierarchy);
        Assert.Empty(Play.Errors);
    }
}
