// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// 2D colliders as axis-aligned boxes (rotation ignored); touching, ray and circle casts test them directly.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        public Collider2D() { all.Add(this); }

        internal virtual Vector2 Extents => Vector2.zero;

        internal bool Live => this != null && isActiveAndEnabled;

        internal void Box(out Vector2 min, out Vector2 max, float grow)
        {
            Vector2 c = transform.position, e = Extents, s = transform.lossyScale;
            e = new Vector2(Math.Abs(e.x * s.x) + grow, Math.Abs(e.y * s.y) + grow);
            min = c - e;
            max = c + e;
        }

        /// <summary>
        /// Tests box overlap at the moment of the call, whereas Unity answers from the contacts
        /// found in the last physics update.
        /// </summary>
        public bool IsTouching(Collider2D collider)
        {
            if (!Live || collider == null || !collider.Live) return false;
            Box(out var a0, out var a1, 0);
            collider.Box(out var b0, out var b1, 0);
            return a0.x <= b1.x && b0.x <= a1.x && a0.y <= b1.y && b0.y <= a1.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 Extents => size * 0.5f;
    }

    public static class Physics2D
    {
        public static bool autoSimulation { get; set; } = true;

        /// <summary>
        /// Does nothing and returns true, whereas Unity's Simulate advances the physics world by
        /// step.
        /// </summary>
        public static bool Simulate(float step) => true;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => Cast(origin, 0, direction, distance, layerMask);

        /// <summary>
        /// The circle is treated as each box grown by radius, with square corners. The hit point is
        /// the circle's center, whereas Unity gives the contact point on the collider.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) => Cast(origin, radius, direction, distance, layerMask);

        static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D();
            Vector2 d = direction.normalized;
            float best = distance;
            Collider2D.all.RemoveAll(c => c == null);
            foreach (var c in Collider2D.all)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                c.Box(out var min, out var max, radius);
                if (Enter(origin.x, d.x, min.x, max.x, out float tx0, out float tx1) && Enter(origin.y, d.y, min.y, max.y, out float ty0, out float ty1))
                {
                    float t0 = Math.Max(Math.Max(tx0, ty0), 0), t1 = Math.Min(tx1, ty1);
                    if (t0 <= t1 && t0 <= best && (hit.collider == null || t0 < best))
                    {
                        best = t0;
                        hit.collider = c;
                        hit.point = origin + d * t0;
                    }
                }
            }
            return hit;
        }

        static bool Enter(float o, float d, float min, float max, out float t0, out float t1)
        {
            if (Math.Abs(d) < 1e-9f) { t0 = float.NegativeInfinity; t1 = float.PositiveInfinity; return o >= min && o <= max; }
            float a = (min - o) / d, b = (max - o) / d;
            t0 = Math.Min(a, b);
            t1 = Math.Max(a, b);
            return true;
        }
    }
}
