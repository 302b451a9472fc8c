/*
 * Checks that the menus turn a saved chapter completion into achievement flags in PlayerPrefs, and
 * that the G key clears them again. The test opens the menus, saves a completion to disk and
 * reloads the Menus scene, then checks the flags before and after pressing G.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AchievementTests
{
    [Fact]
    public void MenusUnlockWhatTheSavesEarnThroughGogAndTheGKeyResetsThem()
    {
        Play.ToMenus("achievements");
        Play.Until(() => GameServices.AdaptorReady, 300, "the GOG adaptor ready");
        // G is pressed once at the start, so the flags begin at 0 whatever earlier runs left
        // behind.
        Play.Press(KeyCode.G);
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_chapter1_achieved"));

        // Save slot 2's first chapter gets one completion and is written to disk. Reloading Menus
        // then makes the menus read it from the save.
        State.states[2].chapters[0].timesCompleted = 1;
        State.states[2].SaveToDisk();
        SceneManager.LoadScene("Menus");
        Play.Frames(20);
        Assert.Equal(1, PlayerPrefs.GetInt("achievement_chapter1_achieved"));
        Assert.Equal(1, PlayerPrefs.GetInt("achievement_chapter1_submitted_gog"));
        // Only timesCompleted was set, so the flawless flag must stay 0.
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_chapter1_flawless_achieved"));

        Play.Press(KeyCode.G);
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_chapter1_achieved"));
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_chapter1_submitted_gog"));
        Assert.Empty(Play.Errors);
    }
}
