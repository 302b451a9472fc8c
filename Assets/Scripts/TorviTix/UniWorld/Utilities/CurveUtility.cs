/*
 * Builds smooth closed outlines from polygon points. Each point is joined to the next, and the
 * last wraps back to the first, by a cubic Bezier segment that is sampled into a flat list of
 * points. One overload derives each segment's handles from neighbouring points through GetNormal
 * and a strength factor; the other takes handles stored per point in PointWithControls. Both
 * choose a per-segment sample count that is either fixed or proportional to segment length, and
 * both evaluate through GetPoint. Each segment emits samples from t = 0 up to but not including t
 * = 1, so the next segment's start supplies the shared end point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorviTix.UniWorld.Utilities
{
    public static class CurveUtility
    {
        /// <summary>
        /// A segments value below 2 skips curving and returns a copy of the input. An empty source
        /// returns an empty list, because the loop body never runs and so GetNormal, which takes
        /// the count as a modulus, is never reached.
        /// </summary>
        public static List<Vector2> Curve(List<Vector2> source, int segments, float strength, bool exactSegments)
        {
            if (segments < 2)
            {
                return new List<Vector2>(source);
            }

            List<Vector2> points = new List<Vector2>();

            for (int i = 0; i < source.Count; i++)
            {
                Vector2 curPoint = source[i];
                // Indices wrap so the last point curves back to the first; with 5 points and i =
                // 4, next is index 0 and nextNext is index 1.
                Vector2 nextPoint = source[i == source.Count - 1 ? 0 : i + 1];
                Vector2 nextNextPoint = source[(i + 2) % source.Count];

                // The outgoing handle lies along GetNormal's direction for point i, pushed out by
                // half the segment length times strength; a segment of length 4 with strength 0.5
                // puts it 1 unit from curPoint. The incoming handle is set back from nextPoint
                // along that point's own direction, scaled by the following segment's length.
                Vector2 rightHandle = curPoint + GetNormal(source, i) * Vector2.Distance(curPoint, nextPoint) * strength / 2f;
                Vector2 leftHandle = nextPoint - GetNormal(source, i + 1) * Vector2.Distance(nextPoint, nextNextPoint) * strength / 2f;

                // Sub Division
                int resolution;
                if (!exactSegments)
                {
                    float dist = Vector2.Distance(curPoint, nextPoint);
                    // Here segments acts as samples per unit of length, so segments 10 on a
                    // 2.34-long edge gives round(23.4) = 23 samples. With segments 10, an edge
                    // shorter than 0.05 rounds to 0, step becomes infinity, and the inner loop
                    // adds no points for that edge.
                    resolution = Mathf.RoundToInt(segments * dist);
                }
                else
                {
                    resolution = segments;
                }

                float step = 1f / resolution;

                // j stops at resolution - 1, so t never reaches 1, and the end point comes from
                // the next segment's t = 0.
                for (int j = 0; j < resolution; j++)
                {
                    points.Add(GetPoint(curPoint, rightHandle, leftHandle, nextPoint, j * step));
                }
            }
            return points;
        }


        /// <summary>
        /// Each PointWithControls carries its own handles: controlRight shapes the segment leaving
        /// the point, and controlLeft shapes the segment arriving at it. Below 2 segments only the
        /// anchor points are returned.
        /// </summary>
        public static List<Vector2> Curve(List<PointWithControls> source, int segments, bool exactSegments)
        {
            if (segments < 2)
            {
                List<Vector2> sourcePoints = new List<Vector2>();
                for (int i = 0; i < source.Count; i++)
                {
                    sourcePoints.Add(source[i].point);
                }
                return sourcePoints;
            }

            List<Vector2> points = new List<Vector2>();

            for (int i = 0; i < source.Count; i++)
            {
                Vector2 curPointPoint = source[i].point;
                Vector2 nextPointPoint = source[i == source.Count - 1 ? 0 : i + 1].point;

                Vector2 curPointRightHandle = source[i].controlRight;
                Vector2 nextPointLeftHandle = source[i == source.Count - 1 ? 0 : i + 1].controlLeft;

                // Sub Division
                int resolution;
                if (!exactSegments)
                {
                    float dist = Vector2.Distance(curPointPoint, nextPointPoint);
                    resolution = Mathf.RoundToInt(segments * dist);
                }
                else
                {
                    resolution = segments;
                }

                // When both handles sit on their anchors the segment is a straight line, so it is
                // sampled just twice, at t = 0 and t = 0.5, whatever segments or the edge length
                // would give.
                if (curPointRightHandle == curPointPoint && nextPointLeftHandle == nextPointPoint)
                    resolution = 2;

                float step = 1f / resolution;
                
                for (int j = 0; j < resolution; j++)
                {
                    points.Add(GetPoint(
                        curPointPoint, 
                        curPointRightHandle, 
                        nextPointLeftHandle, 
                        nextPointPoint,
                        j * step
                        ));
                }
            }
            return points;
        }
        
        /// <summary>
        /// Cubic Bezier in Bernstein form with t clamped to 0..1; at t = 0.5 the weights for p0..p3
        /// are 1/8, 3/8, 3/8 and 1/8.
        /// </summary>
        public static Vector2 GetPoint(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            return
                oneMinusT * oneMinusT * oneMinusT * p0 +
                3f * oneMinusT * oneMinusT * t * p1 +
                3f * oneMinusT * t * t * p2 +
                t * t * t * p3;
        }

        /// <summary>
        /// Returns the unit vector from the point before id to the point after it, wrapping at both
        /// ends; the tangent terms cancel, leaving pointRight - pointLeft. If those neighbours
        /// coincide, normalized yields the zero vector and the handles fall on their anchors.
        /// Callers pass i and i + 1, which are never negative, and the modulo folds i + 1 back into
        /// range.
        /// </summary>
        public static Vector2 GetNormal(List<Vector2> source, int id)
        {
            id %= source.Count;

            Vector2 tangent = source[id % source.Count];
            Vector2 pointRight = source[(id + 1) % source.Count];
            Vector2 pointLeft = source[(id - 1 + source.Count) % source.Count];

            return (pointRight - tangent - (pointLeft - tangent)).normalized;
        }


        /// <summary>
        /// One anchor with its incoming (controlLeft) and outgoing (controlRight) handles, both
        /// absolute positions, since GetPoint uses them directly as p1 and p2.
        /// </summary>
        public struct PointWithControls
        {
            public Vector2 point;
            public Vector2 controlLeft;
            public Vector2 controlRight;

            public PointWithControls(Vector2 point, Vector2 controlLeft, Vector2 controlRight)
            {
                this.point = point;
                this.controlLeft = controlLeft;
                this.controlRight = controlRight;
            }
        }
    }
}
