// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Transform hierarchy in 2D: local position/scale, rotation about z only; RectTransform keeps its UI values.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentT;
        Vector3 pos, scale = new Vector3(1, 1, 1);
        float rot; // local z rotation in degrees

        internal Transform() { }

        public Vector3 localPosition { get => pos; set => pos = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        /// <summary>
        /// The setter keeps only z, so the x and y rotations that Unity would apply are dropped.
        /// </summary>
        public Vector3 localEulerAngles { get => new Vector3(0, 0, Wrap(rot)); set => rot = value.z; }
        public Vector3 eulerAngles
        {
            get => new Vector3(0, 0, Wrap(WorldRot));
            set => rot = value.z - (parentT != null ? parentT.WorldRot : 0);
        }
        public Vector3 position
        {
            get => parentT != null ? parentT.TransformPoint(pos) : pos;
            set => pos = parentT != null ? parentT.InverseTransformPoint(value) : value;
        }
        public Vector3 lossyScale
        {
            get
            {
                if (parentT == null) return scale;
                var p = parentT.lossyScale;
                return new Vector3(p.x * scale.x, p.y * scale.y, p.z * scale.z);
            }
        }
        float WorldRot => rot + (parentT != null ? parentT.WorldRot : 0);
        static float Wrap(float a) { a %= 360f; if (a < 0) a += 360f; return a >= 360f ? 0 : a; }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        internal Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }

        public Vector3 TransformVector(Vector3 v)
        {
            var w = Local2World(v, false);
            return parentT != null ? parentT.TransformVector(w) : w;
        }
        public Vector3 TransformPoint(Vector3 p)
        {
            var w = Local2World(p, true);
            return parentT != null ? parentT.TransformPoint(w) : w;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            double a = -rot * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            float x = p.x - pos.x, y = p.y - pos.y;
            return new Vector3(Div((float)(c * x - s * y), scale.x), Div((float)(s * x + c * y), scale.y), Div(p.z - pos.z, scale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        Vector3 Local2World(Vector3 p, bool point)
        {
            double a = rot * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            float x = p.x * scale.x, y = p.y * scale.y;
            var r = new Vector3((float)(c * x - s * y), (float)(s * x + c * y), p.z * scale.z);
            return point ? new Vector3(r.x + pos.x, r.y + pos.y, r.z + pos.z) : r;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentT) if (t == parent) return true;
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 wp = position, ls = lossyScale; float wr = WorldRot;
            bool before = gameObject.activeInHierarchy;
            SetParentQuiet(p);
            if (worldPositionStays)
            {
                position = wp;
                rot = wr - (p != null ? p.WorldRot : 0);
                var ps = p != null ? p.lossyScale : new Vector3(1, 1, 1);
                scale = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
            }
            EngineLoop.ParentChanged(this, before);
        }
        internal void SetParentQuiet(Transform p)
        {
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
        }
        internal virtual void CopyLocal(Transform t) { pos = t.pos; scale = t.scale; rot = t.rot; }

        /// <summary>
        /// These do nothing on a root transform, whereas Unity moves a root object to the start or
        /// end of its scene's root list.
        /// </summary>
        public void SetAsFirstSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Insert(0, this); } }
        public void SetAsLastSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Add(this); } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException, whereas Unity
        /// throws UnityException.
        /// </summary>
        public Transform GetChild(int index) => children[index];
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// anchoredPosition is plain localPosition here. In Unity it is measured from the anchor
        /// reference point, so the two differ unless the anchors sit at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; }
        internal override void CopyLocal(Transform t)
        {
            base.CopyLocal(t);
            if (t is RectTransform r) sizeDelta = r.sizeDelta;
        }
    }
}
