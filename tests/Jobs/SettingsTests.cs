/*
 * Drives the settings widget from the keyboard and checks what each page shows and what it leaves
 * in the FMOD buses, PlayerPrefs, UserSettings and the input map. Keys and Choose are shared steps
 * that other test classes import statically: Keys sends one key at a time, and Choose presses down
 * until a predicate holds on the selected item, then confirms. OpenSettings must run before any
 * page is touched. The persistence test calls it a second time with the first run's data folder to
 * start over on the same saved prefs. The later tests also use Choose on the language page and the
 * pause menu.
 */
using System;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class SettingsTests
{
    internal const KeyCode Left = KeyCode.LeftArrow, Ok = KeyCode.Return;

    /// <summary>
    /// One Play.Press call per key, with the same 1 and 20 arguments, in the order given.
    /// </summary>
    internal static void Keys(params KeyCode[] keys) { foreach (var k in keys) Play.Press(k, 1, 20); }

    // Moves down the group with the keys until the item is selected, then confirms it.
    internal static void Choose(SelectionGroup g, Func<SelectionItem, bool> item, string what)
    {
        // The predicate is checked before each press, so an item that is already selected gets no
        // DownArrow. The 12-press cap stops the loop when the item is never reached.
        for (int i = 0; i < 12 && !item(g.selectedItem); i++) Keys(KeyCode.DownArrow);
        // The assert comes before the confirm, so a miss names the item that could not be reached
        // instead of confirming whatever is selected.
        Assert.True(item(g.selectedItem), what + " selected");
        Keys(Ok);
    }
    /// <summary>
    /// Matches the item's GameObject name, not its displayed text, and the same name labels a
    /// failure.
    /// </summary>
    internal static void Choose(SelectionGroup g, string name) => Choose(g, s => s.name == name, name);
    /// <summary>
    /// Takes the first SelectionGroup under the page, which is how pages without a selectionGroup
    /// field, such as the Other page, are driven.
    /// </summary>
    internal static SelectionGroup Group(Component page) => page.GetComponentInChildren<SelectionGroup>();
    /// <summary>
    /// Passing true includes inactive children, so a page can be fetched before it is shown. Index
    /// 0 throws when the widget has no such page.
    /// </summary>
    internal static T Page<T>(SettingsWidget w) where T : SettingsWidgetPage => w.GetComponentsInChildren<T>(true)[0];

    // Boots to the menus, confirms the logo and chooses Settings on the home page.
    internal static SettingsWidget OpenSettings(string name, string dir = null)
    {
        // dir is null for a fresh run, and the persistence test passes the earlier run's folder.
        Play.ToMenus(name, dir);
        Play.Frames(120);
        Keys(Ok);
        var home = MenuManager.instance.GetComponentsInChildren<HomePage>(true)[0];
        // The home page is searched with inactive children included because it is not yet active
        // when the logo is confirmed. Until gives up after 120 frames.
        Play.Until(() => home.isActiveAndEnabled, 120, "the home page");
        Play.Frames(20);
        Choose(Group(home), "Settings");
        var w = UnityEngine.Object.FindObjectOfType<SettingsWidget>();
        // Checks both that a widget exists and that its main page is the one showing, so later
        // Choose calls start from mainSelectionGroup.
        Assert.True(w != null && Page<SettingsWidgetMainPage>(w).isActiveAndEnabled, "the settings open");
        return w;
    }

    [Fact]
    public void EachPageChangesWhatItSaysAndTheValuesAreReadBackAtTheNextStart()
    {
        var w = OpenSettings("settings-pages");
        // Kept so the second OpenSettings below reads the prefs this run writes.
        var dir = EngineLoop.PersistentDataPath;
        Choose(w.mainSelectionGroup, "Audio");
        var audio = Page<SettingsWidgetAudioPage>(w);
        Keys(Left, Left);
        // Two Left presses leave the master at 5.
        Assert.Equal("5", audio.master.label.text);
        // The root bus volume is the label value over 12, so 5 gives about 0.4167.
        Assert.Equal(5 / 12f, RuntimeManager.GetBus("bus:/").Volume);
        Choose(audio.selectionGroup, "Back");

        Choose(w.mainSelectionGroup, "Video");
        var video = Page<SettingsWidgetVideoPage>(w);
        Choose(video.selectionGroup, "ScaleMode");
        Choose(video.selectionGroup, "Blood");
        // Confirming a toggler flips it once: ScaleMode now reads Pixel Perfect and Blood reads
        // Off.
        Assert.Equal(new[] { "Pixel Perfect", "Off" }, new[] { video.togglerScaleMode.label.text, video.togglerBlood.label.text });
        Choose(video.selectionGroup, "Back");

        Choose(w.mainSelectionGroup, "Other");
        var other = Page<SettingsWidgetOtherPage>(w);
        Choose(Group(other), "ChapterClock");
        Choose(Group(other), "Deaths");
        Assert.Equal(new[] { "On", "Off" }, new[] { other.togglerChapterClock.label.text, other.togglerDeaths.label.text });
        Choose(Group(other), "Back");

        Choose(w.mainSelectionGroup, "Keyboard");
        // Chosen by GameObject name among all the input pages, including the inactive ones.
        var keyboard = w.GetComponentsInChildren<SettingsWidgetInputPage>(true).First(p => p.name == "Keyboard");
        // The jump row is matched by its label. Rows without the item component give null and
        // never match.
        Choose(keyboard.selectionGroup, s => s.GetComponent<SettingsWidgetInputPageItem>()?.label.text == "Jump", "Jump");
        Keys(KeyCode.J, KeyCode.Escape);
        // 106 is Unity's KeyCode value for J, so the saved jump config now holds J.
        Assert.Contains("106", PlayerPrefs.GetString("input_config_playerjump"));
        // A raw J press one frame ahead proves that the new binding is live in InputManager
        // without a restart.
        EngineLoop.PressKey(KeyCode.J, Time.frameCount + 1);
        Play.Frames(1);
        Assert.True(InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump].pressedThisFrame, "J jumps");
        Assert.Empty(Play.Errors);

        // The next start: prefs written at quit, a fresh FMOD.
        PlayerPrefs.Save();
        // With every bus back at 1, a 5/12 volume after the restart can only come from the saved
        // prefs.
        foreach (var bus in new[] { "bus:/", "bus:/Music", "bus:/SFX" }) RuntimeManager.GetBus(bus).setVolume(1);
        w = OpenSettings("settings-pages", dir);
        Assert.Equal(5 / 12f, RuntimeManager.GetBus("bus:/").Volume);
        // The tuple is ordered blood, scale mode, chapter clock, death counter.
        Assert.Equal((false, UserSettings.ScaleMode.Cropped, true, false), (UserSettings.blood, UserSettings.scaleMode, UserSettings.chapterClock, UserSettings.deathCounter));
        Assert.Contains(KeyCode.J, InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump].config.keyCodes);
        Choose(w.mainSelectionGroup, "Audio");
        // The label is read only after the audio page is opened again.
        Assert.Equal("5", Page<SettingsWidgetAudioPage>(w).master.label.text);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ChoosingALanguageRetranslatesTheScreenTheFontAndTheChapterNames()
    {
        var w = OpenSettings("settings-language");
        var main = Page<SettingsWidgetMainPage>(w);
        // Reads the TextMeshProUGUI on the same object as the first Translator under a page.
        TextMeshProUGUI title(Component page) => page.GetComponentsInChildren<Translator>(true)[0].GetComponent<TextMeshProUGUI>();
        Assert.Equal(("Settings", "English", "Chapter 1"), (title(main).text, main.lblLanguage.text, LevelData.chapters[0].niceName));
        Choose(w.mainSelectionGroup, "Language");
        var langs = Page<SettingsWidgetLanguagesPage>(w);
        Choose(langs.selectionGroup, s => s.GetComponent<SettingsWidgetLanguagesPageItem>()?.label.text == "Русский", "Russian");
        // In this run a translated string reads as the English text prefixed with the language in
        // brackets.
        Assert.Equal("[Russian] Language", langs.title.GetComponent<TextMeshProUGUI>().text);
        // Chapter names are translated again as soon as the language is chosen, before the page is
        // left.
        Assert.Equal(("[Russian] Chapter 1", "[Russian] The Lost Levels"), (LevelData.chapters[0].niceName, LevelData.chapters[6].niceNameLong));
        // The choice is written to PlayerPrefs at once, under language.
        Assert.Equal("Russian", PlayerPrefs.GetString("language"));
        Choose(langs.selectionGroup, "Back");
        Assert.Equal(("[Russian] Settings", "Русский"), (title(main).text, main.lblLanguage.text));
        // Both labels switch to the Cyrillic font, and choosing English again returns them to
        // Base.
        Assert.Equal(("Cyrillic", "Cyrillic"), (title(main).font.name, main.lblLanguage.font.name));

        Choose(w.mainSelectionGroup, "Language");
        Choose(langs.selectionGroup, s => s.GetComponent<SettingsWidgetLanguagesPageItem>()?.label.text == "English", "English");
        Choose(langs.selectionGroup, "Back");
        Assert.Equal(("Settings", "Base", "Base"), (title(main).text, title(main).font.name, main.lblLanguage.font.name));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void InAnotherLanguageTheChapterCardTheTransitionThePauseMenuAndTheDashBubbleReadInIt()
    {
        Play.ToMenus("settings-language-screens");
        // The language is set directly on Translator after the menus load, not through the
        // settings page.
        Translator.Lang = Translator.Language.Spanish;
        MenuTests.ToSlots();
        Play.Press(KeyCode.Return);
        // Single fails unless exactly one card has its button container active.
        var card = MenuTests.WaitFor<ChaptersPageRedesign>().GetComponentsInChildren<ChaptersPageRedesignItem>().Single(c => c.buttonContainer.activeSelf);
        string[] Read(Component c) => c.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();
        Assert.Equal(new[] { "[Spanish] Start" }, Read(card.buttonContainer.transform));
        Play.Press(KeyCode.Return);
        // Read straight after the confirm, while the transition's loading group is still showing.
        Assert.Equal(new[] { "[Spanish] Loading" }, Read(Transition.instance.loadingGroup));
        Play.Until(() => PlayTests.Level != null, 300, "the Game scene");
        Play.Frames(10);
        Keys(KeyCode.Escape);
        // All seven pause entries, in menu order, carry the Spanish prefix.
        Assert.Equal(new[] { "Resume", "Retry", "Level Select", "Restart Chapter", "Settings", "Accessibility", "Back to Menu" }.Select(t => "[Spanish] " + t), Read(PauseMenu.instance.mainSelectionGroup));
        Keys(KeyCode.Escape);
        DashInstructions.Show(false);
        Assert.Equal("[Spanish] Press Dash to dash", DashInstructions.instance.label.text);
    }

    [Fact]
    public void TheLevelPlaysItsSongAndSectionEventsPlayTheirSoundsAndPausingRunsTheSnapshot()
    {
        var songs = FModMusicPlayer.songs;
        Play.ToGame("settings-sound", 0, 0);
        // Entering chapter 0 level 0 leaves song 0 stopped and song 1 playing with its Section
        // parameter at 0.
        Assert.Equal((PLAYBACK_STATE.STOPPED, PLAYBACK_STATE.PLAYING, 0f), (songs[0].PlaybackState, songs[1].PlaybackState, songs[1].Parameters["Section"]));
        // Start counts are taken now, so the later asserts measure differences, not totals.
        int starts = songs[1].Starts, jumps = FmodSoundPlayer.jump.Starts;
        Keys(KeyCode.Z);
        Assert.Equal(jumps + 1, FmodSoundPlayer.jump.Starts);
        EngineLoop.PressKey(KeyCode.RightArrow, Time.frameCount + 1, 300);
        Play.Until(() => UnityEngine.Object.FindObjectOfType<Miremex.LevelManager>().levelIndex == 1, 300, "the next level");
        // The level change moves Section to 1 without starting the song again.
        Assert.Equal((PLAYBACK_STATE.PLAYING, 1f, starts), (songs[1].PlaybackState, songs[1].Parameters["Section"], songs[1].Starts));

        int pauses = FmodSoundPlayer.pause.Starts;
        Keys(KeyCode.Escape);
        // Pausing plays the snapshot and the pause sound once and sets timeScale to 0.
        Assert.Equal((PLAYBACK_STATE.PLAYING, pauses + 1, 0f), (FModMusicPlayer.snapshotPaused.PlaybackState, FmodSoundPlayer.pause.Starts, Time.timeScale));
        var pause = PauseMenu.instance;
        Choose(pause.mainSelectionGroup, "Settings");
        var w = pause.GetComponentInChildren<SettingsWidget>();
        Choose(w.mainSelectionGroup, "Audio"); // heard unfiltered while the volumes change
        // Opening the audio page stops the snapshot, and leaving that page plays it again.
        Assert.Equal(PLAYBACK_STATE.STOPPED, FModMusicPlayer.snapshotPaused.PlaybackState);
        Choose(Page<SettingsWidgetAudioPage>(w).selectionGroup, "Back");
        Assert.Equal(PLAYBACK_STATE.PLAYING, FModMusicPlayer.snapshotPaused.PlaybackState);
        Choose(w.mainSelectionGroup, "Back");
        Choose(pause.mainSelectionGroup, "Resume");
        // Resume stops the snapshot and restores timeScale to 1.
        Assert.Equal((PLAYBACK_STATE.STOPPED, 1f), (FModMusicPlayer.snapshotPaused.PlaybackState, Time.timeScale));
        Assert.Empty(Play.Errors);
    }
}
