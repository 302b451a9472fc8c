// The developer tools the scenes hold. Menus and Game: the error panel (Debugger), the frame-rate readout
// (FramerateDebugger, hides itself outside dev builds) and the vsync checker; Game also: the arrow-key display
// (InputDebug) and the screenshot taker (Screenshotter, editor only). ErrorLogger hooks the log by itself.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class DevTools
    {
        public static void Menus(Transform canvas)
        {
            Debugger(canvas);
            FramerateDebugger(canvas);
            VSyncChecker();
        }

        public static void Game(Transform canvas)
        {
            Menus(canvas);
            InputDebug(canvas);
            Scenes.Add<Screenshotter>("Screenshotter");
        }

        // Hides itself in Awake; shows the first error of a dev build until its Close button is pressed.
        public static global::Debugger Debugger(Transform canvas)
        {
            var d = Scenes.AddUi<global::Debugger>("Debugger", canvas);
            d.gameObject.AddComponent<VerticalLayoutGroup>();
            d.label = Scenes.Text("Label", d.transform);
            Scenes.AddUi<Button>("Close", d.transform).onClick.AddListener(d.Hide);
            return d;
        }

        public static global::FramerateDebugger FramerateDebugger(Transform canvas)
        {
            var f = Scenes.AddUi<global::FramerateDebugger>("FramerateDebugger", canvas);
            f.lblHz = Scenes.Text("Hz", f.transform);
            f.lblVSync = Scenes.Text("VSync", f.transform);
            f.lblFPS = Scenes.Text("FPS", f.transform);
            return f;
        }

        public static global::VSyncChecker VSyncChecker() => Scenes.Add<global::VSyncChecker>("VSyncChecker");

        public static global::InputDebug InputDebug(Transform canvas)
        {
            var i = Scenes.AddUi<global::InputDebug>("InputDebug", canvas);
            i.left = Scenes.AddUi<Image>("Left", i.transform);
            i.right = Scenes.AddUi<Image>("Right", i.transform);
            return i;
        }
    }
}
