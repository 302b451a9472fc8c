using UnityEngine;
using Xunit;
using static PlayTests;
using static SettingsTests;

// J18 through the keys: the clocks as the settings turn them on, the death counter, the cube count, the level name
// while paused, the instructions and the keys they show. (The toast: ChapterCompleteTests.)
public class HudTests
{
    static T Hud<T>() where T : Component => Object.FindObjectOfType<T>();

    [Fact]
    public void TheHudShowsTheClocksDeathsCubesLevelAndKeysAsTheGameStateSays()
    {
        Play.ToGame("j18-hud", 0, 0);
        var clocks = Clocks.instance;
        Play.Frames(10);
        // With no setting on, no clock label and no backing shows in play.
        Assert.False(clocks.lblChapter.gameObject.activeSelf || clocks.lblGame.gameObject.activeSelf || clocks.bg.enabled);
        // Confirm and back show the keys Return and X.
        Assert.Equal(("Return", "X"), (Hud<InstructionWidget>().confirmGroup.GetComponentInChildren<InputDisplay>(true).label.text,
            Hud<InstructionWidget>().backGroup.GetComponentInChildren<InputDisplay>(true).label.text));

        // Paused: the level's name, the game clock and the death count show; the settings turn the clocks on in play
        Keys(KeyCode.Escape);
        var level = Hud<LevelWidget>();
        var deaths = Hud<DeathsWidget>();
        // Chapter 0, level 0 reads as 1-1, behind a grey "Level".
        Assert.Equal(("<color=#d0d0d0>Level</color> 1-1", "0"), (level.lblLevel.text, deaths.lblDeaths.text));
        Assert.True(level.canvasGroup.alpha > 0.9f && deaths.canvasGroup.alpha > 0.9f);
        // While paused, the game clock shows but the chapter clock does not.
        Assert.True(clocks.lblGame.gameObject.activeSelf && !clocks.lblChapter.gameObject.activeSelf);
        PauseMenuTests.Choose("Settings");
        var w = PauseMenu.instance.GetComponentInChildren<SettingsWidget>();
        Choose(w.mainSelectionGroup, "Other");
        var other = Page<SettingsWidgetOtherPage>(w).GetComponentInChildren<SelectionGroup>();
        // Each choice turns one clock on.
        Choose(other, "ChapterClock");
        Choose(other, "GameClock");
        Choose(other, "Back");
        Choose(w.mainSelectionGroup, "Back");
        Keys(KeyCode.Escape);
        // 30 frames for the level and death widgets to fade out after unpausing.
        Play.Frames(30);
        Assert.True(level.canvasGroup.alpha < 0.1f && deaths.canvasGroup.alpha < 0.1f);
        Assert.True(clocks.lblChapter.gameObject.activeSelf && clocks.lblGame.gameObject.activeSelf);
        // The chapter clock draws its separators small and grey.
        Assert.Contains("<size=-3><color=#aaaaaa>:</color></size>", clocks.lblChapter.text);   // the chapter's running time
        Assert.Equal(clocks.regularFontMaterial, clocks.lblChapter.fontMaterial);

        // The cube: its count shows, then hides
        var cubes = CubeCollectionWidget.instance;
        Hold(KeyCode.RightArrow, 300);
        Play.Until(() => PlayTests.Level.levelIndex == 1, 300, "the next level");
        // The count reads 1 out of all the chapter's gems.
        Assert.Equal("1/" + LevelData.chapters[0].gems.Count, cubes.label.text);
        Play.Frames(30);
        Assert.True(cubes.canvasGroup.alpha > 0.9f);
        // The count stays up for a while, then fades out by frame 240.
        Play.Frames(210);
        Assert.True(cubes.canvasGroup.alpha < 0.1f);

        // A death: the counter shows the new count while the player is dead
        Tap(KeyCode.R);
        Play.Until(() => Player.state == Player.states.death, 10, "the retry");
        // The new count shows while the player is dead.
        Play.Frames(20);
        Assert.Equal("1", deaths.lblDeaths.text);
        Assert.True(deaths.canvasGroup.alpha > 0.9f);
        Play.Until(() => SkipWidget.instance.gameObject.activeSelf, 200, "the death script's skip hint");
        // The skip hint shows S as its key.
        Assert.Equal("S", SkipWidget.instance.GetComponentInChildren<InputDisplay>().label.text);
        Assert.Empty(Play.Errors);
    }
}
