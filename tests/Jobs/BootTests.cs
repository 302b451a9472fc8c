/*
 * Boots into the menus and checks the loaded chapter data, the save slot's chapter records, how
 * chapters link to their variants, and that the logo page shows before the home page.
 */
using System.Linq;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootReachesTheMenusWithChaptersFromTheData()
    {
        Play.ToMenus("boot");
        Assert.Equal(19, LevelData.chapters.Count);
        Assert.Equal("Chapter1", LevelData.chapters[0].chapterName);
        Assert.True(LevelData.chapters[0].levels.Count > 0);
        Assert.Equal(13, State.states[0].chapters.Count);
        Assert.NotNull(MenuManager.instance);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LogoPage>());
        Assert.Null(UnityEngine.Object.FindObjectOfType<HomePage>());
        // Index 7 is chapter 0's hard variant and index 13 its easy variant. Both are linked by
        // reference, not by copy.
        Assert.Same(LevelData.chapters[0], LevelData.chapters[7].hardModeFor);
        Assert.Same(LevelData.chapters[0], LevelData.chapters[13].easyModeFor);
        Assert.Equal(6, LevelData.gemCount);
        Assert.Empty(Play.Errors);
    }
}
