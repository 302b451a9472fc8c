// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// GameObject: name, active state, layer, components and the hierarchy queries.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a GameObject's Transform in its component list and answers component and hierarchy
    /// queries from that list, skipping destroyed entries.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true, keep;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, true) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool active)
        {
            this.name = name;
            selfActive = active;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            comps.Add(tr);
            EngineLoop.Register(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted here; Unity allows only layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool before = activeInHierarchy;
            selfActive = value;
            EngineLoop.ActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) { ToRect(); return tr; }
            var c = (Component)Cloner.New(type);
            Attach(c);
            Cloner.FillDefaults(c);
            EngineLoop.Introduce(new List<Component> { c });
            return c;
        }
        internal void Attach(Component c) { c.go = this; comps.Add(c); }

        // AddComponent<RectTransform>() turns the Transform into a RectTransform in place.
        void ToRect()
        {
            if (tr is RectTransform) return;
            var r = new RectTransform { go = this };
            r.CopyLocal(tr);
            var p = tr.parent;
            foreach (var ch in tr.children.ToArray()) ch.SetParentQuiet(r);
            if (p != null) { int i = p.children.IndexOf(tr); p.children[i] = r; r.parentT = p; }
            comps[comps.IndexOf(tr)] = r;
            tr = r;
        }

        internal IEnumerable<Component> Live => comps.Where(c => !c.dead);

        public T GetComponent<T>() => Live.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var res = new List<T>();
            Collect(this, includeInactive, res);
            return res.ToArray();
        }
        static void Collect<T>(GameObject g, bool inactive, List<T> res)
        {
            if (g.dead || !inactive && !g.activeInHierarchy) return;
            res.AddRange(g.Live.OfType<T>());
            foreach (var ch in g.tr.children) Collect(ch.gameObject, inactive, res);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public static GameObject Find(string name) => EngineLoop.AllObjects(false).OfType<GameObject>()
            .FirstOrDefault(g => g.activeInHierarchy && Named(g.transform, name));

        // "a/b/c": an object named c whose parent is b, whose parent is a, as Unity's Find takes a path.
        static bool Named(Transform t, string path)
        {
            int i = path.LastIndexOf('/');
            return t != null && t.name == path.Substring(i + 1) && (i < 0 || Named(t.parent, path.Substring(0, i)));
        }
    }
}
