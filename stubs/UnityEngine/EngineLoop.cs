// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// The engine loop that plays Unity's part: scene loads, the component lifecycle, the frame loop.
// The host program drives it: RegisterScene(name, build) for each scene, Start(firstScene), then Step()/Run(n).
// While QualitySettings.vSyncCount > 0 a frame waits for the display's refresh, as a display holds it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class EngineLoop
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(string name, AsyncOperation op)> loads = new List<(string, AsyncOperation)>();
        static List<Component> buildPending;
        static bool shutDown, initDone;
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        static double vblank;

        // ---- host API ----
        public static bool Quit { get; set; }
        public static bool LogToConsole { get; set; } = true;
        public static string PersistentDataPath { get => Application.persistentDataPath; set => Application.SetPersistentDataPath(value); }
        public static string DataPath { get => Application.dataPath; set => Application.dataPathValue = value; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static void LoadKeys(string file) => Input.Load(file);
        public static void PressKey(KeyCode key, int frame, int holdFrames = 1) => Input.Add(frame, key, holdFrames);
        public static void ClearKeys() => Input.Clear();

        // Loads the first scene (frame 0), then runs the [RuntimeInitializeOnLoadMethod] statics once.
        public static void Start(string firstScene)
        {
            loads.Clear(); // a new start drops the loads the last one left pending
            Screen.Load();
            LoadNow(firstScene);
            if (initDone) return;
            initDone = true;
            // Every such method runs after the first scene's Awake and OnEnable and before its
            // Start, Unity's default point; Unity's load types that run before the scene have no
            // counterpart in this stub's attribute.
            foreach (var m in InitMethods())
                try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // One frame: the pointer's events (Input.Process), Start, Update, coroutines, Start of those enabled meanwhile,
        // animators, LateUpdate, end-of-frame destroys, the wait for vsync, then a pending scene load.
        public static void Step()
        {
            // No FixedUpdate message is sent in this frame, where Unity calls FixedUpdate on its
            // fixed timestep.
            Time.Tick();
            Input.Process();
            RunStarts();
            // As Unity's behaviour lists: one enabled during the Update pass gets its first Update the next frame.
            foreach (var m in Behaviours().Where(b => b.started && b.isActiveAndEnabled).ToArray()) if (m.isActiveAndEnabled && !m.dead) Send(m, "Update");
            foreach (var m in Behaviours())
                foreach (var r in m.routines.ToArray())
                    if (!r.done && !m.dead && r.lastFrame < Time.frameCount && Time.now + 1e-6 >= r.resumeAt && (r.waitFor == null || r.waitFor.done))
                        Resume(r);
            RunStarts(); // as Unity's delayed Start calls: one enabled during Update gets Start and LateUpdate that frame
            foreach (var a in components.OfType<Animator>().ToArray()) if (!a.dead && a.isActiveAndEnabled) a.Tick();
            foreach (var m in Behaviours()) if (m.started && m.isActiveAndEnabled && !m.dead) Send(m, "LateUpdate");
            EndOfFrame();
            WaitForVBlank();
            if (loads.Count > 0 && (loads[0].op == null || loads[0].op.allowSceneActivation))
            {
                var l = loads[0];
                loads.RemoveAt(0);
                LoadNow(l.name);
                if (l.op != null) l.op.isDone = true;
            }
        }

        // vSyncCount refreshes of the display after the last frame was shown (at once if that refresh has passed).
        static void WaitForVBlank()
        {
            if (QualitySettings.vSyncCount <= 0) return;
            double now = clock.Elapsed.TotalSeconds;
            vblank = Math.Max(vblank + (double)QualitySettings.vSyncCount / Screen.currentResolution.refreshRate, now);
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(vblank - now));
        }

        // Steps until Application.Quit is called or maxFrames have run; on quit, shuts down. Returns the frames run.
        public static int Run(int maxFrames)
        {
            int n = 0;
            while (n < maxFrames && !Quit) { Step(); n++; }
            if (Quit) Shutdown();
            return n;
        }

        // Unity's quit: OnApplicationQuit, PlayerPrefs saved, every object destroyed.
        public static void Shutdown()
        {
            if (shutDown) return;
            shutDown = true;
            foreach (var m in Behaviours()) if (m.awoken && !m.dead) Send(m, "OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (var g in objects.ToArray()) if (g.transform.parent == null) Kill(g);
            Purge();
        }

        public static void SetFocus(bool focus) { foreach (var m in Behaviours()) if (m.awoken && !m.dead && m.go.activeInHierarchy) Send(m, "OnApplicationFocus", focus); }
        public static void SetPause(bool paused) { foreach (var m in Behaviours()) if (m.awoken && !m.dead && m.go.activeInHierarchy) Send(m, "OnApplicationPause", paused); }

        // ---- scenes ----
        internal static void RequestLoad(string name, AsyncOperation op) => loads.Add((name, op));

        static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder registered."); return; }
            var prev = SceneManager.active;
            foreach (var g in objects.ToArray()) if (!g.dead && g.transform.parent == null && !g.keep) Kill(g);
            destroyQueue.RemoveAll(o => o.dead);
            Purge();
            var pending = buildPending = new List<Component>();
            try { build(); } finally { buildPending = null; }
            SceneManager.active = new Scene(name);
            Init(pending);
            SceneManager.Changed(prev, SceneManager.active);
        }

        static IEnumerable<MethodInfo> InitMethods()
        {
            try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
            string stubs = typeof(Object).Assembly.GetName().Name;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != typeof(Object).Assembly && !asm.GetReferencedAssemblies().Any(r => r.Name == stubs)) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                            yield return m;
            }
        }

        // ---- lifecycle ----
        internal static void Register(GameObject g) => objects.Add(g);

        internal static IEnumerable<Object> AllObjects(bool includeInactive)
        {
            foreach (var g in objects.ToArray())
            {
                if (g.dead || !includeInactive && !g.activeInHierarchy) continue;
                yield return g;
                foreach (var c in g.comps.ToArray()) if (!c.dead) yield return c;
            }
        }

        static MonoBehaviour[] Behaviours() => components.OfType<MonoBehaviour>().ToArray();

        // New components (AddComponent, Instantiate, scene build): OnAfterDeserialize, then Awake/OnEnable if active.
        internal static void Introduce(List<Component> list)
        {
            components.AddRange(list);
            if (buildPending != null) buildPending.AddRange(list); else Init(list);
        }

        static void Init(List<Component> list)
        {
            foreach (var c in list)
                if (c is ISerializationCallbackReceiver r && !c.dead)
                    try { r.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var c in list) Wake(c);
        }

        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour m) || m.dead || !m.go.activeInHierarchy) return;
            if (!m.awoken) { m.awoken = true; Send(m, "Awake"); }
            if (m.enabledFlag && !m.enabledSent && !m.dead && m.go.activeInHierarchy) { m.enabledSent = true; Send(m, "OnEnable"); }
            if (!m.started && !m.startQueued && m.enabledSent) { m.startQueued = true; startQueue.Add(m); }
        }

        static void Sleep(MonoBehaviour m, bool stopRoutines)
        {
            if (stopRoutines) m.StopAllCoroutines();
            if (m.enabledSent) { m.enabledSent = false; Send(m, "OnDisable"); }
        }

        static void Subtree(GameObject g, bool throughInactive, List<GameObject> res)
        {
            res.Add(g);
            foreach (var ch in g.transform.children.ToArray())
                if (throughInactive || ch.gameObject.selfActive) Subtree(ch.gameObject, throughInactive, res);
        }

        internal static void ActiveChanged(GameObject g, bool before)
        {
            if (buildPending != null || g.dead || before == g.activeInHierarchy) return;
            var list = new List<GameObject>();
            Subtree(g, false, list);
            foreach (var o in list)
                foreach (var c in o.comps.ToArray())
                    if (c is MonoBehaviour m)
                        if (before) Sleep(m, true); else if (o.activeInHierarchy) Wake(m);
        }

        internal static void ParentChanged(Transform t, bool before)
        {
            var list = new List<GameObject>();
            Subtree(t.gameObject, true, list);
            foreach (var o in list) foreach (var m in o.comps.OfType<MonoBehaviour>().ToArray())
                if (m.awoken && !m.dead) Send(m, "OnTransformParentChanged");
            ActiveChanged(t.gameObject, before);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour m) || buildPending != null || m.dead || m.go == null || !m.go.activeInHierarchy) return;
            if (m.enabledFlag) Wake(m); else Sleep(m, false);
        }

        static void RunStarts()
        {
            for (int i = 0; i < startQueue.Count; i++)
            {
                var m = startQueue[i];
                m.startQueued = false;
                if (m.dead || m.started || !m.isActiveAndEnabled) continue;
                m.started = true;
                if (Send(m, "Start") is IEnumerator e) StartRoutine(m, e);
            }
            startQueue.Clear();
        }

        // ---- destroy ----
        internal static void Destroy(Object o, bool now)
        {
            if (!Object.Alive(o)) return;
            if (now) { Kill(o); return; }
            if (!o.doomed) { o.doomed = true; destroyQueue.Add(o); }
        }

        static void EndOfFrame()
        {
            for (int i = 0; i < destroyQueue.Count; i++) Kill(destroyQueue[i]);
            destroyQueue.Clear();
            Purge();
        }

        static void Purge()
        {
            objects.RemoveAll(g => g.dead);
            components.RemoveAll(c => c.dead);
        }

        static void Kill(Object o)
        {
            if (o.dead) return;
            if (o is GameObject g)
            {
                var list = new List<GameObject>();
                Subtree(g, true, list);
                foreach (var x in list) foreach (var m in x.comps.OfType<MonoBehaviour>().ToArray()) if (!m.dead) Sleep(m, true);
                foreach (var x in list) foreach (var m in x.comps.OfType<MonoBehaviour>().ToArray()) if (m.awoken && !m.dead) Send(m, "OnDestroy");
                g.transform.SetParentQuiet(null);
                foreach (var x in list) { x.dead = true; foreach (var c in x.comps) c.dead = true; }
            }
            else if (o is Transform t) Kill(t.gameObject);
            else if (o is Component c)
            {
                if (c is MonoBehaviour m) { Sleep(m, true); if (m.awoken) Send(m, "OnDestroy"); }
                c.dead = true;
                c.go?.comps.Remove(c);
            }
            else o.dead = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour m, IEnumerator e)
        {
            if (e == null) return null;
            if (m.dead || !m.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + m.name + "' is inactive!");
                return null;
            }
            var r = new Coroutine { routine = e, owner = m };
            m.routines.Add(r);
            Resume(r);
            return r;
        }

        static void Resume(Coroutine r)
        {
            r.lastFrame = Time.frameCount;
            r.resumeAt = 0;
            r.waitFor = null;
            bool more;
            try { more = r.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || r.done) { r.done = true; r.owner.routines.Remove(r); return; }
            var y = r.routine.Current;
            // Only WaitForSeconds and Coroutine hold a routine here; any other yield,
            // WaitForEndOfFrame or an AsyncOperation included, resumes it next frame, where Unity
            // resumes the first after that frame's rendering and holds the second until its load
            // is done.
            if (y is WaitForSeconds w) r.resumeAt = Time.now + w.seconds;
            else if (y is Coroutine c) r.waitFor = c;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> msgCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (msgCache.TryGetValue(key, out var mi)) return mi;
            for (Type t = type; mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.ContainsGenericParameters);
            return msgCache[key] = mi;
        }

        internal static object Send(Object m, string msg, object arg = null, bool hasArg = false)
        {
            if (arg != null) hasArg = true;
            var mi = FindMessage(m.GetType(), msg, hasArg ? 1 : 0);
            if (mi == null) return null;
            try
            {
                if (!hasArg) return mi.Invoke(m, null);
                var pt = mi.GetParameters()[0].ParameterType;
                if (arg != null && !pt.IsInstanceOfType(arg))
                    arg = pt.IsEnum ? Enum.ToObject(pt, arg) : Convert.ChangeType(arg, pt, System.Globalization.CultureInfo.InvariantCulture);
                return mi.Invoke(m, new[] { arg });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }
    }
}
