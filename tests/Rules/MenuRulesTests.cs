/*
 * Checks the save and unlock rules beneath the menus against real files in a throwaway directory
 * and against the live menu pages. Fresh makes a unique directory with an empty backups folder,
 * and Play.Boot or Play.ToMenus then uses it as the save location. The slot tests write files
 * there before boot and inspect what the loader, SaveToDisk and State.Clear leave behind. The
 * unlock tests edit a State's chapters and gems directly and call LevelData.CheckUnlocks, which
 * does not report an unlock it has already reported. The carousel and popup tests drive
 * ChaptersPageRedesign and ButtonModal with key presses through MenuTests helpers.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The rules under the menus: save slots on disk, unlocks, the chapters the carousel lists.
public class MenuRulesTests
{
    static string Fresh(string name)
    {
        // The first six of the GUID's 32 hex digits keep repeated runs of a test out of each
        // other's folders.
        var dir = Path.Combine(Path.GetTempPath(), "miremex-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
        // CreateDirectory also creates every missing parent, so this one call makes both dir and
        // its backups folder.
        Directory.CreateDirectory(Path.Combine(dir, "backups"));
        return dir;
    }

    static string[] Titles(ChaptersPageRedesign page)
        => page.scroller.GetComponentsInChildren<ChaptersPageRedesignItem>().Select(i => i.lblTitle.text).OrderBy(t => t).ToArray();

    [Fact]
    public void SavesGoThroughATempFileKeepDatedBackupsAndClearingEmptiesTheSlot()
    {
        var dir = Fresh("rules-slots");
        File.WriteAllText(Path.Combine(dir, "slot_3.miremex_temp"), "{\"deaths\":5,\"empty\":false}"); // cut off before the move
        // A truncated JSON file for slot 1 cannot parse. The boot goes on and marks only that slot
        // with error.
        File.WriteAllText(Path.Combine(dir, "slot_1.miremex"), "{\"deaths\":");
        Play.Boot("rules-slots", "Loader", dir);
        // The leftover temp file is adopted as slot 3's save and moved into place under the final
        // name.
        Assert.Equal(5, State.states[3].deaths);
        Assert.True(File.Exists(Path.Combine(dir, "slot_3.miremex")) && !File.Exists(Path.Combine(dir, "slot_3.miremex_temp")));
        Assert.True(State.states[1].error);

        // Selecting an empty slot writes its file at once but makes no backup.
        var s = State.SelectState(2);
        Assert.True(File.Exists(Path.Combine(dir, "slot_2.miremex")));
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "backups")));
        s.deaths = 1;
        s.SaveToDisk();
        // Saving over an existing file puts the old contents, still deaths 0, into backups. The
        // name is the save time as year, month, day, hour, minute and second, then a run of
        // digits, then the slot file name.
        var backup = Assert.Single(Directory.GetFiles(Path.Combine(dir, "backups")));
        Assert.Matches(@"\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d-\d*_slot_2\.miremex$", backup);
        Assert.Contains("\"deaths\":0", File.ReadAllText(backup));

        // Clearing deletes the file and leaves a fresh empty State in slot 2, still current, with
        // chapter 1 unlocked.
        State.Clear(2);
        Assert.False(File.Exists(Path.Combine(dir, "slot_2.miremex")));
        Assert.Same(State.states[2], State.Current);
        Assert.True(State.Current.empty && State.Current.deaths == 0 && State.Current.chapters[0].unlocked);
    }

    [Fact]
    public void EasyModeSlotIsStartedContinuedAndClearedFromItsPage()
    {
        var dir = Play.ToMenus("rules-easy");
        Play.Frames(120);
        Play.Press(KeyCode.Return);
        MenuTests.WaitFor<HomePage>();
        Play.Press(KeyCode.DownArrow);
        Play.Press(KeyCode.Return);
        var page = MenuTests.WaitFor<EasyModePage>();
        // With no easy-mode save, the page offers Start only.
        Assert.True(page.btnStart.activeSelf && !page.btnContinue.activeSelf && !page.btnClear.activeSelf);
        Play.Press(KeyCode.Return);
        var chapters = MenuTests.WaitFor<ChaptersPageRedesign>();
        Assert.True(State.Current.EasyMode);
        // Starting writes easy_mode_0.miremex at once. The chapters page marks the mode in its
        // title and hides the gem count.
        Assert.True(File.Exists(Path.Combine(dir, "easy_mode_0.miremex")));
        Assert.Equal("Select Chapter (Easy Mode)", chapters.lblTitle.text);
        Assert.False(chapters.lblGems.gameObject.activeSelf);

        Play.Press(KeyCode.X);
        MenuTests.WaitFor<EasyModePage>();
        Assert.True(!page.btnStart.activeSelf && page.btnContinue.activeSelf && page.btnClear.activeSelf);
        // Returning with a save present shows Continue and Clear, with the selection on Continue
        // at index 1.
        Assert.Equal(1, page.selectionGroup.selectedIndex);
        Play.Press(KeyCode.DownArrow);
        Play.Press(KeyCode.Return);
        Assert.Equal("Are you sure you want to clear your progress?", MenuTests.WaitFor<ButtonModal>().lblText.text);
        Play.Press(KeyCode.LeftArrow);
        Play.Press(KeyCode.Return);
        // Confirming the modal deletes the easy save, and the page falls back to offering Start.
        Assert.False(File.Exists(Path.Combine(dir, "easy_mode_0.miremex")));
        Assert.True(page.btnStart.activeSelf && !page.btnContinue.activeSelf);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void CleanerDeletesTheFiftyOldestBackupsPastTwoHundred()
    {
        var dir = Fresh("rules-cleaner");
        var backups = Path.Combine(dir, "backups");
        for (int i = 0; i < 260; i++)
        {
            var f = Path.Combine(backups, i.ToString("000") + "_slot_0.miremex");
            File.WriteAllText(f, "{}");
            // File i is dated 260 minus i minutes ago, so 000 is the oldest and name order matches
            // age order.
            File.SetLastWriteTime(f, DateTime.Now.AddMinutes(i - 260));
        }
        // A file without the .miremex extension must survive the clean-up.
        File.WriteAllText(Path.Combine(backups, "notes.txt"), "");
        Play.ToMenus("rules-cleaner", dir);
        var left = Directory.GetFiles(backups, "*.miremex").Select(Path.GetFileName).OrderBy(n => n).ToArray();
        // 260 backups exceed 200, and 260 minus 50 is 210: files 000 to 049 are gone and 050 now
        // comes first.
        Assert.Equal(210, left.Length);
        Assert.Equal("050_slot_0.miremex", left[0]);
        Assert.True(File.Exists(Path.Combine(backups, "notes.txt")));
    }

    [Fact]
    public void HardModeUnlocksOnceForACompletedChapterWithAllItsCubesAndNeverInEasyMode()
    {
        var dir = Play.Boot("rules-hard");
        var s = State.SelectState(0);
        var ch1 = LevelData.chapters[0];
        s.chapters[0].timesCompleted = 1;
        // Completion without the cube unlocks nothing, and so does the cube without completion.
        // Both together are needed.
        Assert.Empty(LevelData.CheckUnlocks());
        s.chapters[0].timesCompleted = 0;
        s.chapters[0].gemsPersistent.Add(ch1.gems[0]);
        Assert.Empty(LevelData.CheckUnlocks());
        s.chapters[0].timesCompleted = 1;
        var u = Assert.Single(LevelData.CheckUnlocks());
        Assert.Same(ch1.hardChapter, u.chapter);
        // Chapter 1 has a single cube, so the unlock reports 1 of 1.
        Assert.Equal((1, 1), (u.cubes, u.cubesTotal));
        // A second check reports nothing, so each unlock is reported once.
        Assert.Empty(LevelData.CheckUnlocks());

        var easy = State.SelectState(4);
        easy.chapters[0].timesCompleted = 1;
        easy.chapters[0].gemsPersistent.Add(ch1.gems[0]);
        // Slot 4, the easy-mode slot, meets the same conditions yet unlocks nothing.
        Assert.Empty(LevelData.CheckUnlocks());

        // Rebooting from the same directory reads the saves back: slot 0 kept the hard chapter
        // unlocked and slot 4 never had it.
        Play.Boot("rules-hard", "Loader", dir);
        Assert.True(State.states[0].chapters[ch1.hardChapter.index].unlocked);
        Assert.False(State.states[4].chapters[ch1.hardChapter.index].unlocked);
    }

    [Fact]
    public void LostLevelsUnlockWithAllCubesOnlyOnceEveryChapterIsOpen()
    {
        Play.Boot("rules-lost");
        var s = State.SelectState(0);
        var lost = LevelData.chapters.Single(c => c.needAllGems);
        // Every real chapter's cubes go into the slot-wide gems list, yet nothing unlocks while
        // those chapters are locked.
        foreach (var c in LevelData.chapters.Take(LevelData.realChapterCount)) s.gems.AddRange(c.gems);
        Assert.Empty(LevelData.CheckUnlocks());
        for (int i = 0; i < LevelData.realChapterCount; i++) s.chapters[i].unlocked = true;
        s.gems.RemoveAt(0);
        // With every chapter open, one missing cube still blocks. Adding it back yields the unlock
        // at 6 of 6.
        Assert.Empty(LevelData.CheckUnlocks());
        s.gems.Add(LevelData.chapters[0].gems[0]);
        var u = Assert.Single(LevelData.CheckUnlocks());
        Assert.Same(lost, u.chapter);
        Assert.Equal((6, 6), (u.cubes, u.cubesTotal));
    }

    [Fact]
    public void CarouselListsTheRealChaptersAndAfterTheCheatCodeLostLevelsAndHardVariants()
    {
        Play.ToMenus("rules-carousel");
        MenuTests.ToSlots();
        Play.Press(KeyCode.Return);
        var page = MenuTests.WaitFor<ChaptersPageRedesign>();
        Assert.Equal(new[] { "Chapter 1", "Chapter 2", "Chapter 3", "Chapter 4", "Chapter 5", "Chapter 6" }, Titles(page));
        // Before the cheat, only the six real chapters are listed and no hard-variant marker
        // shows.
        Assert.DoesNotContain(page.scroller.GetComponentsInChildren<ChaptersPageRedesignItem>(), i => i.extraHard.activeSelf);

        // Ten Up presses in a row trigger the cheat-code modal.
        for (int i = 0; i < 10; i++) Play.Press(KeyCode.UpArrow, 1, 4);
        var modal = MenuTests.WaitFor<ButtonModal>();
        Assert.Equal("Cheat Code Activated", modal.lblHeader.text);
        Play.Press(KeyCode.LeftArrow);
        Play.Press(KeyCode.Return);
        // Afterwards the list has seven titles, the six chapters plus Lost Levels. Every other
        // item shows its hard marker, and every chapter in the slot is unlocked.
        Assert.Equal(7, Titles(page).Length);
        Assert.Contains("Lost Levels", Titles(page));
        Assert.All(page.scroller.GetComponentsInChildren<ChaptersPageRedesignItem>().Where(i => i.lblTitle.text != "Lost Levels"), i => Assert.True(i.extraHard.activeSelf));
        Assert.True(State.Current.chapters.All(c => c.unlocked));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheUnlockPopupShowsTheCubesAndTheHardVariantStartsTheHardChapter()
    {
        Play.ToMenus("rules-hard-start");
        var s = State.states[0];
        // Slot 0 is made non-empty, with chapter 1 completed and its one cube in both the gems and
        // gemsPersistent lists.
        s.empty = false;
        s.chapters[0].timesCompleted = 1;
        s.gems.Add(LevelData.chapters[0].gems[0]);
        s.chapters[0].gemsPersistent.Add(LevelData.chapters[0].gems[0]);
        MenuTests.ToSlots();
        // Entering the slot shows the unlock popup, whose cube label begins with the count held,
        // then rich-text tags, then the total.
        Play.Press(KeyCode.Return);
        var modal = MenuTests.WaitFor<ButtonModal>();
        Assert.Equal("Hard Mode Unlocked", modal.lblHeader.text);
        Assert.Equal("You unlocked Chapter 1 Hard Mode", modal.lblText.text);
        Assert.StartsWith("1 <size=-3><alpha=#aa>/ 1", modal.lblCubes.text);
        Play.Press(KeyCode.Return, 1, 40);
        Assert.False(modal.visible);

        Play.Press(KeyCode.DownArrow);
        Play.Press(KeyCode.Return);
        Play.Until(() => SceneManager.GetActiveScene().name == "Game", 300, "the Game scene");
        // Choosing the hard variant loads the Game scene at the hard chapter's first level.
        Assert.Equal(LevelData.chapters[0].hardChapter.index, State.Current.ChapterIndex);
        Assert.Equal(0, State.Current.LevelIndex);
    }
}
