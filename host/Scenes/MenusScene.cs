/*
 * Builds the Menus scene: a main and a UI camera, a canvas carrying MenuManager, the menu pages
 * under a Pages object, then the shared overlays (instructions, modal, email capture, toast,
 * transition, first-frame blocker), the dev tools and the cursor. Each page comes from Page, which
 * adds the page component under Pages and hooks an optional back handler. Navigation runs through
 * MenuManager.ShowPage with the same strings the pages are named by, such as Home, SaveGames,
 * EasyMode, Settings and Recordings. Page builders that need the manager or a camera get them
 * passed in, and HomePage hands back its quit button for the manager to keep.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // ---- Menus: the MenuManager and its pages (found by name), the popup, the transition ----
        static void Menus()
        {
            // The main camera gets the PixelPerfectCamera; the UI camera goes to the manager and
            // to the chapter page.
            var mainCam = Camera("Main Camera");
            var uiCam = Camera("UI Camera");
            var canvas = Ui("Canvas");
            var m = canvas.AddComponent<MenuManager>();
            m.canvas = canvas.AddComponent<Canvas>();
            m.mainCam = mainCam;
            m.uiCam = uiCam;
            m.ppc = mainCam.gameObject.AddComponent<UnityEngine.U2D.PixelPerfectCamera>();
            m.miremex = Add<SpriteRenderer>("Miremex");
            m.miremex.sprite = new Sprite();
            m.demoText = Text("Demo", canvas.transform);
            var pages = Ui("Pages", canvas.transform).transform;

            LogoPage(pages);
            // HomePage returns its quit button, which MenuManager keeps in its quit field.
            m.quit = HomePage(pages, m);
            SaveGamesPage(pages, m);
            EasyModePage(pages, m);
            ChaptersPage(pages, uiCam);
            RecordingsPage(pages, m);
            // Settings is a plain MenuPage whose content is the shared settings widget; closing
            // the widget goes back to Home.
            var settings = Page<MenuPage>("Settings", pages);
            SettingsWidget(settings.transform).OnClose.AddListener(() => m.ShowPage("Home"));

            // The overlays come after the pages, so they are later children of the canvas; ModalUi
            // is likewise added after the pause pages in the Game scene.
            InstructionsUi(canvas.transform);
            ModalUi(canvas.transform);
            EmailCaptureUi(canvas.transform);
            ToastUi(canvas.transform);
            // The transition and first-frame blocker are kept on MenuManager, as LevelManager
            // keeps them in the Game scene.
            m.transition = TransitionUi(canvas.transform);
            m.firstFrameBlocker = FirstFrameBlockerUi(canvas.transform);
            DevTools.Menus(canvas.transform);
            CursorUi();
        }

        // The G.Round build's popup: the player's address goes to the log collector. A G.Round build opens it when
        // the menus start (Init, then Show); any other store leaves it hidden.
        static void EmailCaptureUi(Transform canvas)
        {
            var e = AddUi<EmailCapture>("EmailCapture", canvas);
            e.inputField = AddUi<TMP_InputField>("Input", e.transform);
            // Confirm calls Submit; its label uses the key ok.
            var confirm = AddUi<Button>("Confirm", e.transform);
            confirm.onClick.AddListener(e.Submit);
            Label("Label", confirm.transform, "ok");
            // The storage manager is built for every store, with a null parent and false as the
            // third argument.
            e.storageCoreManager = Add<StorageCoreManager>("StorageCoreManager", null, false);
            // For every other store the popup stays built but is not opened here.
            if (BuildManager.instance.activePreset.store != BuildManager.Store.GRound) return;
            // Declared as null first so the lambda below can name itself to unsubscribe.
            UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.Scene> open = null;
            // Runs at the first active-scene change after the menus are built and removes itself
            // first, so later scene changes don't reopen the popup.
            open = (prev, next) => { UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= open; e.Init(); e.Show(); };
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += open;
        }

        static T Page<T>(string name, Transform parent, UnityEngine.Events.UnityAction onBack = null) where T : MenuPage
        {
            // Every page is built with false as the third argument of AddUi.
            var p = AddUi<T>(name, parent, false);
            // With no onBack nothing is hooked; ChaptersPage adds its own listener after creation
            // instead.
            if (onBack != null) p.OnBack.AddListener(onBack);
            return p;
        }

        // Logo: "press confirm" (or the language prompt on a first launch); the LogoFade clip ends in FadeComplete.
        static void LogoPage(Transform pages)
        {
            var p = Page<LogoPage>("Logo", pages);
            // The logo page hides back and instructions and sets playBack off.
            p.backVisible = p.instructionsVisible = p.playBack = false;
            // Logo is given 1 and LogoFade 0.5, so the fade's event at 0.5 falls on its last
            // moment.
            Clips(p.gameObject, ("Logo", 1f, null), ("LogoFade", 0.5f, new[] { Event(0.5f, "FadeComplete") }));
            p.confirmCanvasGroup = AddUi<CanvasGroup>("Confirm", p.transform);
            p.confirm = p.confirmCanvasGroup.transform as RectTransform;
            Label("Label", p.confirm, "press_confirm");
            p.demoLabel = Text("Demo", p.transform).gameObject;
            p.lauguageCanvasGroup = AddUi<CanvasGroup>("LanguageSelect", p.transform);
            // The language select's CanvasGroup and its GameObject are the same object.
            p.languageSelect = p.lauguageCanvasGroup.gameObject;
            p.selectionGroup = Group("Buttons", p.languageSelect.transform);
            MenuButton("English", p.selectionGroup.transform, p.SelectEnglish);
            // Takes the first TextMeshProUGUI under the Other button, inactive ones included, as
            // the field holding that button's text.
            p.lblOtherLanguage = MenuButton("Other", p.selectionGroup.transform, p.SelectOtherLanguage).GetComponentsInChildren<TextMeshProUGUI>(true)[0];
        }

        // Home: start (save slots), easy mode, settings, recordings (debug), store links, quit. Returns the quit button.
        static GameObject HomePage(Transform pages, MenuManager m)
        {
            var p = Page<HomePage>("Home", pages);
            p.backVisible = false;
            var g = p.selectionGroup = Group("Buttons", p.transform);
            // Each Home button's ShowPage string is the name of a page built in Menus.
            MenuButton("Start", g.transform, () => m.ShowPage("SaveGames"), "start");
            p.easyMode = MenuButton("EasyMode", g.transform, () => m.ShowPage("EasyMode"), "easy_mode").gameObject;
            MenuButton("Settings", g.transform, () => m.ShowPage("Settings"), "settings");
            p.recordings = MenuButton("Recordings", g.transform, () => m.ShowPage("Recordings"), "recordings").gameObject;
            p.wishlist = MenuButton("Wishlist", g.transform, p.Wishlist, "wishlist").gameObject;
            // Both wishlist buttons call the same Wishlist method with the same label key.
            p.wishlistGOG = MenuButton("WishlistGOG", g.transform, p.Wishlist, "wishlist").gameObject;
            p.discord = MenuButton("Discord", g.transform, p.Discord, "discord").gameObject;
            var quit = MenuButton("Quit", g.transform, m.Quit, "quit").gameObject;
            p.demoReleaseNote = Text("DemoReleaseNote", p.transform).gameObject;
            return quit;
        }

        // Save slots: four items (choose with confirm, clear with the Clear key).
        static void SaveGamesPage(Transform pages, MenuManager m)
        {
            var p = Page<SaveGamePage>("SaveGames", pages, () => m.ShowPage("Home"));
            p.selectionGroup = Group("Slots", p.transform);
            // Four slots, named Slot1 to Slot4 from i + 1 (i = 0 gives Slot1).
            for (int i = 0; i < 4; i++)
            {
                // The button is made with no action; choosing it runs the SaveGamePageItem's
                // Select through the Button's onClick.
                var sel = MenuButton("Slot" + (i + 1), p.selectionGroup.transform, null);
                var item = sel.gameObject.AddComponent<SaveGamePageItem>();
                sel.GetComponent<Button>().onClick.AddListener(item.Select);
                // Read straight after the button is made, before the Time, Progress, Empty and
                // Error labels below exist, so index 0 cannot be one of those.
                item.lblSlot = sel.GetComponentsInChildren<TextMeshProUGUI>(true)[0];
                item.timeContainer = Ui("Time", sel.transform);
                item.lblTime = Text("Label", item.timeContainer.transform);
                item.progressContainer = Ui("Progress", sel.transform);
                item.lblProgress = Text("Label", item.progressContainer.transform);
                // Empty and Error are labels with the empty and corrupted_save keys; the item
                // holds their GameObjects.
                item.emptyContainer = Label("Empty", sel.transform, "empty").gameObject;
                item.errorContainer = Label("Error", sel.transform, "corrupted_save").gameObject;
                // Each slot is appended to the page's items in build order, so index 0 is Slot1.
                p.items.Add(item);
            }
            p.clearMessage = Label("ClearMessage", p.transform, "input_clear").rectTransform;
        }

        static void EasyModePage(Transform pages, MenuManager m)
        {
            var p = Page<EasyModePage>("EasyMode", pages, () => m.ShowPage("Home"));
            var g = p.selectionGroup = Group("Buttons", p.transform);
            // Start and Continue both call StartGame; Clear calls ClearGame.
            p.btnStart = MenuButton("Start", g.transform, p.StartGame, "start").gameObject;
            p.btnContinue = MenuButton("Continue", g.transform, p.StartGame, "continue").gameObject;
            p.btnClear = MenuButton("Clear", g.transform, p.ClearGame, "input_clear").gameObject;
        }

        // Chapter select: the carousel pools one item template under the scroller.
        static void ChaptersPage(Transform pages, Camera cam)
        {
            var p = Page<ChaptersPageRedesign>("ChaptersRedesign", pages);
            // Back on the chapter page calls its own GoBack instead of a ShowPage call.
            p.OnBack.AddListener(p.GoBack);
            p.cam = cam;
            p.lblTitle = Text("Title", p.transform);
            // Stats and ChapterStats hold two separate label sets, each with its own Gems label.
            p.statsContainer = Ui("Stats", p.transform).transform as RectTransform;
            p.lblTime = Text("Time", p.statsContainer);
            p.lblGems = Text("Gems", p.statsContainer);
            p.icnGems = Ui("GemsIcon", p.statsContainer).gameObject;
            p.lblDeaths = Text("Deaths", p.statsContainer);
            p.chapterStatsContainer = Ui("ChapterStats", p.transform).transform as RectTransform;
            p.lblCurrent = Text("Current", p.chapterStatsContainer);
            p.lblDeathsCurrent = Text("DeathsCurrent", p.chapterStatsContainer);
            p.lblDeathsBest = Text("DeathsBest", p.chapterStatsContainer);
            p.lblTimeCurrent = Text("TimeCurrent", p.chapterStatsContainer);
            p.lblTimeBest = Text("TimeBest", p.chapterStatsContainer);
            p.cubeContainer = Ui("Cubes", p.chapterStatsContainer);
            p.lblChapterGems = Text("Gems", p.cubeContainer.transform);
            p.flawless = Ui("Flawless", p.chapterStatsContainer);
            // The Blocker is built with false as the third argument.
            p.blocker = Ui("Blocker", p.transform, false);
            p.scrollerContainer = Ui("ScrollerContainer", p.transform).transform as RectTransform;
            p.scroller = Ui("Scroller", p.scrollerContainer).transform as RectTransform;
            // The item built under the scroller becomes the pool's template.
            p.pool.template = ChapterItem(p.scroller);
        }

        static ChaptersPageRedesignItem ChapterItem(Transform scroller)
        {
            var it = AddUi<ChaptersPageRedesignItem>("Chapter", scroller);
            it.lblTitle = Text("Title", it.transform);
            it.thumbnailContainer = Ui("Thumbnail", it.transform);
            it.cover = AddUi<Image>("Cover", it.thumbnailContainer.transform);
            // Separate cover and locked materials are kept on the item.
            it.coverMaterial = new Material();
            it.lockedMaterial = new Material();
            it.lockOverlay = Ui("LockOverlay", it.thumbnailContainer.transform);
            it.lockSprite = AddUi<Image>("Lock", it.thumbnailContainer.transform);
            it.lockColor = Color.white;
            it.lblProgress = Text("Progress", it.transform);
            it.progressFill = AddUi<Image>("ProgressFill", it.transform);
            it.completedGroup = AddUi<CanvasGroup>("Completed", it.transform);
            it.completedRectTransform = it.completedGroup.transform as RectTransform;
            it.completedBadge = Label("Badge", it.completedGroup.transform, "completed");
            it.buttonContainer = Ui("Buttons", it.transform);
            it.buttonGroup = it.buttonContainer.AddComponent<CanvasGroup>();
            // Up/down choose the normal or the hard variant; both start the chosen chapter.
            it.selectionGroup = it.buttonContainer.AddComponent<SelectionGroup>();
            it.selectionGroup.direction = SelectionGroup.Axes.Vertical;
            // The button's own label key is empty; the start and continue labels below are its
            // children.
            var normal = MenuButton("Start", it.buttonContainer.transform, it.ClickedStart, "").transform;
            it.labelStart = Label("LabelStart", normal, "start").gameObject;
            it.labelContinue = Label("LabelContinue", normal, "continue").gameObject;
            // The hard button sits under ExtraHard, so that object wraps the whole hard variant.
            it.extraHard = Ui("ExtraHard", it.buttonContainer.transform);
            var hard = MenuButton("Hard", it.extraHard.transform, it.ClickedStart, "").transform;
            it.labelStartHard = Label("LabelStartHard", hard, "start_hard").gameObject;
            it.labelContinueHard = Label("LabelContinueHard", hard, "continue_hard").gameObject;
            return it;
        }

        // Recordings (debug): a folder and a file button template, cloned per folder and per recording.
        static void RecordingsPage(Transform pages, MenuManager m)
        {
            var p = Page<RecordingsPage>("Recordings", pages, () => m.ShowPage("Home"));
            p.selectionGroup = Group("Buttons", p.transform);
            // Folder and file templates each sit under their own container inside the selection
            // group, built with no action.
            p.folderButtonTemplate = MenuButton("Folder", Ui("Folders", p.selectionGroup.transform).transform, null).gameObject;
            p.fileButtonTemplate = MenuButton("File", Ui("Files", p.selectionGroup.transform).transform, null).gameObject;
        }
    }
}
