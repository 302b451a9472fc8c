/*
 * Moves bodies on an integer pixel grid and resolves collisions by body type. Solids push and
 * squish what they hit. Actors and solid-actors stop at the nearest face they hit and then try to
 * push non-solid bodies one pixel at a time, while solids and solid-actors carry the bodies riding
 * them. MoveDir is the entry point: it resets the shared static push counter and rider queue, runs
 * MoveDirPixelGrid on this body, then drains the queue, moving each carried body by the average of
 * what its carriers moved. Sub-pixel leftovers build up in remainder between calls, and one-way
 * edge modes limit which approach directions count as hits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELMEVIO
{
    public class Body : Box
    {
        /// <summary>
        /// Types decides what CollideAt scans: solids scan the sector's actor list, actors its
        /// solid list and solid-actors every body, and Solid-Solid and Actor-Actor pairs are always
        /// skipped.
        /// </summary>
        public enum Types
        {
            Actor,
            Solid,
            SolidActor
        }

        /// <summary>
        /// Any mode other than All makes a solid one-sided, so it only blocks bodies approaching
        /// that face, as checked in OverlapsBoundingBox; non-solid bodies are kept at All.
        /// </summary>
        public enum EdgeModes
        {
            All,
            Top,
            Bottom,
            Left,
            Right
        }

        /// <summary>
        /// Changing the type unregisters and re-registers the body, so the environment's record
        /// matches the new type; any non-Solid type also resets the edge mode to All.
        /// </summary>
        public virtual Types type
        {
            get => _type;
            set
            {
                if (value == _type)
                {
                    return;
                }
                environment.Unregister(this);
                _type = value;
                environment.Register(this, boundingBox);
                if (_type != Types.Solid)
                {
                    _edgeMode = EdgeModes.All;
                }
            }
        }
        /// <summary>
        /// Setting Top on an actor or solid-actor stores All instead.
        /// </summary>
        public EdgeModes edgeMode
        {
            get => _edgeMode;
            set
            {
                // Edge modes only applies to solids
                if (_type != Types.Solid)
                {
                    value = EdgeModes.All;
                }
                _edgeMode = value;
            }
        }
        /// <summary>
        /// True for both Solid and SolidActor.
        /// </summary>
        public bool IsSolid => _type != Types.Actor;

        [SerializeField]
        private Types _type;

        [SerializeField]
        private EdgeModes _edgeMode;

        /// <summary>
        /// How much movement is left over, but can't be applied yet due to pixel grid
        /// </summary>
        [NonSerialized]
        public Vector2 remainder;
        /// <summary>
        /// collisions is the default results list when a move is given none; pushCollisions takes
        /// the hits of moves made by pushing or riding, which keeps them apart from the list a
        /// mover is looping over.
        /// </summary>
        private List<Body> collisions = new List<Body>();
        private List<Body> pushCollisions = new List<Body>();
        public bool cornerCorrection = true;
        /// <summary>
        /// Set while this solid pushes what it hit, so the pushed bodies' collision checks report
        /// no overlap with it.
        /// </summary>
        private bool disableCollisionsInternally;

        /// <summary>
        /// AfterRideCallback gets the body whose MoveDir started the chain, the axis and the pixels
        /// the rider actually moved; AfterPushCallback gets the pushing solid, the axis and the
        /// full push distance, and fires only when the push completed.
        /// </summary>
        public Action<Body, Axes, int> AfterRideCallback;  // (body, axis, amountActuallyMoved)
        public Action<Body, Axes, int> AfterPushCallback;

        /// <summary>
        /// True only inside MoveDirPixelGrid; rider collection and one-pixel pushes skip a body
        /// while it is mid-move.
        /// </summary>
        private bool moving;
        private List<Body> ridingActors = new List<Body>();
        /// <summary>
        /// Within one MoveDir, holds the summed movement from every carrier and the distinct
        /// carriers, so the rider can move by the average.
        /// </summary>
        private RidingInfo ridingInfo = new RidingInfo();
        private List<Body> debugResults = new List<Body>();
        /// <summary>
        /// When set, replaces IsRidingDefault and receives the carrier, the axis, the direction
        /// sign and the pixel distance.
        /// </summary>
        public Func<Body, Axes, int, int, bool> IsRidingCallback;
        public bool seeThrough;
        public bool stopsExplosions;

        private class RidingInfo
        {
            public Vector2Int totalMovement;
            public List<Body> affectors = new List<Body>();
        }

        // Used to count successive pushes to detect dead end situations
        private static int pushSafety;
        /// <summary>
        /// Shared by all bodies: the riders waiting to move after the current MoveDir, cleared at
        /// its start and drained at its end.
        /// </summary>
        private static List<Body> ridingCache = new List<Body>();

        /// <summary>
        /// This base version does not read relativeTo or full and returns this body's own edge on
        /// the axis, with the side picked by dir.
        /// </summary>
        public virtual int GetEdge(Axes axis, float dir, BoundingBox relativeTo, bool full = false)
        {
            return boundingBox.GetEdge(axis, dir);
        }

        /// <summary>
        /// Source bounding box needs to be in pixel grid
        /// </summary>
        public virtual bool OverlapsBoundingBox(BoundingBox src, BoundingBox prevBox, Vector2Int dir)
        {
            // While this solid is pushing, it reports no overlap, so the bodies it pushes do not
            // count it as a hit.
            if (disableCollisionsInternally)
            {
                return false;
            }
            // If we use edge modes, check additional collision requirements
            switch (_edgeMode)
            {
                // Example: a mover whose bottom was at 100, moving down onto a platform whose top
                // is 100, can hit it; one whose bottom was at 99 is already below the top and
                // passes through.
                case EdgeModes.Top:
                    if (dir != Vector2Int.down)
                    {
                        return false;
                    }
                    // Make sure our previous bounding box was actually on top of the other bounding box
                    if (prevBox.bottom < boundingBox.top)
                    {
                        return false;
                    }
                    break;
                case EdgeModes.Bottom:
                    // Mirrors Top: only upward movers that started at or below this body's bottom
                    // are blocked.
                    if (dir != Vector2Int.up)
                    {
                        return false;
                    }
                    // Make sure our previous bounding box was actually below the other bounding box
                    if (prevBox.top > boundingBox.bottom)
                    {
                        return false;
                    }
                    break;
                // Left faces block only rightward movers whose right edge started at or left of
                // this body's left edge; Right mirrors that for leftward movers.
                case EdgeModes.Left:
                    if (dir != Vector2Int.right)
                    {
                        return false;
                    }
                    if (prevBox.right > boundingBox.left)
                    {
                        return false;
                    }
                    break;
                case EdgeModes.Right:
                    if (dir != Vector2Int.left)
                    {
                        return false;
                    }
                    if (prevBox.left < boundingBox.right)
                    {
                        return false;
                    }
                    break;
            }
            // Passing the edge-mode gate still needs a real overlap with the candidate box.
            return OverlapsBoundingBox(src);
        }

        public event Action<Body, Axes, int, BoundingBox> OnSquish;
        /// <summary>
        /// Called on a body that a solid could not push the full distance; amount is the shortfall
        /// in pixels and bb is the pusher's box at its new position.
        /// </summary>
        public virtual void Squish(Body body, Axes axis, int amount, BoundingBox bb)
        {
            OnSquish?.Invoke(body, axis, amount, bb);
        }

        public virtual void OnValidate()
        {
            _type = _type + 1;
            _type = _type - 1;
            // Runs the edgeMode setter, so an edge mode set in the inspector on a non-solid is
            // forced back to All.
            edgeMode = _edgeMode;
        }

        /// <summary>
        /// Clears results, then fills it with every body this body would hit if it stood at pos
        /// while moving in dir, and returns whether there was any.
        /// </summary>
        public virtual bool CollideAt<T>(Vector2Int pos, Vector2Int dir, List<T> results, Filter? filter = null) where T : Body
        {
            results.Clear();
            var bb = this.boundingBox;
            var bb2 = new BoundingBox(pos + ToPixelGrid(offset), ToPixelGrid(size / 2));

            // Sector indices cover the candidate box widened by one pixel on each side; with a
            // sector size of 100, a left edge of 0 gives floor(-1/100) = -1, so the neighbouring
            // sector is scanned too.
            int boundsLeftIndex = Mathf.FloorToInt((bb2.left - 1f) / environment.sectorSizePixelGrid);
            int boundsRightIndex = Mathf.FloorToInt((bb2.right + 1f) / environment.sectorSizePixelGrid);
            int boundsBottomIndex = Mathf.FloorToInt((bb2.bottom - 1f) / environment.sectorSizePixelGrid);
            int boundsTopIndex = Mathf.FloorToInt((bb2.top + 1f) / environment.sectorSizePixelGrid);

            List<Body> otherBodies;
            for (int i = boundsLeftIndex; i <= boundsRightIndex; i++)
            {
                for (int j = boundsBottomIndex; j <= boundsTopIndex; j++)
                {
                    var sector = environment.GetSector(i, j);

                    // A solid only collides with actors
                    if (_type == Types.Solid)
                    {
                        otherBodies = sector.actors;
                    }
                    // An actor only collides with solids
                    else if (_type == Types.Actor)
                    {
                        otherBodies = sector.solids;
                    }
                    else
                    {
                        otherBodies = sector.bodies;
                    }
                    for (int k = 0; k < otherBodies.Count; k++)
                    {
                        var hit = otherBodies[k];
                        if (hit == this)
                        {
                            continue;
                        }
                        if (!(hit is T))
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
                        // Don't collide with a body if the bodies should ignore each other
                        if (_type == Types.Solid && hit._type == Types.Solid)
                        {
                            continue;
                        }
                        if (_type == Types.Actor && hit._type == Types.Actor)
                        {
                            continue;
                        }
                        // The mover's current box is passed as the previous box for edge modes,
                        // and Contains keeps each body once when several scanned sectors return
                        // it.
                        if (hit.OverlapsBoundingBox(bb2, bb, dir) && !results.Contains(hit as T))
                        {
                            results.Add(hit as T);
                        }
                    }
                }
            }
            return results.Count > 0;
        }

        #region Movement

        public Vector2 MoveToPixelGrid(int desiredX, int desiredY)
        {
            return MoveToPixelGrid(new Vector2Int(desiredX, desiredY));
        }

        /// <summary>
        /// Converts the pixel target through the environment and goes through MoveTo and Move, so
        /// it meets the same collisions and uses the same remainder.
        /// </summary>
        public Vector2 MoveToPixelGrid(Vector2Int desired)
        {
            return MoveTo(environment.FromPixelGrid(desired));
        }

        public Vector2 MoveTo(float desiredX, float desiredY)
        {
            return MoveTo(new Vector2(desiredX, desiredY));
        }

        /// <summary>
        /// Moves by the difference from the current position; the result can fall short when
        /// something blocks the way.
        /// </summary>
        public Vector2 MoveTo(Vector2 desired)
        {
            return Move(desired - position);
        }

        public Vector2 Move(Vector2 movement, List<Body> horizontalCollisions = null, List<Body> verticalCollisions = null)
        {
            // C# evaluates arguments left to right, so the horizontal move finishes, riders
            // included, before the vertical one starts.
            return new Vector2(MoveDir(Axes.Horizontal, movement.x, horizontalCollisions), MoveDir(Axes.Vertical, movement.y, verticalCollisions));
        }

        /// <summary>
        /// Move a certain amount in pixels
        /// </summary>
        public float MoveX(float amount, List<Body> collisions = null)
        {
            return MoveDir(Axes.Horizontal, amount, collisions);
        }

        /// <summary>
        /// Move a certain amount in pixels
        /// </summary>
        public float MoveY(float amount, List<Body> collisions = null)
        {
            return MoveDir(Axes.Vertical, amount, collisions);
        }

        public float MoveDir(Axes axis, float amount, List<Body> collisions = null)
        {
            // The result is the pixel distance moved times 0.01.
            amount /= environment.pixelSize;
            // Both are statics shared by every body: the push budget read by Push and the rider
            // queue, so each top-level move starts them fresh.
            pushSafety = 0;
            ridingCache.Clear();
            var result = FromPixelGrid(MoveDirPixelGrid(axis, amount, collisions));
            // Riders queued while this loop moves other riders join the same queue, so bodies
            // riding riders are handled in the same pass.
            while (ridingCache.Count > 0)
            {
                var ride = ridingCache[0];
                ridingCache.RemoveAt(0);
                if (ride.ridingInfo.affectors.Count == 0)
                { 
                    continue;
                }
                // Vector2Int division truncates each component: carriers adding (5,0) in total
                // across 2 affectors move the rider (2,0).
                var averageMovement = ride.ridingInfo.totalMovement / ride.ridingInfo.affectors.Count;
                var actual = ride.MoveDirPixelGrid(axis, axis == Axes.Horizontal ? averageMovement.x : averageMovement.y, ride.pushCollisions);
                // The callback receives the body that started MoveDir, which need not be the
                // carrier.
                ride.AfterRideCallback?.Invoke(this, axis, actual);
            }
            return result;
        }

        /// <summary>
        /// Predicts the landing position from the remainder and rounding alone, with no collision
        /// checks.
        /// </summary>
        public Vector2 GetPositionForMovement(Vector2 movement)
        {
            return new Vector2()
            {
                x = GetPositionForMovement(Axes.Horizontal, movement.x),
                y = GetPositionForMovement(Axes.Vertical, movement.y)
            };
        }

        public float GetPositionForMovement(Axes axis, float amount)
        {
            return FromPixelGrid(GetPositionForMovementPixelGrid(axis, amount));
        }

        public Vector2Int GetPositionForMovementPixelGrid(Vector2 movement)
        {
            return new Vector2Int()
            {
                x = GetPositionForMovementPixelGrid(Axes.Horizontal, movement.x),
                y = GetPositionForMovementPixelGrid(Axes.Vertical, movement.y)
            };
        }

        public int GetPositionForMovementPixelGrid(Axes axis, float amount)
        {
            // Example: remainder 0.3 plus amount 1.4 gives rem 1.7, which rounds to 2, so the
            // result is the current pixel plus 2; a rem of -1.7 gives minus 2.
            var rem = (axis == Axes.Horizontal ? remainder.x : remainder.y) + amount;
            var step = Mathf.RoundToInt(Mathf.Abs(rem));
            var mult = Math.Sign(rem);
            return (axis == Axes.Horizontal ? pixelPosition.x : pixelPosition.y) + (step * mult);
        }

        /// <summary>
        /// Move a certain amount in pixels
        /// </summary>
        private int MoveDirPixelGrid(Axes axis, float amount, List<Body> collisions = null)
        {
            // Adds the stored remainder, rounds to whole pixels and steps toward the target in
            // chunks; solids push what they hit, while non-solids stop at the nearest face and
            // then push one pixel at a time. It then commits the position, remainder and riders
            // and returns the signed pixels moved.
            var axisDir = axis == Axes.Horizontal ? Vector2Int.right : Vector2Int.up;
            float rem = (axis == Axes.Horizontal ? remainder.x : remainder.y) + amount;
            int sign = Math.Sign(rem);
            var dir = axisDir * sign;
            // Example: remainder 0.3 plus amount 1.4 gives rem 1.7, sign 1 and moveAmount 2; a rem
            // of 0.4 rounds to 0 and takes the early exit below.
            var moveAmount = Mathf.RoundToInt(Mathf.Abs(rem));
            bool hitWall = false;
            // A sub-pixel move only stores the sum as the new remainder; the position, the riders
            // and the registration stay untouched.
            if (moveAmount < 1)
            {
                remainder = axis == Axes.Horizontal ? new Vector2(rem, remainder.y) : new Vector2(remainder.x, rem);
                if (collisions != null) collisions.Clear();
                return 0;
            }
            moving = true;
            var moveTo = pixelPosition;
            var halfSize = axis == Axes.Horizontal ? boundingBox.halfSize.x : boundingBox.halfSize.y;
            var selfSize = halfSize * 2; // The total size of this body
            // Steps are capped at selfSize + otherSize - 1, so no body of at least the minimum
            // size fits wholly between two tested positions: a 16-pixel body with a 4-pixel
            // minimum steps at most 19 pixels, leaving an untested gap of 3.
            var otherSize = axis == Axes.Horizontal ? minBodySize.x : minBodySize.y;
            var otherOffset = axis == Axes.Horizontal ? ToPixelGrid(offset).x : ToPixelGrid(offset).y;
            // Corner correction amount
            var safeMoveAmount = selfSize + otherSize - 1;
            // Without a list from the caller, the body's own collisions list is reused.
            collisions = collisions ?? this.collisions;

            // Check for other bodies riding this body
            if (_type != Types.Actor)
            {
                ridingActors.Clear();
                // Riders are gathered before moving, while they still touch this body's current
                // position; this body, riders that are mid-move and solids are skipped.
                for (int i = 0; i < environment.nonSolids.Count; i++)
                {
                    var riding = environment.nonSolids[i];
                    if (riding == this)
                    {
                        continue;
                    }
                    if (riding.moving)
                    {
                        continue;
                    }
                    if (riding._type == Types.Solid)
                    {
                        continue;
                    }
                    // IsRiding receives the direction as ±1 and the rounded pixel distance.
                    if (!riding.IsRiding(this, axis, dir.x + dir.y, moveAmount))
                    {
                        continue;
                    }
                    ridingActors.Add(riding);
                }
            }

            // See if we can move it faster if it's just one pixel
            var fastSkip = moveAmount == 1 && !(_type == Types.Solid);
            // A one-pixel move by a non-solid skips the chunked loop and goes straight to the
            // pixel-by-pixel pass below, which checks the same single pixel.
            if (!fastSkip)
            {
                while (moveAmount >= 1)
                {
                    // Calculate how far we can go before hitting another body
                    int stepSize = Mathf.FloorToInt(Math.Min(moveAmount, safeMoveAmount));
                    // Check if at the target position we collide with any bodies
                    if (CollideAt(moveTo + (axisDir * stepSize * sign), dir, collisions))
                    {
                        // If we're a solid, push everything out of the way
                        if (_type == Types.Solid)
                        {
                            // A solid always completes the step and makes room by pushing, so its
                            // own progress never depends on what it hit.
                            moveAmount -= stepSize;
                            moveTo += axisDir * stepSize * sign;
                            disableCollisionsInternally = true;
                            for (int i = 0; i < collisions.Count; i++)
                            {
                                var other = collisions[i];
                                // The pushed body drops its leftover fraction on this axis, so the
                                // push lands flush.
                                other.ResetRemainder(axis);
                                // A pushed body leaves the rider list, so it is not moved again as
                                // a rider.
                                ridingActors.Remove(other);
                                // The signed gap from the hit body's near edge to this solid's
                                // leading edge after the step: a right edge of 100 moved 10 to 110
                                // against an edge at 105 gives 5, and moving left, a left edge of
                                // 50 moved -10 against a right edge at 45 gives -5.
                                var stepAmount = GetEdge(axis, sign, other.boundingBox, true) + (axis == Axes.Horizontal ? moveTo.x - pixelPosition.x : moveTo.y - pixelPosition.y) - other.GetEdge(axis, -sign, other.boundingBox, true);
                                // Passes this body's pushCollisions, so the pushed body's hits do
                                // not overwrite the list being looped over.
                                var movedAmount = other.MoveDirPixelGrid(axis, stepAmount, pushCollisions);
                                // A shortfall means something blocked the pushed body; it is
                                // reported as a squish with the missing pixels instead of through
                                // the push callback.
                                if (movedAmount != stepAmount)
                                {
                                    other.Squish(this, axis, stepAmount - movedAmount, GetBoundingBoxAt(moveTo));
                                }
                                else
                                {
                                    other.AfterPushCallback?.Invoke(this, axis, stepAmount);
                                }
                            }
                            disableCollisionsInternally = false;
                        }
                        // We're an actor moving into another body
                        else
                        {
                            hitWall = true;
                            // Find the closest matching edge to us
                            var closestEdge = sign > 0 ? int.MaxValue : int.MinValue;
                            for (int i = 0; i < collisions.Count; i++)
                            {
                                var edge = collisions[i].GetEdge(axis, -sign, boundingBox, true);
                                if (sign > 0)
                                {
                                    if (edge < closestEdge)
                                    {
                                        closestEdge = edge;
                                    }
                                }
                                else if (edge > closestEdge)
                                {
                                    closestEdge = edge;
                                }
                            }
                            // Remove every collision that isn't the closest edge so we can properly revert our position after squishes
                            bool anySolid = false;
                            for (int i = 0; i < collisions.Count; i++)
                            {
                                var other = collisions[i];
                                var edge = collisions[i].GetEdge(axis, -sign, boundingBox, true);
                                if (edge != closestEdge)
                                {
                                    // i-- keeps the index on the element that slid into the
                                    // removed slot.
                                    collisions.RemoveAt(i--);
                                    continue;
                                }
                                // See if we're hitting the closest solid
                                if (other._type == Types.Solid)
                                {
                                    anySolid = true;
                                }
                            }
                            // Round to closest pixel, and adjust for pixel offset and size
                            var edgeRounded = collisions[0].GetEdge(axis, -sign, boundingBox, true) - otherOffset - (halfSize * sign);
                            // edgeRounded is the position that leaves this body flush against the
                            // face: a face at 200, half size 8, no offset and moving right gives
                            // 192. The distance covered is then taken off moveAmount, and the rest
                            // is left for the push pass.
                            moveAmount -= (edgeRounded - (axis == Axes.Horizontal ? moveTo.x : moveTo.y)) * sign;
                            if (anySolid)
                            {
                                // A solid among the nearest hits ends the move; only non-solid
                                // blockers leave pixels for the push pass.
                                moveAmount = 0;
                            }
                            if (axis == Axes.Horizontal)
                            {
                                moveTo.x = edgeRounded;
                            }
                            else
                            {
                                moveTo.y = edgeRounded;
                            }
                            // Leaves the chunk loop after the first blocking hit.
                            break;
                        }
                    }
                    else
                    {
                        // Move as much as we can
                        moveAmount -= stepSize;
                        moveTo += axisDir * stepSize * sign;
                    }
                }
                // Clamps any negative leftover to zero.
                moveAmount = Mathf.Max(0, moveAmount);
            }

            // Apply corner correction if otherwise stuck
            if (_type != Types.Solid && (hitWall || fastSkip) && moveAmount > 0)
            {
                // Each pass tries one more pixel: a solid in the way, a hit body already moving or
                // a failed push ends the move; otherwise the hit bodies are pushed a pixel and
                // this body follows.
                bool stuck = false;
                while (moveAmount >= 1)
                {
                    // Attempt to push everything out of the way in the next pixel
                    if (CollideAt(moveTo + (axisDir * sign), dir, collisions))
                    {
                        for (int i = 0; i < collisions.Count; i++)
                        {
                            var other = collisions[i];
                            if (other._type == Types.Solid)
                            {
                                // Crush this body
                                stuck = true;
                            }
                        }
                        if (!stuck)
                        {
                            // Bodies pushed before a later one fails stay pushed; only this body
                            // stops.
                            for (int i = 0; i < collisions.Count; i++)
                            {
                                var other = collisions[i];
                                ridingActors.Remove(other);
                                if (other.moving)
                                {
                                    stuck = true;
                                    break;
                                }
                                // See if we can move it
                                bool shouldStop = !other.Push(axis, sign);
                                if (shouldStop)
                                {
                                    stuck = true;
                                }
                            }
                        }
                    }
                    if (stuck)
                    {
                        moveAmount = 0;
                        break;
                    }
                    moveAmount--;
                    moveTo += axisDir * sign;
                }
            }

            // We moved this amount
            var actual = moveTo - pixelPosition;
            var actualAmount = axis == Axes.Horizontal ? actual.x : actual.y;

            // Commit movement
            remainder = axis == Axes.Horizontal ? new Vector2(rem - Mathf.Round(rem), remainder.y) : new Vector2(remainder.x, rem - Mathf.Round(rem));
            // The remainder comes from the requested rem, not the distance moved, so rem 1.7
            // leaves -0.3 even when a wall stopped the body. Writing pixelPosition only sets the
            // transform, and Register below updates the environment.
            pixelPosition = moveTo;

            // Riders are queued, not moved here: a rider's totals are reset when it first joins
            // ridingCache in this MoveDir, and each call adds its movement while listing the
            // carrier once.
            if (actualAmount != 0)
            {
                // Tell riding bodies to also move with this one
                for (int i = 0; i < ridingActors.Count; i++)
                {
                    var rider = ridingActors[i];
                    if (!ridingCache.Contains(rider))
                    {
                        rider.ridingInfo.totalMovement = Vector2Int.zero;
                        rider.ridingInfo.affectors.Clear();
                        ridingCache.Add(rider);
                    }
                    if (!rider.ridingInfo.affectors.Contains(this))
                    {
                        rider.ridingInfo.affectors.Add(this);
                    }
                    rider.ridingInfo.totalMovement += axisDir * actualAmount;
                }
            }

            // Cleared once the move is committed, so later pushes and rider checks stop skipping
            // this body.
            moving = false;
            Register();
            return actualAmount;
        }

        public bool TryMoveToPixelGrid(int desiredX, int desiredY)
        {
            // Converts an absolute pixel target into offsets and tries horizontal first.
            return TryMovePixelGridHorizontalFirst(desiredX - pixelPosition.x, desiredY - pixelPosition.y);
        }

        public bool TryMovePixelGridHorizontalFirst(int moveX, int moveY)
        {
            // Clearing the remainder makes the pixel move exact, so a shortfall on either axis
            // means a block. Only this body is put back; bodies it pushed or carried keep their
            // new places.
            remainder = Vector2.zero;
            var origPosition = pixelPosition;
            // The offset goes out through FromPixelGrid and the result comes back through
            // ToPixelGrid for an integer comparison.
            if (ToPixelGrid(MoveX(FromPixelGrid(moveX))) != moveX)
            {
                pixelPosition = origPosition;
                Register();
                return false;
            }
            if (ToPixelGrid(MoveY(FromPixelGrid(moveY))) != moveY)
            {
                pixelPosition = origPosition;
                Register();
                return false;
            }
            return true;
        }

        public bool TryMovePixelGridVerticalFirst(int moveX, int moveY)
        {
            // Same as the horizontal-first version, with the axes in the opposite order.
            remainder = Vector2.zero;
            var origPosition = pixelPosition;
            if (ToPixelGrid(MoveY(FromPixelGrid(moveY))) != moveY)
            {
                pixelPosition = origPosition;
                Register();
                return false;
            }
            if (ToPixelGrid(MoveX(FromPixelGrid(moveX))) != moveX)
            {
                pixelPosition = origPosition;
                Register();
                return false;
            }
            return true;
        }

        private void ResetRemainder(Axes axis)
        {
            if (axis == Axes.Horizontal)
            {
                remainder.x = 0;
            }
            else
            {
                remainder.y = 0;
            }
        }

        #endregion


        #region Riding

        /// <summary>
        /// dir and speed reach only the callback; the default test looks at contact alone.
        /// </summary>
        public virtual bool IsRiding(Body body, Axes axis, int dir = -1, int speed = 1)
        {
            if (IsRidingCallback != null)
            {
                return IsRidingCallback(body, axis, dir, speed);
            }
            return IsRidingDefault(body);
        }

        public bool IsRidingDefault(Body body)
        {
            // Example: a rider with bottom 100 spanning 10..26 rides a body with top 100 spanning
            // 0..20, since 10 < 20 and 26 > 0; a rider spanning 20..36 shares only x = 20 and
            // fails.
            var bb = body.boundingBox;

            // If we're not touching the top edge
            if (GetEdge(Axes.Vertical, -1, bb, false) != body.GetEdge(Axes.Vertical, 1, bb, false))
            {
                return false;
            }
            // If this is riding on the x axis
            if (GetEdge(Axes.Horizontal, -1, bb, false) >= body.GetEdge(Axes.Horizontal, 1, bb, false))
            {
                return false;
            }
            if (GetEdge(Axes.Horizontal, 1, bb, false) <= body.GetEdge(Axes.Horizontal, -1, bb, false))
            {
                return false;
            }
            return true;
        }

        #endregion


        #region Pushing

        /// <summary>
        /// Returns whether this body moved at all.
        /// </summary>
        public bool Push(Axes axis, int dir)
        {
            // Prevent infinite push loops (1000 seemed too high)
            if (++pushSafety >= 500)
            {
                return false;
            }
            // A solid can't be pushed (it has to be crushed)
            if (_type == Types.Solid)
            {
                return false;
            }
            // Ignore the remainder, pushing is a discrete movement
            ResetRemainder(axis);
            // The pushed body runs a full MoveDirPixelGrid, so it can push further bodies and
            // queue its own riders in turn.
            var moved = MoveDirPixelGrid(axis, Mathf.Sign(dir), pushCollisions) != 0;
            return moved;
        }

        #endregion


        #region Callbacks

        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void DebugOverlap()
        {
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // A re-enabled body does not carry over a leftover fraction.
            remainder = Vector2.zero;
        }

        #endregion
    }
}
