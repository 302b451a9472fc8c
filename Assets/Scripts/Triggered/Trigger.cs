/*
 * A trigger area that each LateUpdate finds the Activator objects overlapping it and raises enter,
 * stay and exit events for them. It builds a query box, which for AABB triggers can be swept from
 * last frame's pixel position to the current one, overlaps it, and compares the result with last
 * frame's set. Events are queued as operations and dispatched only after the comparison is
 * complete. prevPos, prevResults and counters carry state between frames and are reset by OnEnable
 * and OnDisable. A Circle trigger narrows the box overlap down to activators within its radius.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miremex;

namespace Triggered {
    public class Trigger : Box {
        public enum Shape {
            AABB,
            Circle
        }
        public Shape shape;
        public float radius = 0.48f;
        /// <summary>
        /// Filled by OverlapsAt each frame and compared with prevResults, last frame's set, to tell
        /// new entries from continuing ones.
        /// </summary>
        [NonSerialized] private List<Activator> results = new List<Activator>();
        private List<Activator> prevResults = new List<Activator>();
        /// <summary>
        /// Counts frames since an activator entered: 0 on its entry frame, then +1 per frame, and
        /// removed on exit. Entering on frame 1 gives Enter and Stay 0, frame 2 gives Stay 1, and
        /// leaving on frame 3 gives Exit 1.
        /// </summary>
        private Dictionary<Activator, int> counters = new Dictionary<Activator, int>();
        private Vector2Int prevPos;
        // Used to reset this at the right time.
        private bool firstFrameAfterEnabling;
        public bool expandShapeWhileMoving = true;
        public bool expandShapeWhileMovingVertically;
        public bool expandShapeWhileMovingHorizontally;


        public event Action<Trigger, Activator> OnEnter;
        public event Action<Trigger, Activator, int> OnStay;
        public event Action<Trigger, Activator, int> OnExit;

        /// <summary>
        /// One queued event. Enters and stays are queued per activator in results order, followed
        /// by exits, and all are dispatched in that order in a separate pass.
        /// </summary>
        private struct Operation {
            public enum Type { Enter, Stay, Exit }
            public Type type;
            public Activator activator;
            public int frameCount;
        }
        private List<Operation> operations = new List<Operation>();

        public void Enter(Activator activator) {
            OnEnter?.Invoke(this, activator);
        }
        public void Stay(Activator activator, int counter) {
            OnStay?.Invoke(this, activator, counter);
        }
        public void Exit(Activator activator, int counter) {
            OnExit?.Invoke(this, activator, counter);
        }
        /// <summary>
        /// Walks each event's invocation list and removes every handler in turn, so all three
        /// events end up null.
        /// </summary>
        void OnDestroy() {
            if(OnEnter != null) {
                var invocation = OnEnter.GetInvocationList();
                for(int i=0; i<invocation.Length; i++) {
                    OnEnter -= (Action<Trigger, Activator>)invocation[i];
                }
            }
            if (OnStay != null) {
                var invocation = OnStay.GetInvocationList();
                for (int i = 0; i < invocation.Length; i++) {
                    OnStay -= (Action<Trigger, Activator, int>)invocation[i];
                }
            }
            if (OnExit != null) {
                var invocation = OnExit.GetInvocationList();
                for (int i = 0; i < invocation.Length; i++) {
                    OnExit -= (Action<Trigger, Activator, int>)invocation[i];
                }
            }
        }

        /// <summary>
        /// The flag makes the next LateUpdate take prevPos again, so the first sweep does not
        /// stretch from a position held before the object was enabled.
        /// </summary>
        public override void OnEnable() {
            base.OnEnable();
            prevPos = pixelPosition;
            firstFrameAfterEnabling = true;
        }

        public void Reset() {
            prevPos = pixelPosition;
        }

        public override void LateUpdate() {
            if(firstFrameAfterEnabling) {
                prevPos = pixelPosition;
                firstFrameAfterEnabling = false;
            }

            BoundingBox bb;
            
            var player = LevelManager.instance.player;
            var playerBody = player.body;
            var playerVelocity = playerBody.delta;

            // True only when the player and this trigger both move along x in the same sign
            // direction. For example, both moving right gives true; trigger still gives false.
            bool isMovingHorizontally = playerVelocity.x != 0 && delta.x != 0 && Mathf.Sign(playerVelocity.x) == Mathf.Sign(delta.x);
            bool isMovingVertically = playerVelocity.y != 0 && delta.y != 0 && Mathf.Sign(playerVelocity.y) == Mathf.Sign(delta.y);

            

            // The expanded area of the trigger box.
            // This is used to collide with the player when the player is moving fast.
            // This guarantees that the player will always "hit" the trigger box.
            // This is defined by a "line" that goes from the previous position to the current position.
            bool expand = false;
            // Only one flag applies: expandShapeWhileMoving wins, then the horizontal flag, then
            // the vertical one. The horizontal and vertical flags expand only when this object
            // moved on that axis.
            if(expandShapeWhileMoving) {
                expand = true;
            }
            else if(expandShapeWhileMovingHorizontally) {
                expand = Mathf.Abs(delta.x) > 0;
            }
            else if (expandShapeWhileMovingVertically) {
                expand = Mathf.Abs(delta.y) > 0;
            }

            if (shape == Shape.AABB && expand) {

                var prev = (Vector2)(prevPos);
                var current = (Vector2)pixelPosition;
                int i = 0;

                int left = boundingBox.left;
                int right = boundingBox.right;
                int top = boundingBox.top;
                int bottom = boundingBox.bottom;

                // Unions the boxes at points stepped from prevPos toward the current position via
                // Utilities.Approach, so a fast move leaves no gap. The loop runs at least once,
                // and after about a hundred steps it logs and throws rather than spin.
                do {
                    var check = GetBoundingBoxAt(new Vector2Int(Mathf.RoundToInt(prev.x), Mathf.RoundToInt(prev.y)));
                    left = Mathf.Min(left, check.left);
                    right = Mathf.Max(right, check.right);
                    bottom = Mathf.Min(bottom, check.bottom);
                    top = Mathf.Max(top, check.top);
                    prev = Utilities.Approach(prev, current, 4);
                    if (i++ > 100) {
                        Debug.Log(name + " " + prevPos + " " + pixelPosition);
                        throw new Exception("Infinite loop");
                    }
                } while (prev != current);

                // Reverts an axis to the current box when the player moves with the trigger on it,
                // or is not moving on it. The box stays stretched only along axes where the player
                // moves otherwise.
                if (isMovingHorizontally || playerVelocity.x == 0) {
                    left = boundingBox.left;
                    right = boundingBox.right;
                }
                if (isMovingVertically || playerVelocity.y == 0) {
                    top = boundingBox.top;
                    bottom = boundingBox.bottom;
                }

                bb = new BoundingBox(left, right, bottom, top);
            }
            else {
                bb = boundingBox;
            }

            if(OverlapsAt<Activator>(bb, results)) {
                for (int i=0; i<results.Count; i++) {
                    var activator = results[i];
                    if (!prevResults.Contains(activator)) {
                        // A new activator starts at 0 and gets both Enter and Stay 0 in the same
                        // frame.
                        counters.Add(activator, 0);
                        operations.Add(new Operation { 
                            type = Operation.Type.Enter, 
                            activator = activator, 
                            frameCount = 0 
                        });
                    }
                    else {
                        counters[activator]++;
                    }
                    operations.Add(new Operation {
                        type = Operation.Type.Stay,
                        activator = activator,
                        frameCount = counters[activator]
                    });
                }
            }
            // An activator present last frame but absent now gets Exit with its last counter. Its
            // counter is removed, so a later re-entry starts again at 0.
            for(int i=0; i<prevResults.Count; i++) {
                var activator = prevResults[i];
                if(!results.Contains(activator)) {
                    operations.Add(new Operation {
                        type = Operation.Type.Exit,
                        activator = activator,
                        frameCount = counters[activator]
                    });
                    counters.Remove(activator);
                }
            }
            for(int i=0; i<operations.Count; i++) {
                var op = operations[i];
                switch (op.type) {
                    case Operation.Type.Enter: Enter(op.activator); break;
                    case Operation.Type.Stay: Stay(op.activator, op.frameCount); break;
                    case Operation.Type.Exit: Exit(op.activator, op.frameCount); break;
                    default: break;
                }
            }
            // Dispatch is done, so this frame's set becomes the baseline. prevPos is updated so
            // the next sweep starts from here.
            operations.Clear();
            prevResults.Clear();
            for (int i=0; i<results.Count; i++) {
                var activator = results[i];
                prevResults.Add(activator);
            }
            prevPos = pixelPosition;
            base.LateUpdate();
        }


        /// <summary>
        /// Clearing state means activators still overlapping on re-enable are reported as new
        /// entries. Those present when it was disabled get no Exit.
        /// </summary>
        public override void OnDisable() {
            base.OnDisable();
            
            prevResults.Clear();
            results.Clear();
            counters.Clear();
        }


        /// <summary>
        /// For Circle, the base box overlap is filtered by CheckCollision. After RemoveAt, i--
        /// keeps the next element from being skipped. The method returns true whenever the base
        /// found anything, even if filtering removes every entry.
        /// </summary>
        public override bool OverlapsAt<T>(BoundingBox bb, List<T> results, Filter? filter = null) {
            bool base_result = base.OverlapsAt(bb, results, filter);
            if(shape == Shape.AABB) {
                return base_result;
            }
            if (base_result) {
                for(int i=0; i<results.Count; i++) {
                    var activator = results[i];
                    if(!CheckCollision(bb.position, activator.boundingBox)) {
                        results.RemoveAt(i--);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clamping the centre into the other box gives its nearest point, and the squared distance
        /// to it is compared with the squared radius in pixel units. A centre at x=10 with the
        /// box's left at 13 gives dx=-3, dy=0, so 9 is tested. The test is strict, so a distance
        /// exactly equal to the radius misses.
        /// </summary>
        private bool CheckCollision(Vector2Int thisPos, BoundingBox other) {
            var x = Mathf.Clamp(thisPos.x, other.left, other.right);
            var y = Mathf.Clamp(thisPos.y, other.bottom, other.top);
            float dx = thisPos.x - x;
            float dy = thisPos.y - y;
            return (dx*dx + dy*dy) < (ToPixelGrid(radius)*ToPixelGrid(radius));
        }


        /// <summary>
        /// Fits the base box around the circle so its overlap query can find candidates. Radius
        /// 0.48 gives a 0.96 square, centred with no offset.
        /// </summary>
        public void OnValidate() {
            if(shape == Shape.Circle) {
                this.size = new Vector2(radius * 2, radius * 2);
                this.offset = Vector2.zero;
            }
        }
    }
}
