/*
 * Boots the Menus scene and steers it with scripted key presses and clicks. It covers the
 * first-launch language choice, the Home page, the save slots with their progress and clearing,
 * the chapter select, the pointer and the debug-mode switch. Shown finds a page by type, and
 * WaitFor waits for it and then gives its items frames before they take input; ToSlots chains
 * these from the logo to the slots. Save states are edited and written to disk before the pages
 * that read them are opened.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// J2-J4 through the Menus scene and the keys: Return confirms, X goes back, Backspace clears, arrows move.
public class MenuTests
{
    internal static T Shown<T>() where T : Object => Object.FindObjectOfType<T>();

    // Waits for a page (or popup) to show, then lets its items wake (their input is held back for 0.3 s).
    internal static T WaitFor<T>() where T : Object
    {
        // Waits up to 300 frames for the page to exist, with the type's name describing the wait.
        Play.Until(() => Shown<T>() != null, 300, typeof(T).Name);
        Play.Frames(25);
        return Shown<T>();
    }

    // Logo (after its delay) → Home → Start → the save slots.
    internal static SaveGamePage ToSlots()
    {
        // The logo takes no input for its first frames, so Return comes after 120 of them.
        Play.Frames(120);
        Play.Press(KeyCode.Return);
        WaitFor<HomePage>();
        Play.Press(KeyCode.Return);
        return WaitFor<SaveGamePage>();
    }

    [Fact]
    public void FirstLaunchAsksForTheLanguageThenHomeOpensTheSlotsGoesBackAndQuits()
    {
        var culture = CultureInfo.CurrentUICulture;
        // A German UI culture makes the first launch offer German as the other language; it is
        // restored in finally because the setting is process-wide.
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        try
        {
            Play.ToMenus("menu-nav");
            var logo = Shown<LogoPage>();
            Assert.True(logo.languageSelect.activeSelf);
            Assert.False(logo.confirm.gameObject.activeSelf);
            Assert.Equal("Deutsch", logo.lblOtherLanguage.text);
            Play.Frames(120);
            // Down then Return picks German, which is stored in PlayerPrefs and shown in the
            // labels with a bracketed prefix.
            Play.Press(KeyCode.DownArrow);
            Play.Press(KeyCode.Return);
            var home = WaitFor<HomePage>();
            Assert.Equal("German", PlayerPrefs.GetString("language"));
            Assert.False(home.recordings.activeSelf);
            Assert.Equal("[German] Start", home.selectionGroup.selectedItem.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

            Play.Press(KeyCode.Return);
            WaitFor<SaveGamePage>();
            Play.Press(KeyCode.X);
            WaitFor<HomePage>();
            // Three steps down from Start reach Quit.
            for (int i = 0; i < 3; i++) Play.Press(KeyCode.DownArrow);
            Assert.Equal("Quit", home.selectionGroup.selectedItem.name);
            Play.Press(KeyCode.Return, 1, 30);
            Assert.True(EngineLoop.Quit);
            Assert.Empty(Play.Errors);
        }
        finally { CultureInfo.CurrentUICulture = culture; }
    }

    [Fact]
    public void SlotsShowProgressClearOnlyAfterConfirmationAndAnEmptySlotIsSavedAtOnce()
    {
        var dir = Play.ToMenus("menu-slots");
        // Slot one is marked used, with chapter one finished once, and written before the menus
        // read it.
        var used = State.states[0];
        used.empty = false;
        used.chapters[0].timesCompleted = 1;
        used.SaveToDisk();
        var page = ToSlots();
        var slot1 = page.items[0];
        // Progress is the finished chapter's levels over all levels of the first six chapters, cut
        // to two decimals: for example, 0.123456 gives floor(1234.56)/100, which is 12.34%.
        float done = LevelData.chapters[0].levels.Count / (float)LevelData.chapters.Take(6).Sum(c => c.levels.Count);
        Assert.Equal(Mathf.Floor(done * 10000) / 100f + "%", slot1.lblProgress.text);
        Assert.True(slot1.progressContainer.activeSelf && !slot1.emptyContainer.activeSelf);
        Assert.True(page.items[1].emptyContainer.activeSelf);

        // Backspace on the selected slot asks before clearing it.
        Play.Press(KeyCode.Backspace);
        Assert.True(WaitFor<ButtonModal>().visible);
        Play.Press(KeyCode.Return); // "No" is preselected
        Assert.False(ButtonModal.instance.visible);
        Assert.True(File.Exists(Path.Combine(dir, "slot_0.miremex")));

        Play.Frames(20);
        Play.Press(KeyCode.Backspace);
        WaitFor<ButtonModal>();
        // Left moves to Yes; only this confirmation deletes the file and empties the slot.
        Play.Press(KeyCode.LeftArrow);
        Play.Press(KeyCode.Return);
        Assert.False(File.Exists(Path.Combine(dir, "slot_0.miremex")));
        Assert.True(State.states[0].empty && slot1.emptyContainer.activeSelf);

        Play.Frames(20);
        // Choosing an empty slot makes it current and writes its file at once, before any play.
        Play.Press(KeyCode.DownArrow);
        Play.Press(KeyCode.Return);
        WaitFor<ChaptersPageRedesign>();
        Assert.Same(State.states[1], State.Current);
        Assert.True(File.Exists(Path.Combine(dir, "slot_1.miremex")));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ChapterSelectShowsTheSaveLocksUnreachedChaptersAndStartsTheSavedLevel()
    {
        Play.ToMenus("menu-chapters");
        var s = State.states[0];
        s.empty = false;
        s.chapters[0].timesCompleted = 1;
        // Chapter two is set to be in progress at level index 1 with three deaths, and is made the
        // current chapter.
        s.chapters[1].unlocked = true;
        s.chapters[1].inProgress = true;
        s.chapters[1].LevelIndex = 1;
        s.chapters[1].deaths = 3;
        s.ChapterIndex = 1;
        s.SaveToDisk();
        ToSlots();
        Play.Press(KeyCode.Return);
        var page = WaitFor<ChaptersPageRedesign>();
        Assert.Equal("3", page.lblDeathsCurrent.text);
        Assert.Equal("Current", page.lblCurrent.text);

        // Right moves to chapter three, which was never reached, so confirm is disabled and Return
        // leaves the Menus scene in place.
        Play.Press(KeyCode.RightArrow, 1, 60);
        Assert.True(InstructionWidget.instance.confirmDisabled);
        Play.Press(KeyCode.Return, 1, 60);
        Assert.Equal("Menus", SceneManager.GetActiveScene().name);

        // Back on chapter two, Return resumes the saved level index 1 in the Game scene.
        Play.Press(KeyCode.LeftArrow, 1, 60);
        Play.Press(KeyCode.Return);
        Play.Until(() => SceneManager.GetActiveScene().name == "Game", 300, "the Game scene");
        Assert.Equal(1, State.Current.ChapterIndex);
        Assert.Equal(1, State.Current.LevelIndex);
    }

    [Fact]
    public void ThePointerSelectsAHomeButtonAndItsClickOpensThePage()
    {
        Play.ToMenus("menu-pointer");
        Play.Frames(120);
        Play.Press(KeyCode.Return);
        var home = WaitFor<HomePage>();
        Assert.Equal("Start", home.selectionGroup.selectedItem.name);
        // A click on Settings both selects that button and opens its page.
        Play.Keys("1 Click Canvas/Pages/Home/Buttons/Settings");
        Assert.Equal("Settings", home.selectionGroup.selectedItem.name);
        Assert.True(Shown<SettingsWidget>() != null);
    }

    [Fact]
    public void FiveQuickClicksOnTheVersionTurnDebugModeOnAndHomeThenOffersTheRecordings()
    {
        var w = SettingsTests.OpenSettings("menu-debug-clicks");
        const string version = " Click Canvas/Pages/Settings/Settings/Main/Version";
        // Four clicks do not yet turn debug mode on; a fifth click right after them does, with a
        // toast, and Home then offers the Recordings page.
        Play.Keys("1" + version, "5" + version, "9" + version, "13" + version);
        Assert.False(UserSettings.debugMode);
        Play.Keys("1" + version);
        Assert.True(UserSettings.debugMode);
        Assert.Equal("Debug Mode Enabled", Toast.instance.label.text);
        SettingsTests.Choose(w.mainSelectionGroup, "Back");
        WaitFor<HomePage>();
        Play.Keys("1 Click Canvas/Pages/Home/Buttons/Recordings");
        Assert.True(WaitFor<RecordingsPage>().isActiveAndEnabled);
    }
}
