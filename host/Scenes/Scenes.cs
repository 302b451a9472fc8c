// The scene builders: each creates what the scene file would hold and sets the serialized references the
// game's code uses. Art is a blank placeholder; numbers a prefab would hold get working values.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Hands EngineLoop each scene name together with the static method that builds that
        /// scene's objects.
        /// </summary>
        public static void Register()
        {
            EngineLoop.RegisterScene("Loader", Loader);
            EngineLoop.RegisterScene("Menus", Menus);
            EngineLoop.RegisterScene("Game", Game);
            EngineLoop.RegisterScene("Demo", Demo);
            EngineLoop.RegisterScene("TestGUI", TestGUI);
        }

        // ---- building blocks ----
        public static GameObject Go(string name, Transform parent = null, bool active = true)
        {
            var g = new GameObject(name);
            // worldPositionStays is false, so the new object keeps its local position, rotation
            // and scale under the parent.
            if (parent != null) g.transform.SetParent(parent, false);
            // Deactivation comes after parenting, and objects start active, so only the false case
            // needs a call.
            if (!active) g.SetActive(false);
            return g;
        }

        public static GameObject Ui(string name, Transform parent = null, bool active = true)
        {
            // The RectTransform is given to the constructor, so a UI object has one from the start
            // and never has a plain Transform.
            var g = new GameObject(name, typeof(RectTransform));
            if (parent != null) g.transform.SetParent(parent, false);
            if (!active) g.SetActive(false);
            return g;
        }

        public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
            => Go(name, parent, active).AddComponent<T>();

        public static T AddUi<T>(string name, Transform parent = null, bool active = true) where T : Component
            => Ui(name, parent, active).AddComponent<T>();

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var t = AddUi<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        // An Animator holding the given clips; the first one plays from the start.
        public static Animator Clips(GameObject g, params (string state, float length, (float time, string method, object arg)[] events)[] clips)
        {
            // An Animator already on the object is reused, so a later call adds its clips to the
            // same Animator.
            var a = g.GetComponent<Animator>() ?? g.AddComponent<Animator>();
            // Every clip added here is non-looping, and null events become an empty array.
            foreach (var c in clips) a.AddClip(c.state, c.length, false, c.events ?? Array.Empty<(float, string, object)>());
            // Only the first clip is played, from time zero; with no clips nothing plays.
            if (clips.Length > 0) a.Play(clips[0].state);
            return a;
        }

        /// <summary>
        /// A null arg makes the Animator call the method with no parameter.
        /// </summary>
        public static (float, string, object) Event(float time, string method, object arg = null) => (time, method, arg);

        public static Camera Camera(string name, Transform parent = null, float size = 1.84f)
        {
            var c = Add<Camera>(name, parent);
            // Every camera made here is orthographic, with a default half height of 1.84 world
            // units.
            c.orthographic = true;
            c.orthographicSize = size;
            return c;
        }

        // ---- Loader: the boot scene ----
        static void Loader()
        {
            var loader = Add<global::Loader>("Loader");
            loader.mainCam = Camera("Main Camera");
            loader.uiCam = Camera("UI Camera");
            // The pixel-perfect component goes on the main camera's own object.
            loader.ppc = loader.mainCam.gameObject.AddComponent<UnityEngine.U2D.PixelPerfectCamera>();
            loader.expired = Go("Expired");
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();
            loader.loadinCanvasGroup = AddUi<CanvasGroup>("Loading", canvas.transform);
            loader.lblTime = Text("Time", canvas.transform);
            loader.splash1 = Add<Splash1>("Splash");
            // The 2-second Splash clip calls ShowLoading at 0.5 s and Done at 1.5 s on the Splash
            // object's MonoBehaviours, here the Splash1 just added; it plays at once because it is
            // the only clip.
            Clips(loader.splash1.gameObject, ("Splash", 2f, new[] { Event(0.5f, "ShowLoading"), Event(1.5f, "Done") }));
        }
    }
}
