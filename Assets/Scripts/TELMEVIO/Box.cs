/*
 * Gives a transform-driven box an integer pixel position at 100 pixels per world unit and a pixel
 * bounding box, which it keeps registered with an Environment's sectors. Setting position,
 * enabling the box and LateUpdate re-register the current box, and disabling unregisters it.
 * Overlap queries scan the sectors the query box touches, test each registered box against it and
 * can pass hits through a Filter on edge mode and body type. LateUpdate also stores in delta how
 * far the box moved since the previous frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELMEVIO
{
    public class Box : MonoBehaviour
    {
        public Vector2 size = Vector2.one;
        [SerializeField]
        private Environment _environment;
        public Environment environment
        {
            // Falls back to the default environment on first use and keeps it; if neither exists,
            // every access throws.
            get
            {
                if (_environment == null)
                {
                    _environment = Environment.defaultInstance;
                    if (_environment == null)
                    {
                        throw new Exception("No default environment setup");
                    }
                }
                return _environment;
            }
        }
        public Vector2 offset;
        /// <summary>
        /// prevBox holds the box from the last UpdateDelta or OnEnable, and delta is the pixel
        /// movement between that box and the next.
        /// </summary>
        public BoundingBox prevBox;
        [NonSerialized]
        public Vector2Int delta;
        [NonSerialized]
        public BoundingBox prevRegisteredBoundingBox = BoundingBox.Null;
        /// <summary>
        /// Frame of the last UpdateDelta; starting at -1 lets the first call always run.
        /// </summary>
        private int prevFrame = -1;

        public Vector2Int pixelPosition
        {
            get
            {
                // Example: a transform at x 1.234 gives pixel 123; the setter writes the value
                // times 0.01 back without re-registering, so callers register afterwards.
                return new Vector2Int((int)Math.Round(transform.position.x * 100), (int)Math.Round(transform.position.y * 100));
            }
            set
            {
                transform.position = FromPixelGrid(value);
            }
        }

        public Vector2 position
        {
            get
            {
                return transform.position;
            }
            set
            {
                // Unlike the pixelPosition setter, this re-registers at once when the box is
                // active and enabled.
                transform.position = value;
                if (isActiveAndEnabled)
                {
                    Register();
                }
            }
        }


        #region Utility

        /// <summary>
        /// Static, so it draws the four sides through the default environment's conversion; calls
        /// vanish outside the editor.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public static void DebugBox(BoundingBox bb, Color? color = null, float duration = 0)
        {
            var c = color == null ? Color.cyan : color.Value;
            var env = Environment.defaultInstance;
            Debug.DrawLine((Vector3)env.FromPixelGrid(new Vector2Int(bb.left, bb.top)), (Vector3)env.FromPixelGrid(new Vector2Int(bb.right, bb.top)), c, duration);
            Debug.DrawLine((Vector3)env.FromPixelGrid(new Vector2Int(bb.left, bb.bottom)), (Vector3)env.FromPixelGrid(new Vector2Int(bb.right, bb.bottom)), c, duration);
            Debug.DrawLine((Vector3)env.FromPixelGrid(new Vector2Int(bb.left, bb.top)), (Vector3)env.FromPixelGrid(new Vector2Int(bb.left, bb.bottom)), c, duration);
            Debug.DrawLine((Vector3)env.FromPixelGrid(new Vector2Int(bb.right, bb.top)), (Vector3)env.FromPixelGrid(new Vector2Int(bb.right, bb.bottom)), c, duration);
        }

        public Vector2Int ToPixelGrid(Vector2 v)
        {
            // Math.Round rounds halves to even: 0.125 × 100 = 12.5 becomes 12.
            return new Vector2Int((int)Math.Round(v.x * 100), (int)Math.Round(v.y * 100));
        }

        public int ToPixelGrid(float v)
        {
            return (int)Math.Round(v * 100);
        }

        public Vector2 FromPixelGrid(Vector2Int v)
        {
            return (Vector2)v * .01f;
        }

        public float FromPixelGrid(int v)
        {
            return v * .01f;
        }

        /// <summary>
        /// The environment's smallest body size in pixels; Body uses it to cap its collision steps.
        /// </summary>
        public Vector2Int minBodySize
        {
            get
            {
                return environment.minBodySizePixelGrid;
            }
        }

        #endregion


        #region Collision

        /// <summary>
        /// The bounding box of this body in pixel position
        /// </summary>
        public BoundingBox boundingBox
        {
            // The center is the pixel position plus offset × 100, and the second argument is half
            // the size: size (0.16, 0.32) with offset (0, 0.16) at (1, 2) gives center (100, 216)
            // and half size (8, 16).
            get
            {
                var offset = new Vector2Int((int)Math.Round(this.offset.x * 100), (int)Math.Round(this.offset.y * 100));
                var size = new Vector2Int((int)Math.Round(this.size.x * 50), (int)Math.Round(this.size.y * 50));
                return new BoundingBox(new Vector2Int((int)Math.Round(transform.position.x * 100), (int)Math.Round(transform.position.y * 100)) + offset, size);
            }
        }

        /// <summary>
        /// Gets the bounding box along a position
        /// </summary>
        public BoundingBox GetBoundingBoxAt(Vector2Int pos)
        {
            var offset = new Vector2Int((int)Math.Round(this.offset.x * 100), (int)Math.Round(this.offset.y * 100));
            var size = new Vector2Int((int)Math.Round(this.size.x * 50), (int)Math.Round(this.size.y * 50));
            return new BoundingBox(pos + offset, size);
        }

        public BoundingBox GetBoundingBoxAt(Vector2Int pos, Vector2Int size)
        {
            var offset = new Vector2Int((int)Math.Round(this.offset.x * 100), (int)Math.Round(this.offset.y * 100));
            // Here size is a full size in pixels, halved by integer division, so 15 becomes 7.
            return new BoundingBox(pos + offset, size / 2);
        }

        /// <summary>
        /// Source bounding box needs to be in pixel grid
        /// </summary>
        public virtual bool OverlapsBoundingBox(BoundingBox bb)
        {
            // Uses the current bounding box; Body's edge-mode overload calls this after its
            // direction checks.
            var src = boundingBox;
            return src.Overlaps(bb);
        }

        /// <summary>
        /// Check if something is overlapping this body, doesn't check that overlapping thing is an actual body
        /// </summary>
        /// <param name="results">The results, this pre allocatedlist is directly populated and as such doesn't create any garbage (non pre allocated list will always result in garbage)</param>
        public virtual bool Overlaps<T>(List<T> results, Filter? filter = null) where T : Box
        {
            return OverlapsAt(pixelPosition, results, filter);
        }

        private void Snap()
        {
            // Passing the transform through pixelPosition rounds it onto the 0.01 grid.
            pixelPosition = pixelPosition;
        }

        /// <summary>
        /// Check if something is overlapping this body, doesn't check that overlapping thing is an body
        /// </summary>
        /// <param name="results">The results, this pre allocatedlist is directly populated and as such doesn't create any garbage (non pre allocated list will always result in garbage)</param>
        public virtual bool OverlapsAt<T>(Vector2Int pos, List<T> results, Filter? filter = null) where T : Box
        {
            results.Clear();
            // Builds the box this body would have at pos, the same way boundingBox does from the
            // transform.
            var src = new BoundingBox(pos + ToPixelGrid(offset), ToPixelGrid(size / 2));
            return OverlapsAt(src, results, filter);
        }

        /// <summary>
        /// Check if something is overlapping this body, doesn't check that overlapping thing is an body
        /// </summary>
        /// <param name="results">The results, this prea llocated list is directly populated and as such doesn't create any garbage (non pre allocated list will always result in garbage)</param>
        public virtual bool OverlapsAt<T>(BoundingBox bb, List<T> results, Filter? filter = null) where T : Box
        {
            results.Clear();

            // Uses the same one-pixel-widened sector range as Body.CollideAt, but over every box
            // in each sector, with no type pairing rules.
            int boundsLeftIndex = Mathf.FloorToInt((bb.left - 1f) / environment.sectorSizePixelGrid);
            int boundsRightIndex = Mathf.FloorToInt((bb.right + 1f) / environment.sectorSizePixelGrid);
            int boundsBottomIndex = Mathf.FloorToInt((bb.bottom - 1f) / environment.sectorSizePixelGrid);
            int boundsTopIndex = Mathf.FloorToInt((bb.top + 1f) / environment.sectorSizePixelGrid);

            for (int i = boundsLeftIndex; i <= boundsRightIndex; i++)
            {
                for (int j = boundsBottomIndex; j <= boundsTopIndex; j++)
                {
                    var sector = environment.GetSector(i, j);
                    var boxes = sector.boxes;
                    for (int k = 0; k < boxes.Count; k++)
                    {
                        var hit = boxes[k];
                        if (hit == this)
                        {
                            continue;
                        }
                        if (!(hit is T))
                        {
                            continue;
                        }
                        // Overlap is tested before the filter, so Filter sees only overlapping
                        // boxes and throws only if one of them is not a Body.
                        if (!hit.OverlapsBoundingBox(bb))
                        {
                            continue;
                        }
                        if (filter.HasValue)
                        {
                            if (!(filter.Value.Qualify(hit)))
                            {
                                continue;
                            }
                        }
                        // Keeps each box once when several sectors return it.
                        if (!results.Contains(hit as T))
                        {
                            results.Add(hit as T);
                        }
                    }
                }
            }
            return results.Count > 0;
        }

        #endregion Collision

        #region Event Callbacks

        public virtual void OnEnable()
        {
            // Snapping first puts the registered box and the starting prevBox on the grid; delta
            // is then measured from here.
            Snap();
            Register();
            prevBox = boundingBox;
        }

        public void Register()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            environment.Register(this, boundingBox);
        }

        /// <summary>
        /// Lets a caller that already built the box, such as LateUpdate, register it without
        /// computing it again.
        /// </summary>
        public void Register(BoundingBox bb)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            environment.Register(this, bb);
        }

        public virtual void LateUpdate()
        {
            // Once a frame, the delta is measured and the current box registered, so transform
            // changes made without Register are picked up by the end of the frame.
            var bb = boundingBox;
            UpdateDelta(bb);
            Register(bb);
        }

        public void UpdateDelta()
        {
            // The frame guard keeps the first result for the frame; moving from center (100, 50)
            // to (104, 50) gives delta (4, 0).
            if (Time.frameCount == prevFrame)
            {
                return;
            }
            prevFrame = Time.frameCount;
            var bb = boundingBox;
            delta = bb.position - prevBox.position;
            prevBox = bb;
        }

        public void UpdateDelta(BoundingBox bb)
        {
            if (Time.frameCount == prevFrame)
            {
                return;
            }
            prevFrame = Time.frameCount;
            delta = bb.position - prevBox.position;
            prevBox = bb;
        }

        public virtual void OnDisable()
        {
            Unregister();
        }

        public void Unregister()
        {
            // Returns early while the box is still active and enabled, so it reaches the
            // environment only once the box is no longer both.
            if (isActiveAndEnabled)
            {
                return;
            }
            environment.Unregister(this);
        }

        /// <summary>
        /// Every field that is set must pass, and null fields add no constraint. Non-solid bodies
        /// always have edge mode All, so setting any edge field to false excludes every actor and
        /// solid-actor.
        /// </summary>
        public struct Filter
        {
            /// <summary>
            /// Null : Doesn't fail, Top Or All : Qualifies, Anything Else : Fails
            /// </summary>
            public bool? topEdge;
            /// <summary>
            /// Null : Doesn't fail, Bottom Or All : Qualifies, Anything Else : Fails
            /// </summary>
            public bool? bottomEdge;
            /// <summary>
            /// Null : Doesn't fail, Left Or All : Qualifies, Anything Else : Fails
            /// </summary>
            public bool? leftEdge;
            /// <summary>
            /// Null : Doesn't fail, Right Or All : Qualifies, Anything Else : Fails
            /// </summary>
            public bool? rightEdge;
            /// <summary>
            /// Null : Doesn't fail, Actor Or SolidActor : Qualifies, Anything Else : Fails
            /// </summary>
            public bool? isActor;
            /// <summary>
            /// Null : Doesn't fail, Solid Or SolidActor : Qualifies, Anything Else : Fails
            /// </summary>
            public bool? isSolid;

            public bool Qualify(Box box)
            {
                // Any box that is not a Body throws here.
                if (!(box is Body))
                {
                    throw new Exception("Filters only work for bodies");
                }
                return Qualify(box as Body);
            }

            public bool Qualify(Body body)
            {
                // Example: topEdge true accepts edge modes All and Top, while topEdge false
                // accepts only Bottom, Left and Right.
                if (topEdge != null)
                {
                    if (topEdge == true && body.edgeMode != Body.EdgeModes.All && body.edgeMode != Body.EdgeModes.Top)
                    {
                        return false;
                    }
                    if (topEdge == false)
                    {
                        if (body.edgeMode == Body.EdgeModes.All || body.edgeMode == Body.EdgeModes.Top)
                        {
                            return false;
                        }
                    }
                }
                if (bottomEdge != null)
                {
                    if (bottomEdge == true && body.edgeMode != Body.EdgeModes.All && body.edgeMode != Body.EdgeModes.Bottom)
                    {
                        return false;
                    }
                    if (bottomEdge == false)
                    {
                        if (body.edgeMode == Body.EdgeModes.All || body.edgeMode == Body.EdgeModes.Bottom)
                        {
                            return false;
                        }
                    }
                }
                if (leftEdge != null)
                {
                    if (leftEdge == true && body.edgeMode != Body.EdgeModes.All && body.edgeMode != Body.EdgeModes.Left)
                    {
                        return false;
                    }
                    if (leftEdge == false)
                    {
                        if (body.edgeMode == Body.EdgeModes.All || body.edgeMode == Body.EdgeModes.Left)
                        {
                            return false;
                        }
                    }
                }
                if (rightEdge != null)
                {
                    if (rightEdge == true && body.edgeMode != Body.EdgeModes.All && body.edgeMode != Body.EdgeModes.Right)
                    {
                        return false;
                    }
                    if (rightEdge == false)
                    {
                        if (body.edgeMode == Body.EdgeModes.All || body.edgeMode == Body.EdgeModes.Right)
                        {
                            return false;
                        }
                    }
                }
                // isActor and isSolid overlap on SolidActor: with both set to true, only
                // solid-actors qualify.
                if (isActor != null)
                {
                    if (isActor == true && body.type != Body.Types.Actor && body.type != Body.Types.SolidActor)
                    {
                        return false;
                    }
                    if (isActor == false)
                    {
                        if (body.type == Body.Types.Actor || body.type == Body.Types.SolidActor)
                        {
                            return false;
                        }
                    }
                }
                if (isSolid != null)
                {
                    if (isSolid == true && body.type != Body.Types.Solid && body.type != Body.Types.SolidActor)
                    {
                        return false;
                    }
                    if (isSolid == false)
                    {
                        if (body.type == Body.Types.Solid || body.type == Body.Types.SolidActor)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public virtual void OnDrawGizmos()
        {
        }

        #endregion
    }
}
