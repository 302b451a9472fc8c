// The settings widget as the Menus scene and the pause menu hold it: the pages the code finds by name
// ("Main", "Audio", "Video", "Resolutions", "Keyboard", "Controller", "Languages", "Other"), their items,
// steppers and togglers with the listeners the scene sets, and the key listener popup.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // Builds the widget under parent; the caller wires OnClose (and gameMode in the pause menu).
        public static global::SettingsWidget SettingsWidget(Transform parent)
        {
            // The root is built inactive and only activated at the end, after every page under it
            // has been switched off, so the finished widget starts with no page active.
            var root = Ui("Settings", parent, false);
            var w = root.AddComponent<global::SettingsWidget>();
            var r = root.transform;

            // SwPage returns the page component and, through out, its item group; rows go under
            // the group, and extras such as version or warning texts go under the page.
            var main = SwPage<SettingsWidgetMainPage>("Main", r, "settings", out var mainGroup);
            // The widget and its main page share the same group object.
            main.selectionGroup = w.mainSelectionGroup = mainGroup;
            var mg = mainGroup.transform;
            // The Language row's GameObject is kept on the page, and its Value text child becomes
            // lblLanguage.
            main.language = SwButton("Language", mg, "language", () => w.ShowPage("Languages")).gameObject;
            main.lblLanguage = SwText("Value", main.language.transform);
            SwButton("Audio", mg, "audio", () => w.ShowPage("Audio"));
            SwButton("Video", mg, "video", () => w.ShowPage("Video"));
            main.btnKeyboard = SwButton("Keyboard", mg, "keyboard", () => w.ShowPage("Keyboard")).gameObject;
            SwButton("Controller", mg, "controller", () => w.ShowPage("Controller"));
            SwButton("Other", mg, "other", () => w.ShowPage("Other"));
            // Back on the main page closes the whole widget and plays no button sound.
            SwButton("Back", mg, "back", w.Close, FmodSoundPlayer.ButtonSounds.None);
            main.lblVersion = SwText("Version", main.transform);
            // Each pointer click on the version label calls DebugClick through an EventTrigger
            // entry on that label.
            var debugClick = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick }; // five clicks: debug mode
            debugClick.callback.AddListener(main.DebugClick);
            main.lblVersion.gameObject.AddComponent<EventTrigger>().triggers.Add(debugClick);

            var audio = SwPage<SettingsWidgetAudioPage>("Audio", r, "audio", out var audioGroup);
            audio.selectionGroup = audioGroup;
            // Each stepper runs from 0 to 10 and starts at 7 (see SwStepper); the page's setter
            // receives each new int.
            audio.master = SwStepper("Master", audioGroup.transform, "master_volume", audio.SetMasterVolume);
            audio.music = SwStepper("Music", audioGroup.transform, "music_volume", audio.SetMusicVolume);
            audio.sfx = SwStepper("SFX", audioGroup.transform, "sfx_volume", audio.SetSFXVolume);
            audio.bass = SwStepper("Bass", audioGroup.transform, "eq_bass", audio.SetBass);
            audio.mid = SwStepper("Mid", audioGroup.transform, "eq_mid", audio.SetMid);
            audio.high = SwStepper("High", audioGroup.transform, "eq_high", audio.SetHigh);
            SwButton("Reset", audioGroup.transform, "reset_to_defaults", audio.Reset);
            // Back on each sub-page returns to Main with the Back sound; only the Resolutions page
            // returns to Video instead.
            SwButton("Back", audioGroup.transform, "back", () => w.ShowPage("Main"), FmodSoundPlayer.ButtonSounds.Back);

            var video = SwPage<SettingsWidgetVideoPage>("Video", r, "video", out var videoGroup);
            video.selectionGroup = videoGroup;
            var vg = videoGroup.transform;
            video.togglerFullscreen = SwToggler("Fullscreen", vg, "fullscreen", video.ToggleFullscreen);
            // The Resolution row opens the Resolutions page, and its Value child becomes the
            // page's resolutionLabel.
            var btnRes = SwButton("Resolution", vg, "resolution", () => w.ShowPage("Resolutions"));
            video.btnResolutions = btnRes.gameObject;
            video.resolutionLabel = SwText("Value", btnRes.transform);
            // A toggler can show its own value keys; here exclusive and borderless replace
            // toggle_on and toggle_off.
            video.togglerFullScreenMode = SwToggler("FullscreenMode", vg, "fullscreen_mode", video.ToggleFullscreenExclusive, "exclusive", "borderless");
            video.togglerVsync = SwToggler("VSync", vg, "vsync", video.ToggleVSync);
            video.togglerScaleMode = SwToggler("ScaleMode", vg, "scale_mode", video.ToggleScaleMode, "stretched", "cropped");
            video.togglerBlood = SwToggler("Blood", vg, "blood", video.ToggleBlood);
            video.cameraShake = SwToggler("CameraShake", vg, "camera_shake", video.ToggleCameraShake);
            video.togglerFlickering = SwToggler("Flickering", vg, "flickering", video.ToggleFlickering);
            SwButton("Back", vg, "back", () => w.ShowPage("Main"), FmodSoundPlayer.ButtonSounds.Back);
            // The two vsync warnings sit on the page, outside the group, so they are plain texts
            // and not selectable rows.
            video.vsyncFailed1 = SwLabel("VSyncFailed1", video.transform, "vsync_failed_exclusive").gameObject;
            video.vsyncFailed2 = SwLabel("VSyncFailed2", video.transform, "vsync_failed_borderless").gameObject;

            var res = SwPage<SettingsWidgetResolutionsPage>("Resolutions", r, "resolutions", out var resGroup);
            res.selectionGroup = resGroup;
            // content and selectionGroup are one object here, the group's RectTransform.
            res.content = resGroup.transform as RectTransform;
            var resList = Ui("List", resGroup.transform).transform;
            // With a null key and click the row gets no label and no listener; Activate is wired
            // next, and this single item is stored as the page's template.
            var resItem = SwButton("Item", resList, null, null).gameObject.AddComponent<SettingsWidgetResolutionsPageItem>();
            resItem.GetComponent<Button>().onClick.AddListener(resItem.Activate);
            resItem.label = SwText("Label", resItem.transform);
            resItem.check = Ui("Check", resItem.transform);
            res.template = resItem;
            res.btnBack = SwButton("Back", resGroup.transform, "back", () => w.ShowPage("Video"), FmodSoundPlayer.ButtonSounds.Back).transform;

            // One listener popup is made before both input pages, so each page's row template
            // receives the same instance.
            var popup = AddUi<SettingsWidgetInputListenerPopup>("InputListener", r);
            popup.title = SwText("Title", popup.transform);
            popup.label = SwText("Label", popup.transform);
            popup.timerLabel = SwText("Timer", popup.transform);
            // Keyboard is built before Controller, and PauseSettings depends on that order.
            SwInputPage("Keyboard", r, "keyboard", InputAsset.Input.ConfigurationMode.Keyboard, popup);
            SwInputPage("Controller", r, "controller", InputAsset.Input.ConfigurationMode.Controller, popup);

            // A null title stops SwPage from adding one, so the Title label is made here and its
            // Translator is kept on the page.
            var langs = SwPage<SettingsWidgetLanguagesPage>("Languages", r, null, out var langGroup);
            langs.title = SwLabel("Title", langs.transform, "language").GetComponent<Translator>();
            langs.selectionGroup = langGroup;
            var langList = Ui("List", langGroup.transform).transform;
            var langItem = SwButton("Item", langList, null, null).gameObject.AddComponent<SettingsWidgetLanguagesPageItem>();
            langItem.GetComponent<Button>().onClick.AddListener(langItem.Select);
            // Language item labels are plain Text with the base font: they get no Translator and
            // no FontSwapper, unlike SwLabel and SwText.
            langItem.label = Text("Label", langItem.transform);
            langItem.label.font = BaseFont;
            langItem.check = Ui("Check", langItem.transform);
            langs.template = langItem;
            SwButton("Back", langGroup.transform, "back", () => w.ShowPage("Main"), FmodSoundPlayer.ButtonSounds.Back);

            var other = SwPage<SettingsWidgetOtherPage>("Other", r, "other", out var otherGroup);
            var og = otherGroup.transform;
            // Every toggler on this page shares one listener that drops the new bool and calls
            // other.Toggle().
            UnityAction<bool> toggle = b => other.Toggle();
            other.togglerChapterClock = SwToggler("ChapterClock", og, "chapter_clock", toggle);
            other.togglerGameClock = SwToggler("GameClock", og, "game_clock", toggle);
            other.togglerDeaths = SwToggler("Deaths", og, "death_counter", toggle);
            other.togglerQuickSkip = SwToggler("QuickSkip", og, "quick_skip", toggle);
            other.togglerRunInBackground = SwToggler("RunInBackground", og, "run_in_background", toggle);
            other.runInBackgroundExplanation = SwLabel("RunInBackgroundExplanation", other.transform, "run_in_background_explanation").gameObject;
            other.togglerRecordInput = SwToggler("RecordInput", og, "record_input", toggle);
            other.togglerDebugMode = SwToggler("DebugMode", og, "debug_mode", toggle);
            other.resetAchievements = SwButton("ResetAchievements", og, "reset_achievements", other.ResetAchievements).gameObject;
            SwButton("Back", og, "back", () => w.ShowPage("Main"), FmodSoundPlayer.ButtonSounds.Back);

            // Passing true includes inactive objects, so every SettingsWidgetPage under the root,
            // the input pages included, is switched off before the root turns on.
            foreach (var page in root.GetComponentsInChildren<SettingsWidgetPage>(true)) page.gameObject.SetActive(false);
            root.SetActive(true);
            return w;
        }

        // The pause menu's settings: a button among the main page's opens the page holding the widget in game mode
        // (its audio page lifts the pause snapshot); closing the widget returns to the main page.
        public static PauseMenuSettingsPage PauseSettings(PauseMenu pause, SelectionGroup mainButtons)
        {
            // The pause menu's Settings button is added to the given main button group and opens
            // the page named Settings.
            MenuButton("Settings", mainButtons.transform, () => pause.ShowPage("Settings"), "settings");
            var page = AddUi<PauseMenuSettingsPage>("Settings", pause.transform);
            var w = SettingsWidget(page.transform);
            // gameMode is set only after SettingsWidget has activated its root, so it is not yet
            // true when the root first becomes active.
            w.gameMode = true;
            w.OnClose.AddListener(() => pause.ShowPage("Main"));
            // GetComponentsInChildren returns the input pages in hierarchy order, so index 0 is
            // Keyboard and 1 is Controller; swapping the two SwInputPage calls in SettingsWidget
            // swaps these references.
            var rebinding = w.GetComponentsInChildren<SettingsWidgetInputPage>(true);
            page.keyboardConfig = rebinding[0];
            page.controllerConfig = rebinding[1];
            return page;
        }

        // A page: its title and a vertical selection group that takes the keys when the page shows.
        static T SwPage<T>(string name, Transform parent, string title, out SelectionGroup group) where T : SettingsWidgetPage
        {
            // The optional title is added first, then the Items group; a null title leaves the
            // page without one.
            var page = AddUi<T>(name, parent);
            if (title != null) SwLabel("Title", page.transform, title);
            group = AddUi<SelectionGroup>("Items", page.transform);
            group.direction = SelectionGroup.Axes.Vertical;
            group.activateOnEnable = true;
            return page;
        }

        // A text the Translator fills from the language data.
        static TextMeshProUGUI SwLabel(string name, Transform parent, string key)
        {
            // The key doubles as the starting text.
            var t = Text(name, parent, key);
            t.font = BaseFont;
            t.gameObject.AddComponent<Translator>().key = key;
            return t;
        }

        // A text the code fills; its font follows the language.
        static TextMeshProUGUI SwText(string name, Transform parent)
        {
            var t = Text(name, parent);
            t.font = BaseFont;
            t.gameObject.AddComponent<FontSwapper>();
            return t;
        }

        /// <summary>
        /// One blank font asset named Base serves every label that sets BaseFont.
        /// </summary>
        static readonly TMP_FontAsset BaseFont = new TMP_FontAsset { name = "Base" };

        // A selectable row: SelectionItem with its highlight, its label; a button also takes clicks.
        static SelectionItem SwItem(string name, Transform parent, string key)
        {
            var g = Ui(name, parent);
            // A null key leaves the row without a label, as the template rows need, since their
            // text is set from code.
            if (key != null) SwLabel("Label", g.transform, key);
            var s = g.AddComponent<SelectionItem>();
            s.selection = Ui("Selection", g.transform);
            return s;
        }

        static SelectionItem SwButton(string name, Transform parent, string key, UnityAction click, FmodSoundPlayer.ButtonSounds sound = FmodSoundPlayer.ButtonSounds.Click)
        {
            var s = SwItem(name, parent, key);
            var b = s.gameObject.AddComponent<Button>();
            // A null click adds no listener; SwToggler and the template rows add their own.
            if (click != null) b.onClick.AddListener(click);
            s.buttonSound = sound;
            return s;
        }

        static Toggler SwToggler(string name, Transform parent, string key, UnityAction<bool> changed, string on = "toggle_on", string off = "toggle_off")
        {
            // The toggler is a button row with the Toggle sound and no click of its own; the click
            // is routed to Toggler.Toggle, and changed is attached to Changed.
            var s = SwButton(name, parent, key, null, FmodSoundPlayer.ButtonSounds.Toggle);
            var t = s.gameObject.AddComponent<Toggler>();
            s.GetComponent<Button>().onClick.AddListener(t.Toggle);
            t.onLabel = on;
            t.offLabel = off;
            // The value text uses SwText, so it gets the base font and a FontSwapper.
            t.label = SwText("Value", s.transform);
            t.box = AddUi<Image>("Box", s.transform);
            t.Changed.AddListener(changed);
            return t;
        }

        static NumericStepper SwStepper(string name, Transform parent, string key, UnityAction<int> changed)
        {
            var s = SwItem(name, parent, key);
            var n = s.gameObject.AddComponent<NumericStepper>();
            // The range is 0 to 10, with ten bar images; the starting value 7 is set before
            // OnChange gets the listener, so it never reaches changed here.
            n.min = 0;
            n.max = 10;
            // Unlike the other value texts, this one is plain Text, with neither the base font nor
            // a FontSwapper.
            n.label = Text("Value", s.transform);
            for (int i = 0; i < 10; i++) n.bars.Add(AddUi<Image>("Bar" + i, s.transform));
            // Min and Plus are bare buttons, not selectable rows, and call the stepper's Min and
            // Plus.
            var min = AddUi<Button>("Min", s.transform);
            min.onClick.AddListener(n.Min);
            var plus = AddUi<Button>("Plus", s.transform);
            plus.onClick.AddListener(n.Plus);
            n.btnMin = min.gameObject;
            n.btnPlus = plus.gameObject;
            n.value = 7;
            n.OnChange.AddListener(changed);
            return n;
        }

        // A rebinding page: one row an input (cloned from the template), then reset and back.
        static SettingsWidgetInputPage SwInputPage(string name, Transform parent, string title, InputAsset.Input.ConfigurationMode mode, SettingsWidgetInputListenerPopup popup)
        {
            var page = SwPage<SettingsWidgetInputPage>(name, parent, title, out var group);
            page.mode = mode;
            page.selectionGroup = group;
            page.content = group.transform as RectTransform;
            var list = Ui("List", group.transform).transform;
            // The row template is a button with no label key, calls Select on click, and holds the
            // one shared popup.
            var row = SwButton("Item", list, null, null).gameObject.AddComponent<SettingsWidgetInputPageItem>();
            row.GetComponent<Button>().onClick.AddListener(row.Select);
            row.label = SwText("Label", row.transform);
            row.clearFill = AddUi<Image>("ClearFill", row.transform);
            row.none = SwLabel("None", row.transform, "none").gameObject;
            row.listenerPopup = popup;
            page.template = row;
            // Each row holds an Inputs container, and the single Input item inside it becomes the
            // row's own template.
            var inputs = Ui("Inputs", row.transform).transform;
            var input = AddUi<SettingsWidgetInputPageInputItem>("Input", inputs);
            input.labelContainer = Ui("LabelContainer", input.transform);
            input.label = Text("Label", input.labelContainer.transform);
            input.icon = AddUi<Image>("Icon", input.transform);
            row.template = input;
            SwButton("Reset", group.transform, "reset_to_defaults", page.ResetToDefaults);
            // Back here calls the page's own Back with no button sound, rather than calling
            // ShowPage directly.
            SwButton("Back", group.transform, "back", page.Back, FmodSoundPlayer.ButtonSounds.None);
            // The hold_to_clear message sits on the page, outside the group.
            page.clearMessage = SwLabel("ClearMessage", page.transform, "hold_to_clear").rectTransform;
            return page;
        }
    }
}
