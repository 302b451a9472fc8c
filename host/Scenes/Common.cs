// Builders for the objects both the Menus and the Game scene hold: selection groups and buttons, the screen
// transition, the toast, the first-frame blocker, the instruction widget, the modal popup, the cursor manager.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // A selection group; activateOnEnable makes it take the keyboard when its page shows.
        public static SelectionGroup Group(string name, Transform parent, SelectionGroup.Axes direction = SelectionGroup.Axes.Vertical, bool activateOnEnable = true, bool active = true)
        {
            var g = AddUi<SelectionGroup>(name, parent, active);
            g.direction = direction;
            g.activateOnEnable = activateOnEnable;
            return g;
        }

        // A button as the prefab holds it: Button (click listener), SelectionItem with its selection frame, a label
        // (translated when a key is given; none for an empty key, where the caller adds its own labels).
        public static SelectionItem MenuButton(string name, Transform parent, UnityAction onClick, string key = null, bool active = true)
        {
            var go = Ui(name, parent, active);
            var button = go.AddComponent<Button>();
            if (onClick != null) button.onClick.AddListener(onClick);
            go.AddComponent<Image>();
            var item = go.AddComponent<SelectionItem>();
            item.selection = Ui("Selection", go.transform);
            if (key == null) Text("Label", go.transform, name); else if (key != "") Label("Label", go.transform, key);
            return item;
        }

        // A text the Translator fills from the language data by its key.
        public static TextMeshProUGUI Label(string name, Transform parent, string key)
        {
            var t = Text(name, parent, key);
            t.gameObject.AddComponent<Translator>().key = key;
            return t;
        }

        public static Transition TransitionUi(Transform canvas)
        {
            var t = AddUi<Transition>("Transition", canvas);
            t.image = t.gameObject.AddComponent<Image>();
            t.image.color = Color.black;
            t.loadingGroup = AddUi<CanvasGroup>("Loading", t.transform);
            Label("Label", t.loadingGroup.transform, "loading");
            return t;
        }

        // The toast (Toast.Show): its clip hides it after two seconds.
        public static Toast ToastUi(Transform canvas)
        {
            var toast = AddUi<Toast>("Toast", canvas);
            toast.label = Text("Label", toast.transform);
            Clips(toast.gameObject, ("Toast", 2f, new[] { Event(2f, "Hide") }));
            return toast;
        }

        public static FirstFrameBlocker FirstFrameBlockerUi(Transform canvas)
        {
            var b = AddUi<FirstFrameBlocker>("FirstFrameBlocker", canvas);
            b.image = b.gameObject.AddComponent<Image>();
            b.image.color = Color.black;
            return b;
        }

        public static InstructionWidget InstructionsUi(Transform canvas)
        {
            var w = AddUi<InstructionWidget>("Instructions", canvas);
            w.canvasGroup = w.gameObject.AddComponent<CanvasGroup>();
            w.confirmGroup = AddUi<CanvasGroup>("Confirm", w.transform);
            w.backGroup = AddUi<CanvasGroup>("Back", w.transform);
            w.backContainer = w.backGroup.gameObject;
            w.speedrunGroup = AddUi<CanvasGroup>("Speedrun", w.transform);
            KeyDisplay(w.confirmGroup.transform, InputAsset.Input.Type.MenuConfirm);
            KeyDisplay(w.backGroup.transform, InputAsset.Input.Type.MenuBack);
            KeyDisplay(w.speedrunGroup.transform, InputAsset.Input.Type.OpenSpeedrunMenu);
            return w;
        }

        // The modal popup (ButtonModal): header, text, timer, image, cubes and a row of buttons cloned from a template.
        public static ButtonModal ModalUi(Transform canvas)
        {
            var m = AddUi<ButtonModal>("ButtonModal", canvas);
            m.lblHeader = Text("Header", m.transform);
            m.lblText = Text("Text", m.transform);
            m.lblTimer = Text("Timer", m.transform);
            m.imageContainer = Ui("ImageContainer", m.transform);
            m.image = AddUi<Image>("Image", m.imageContainer.transform);
            m.cubeContainer = Ui("Cubes", m.transform);
            m.lblCubes = Text("Count", m.cubeContainer.transform);
            m.selectionGroup = Group("Buttons", m.transform, SelectionGroup.Axes.Horizontal, false);
            var sel = MenuButton("Button", m.selectionGroup.transform, null, null, false);
            m.template = sel.gameObject.AddComponent<ButtonModalItem>();
            m.template.selectionItem = sel;
            m.template.label = sel.GetComponentsInChildren<TextMeshProUGUI>(true)[0];
            sel.GetComponent<Button>().onClick.AddListener(m.template.Click);
            return m;
        }

        // The cursor manager keeps itself across scenes (DontDestroyOnLoad) and hides the cursor on key use.
        public static CursorManager CursorUi() => Add<CursorManager>("CursorManager");
    }
}
