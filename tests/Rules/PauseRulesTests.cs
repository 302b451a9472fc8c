using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static ChapterCompleteTests;
using static PlayTests;
using static SettingsTests;

// The rules under the complete screen, the level select and the assists.
public class PauseRulesTests
{
    /// <summary>
    /// 10,000,000 ticks a second times 3,600 seconds gives 36,000,000,000.
    /// </summary>
    static readonly long Hour = TimeSpan.FromHours(1).Ticks;

    // The last level of a chapter (two unless named), with a record of earlier runs; the run ends in the exit.
    static State.Chapter Finish(string name, Action<State.Chapter> record, int chapter = 1)
    {
        Play.ToGame(name, chapter, Last(chapter));
        var c = State.Current.chapter;
        record(c);
        IntoTheExit();
        // A popup raised at the end of the run is dismissed before the complete screen is checked.
        if (ModalPopup.activePopup == ButtonModal.instance) { Keys(KeyCode.Return); Play.Frames(30); }
        return c;
    }

    [Fact]
    public void RecordsCountOnlyRunsNotSkippedAheadAndFlawlessNeedsNoDeathAndNoAssist()
    {
        // Fewer deaths than the record, slower than it: a new deaths record beside the old time
        var c = Finish("rules-record", r => { r.timesCompleted = 1; r.fewestDeaths = 3; r.bestTime = 1; r.deaths = 1; });
        // Completions go from 1 to 2 and fewest deaths from 3 to this run's 1, while the best time
        // of 1 tick stands.
        Assert.Equal((2, 1, 1L, 1), (c.timesCompleted, c.fewestDeaths, c.bestTime, c.latestDeaths));
        Assert.Equal(("<color=#ffffff88>Prev Best:</color> 3", true), (Done.lblDeathsBest.text, Done.deathsBestAnimator.enabled));
        Assert.Equal(("<color=#ffffff88>Best:</color> " + Utilities.FormatTicks(1), false), (Done.lblTimeBest.text, Done.timeBestAnimator.enabled));
        Assert.False(c.flawless || Done.flawless.activeSelf);

        // Skipped ahead: neither record moves, the latest run is not kept, no flawless
        c = Finish("rules-skipped", r => { r.timesCompleted = 1; r.bestTime = Hour; r.skippedAhead = true; });
        // The best time stays at the recorded hour; fewest deaths and the latest time stay unset.
        Assert.Equal((Hour, 0, 0L), (c.bestTime, c.fewestDeaths, c.latestTime));
        Assert.False(Done.deathsBestAnimator.enabled || Done.timeBestAnimator.enabled || Done.flawless.activeSelf || c.flawless);
        Assert.True(Done.skippedAhead.activeSelf);

        // An assist used once in the chapter, even turned off again, takes the flawless away
        Play.ToGame("rules-assisted", 1, Last(1));
        Keys(KeyCode.Escape);
        PauseMenuTests.Choose("Accessibility");
        Choose(PauseMenuAccessibilityPage.instance.selectionGroup, "InfiniteJumps");
        Keys(KeyCode.Return, KeyCode.Escape);
        // The assist is off again by the exit, yet the flawless is still lost.
        Assert.False(State.Current.infiniteJumps);
        IntoTheExit();
        Assert.False(Done.flawless.activeSelf || State.Current.chapters[1].flawless);
        Assert.True(State.Current.chapters[1].timesCompleted == 1 && !Done.lblTimeBest.enabled);
    }

    [Fact]
    public void NextChapterAsksAboutOneInProgressAndTheStoryEndsOnlyInTheMenus()
    {
        Finish("rules-next", r => State.Current.chapters[2].LevelIndex = 1);
        Assert.Equal("NextChapter", Done.selectionGroup.selectedItem.name);
        Keys(KeyCode.Return);
        Assert.Equal(("Chapter 3 In Progress", ButtonModal.instance), (ButtonModal.instance.lblHeader.text, ModalPopup.activePopup));
        // Two steps right reach Cancel.
        Keys(KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Return);      // Cancel: back to the complete screen
        Assert.Equal(Done, ModalPopup.activePopup);
        Play.Frames(30);
        // One step right reaches Start Over, which resets the chapter's highest level.
        Keys(KeyCode.Return, KeyCode.RightArrow, KeyCode.Return);          // Start Over
        InGame(2, 0);
        Assert.Equal(0, State.Current.chapters[2].HighestLevel);

        // The lost levels and the hard chapters lead nowhere: back to the menus, the game counted as completed
        foreach (int chapter in new[] { 6, 7 })
        {
            Finish("rules-end" + chapter, r => { }, chapter);
            Assert.Equal((false, false, true), (Done.nextChapter.activeSelf, Done.continueButton.activeSelf, Done.backToMenu.activeSelf));
            // Finishing either one sets has_completed_game to 1.
            Assert.Equal(("BackToMenu", chapter, 1), (Done.selectionGroup.selectedItem.name, State.Current.ChapterIndex, PlayerPrefs.GetInt("has_completed_game")));
        }
    }

