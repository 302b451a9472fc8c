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
            cam.GetComponent<CameraManager>().canvas = canvas.AddComponent<Canvas>();
            Add<OverlayGraient>("Overlay", c).gradientComponent = Add<UiEffect.GradientColor>("Gradient", c);

            lm.transition = TransitionUi(c);
            lm.firstFrameBlocker = FirstFrameBlockerUi(c);
            InstructionsUi(c);
            ModalUi(c);
            var flash = AddUi<FlashTransition>("FlashTransition", c);
            flash.image = flash.gameObject.AddComponent<Image>();

            // Pause menu (the pause key opens it): the main page and the level select, its items built from a template
            Add<PauseInitiator>("PauseInitiator");
            var pause = AddUi<PauseMenu>("PauseMenu", c);
            pause.gameObject.AddComponent<CanvasGroup>();
            var main = AddUi<PauseMenuMainPage>("Main", pause.transform);
            main.selectionGroup = pause.mainSelectionGroup = Group("Buttons", main.transform);
            MenuButton("Resume", main.selectionGroup.transform, main.Resume);
            MenuButton("Retry", main.selectionGroup.transform, main.Retry);
            MenuButton("LevelSelect", main.selectionGroup.transform, () => pause.ShowPage("LevelSelect"), "Level Select");
            MenuButton("RestartChapter", main.selectionGroup.transform, main.RestartChapter, "Restart Chapter");
            MenuButton("BackToMenu", main.selectionGroup.transform, main.BackToMenu, "Back to Menu");
            main.devTools = Ui("DevTools", main.transform);
            pause.devSelectionGroup = Group("Dev", main.devTools.transform, activateOnEnable: false);
            var select = AddUi<PauseMenuLevelSelect>("LevelSelect", pause.transform);
            select.container = Ui("Container", select.transform).GetComponent<RectTransform>();
            select.cam = cam;
            select.blocker = Ui("Blocker", select.transform);
            var item = AddUi<LevelSelectItem>("Item", select.transform);
            var it = item.transform;
            item.selection = AddUi<Image>("Selection", it);
            item.current = AddUi<Image>("Current", it);
            item.lockSprite = AddUi<Image>("Lock", it);
            item.label = Text("Label", it);
            item.image = AddUi<RawImage>("Map", it);
            item.collectible = AddUi<Image>("Collectible", it);
            item.collected = AddUi<Image>("Collected", it);
            item.quickRestartPoint = AddUi<Image>("QuickRestart", it);
            select.template = item;

            // Script bubbles and instructions
            var dialog = AddUi<Dialog>("Dialog", c);
            dialog.container = Ui("Container", dialog.transform).GetComponent<RectTransform>();
            dialog.bubble = Ui("Bubble", dialog.container).GetComponent<RectTransform>();
            dialog.label = Text("Label", dialog.bubble);
            dialog.pointer = Ui("Pointer", dialog.container).GetComponent<RectTransform>();
            dialog.pointerTop = Ui("PointerTop", dialog.container).GetComponent<RectTransform>();
            var bot = AddUi<BotDialog>("BotDialog", c);
            bot.container = bot.GetComponent<RectTransform>();
            bot.label = Text("Label", bot.transform);
            var censor = Add<Censor>("Censor", c);
            censor.sprite = censor.gameObject.AddComponent<SpriteRenderer>();
            var dash = AddUi<DashInstructions>("DashInstructions", c);
            dash.bubble = dash.GetComponent<RectTransform>();
            dash.label = Text("Label", dash.transform);
            var pet = AddUi<PetInstructions>("PetInstructions", c);
            pet.bubble = pet.GetComponent<RectTransform>();
            pet.label = Text("Label", pet.transform);
            var skip = AddUi<SkipWidget>("SkipWidget", c);
            skip.fill = AddUi<Image>("Fill", skip.transform);
            skip.bubble = skip.transform;

            // HUD and popups
            var clocks = AddUi<Clocks>("Clocks", c);
            clocks.lblGame = Text("Game", clocks.transform);
            clocks.lblChapter = Text("Chapter", clocks.transform);
            clocks.bg = clocks.gameObject.AddComponent<Image>();
            clocks.spacer = Ui("Spacer", clocks.transform);
            clocks.regularFontMaterial = new Material();
            clocks.redFontMaterial = new Material();
            var cubes = AddUi<CubeCollectionWidget>("Cubes", c);
            cubes.canvasGroup = cubes.gameObject.AddComponent<CanvasGroup>();
            cubes.container = cubes.GetComponent<RectTransform>();
            cubes.label = Text("Label", cubes.transform);
            var toast = AddUi<Toast>("Toast", c);
            toast.label = Text("Label", toast.transform);
            Clips(toast.gameObject, ("Toast", 2f, new[] { Event(2f, "Hide") }));
            var ending = Add<Chapter2Ending>("Chapter2Ending", c);
            ending.dissipation = cam.gameObject.AddComponent<CameraFilterPack_Distortion_Dissipation>();
            ending.distortion = cam.gameObject.AddComponent<CameraFilterPack_FX_DigitalMatrixDistortion>();
            var credits = AddUi<Credits>("Credits", c);
            credits.animator = Clips(credits.gameObject);
            credits.rectTransforms = new List<RectTransform>();
            ChapterCompletePopup(c);
            DevTools.Game(c);
        }

        // The chapter-complete popup (J14's screen), with the labels and buttons its Show fills in.
        static void ChapterCompletePopup(Transform c)
        {
            var done = AddUi<ChapterComplete>("ChapterComplete", c);
            var d = done.transform;
            done.selectionGroup = Group("Buttons", d, SelectionGroup.Axes.Horizontal);
            done.lblTitle = Text("Title", d);
            done.lblDeathsCurrent = Text("Deaths", d);
            done.lblDeathsBest = Text("DeathsBest", d);
            done.lblTimeCurrent = Text("Time", d);
            done.lblTimeBest = Text("TimeBest", d);
            done.deathsBestAnimator = Clips(Ui("DeathsRecord", d));
            done.timeBestAnimator = Clips(Ui("TimeRecord", d));
            done.regularFontMaterial = new Material();
            done.skippedFontMaterial = new Material();
            done.skippedAhead = Ui("SkippedAhead", d);
            done.flawless = Ui("Flawless", d);
            done.animator = Clips(done.gameObject, ("PopupShow", 0.5f, null));
            done.popup = Ui("Popup", d).transform;
            done.nextChapter = Ui("NextChapter", done.selectionGroup.transform);
            done.backToMenu = Ui("BackToMenu", done.selectionGroup.transform);
            done.continueButton = Ui("Continue", done.selectionGroup.transform);
            done.collectibles = Ui("Collectibles", d);
            done.lblCollectibles = Text("Count", done.collectibles.transform);
            done.lblCollectiblesPlus = Text("Plus", done.collectibles.transform);
        }
    }
}
