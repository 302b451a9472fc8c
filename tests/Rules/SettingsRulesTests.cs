/*
 * Runs the game's menus and settings widgets frame by frame and checks the rules behind the
 * settings: shipped defaults and the keys they are saved under, keyboard rebinding limits, the
 * vsync check, resolution confirmation, translation fallback and music sections. Most tests start
 * from OpenSettings or Play.ToMenus under their own name. Passing an earlier PersistentDataPath
 * again reopens the game on the saved prefs, which acts as a next start. The rebinding tests share
 * the Keyboard, KeysOf, Names and Dismiss helpers. Choose, Keys, Page and OpenSettings come from
 * SettingsTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static SettingsTests;
using Type = InputAsset.Input.Type;

public class SettingsRulesTests
{
    [Fact]
    public void AFirstStartHasTheShippedDefaultsAndEachValueIsWrittenUnderItsKey()
    {
        var dir = Play.ToMenus("rules-prefs");
        // Bus volumes are the setting's step over 12, so the default step 7 gives 7/12. The EQ
        // steps map so that 7 gives 0.7 and 10 gives 1, as the end of this test shows.
        Assert.Equal((7 / 12f, 7 / 12f, 0.7f), (RuntimeManager.GetBus("bus:/Music").Volume, RuntimeManager.GetBus("bus:/SFX").Volume, RuntimeManager.StudioSystem.Parameters["MasterBass"]));
        Assert.Equal((7, 7, 7, 7, 7, 7), (UserSettings.masterVolume, UserSettings.sfxVolume, UserSettings.musicVolume, UserSettings.eqBass, UserSettings.eqMid, UserSettings.eqHigh));
        Assert.Equal(new[] { false, true, true, true, false, false, false, true, false, true, false },
            new[] { UserSettings.vSync, UserSettings.blood, UserSettings.cameraShake, UserSettings.flickering, UserSettings.chapterClock, UserSettings.gameClock,
                    UserSettings.quickSkip, UserSettings.deathCounter, UserSettings.debugMode, UserSettings.fullscreenExclusive, UserSettings.runInBackground });
        Assert.Equal((UserSettings.ScaleMode.Stretched, 1f), (UserSettings.scaleMode, UserSettings.screenScale));

        // Each setter saves its value and applies it at once, which is why the bus, the treble
        // parameter and Application are checked after these writes.
        UserSettings.sfxVolume = 3;
        UserSettings.eqHigh = 10;
        UserSettings.cameraShake = false;
        UserSettings.runInBackground = true;
        UserSettings.scaleMode = UserSettings.ScaleMode.Cropped;
        // The raw pref is set directly, but recordInput reads it as true only once debugMode is
        // on.
        PlayerPrefs.SetInt("record_input", 1);
        Assert.False(UserSettings.recordInput); // recording counts only in debug mode
        UserSettings.debugMode = true;
        Assert.True(UserSettings.recordInput);
        PlayerPrefs.Save();
        // Spaces are stripped so each key and value substring matches however the JSON is spaced.
        var prefs = File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")).Replace(" ", "");
        // Booleans are saved as 0 or 1, and the scale mode is saved as its enum name.
        foreach (var kv in new[] { "\"sfx_volume\":3", "\"eq_high\":10", "\"camera_shake\":0", "\"run_in_background\":1", "\"debug_mode\":1", "\"scale_mode\":\"Cropped\"" })
            Assert.Contains(kv, prefs);
        // An SFX step of 3 gives a volume of 3/12, and an eqHigh step of 10 gives a treble of 1.
        Assert.Equal((3 / 12f, 1f, true), (RuntimeManager.GetBus("bus:/SFX").Volume, RuntimeManager.StudioSystem.Parameters["MasterTreble"], Application.runInBackground));
    }

    // Opens the settings and their keyboard page.
    static (SettingsWidget, SettingsWidgetInputPage, SettingsWidgetInputListenerPopup) Keyboard(string name)
    {
        var w = OpenSettings(name);
        Choose(w.mainSelectionGroup, "Keyboard");
        // Inactive children are included because the keyboard page may not be active when it is
        // looked up by name.
        var page = w.GetComponentsInChildren<SettingsWidgetInputPage>(true).First(p => p.name == "Keyboard");
        // The first listener popup found is the one the keyboard rows open.
        return (w, page, w.GetComponentsInChildren<SettingsWidgetInputListenerPopup>(true)[0]);
    }
    /// <summary>
    /// Returns the live key list, so a test can add keys to an action directly without going
    /// through the menu.
    /// </summary>
    static List<KeyCode> KeysOf(Type t) => InputManager.instance.inputs[t].config.keyCodes;
    /// <summary>
    /// Joins the keys with commas in binding order, for example "Z,Space,X".
    /// </summary>
    static string Names(Type t) => string.Join(",", KeysOf(t));

    // Confirms the modal popup once its buttons take clicks.
    static void Dismiss()
    {
        // Waits 20 frames so the modal's buttons accept the Ok press.
        Play.Frames(20);
        Keys(Ok);
        Assert.False(ButtonModal.instance.visible);
    }

    [Fact]
    public void RebindingTakesAKeyFromAnotherGameInputNeverThePauseKeyAndATimeOutBindsNothing()
    {
        var (w, page, popup) = Keyboard("rules-rebind");
        void Bind(Type t, KeyCode key, int at = 10)
        {
            // Finds the row whose label is the translation of "input_" plus the lower-cased type
            // name, then selects it to open the listener.
            page.selectionGroup.selectionItems.Select(s => s.GetComponent<SettingsWidgetInputPageItem>())
                .First(r => r?.label.text == Translator.TranslateUI("input_" + t.ToString().ToLower())).Select();
            // The key lands `at` frames after the listener opens. The 5 extra frames give the
            // listener time to handle it.
            EngineLoop.PressKey(key, Time.frameCount + at);
            Play.Frames(at + 5);
        }
        Bind(Type.PlayerJump, KeyCode.X);
        // X is added after Jump's existing Z and Space, Dash keeps C, and the popup closes.
        Assert.Equal(("Z,Space,X", "C", false), (Names(Type.PlayerJump), Names(Type.PlayerDash), popup.visible));
        Bind(Type.PlayerJump, KeyCode.Return); // a menu key stays the menu's too
        // Return joins Jump's list and still stays in MenuConfirm's list.
        Assert.Equal((KeyCode.Return, true), (KeysOf(Type.PlayerJump).Last(), KeysOf(Type.MenuConfirm).Contains(KeyCode.Return)));
        // Escape is Pause's key, so binding it shows the reserved-key modal and neither list
        // changes.
        Bind(Type.PlayerDash, KeyCode.Escape);
        Assert.Equal(("Oops", "This key is reserved."), (ButtonModal.instance.lblHeader.text, ButtonModal.instance.lblText.text));
        Assert.Equal(("C", "Escape"), (Names(Type.PlayerDash), Names(Type.Pause)));
        Dismiss();
        Assert.True(page.selectionGroup.enabled);

        // Opens the listener on Dash with no real key, then counts the frames until the listener
        // closes by itself.
        Bind(Type.PlayerDash, KeyCode.None, 1);
        int start = Time.frameCount;
        Play.Until(() => !popup.visible, 300, "the listener timing out");
        // K arrives 6 frames later than the measured time-out span, so the listener has given up
        // and Dash keeps only C.
        Bind(Type.PlayerDash, KeyCode.K, Time.frameCount - start + 6);
        Assert.Equal(("C", false, true), (Names(Type.PlayerDash), popup.visible, page.selectionGroup.enabled));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheKeyListFollowsTheSelectionAndAnEmptyActionKeepsThePageOpenUntilTheDefaultsAreBack()
    {
        var (w, page, popup) = Keyboard("rules-keylist");
        var rows = page.selectionGroup.selectionItems;
        // Rows are placed 37 apart by hand. Selecting the 7th row then scrolls the content by 37.
        for (int i = 0; i < rows.Count; i++) rows[i].rectTransform.anchoredPosition = new Vector2(0, -37 * i); // the layout group's work
        Choose(page.selectionGroup, s => s == rows[6], "the 7th row");
        Assert.Equal(37f, page.content.anchoredPosition.y);

        // Jump's two defaults plus three more reach the limit of 5 keys, so selecting Jump shows
        // the limit message instead of listening.
        KeysOf(Type.PlayerJump).AddRange(new[] { KeyCode.A, KeyCode.B, KeyCode.D });
        rows.First(r => r.GetComponent<SettingsWidgetInputPageItem>()?.label.text == "Jump").GetComponent<SettingsWidgetInputPageItem>().Select();
        Assert.Equal("You can assign up to 5 keys to an action.", ButtonModal.instance.lblText.text);
        Dismiss();
        Choose(page.selectionGroup, s => s == rows[0], "Left");
        // Backspace on Left's row removes its keys until the list is empty.
        Play.Press(KeyCode.Backspace, 40, 5);
        Assert.Empty(KeysOf(Type.PlayerLeft));
        // Leaving with an action that has no key shows a message, and the page stays open.
        Keys(KeyCode.Escape);
        Assert.Equal("Please assign a key to every action.", ButtonModal.instance.lblText.text);
        Dismiss();
        Assert.True(page.isActiveAndEnabled);
        // Reset restores every default: Left goes back to one key and Jump to two. Left's saved
        // config string is rewritten too.
        Choose(page.selectionGroup, "Reset");
        Assert.Equal((KeyCode.LeftArrow, 2), (KeysOf(Type.PlayerLeft).Single(), KeysOf(Type.PlayerJump).Count));
        Assert.Contains("276", PlayerPrefs.GetString("input_config_playerleft"));
        // With every action bound again, Escape returns to the main page.
        Keys(KeyCode.Escape);
        Assert.True(Page<SettingsWidgetMainPage>(w).isActiveAndEnabled);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void AnActionBoundOnTheControllerAloneNeedsNoKeyToLeaveTheKeyboardPage()
    {
        var w = OpenSettings("rules-controller-only");
        var skip = InputManager.instance.inputs[Type.Skip];
        var was = skip.mode;
        // Skip is made controller-only with no keys. Its mode is restored in the finally block.
        skip.mode = InputAsset.Input.ConfigurationMode.Controller;
        skip.config.keyCodes.Clear();
        try
        {
            Choose(w.mainSelectionGroup, "Keyboard");
            // A controller-only action is not checked for keys, so Escape leaves without a modal.
            Keys(KeyCode.Escape);
            Assert.False(ButtonModal.instance.visible);
            Assert.True(Page<SettingsWidgetMainPage>(w).isActiveAndEnabled);
        }
        finally { skip.mode = was; }
    }

    [Fact]
    public void VSyncOnStaysOnAsEachFrameWaitsForTheDisplayAndIsReportedFailingWhileF11FailsTheCheck()
    {
        var w = OpenSettings("rules-vsync");
        Choose(w.mainSelectionGroup, "Video");
        var video = Page<SettingsWidgetVideoPage>(w);
        Choose(video.selectionGroup, "VSync"); // the checker times 40 frames at 60 a second
        // The check passes here: the pref and vSyncCount are both 1, and no failure is flagged.
        Play.Frames(60);
        Assert.Equal((1, 1, false), (PlayerPrefs.GetInt("v_sync"), QualitySettings.vSyncCount, UserSettings.vSyncFailed));
        // F11 is held for 200 frames, long enough to span a whole check.
        EngineLoop.PressKey(KeyCode.F11, Time.frameCount + 1, 200); // a dev build's key to fail the check
        Play.Until(() => video.vsyncFailed1.activeSelf, 600, "vsync reported failing");
        // After a failed check the pref stays 1, but vSyncCount drops to 0. Only the first warning
        // object is shown.
        Assert.Equal((1, 0, false), (PlayerPrefs.GetInt("v_sync"), QualitySettings.vSyncCount, video.vsyncFailed2.activeSelf));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void AChosenResolutionIsKeptWhenConfirmedOrTheOldSizeAndModeComeBackAndTheSizeAndWindowedModeAreThereAtTheNextStart()
    {
        var w = OpenSettings("rules-resolution");
        var dir = EngineLoop.PersistentDataPath;
        Choose(w.mainSelectionGroup, "Video");
        var video = Page<SettingsWidgetVideoPage>(w);
        Choose(video.selectionGroup, "FullscreenMode"); // borderless
        Assert.Equal(("1920x1080", FullScreenMode.FullScreenWindow), (video.resolutionLabel.text, Screen.fullScreenMode));
        Choose(video.selectionGroup, "Resolution");
        var res = Page<SettingsWidgetResolutionsPage>(w);
        // Strips the colour tag around the x, so labels read "1920x1080". The Back item has no
        // resolution item and yields null.
        string label(SelectionItem s) => s.GetComponent<SettingsWidgetResolutionsPageItem>()?.label.text.Replace("<color=#ffffff99>x</color>", "x");
        Assert.Equal(new[] { "1920x1080", "1600x900", "1280x720", null }, res.selectionGroup.selectionItems.Select(label));
        Choose(res.selectionGroup, s => label(s) == "1280x720", "1280x720");
        // The size is applied at once while the Confirm Resolution modal asks whether to keep it.
        Assert.Equal((1280, "Confirm Resolution"), (Screen.width, ButtonModal.instance.lblHeader.text));
        Play.Frames(20);
        Keys(Ok); // No is chosen
        // Declining brings back both the old size and the borderless mode.
        Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
        Choose(res.selectionGroup, s => label(s) == "1280x720", "1280x720");
        Play.Frames(20);
        // Left moves to Yes and Ok confirms, which saves the size and moves the check mark to that
        // row only.
        Keys(Left, Ok);
        Assert.Equal((1280, 720), (PlayerPrefs.GetInt("fullscreen_width"), PlayerPrefs.GetInt("fullscreen_height")));
        Assert.Equal(new[] { "1280x720" }, res.selectionGroup.selectionItems.Where(s => s.GetComponent<SettingsWidgetResolutionsPageItem>()?.check.activeSelf == true).Select(label));
        Choose(res.selectionGroup, "Back");
        Choose(video.selectionGroup, "Fullscreen");
        // Turning Fullscreen off switches the screen to Windowed.
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);

        PlayerPrefs.Save(); // the next start: prefs written at quit, a fresh player's screen
        // Resets the screen as a fresh player would start, so only the saved prefs can restore
        // windowed 1280x720.
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow, 60);
        w = OpenSettings("rules-resolution", dir);
        Choose(w.mainSelectionGroup, "Video");
        Assert.Equal(("Off", FullScreenMode.Windowed, 1280, 720), (Page<SettingsWidgetVideoPage>(w).togglerFullscreen.label.text, Screen.fullScreenMode, Screen.width, Screen.height));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TranslationFallsBackToTheDefaultThenTheKeyAndFillsTheReplacements()
    {
        Play.ToMenus("rules-translate");
        var three = new List<string> { "3" };
        // A known key's text has &0; replaced by the first replacement. An unknown key falls back
        // to the given default and, without one, to the key itself.
        Assert.Equal(("Slot 3", "Default", "no_such_key"), (Translator.TranslateUI("slot_nr", "Slot &0;", three), Translator.TranslateUI("no_such_key", "Default"), Translator.TranslateUI("no_such_key")));
        // Dialog and UI keys are looked up separately, so a dialog key is unknown to TranslateUI.
        Assert.Equal(("I thought I died.", "i_thought_i_died"), (Translator.TranslateDialog("i_thought_i_died"), Translator.TranslateUI("i_thought_i_died")));
        Translator.Lang = Translator.Language.German;
        // German text carries its prefix, and a null replacement leaves &0; in place.
        Assert.Equal(("[German] Slot 3", "[German] Slot &0;"), (Translator.TranslateUI("slot_nr", null, three), Translator.TranslateUI("slot_nr", null, new List<string> { null })));
        // Setting Lang saves it under "language".
        Assert.Equal("German", PlayerPrefs.GetString("language"));
        PlayerPrefs.SetString("language", "French"); // defined, not offered
        PlayerPrefs.Save();
        Play.ToMenus("rules-translate", EngineLoop.PersistentDataPath);
        // At the next start the saved language is not offered, so English is used.
        Assert.Equal((Translator.Language.English, "Slot 3"), (Translator.Lang, Translator.TranslateUI("slot_nr", null, three)));
    }

    [Fact]
    public void TheSongGoesOnThroughHigherSectionsRestartsOnALowerOneAndSwitchesWithTheLevel()
    {
        Play.ToMenus("rules-music");
        Play.Frames(3);
        var songs = FModMusicPlayer.songs;
        int starts(int i) => songs[i].Starts;
        Assert.Equal(PLAYBACK_STATE.PLAYING, songs[0].PlaybackState);
        int s1 = starts(1);
        // Switching to song 1 stops song 0. Moving on to a higher section keeps song 1 playing and
        // starts it only once.
        FModMusicPlayer.PlaySong(1, 0);
        FModMusicPlayer.PlaySong(1, 2);
        Assert.Equal((PLAYBACK_STATE.STOPPED, PLAYBACK_STATE.PLAYING, 1, 2f), (songs[0].PlaybackState, songs[1].PlaybackState, starts(1) - s1, songs[1].Parameters["Section"]));
        // Going back to a lower section restarts the song, so its start count grows to 2 and
        // Section becomes 1.
        FModMusicPlayer.PlaySong(1, 1);
        Assert.Equal((PLAYBACK_STATE.PLAYING, 2, 1f), (songs[1].PlaybackState, starts(1) - s1, songs[1].Parameters["Section"]));

        FModMusicPlayer.PlaySong(9, 1); // the boss loop, its second section
        FModMusicPlayer.PlaySong(-1);
        FModMusicPlayer.PlaySong(0, 0); // back to the menu song
        // Playing the menu song again leaves songs 1 and 9 stopped and song 0 playing.
        Assert.Equal((PLAYBACK_STATE.STOPPED, PLAYBACK_STATE.STOPPED, PLAYBACK_STATE.PLAYING), (songs[1].PlaybackState, songs[9].PlaybackState, songs[0].PlaybackState));
        // Stop halts every song, not only the current one.
        FModMusicPlayer.Stop();
        Assert.All(songs, s => Assert.Equal(PLAYBACK_STATE.STOPPED, s.PlaybackState));
    }
}
