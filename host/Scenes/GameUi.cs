// The Game scene's canvas: the fade transition, the first-frame blocker, the pause menu with its level select,
// the dialog bubbles and instructions the level scripts show, the HUD widgets and popups LevelManager calls.
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void GameUi(LevelManager lm, Camera cam)
        {
            var canvas = Ui("Canvas");
            var c = canvas.transform;
            // The canvas component is stored on the camera's CameraManager, so the camera must
            // already carry one, as GameCamera gives it.
            cam.GetComponent<CameraManager>().canvas = canvas.AddComponent<Canvas>();
            // The overlay and its gradient are siblings under the canvas; the gradient component
            // is handed to the overlay rather than added to it.
            Add<OverlayGraient>("Overlay", c).gradientComponent = Add<UiEffect.GradientColor>("Gradient", c);

            // The fade transition and first-frame blocker are kept on LevelManager.
            lm.transition = TransitionUi(c);
            lm.firstFrameBlocker = FirstFrameBlockerUi(c);
            StoryUi(c);
            InstructionsUi(c);
            // The flash transition is a separate object from LevelManager's fade transition.
            var flash = AddUi<FlashTransition>("FlashTransition", c);
            // The flash's Image sits on the flash object itself.
            flash.image = flash.gameObject.AddComponent<Image>();

            // Pause menu (the pause key opens it): the main page and the level select, its items built from a template
            Add<PauseInitiator>("PauseInitiator");
            var pause = AddUi<PauseMenu>("PauseMenu", c);
            // A CanvasGroup on the menu root covers every page built under it.
            pause.gameObject.AddComponent<CanvasGroup>();
            var main = AddUi<PauseMenuMainPage>("Main", pause.transform);
            // The same group serves as the main page's selection group and as the menu's
            // mainSelectionGroup.
            main.selectionGroup = pause.mainSelectionGroup = Group("Buttons", main.transform);
            // Buttons are added in call order, so the accessibility button, and whatever
            // PauseSettings adds, land between Restart Chapter and Back To Menu.
            MenuButton("Resume", main.selectionGroup.transform, main.Resume, "resume");
            MenuButton("Retry", main.selectionGroup.transform, main.Retry, "retry");
            // The page name passed to ShowPage is the name the level select object is given below.
            MenuButton("LevelSelect", main.selectionGroup.transform, () => pause.ShowPage("LevelSelect"), "level_select");
            MenuButton("RestartChapter", main.selectionGroup.transform, main.RestartChapter, "restart_chapter");
            PauseSettings(pause, main.selectionGroup);
            PauseAccessibility(pause, main.selectionGroup);
            MenuButton("BackToMenu", main.selectionGroup.transform, main.BackToMenu, "back_to_menu");
            // DevTools is a child of the main page; its Dev group is created with activateOnEnable
            // off.
            main.devTools = Ui("DevTools", main.transform);
            pause.devSelectionGroup = Group("Dev", main.devTools.transform, activateOnEnable: false);
            var select = AddUi<PauseMenuLevelSelect>("LevelSelect", pause.transform);
            select.container = Ui("Container", select.transform).GetComponent<RectTransform>();
            select.cam = cam;
            select.blocker = Ui("Blocker", select.transform);
            // One item is built as a template under the level select, carrying its Selection,
            // Current, Lock, label, Map and collectible parts as references.
            var item = AddUi<LevelSelectItem>("Item", select.transform);
            var it = item.transform;
            item.selection = AddUi<Image>("Selection", it);
            item.current = AddUi<Image>("Current", it);
            item.lockSprite = AddUi<Image>("Lock", it);
            item.label = Text("Label", it);
            // The map preview is a RawImage, unlike the other item parts, which are Images.
            item.image = AddUi<RawImage>("Map", it);
            item.collectible = AddUi<Image>("Collectible", it);
            item.collected = AddUi<Image>("Collected", it);
            item.quickRestartPoint = AddUi<Image>("QuickRestart", it);
            select.template = item;
            ModalUi(c); // after the pause pages: the key that closes a popup is not seen again by the page under it

            // Script bubbles and instructions
            var dialog = AddUi<Dialog>("Dialog", c);
            // The bubble and both pointers share the dialog's container; the label sits inside the
            // bubble.
            dialog.container = Ui("Container", dialog.transform).GetComponent<RectTransform>();
            dialog.bubble = Ui("Bubble", dialog.container).GetComponent<RectTransform>();
            dialog.label = Text("Label", dialog.bubble);
            dialog.pointer = Ui("Pointer", dialog.container).GetComponent<RectTransform>();
            dialog.pointerTop = Ui("PointerTop", dialog.container).GetComponent<RectTransform>();
            var bot = AddUi<BotDialog>("BotDialog", c);
            // The bot dialog uses its own RectTransform as its container.
            bot.container = bot.GetComponent<RectTransform>();
            bot.label = Text("Label", bot.transform);
            // Censor is drawn with a SpriteRenderer, not a UI Image, though it sits under the
            // canvas.
            var censor = Add<Censor>("Censor", c);
            censor.sprite = censor.gameObject.AddComponent<SpriteRenderer>();
            var dash = AddUi<DashInstructions>("DashInstructions", c);
            dash.bubble = dash.GetComponent<RectTransform>();
            // Dash and pet instructions take their text from the keys dash_instructions and
            // pet_instructions.
            dash.label = Label("Label", dash.transform, "dash_instructions");
            var pet = AddUi<PetInstructions>("PetInstructions", c);
            pet.bubble = pet.GetComponent<RectTransform>();
            pet.label = Label("Label", pet.transform, "pet_instructions");
            var skip = AddUi<SkipWidget>("SkipWidget", c);
            skip.fill = AddUi<Image>("Fill", skip.transform);
            // The skip widget is its own bubble; the key shown inside it is the one for the Skip
            // input.
            skip.bubble = skip.transform;
            KeyDisplay(skip.transform, InputAsset.Input.Type.Skip);

            // HUD and popups
            var clocks = AddUi<Clocks>("Clocks", c);
            // Game and chapter times are separate labels.
            clocks.lblGame = Text("Game", clocks.transform);
            clocks.lblChapter = Text("Chapter", clocks.transform);
            clocks.bg = clocks.gameObject.AddComponent<Image>();
            clocks.spacer = Ui("Spacer", clocks.transform);
            // Clocks holds two font materials, regular and red.
            clocks.regularFontMaterial = new Material();
            clocks.redFontMaterial = new Material();
            var cubes = AddUi<CubeCollectionWidget>("Cubes", c);
            // Cubes, deaths and level widgets each get a CanvasGroup on their root.
            cubes.canvasGroup = cubes.gameObject.AddComponent<CanvasGroup>();
            cubes.container = cubes.GetComponent<RectTransform>();
            cubes.label = Text("Label", cubes.transform);
            var deaths = AddUi<DeathsWidget>("Deaths", c);
            deaths.canvasGroup = deaths.gameObject.AddComponent<CanvasGroup>();
            deaths.container = Ui("Container", deaths.transform).GetComponent<RectTransform>();
            deaths.lblDeaths = Text("Label", deaths.container);
            var level = AddUi<LevelWidget>("Level", c);
            level.canvasGroup = level.gameObject.AddComponent<CanvasGroup>();
            level.container = Ui("Container", level.transform).GetComponent<RectTransform>();
            level.lblLevel = Text("Label", level.container);
            ToastUi(c);
            var ending = Add<Chapter2Ending>("Chapter2Ending", c);
            // The two ending filters are added to the game camera itself, beside the LUT filter
            // GameCamera adds.
            ending.dissipation = cam.gameObject.AddComponent<CameraFilterPack_Distortion_Dissipation>();
            ending.distortion = cam.gameObject.AddComponent<CameraFilterPack_FX_DigitalMatrixDistortion>();
            var credits = AddUi<Credits>("Credits", c);
            // The credits animator gets one clip, Credits, with 30 as its length in seconds and no
            // events.
            credits.animator = Clips(credits.gameObject, ("Credits", 30f, null));
            credits.animator.unscaledTime = true; // rolls while the game stands still
            credits.rectTransforms = new List<RectTransform>();
            // The chapter-complete popup and the dev tools are the last canvas children.
            ChapterCompletePopup(c);
            DevTools.Game(c);
        }

        // The pause menu's assists: a main-page button opens the page; its togglers set the assists in the save.
        static void PauseAccessibility(PauseMenu pause, SelectionGroup mainButtons)
        {
            // The Accessibility button goes into the main page's group, and the page it opens is
            // named Accessibility to match.
            MenuButton("Accessibility", mainButtons.transform, () => pause.ShowPage("Accessibility"), "accessibility");
            var page = AddUi<PauseMenuAccessibilityPage>("Accessibility", pause.transform);
            var g = (page.selectionGroup = Group("Items", page.transform)).transform;
            // One handler for all six togglers: the bool it receives is ignored and every change
            // calls page.Toggle.
            UnityEngine.Events.UnityAction<bool> toggle = on => page.Toggle();
            page.invincibility = SwToggler("Invincibility", g, "invincibility", toggle);
            page.infiniteDashes = SwToggler("InfiniteDashes", g, "infinite_dashes", toggle);
            page.infiniteJumps = SwToggler("InfiniteJumps", g, "infinite_jumps", toggle);
            page.breakGlassByTouching = SwToggler("BreakGlassByTouching", g, "break_glass_by_touching", toggle);
            page.higherJumps = SwToggler("HigherJumps", g, "higher_jumps", toggle);
            page.higherDoubleJumps = SwToggler("HigherDoubleJumps", g, "higher_double_jumps", toggle);
        }

        // The key (or its icon) of an input, as the instructions show it.
        public static InputDisplay KeyDisplay(Transform parent, InputAsset.Input.Type input)
        {
            // Builds a Key object under the given parent whose InputDisplay holds the input type,
            // a label container with its text, and an icon; the skip widget uses it for Skip.
            var d = AddUi<InputDisplay>("Key", parent);
            d.inputType = input;
            d.labelContainer = Ui("Label", d.transform);
            d.label = Text("Text", d.labelContainer.transform);
            d.icon = AddUi<Image>("Icon", d.transform);
            return d;
        }

        // The chapter-complete popup (J14's screen), with the labels and buttons its Show fills in.
        static void ChapterCompletePopup(Transform c)
        {
            var done = AddUi<ChapterComplete>("ChapterComplete", c);
            var d = done.transform;
            // Its buttons run horizontally.
            done.selectionGroup = Group("Buttons", d, SelectionGroup.Axes.Horizontal);
            done.lblTitle = Text("Title", d);
            done.lblDeathsCurrent = Text("Deaths", d);
            done.lblDeathsBest = Text("DeathsBest", d);
            done.lblTimeCurrent = Text("Time", d);
            done.lblTimeBest = Text("TimeBest", d);
            // The record animators are built with no clip list, unlike the popup's own animator
            // with its 0.5 second PopupShow clip.
            done.deathsBestAnimator = Clips(Ui("DeathsRecord", d));
            done.timeBestAnimator = Clips(Ui("TimeRecord", d));
            done.regularFontMaterial = new Material();
            done.skippedFontMaterial = new Material();
            done.skippedAhead = Ui("SkippedAhead", d);
            done.flawless = Ui("Flawless", d);
            done.animator = Clips(done.gameObject, ("PopupShow", 0.5f, null));
            done.popup = Ui("Popup", d).transform;
            var b = done.selectionGroup.transform; // the code selects them by index: next, continue (credits), menus
            done.nextChapter = MenuButton("NextChapter", b, done.NextChapter, "next_chapter").gameObject;
            done.continueButton = MenuButton("Continue", b, done.Continue, "continue").gameObject;
            done.backToMenu = MenuButton("BackToMenu", b, done.BackToMenu, "back_to_menu").gameObject;
            // Restart is not stored on the popup; it is reached only through the selection group.
            MenuButton("Restart", b, done.RestartChapter, "restart_chapter");
            done.collectibles = Ui("Collectibles", d);
            // Count and Plus labels sit inside the Collectibles object.
            done.lblCollectibles = Text("Count", done.collectibles.transform);
            done.lblCollectiblesPlus = Text("Plus", done.collectibles.transform);
        }
    }
}
