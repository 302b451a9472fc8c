// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Object: Unity's null semantics (a destroyed Object == null and is false), Destroy, Instantiate, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Gives every Object an increasing id and a dead flag, and routes ==, bool conversion and
    /// Equals through that flag so a destroyed Object compares equal to null, while Cloner supplies
    /// the field lists, defaults and deep copies behind Instantiate and JsonUtility.
    /// </summary>
    public class Object
    {
        static int nextId;
        internal readonly int id = ++nextId;
        internal bool dead, doomed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool Alive(Object o) => (object)o != null && !o.dead;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => EngineLoop.Destroy(obj, false);
        public static void DestroyImmediate(Object obj) => EngineLoop.Destroy(obj, true);
        /// <summary>
        /// Marks the root of the target's hierarchy even when the target is a child; Unity's
        /// DontDestroyOnLoad works only for root GameObjects or components on them.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, true);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => Cloner.Instantiate(original, parent, worldPositionStays);

        public static T FindObjectOfType<T>() where T : Object
            => EngineLoop.AllObjects(false).OfType<T>().FirstOrDefault();
    }

    // Serialized fields, serializer defaults and the deep copy behind Instantiate.
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubAsm = typeof(Object).Assembly;

        // Fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized], through base classes.
        internal static FieldInfo[] SerializedFields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (Type b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component)
                     && b != typeof(Behaviour) && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject); b = b.BaseType)
                    foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                            list.Add(f);
                return fieldCache[t] = list.ToArray();
            }
        }

        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && Serializable(e);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition || IsSystem(t)) return false;
            if (t.IsValueType) return t.Assembly == stubAsm || Marked(t);
            return Marked(t) && !typeof(IDictionary).IsAssignableFrom(t);
        }

        static bool IsSystem(Type t) => t.Namespace != null && t.Namespace.StartsWith("System");
        static bool Marked(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // Unity's serializer never leaves a list, array or serializable class field null.
        internal static void FillDefaults(object o, int depth = 0)
        {
            if (o == null || depth > 7) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                Type t = f.FieldType;
                if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) continue;
                object v = f.GetValue(o);
                if (v == null)
                {
                    v = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
                    f.SetValue(o, v);
                }
                if (ElementType(t) == null) FillDefaults(v, depth + 1);
            }
        }

        internal static T Instantiate<T>(T original, Transform parent, bool worldStays) where T : Object
        {
            if (original is ScriptableObject)
            {
                var so = (Object)New(original.GetType());
                CopyFields(original, so, new Dictionary<Object, Object>());
                so.name = original.name + "(Clone)";
                return (T)so;
            }
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects, Components and ScriptableObjects can be copied here, and anything
            // else throws; Unity's Instantiate also copies other Object kinds, such as materials.
            if (srcGo == null) throw new ArgumentException("Instantiate: unsupported object " + original);
            var map = new Dictionary<Object, Object>();
            var pending = new List<Component>();
            var copy = CloneTree(srcGo, map, pending);
            foreach (var kv in map)
                if (kv.Key is Component c) CopyFields(c, kv.Value, map);
            copy.name = srcGo.name + "(Clone)";
            Transform st = srcGo.transform, ct = copy.transform;
            if (parent != null && !worldStays)
            {
                ct.SetParentQuiet(parent);
                ct.localPosition = st.localPosition; ct.localScale = st.localScale; ct.localEulerAngles = st.localEulerAngles;
            }
            else
            {
                ct.localPosition = st.position; ct.localScale = st.lossyScale; ct.localEulerAngles = st.eulerAngles;
                if (parent != null) ct.SetParent(parent, true);
            }
            EngineLoop.Introduce(pending);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> pending)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, src.activeSelf) { layer = src.layer };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocal(src.transform);
            foreach (var c in src.comps)
                if (!(c is Transform) && !c.dead)
                {
                    var n = (Component)New(c.GetType());
                    go.Attach(n);
                    map[c] = n;
                    pending.Add(n);
                }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map, pending);
                cc.transform.SetParentQuiet(go.transform);
                cc.transform.CopyLocal(child);
            }
            return go;
        }

        // Stand-in engine types copy all their state; project types copy their serialized fields.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
            for (Type b = src.GetType(); b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component)
                 && b != typeof(Behaviour) && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject) && b != typeof(Transform); b = b.BaseType)
            {
                bool all = b.Assembly == stubAsm;
                var fields = all ? b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                 : SerializedFields(b).Where(f => f.DeclaringType == b).ToArray();
                foreach (var f in fields)
                    if (!f.IsInitOnly || all) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, all, depth));
            }
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, bool all, int depth)
        {
            if (v == null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return v;
            if (v is Delegate d)
                return d.Target is Object to && map.TryGetValue(to, out var mt) && d.GetInvocationList().Length == 1
                    ? Delegate.CreateDelegate(t, mt, d.Method) : d;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map, all, depth + 1), i);
                return na;
            }
            if (v is IList l && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in l) nl.Add(CopyValue(e, null, map, all, depth + 1));
                return nl;
            }
            if (v is IDictionary dict)
            {
                if (!all) return v;
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) nd[e.Key] = CopyValue(e.Value, null, map, all, depth + 1);
                return nd;
            }
            if (t.IsValueType && !all && t.Assembly == stubAsm) return v;
            bool stub = t.Assembly == stubAsm;
            if (!stub && (!Marked(t) || IsSystem(t))) return v;
            var n = t.IsValueType ? v : New(t);
            if (t.IsValueType) n = RuntimeHelpers.GetObjectValue(v);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