    static int Cursor => (int)typeof(PauseMenuLevelSelect).GetField("cursorAt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PauseMenuLevelSelect.instance);

    [Fact]
    public void TheLevelSelectShowsARowAFrameKeepsTheCursorOnTheGridAndOpensOnlyLevelsReached()
    {
        var levels = LevelData.chapters[0].levels;
        var shipped = levels.ToList();
        while (levels.Count < 12 || levels.Count % 6 > 0) levels.Add(shipped[levels.Count % shipped.Count]);   // full rows of six
        try
        {
            Play.ToGame("rules-select", 0, 0);
            Keys(KeyCode.Escape, KeyCode.DownArrow, KeyCode.DownArrow);
            Assert.Equal("LevelSelect", PauseMenu.instance.mainSelectionGroup.selectedItem.name);
            Play.Press(KeyCode.Return, 1, 0);
            // On the first frame only 5 items show; after that a row is added each frame.
            Assert.Equal(5, PauseMenuTests.Items.Count(i => i.gameObject.activeSelf));
            Play.Frames(levels.Count / 6);
            Assert.Equal(levels.Count, PauseMenuTests.Items.Count(i => i.gameObject.activeSelf));

            Play.Frames(20);
            Keys(KeyCode.UpArrow, KeyCode.LeftArrow);
            // Up and left from the first item stay at 0.
            Assert.Equal(0, Cursor);
            for (int row = 0; row < levels.Count / 6; row++) Keys(KeyCode.DownArrow);
            Assert.Equal(levels.Count - 6, Cursor);                       // the last row stays put
            Assert.True(InstructionWidget.instance.confirmDisabled);
            Keys(KeyCode.Return);
            // Confirm is disabled there, so Return opens nothing.
            Assert.True(ModalPopup.activePopup == null);                  // beyond the level reached
            for (int i = 0; i < 6; i++) Keys(KeyCode.RightArrow);
            // Right stops at the last item rather than wrapping.
            Assert.Equal(levels.Count - 1, Cursor);

            // A completed chapter opens them all; the quick restart point is set here and taken by the Retry key
            State.Current.chapter.timesCompleted = 1;
            // X backs out, so the level select reopens with the chapter now completed.
            Keys(KeyCode.X);
            PauseMenuTests.Choose("LevelSelect");
            Assert.DoesNotContain(PauseMenuTests.Items, i => i.lockSprite.gameObject.activeSelf);
            Keys(KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.R, KeyCode.Return);
            Assert.True(PauseMenuTests.Items[2].quickRestartPoint.gameObject.activeSelf);
            Keys(KeyCode.Escape, KeyCode.R);
            PauseMenuTests.Reloaded();
            // Retry lands on level 2 and counts a death; jumping ahead marks the chapter as
            // skipped.
            Assert.Equal((2, 1), (PlayTests.Level.levelIndex, State.Current.chapter.deaths));
            Assert.True(State.Current.chapter.skippedAhead);
            UserSettings.chapterClock = true;
            Play.Frames(2);
            Assert.Equal(Clocks.instance.redFontMaterial, Clocks.instance.lblChapter.fontMaterial);   // the run no longer counts
        }
        finally { levels.RemoveRange(shipped.Count, levels.Count - shipped.Count); }
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheAssistsLiftDeathsJumpsAndDashesAsTheSaveSays()
    {
        Play.ToGame("rules-assists", 0, 3);
        var p = Player;
        var s = State.Current;
        // Every assist is on at once.
        s.invincibility = s.infiniteJumps = s.infiniteDashes = s.higherJumps = s.higherDoubleJumps = true;
        Hold(KeyCode.LeftArrow, 80);
        Play.Frames(80);
        Assert.True(At.x < 300 && p.state == p.states.regular, "walked over the spikes to " + At);

        Tap(KeyCode.Z);
        Play.Frames(1);
        // The first frame's velocity is the jump strength plus 0.012 plus one frame's gravity,
        // with the assists set above.
        Assert.Equal(p.jumpStrength + 0.012f + p.gravity, p.states.regular.velocity.y, 4);
        for (int jump = 0; jump < 3; jump++)
        {
            // Each jump waits for the fall, so the three extra jumps all happen in the air.
            Play.Until(() => p.states.regular.velocity.y < 0, 60, "the top of a jump");
            Tap(KeyCode.Z);
            Play.Frames(1);
            Assert.True(p.doubleJumpedThisFrame, "jump " + (jump + 2));
        }
        for (int dash = 0; dash < 2; dash++)
        {
            Tap(KeyCode.X);
            // Two dashes follow one another without landing.
            Play.Until(() => p.states.regular.modifier == p.states.regular.modifiers.dash, 5, "dash " + (dash + 1));
            Play.Until(() => p.states.regular.modifier == null, 30, "the end of the dash");
        }

        // Out of a fireball in the air, a jump is a double jump, with the assist's height too
        p.SetState(p.states.fromFireball);
        Tap(KeyCode.Z);
        Play.Frames(1);
        Assert.True(p.doubleJumpedThisFrame);
        Assert.Equal(p.DoubleJumpStrengthAssist, p.states.regular.velocity.y, 4);
        Assert.Empty(Play.Errors);

        // Glass breaks at a touch only with its assist
        var at = LevelData.chapters.Take(13).SelectMany(c => c.levels).First(l => l.layers.Any(y => y.entities.Any(e => e.entityName == "GlassDoor")));
        Play.ToGame("rules-glass", at.chapterIndex, at.chapter.levels.IndexOf(at));
        var glass = UnityEngine.Object.FindObjectOfType<GlassDoor>().GetComponent<TELMEVIO.Body>();
        foreach (bool assist in new[] { false, true })
        {
            State.Current.breakGlassByTouching = assist;
            // 8 pixels left of the glass and 20 above its bottom.
            Player.body.pixelPosition = new Vector2Int(glass.boundingBox.left - 8, glass.boundingBox.bottom + 20);
            Play.Frames(2);
            // The glass's body turns off only with the assist.
            Assert.Equal(!assist, glass.enabled);
        }
    }
}
