/*
 * Block that slides along the first segment of its entity path when the player touches it or jumps
 * above it. After a rumble it moves toward path point 1 at up to 6 pixels per update, waits, then
 * returns to path point 0 at up to 3. It passes through the Idle, Rumbling, Moving, Waiting and
 * Return states in that order. Collisions stop a move early, glass doors in the way take an impact
 * instead, and leaving the level bounds deactivates it.
 */
using System.Collections.Generic;
using FMODUnity;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class Deflector : EntityBase, IActivateWhenJumpedAbove
{
    internal States state;
    private float rumbleTimer;
    public SpriteRenderer hit;
    private float rumbleDuration;
    public List<Body> results;

    private int speed;
    private float moveBackDelay;
    private float moveBackDelayTotal;

    public override bool updateFirst { get { return true; } }
    public SpriteRenderer onSprite;
    public bool on;

    public enum States
    {
        Idle, Rumbling, Moving, Return, Waiting
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        state = States.Idle;
        hit.color = new Color(1, 1, 1, 0);

        float propertyMoveOverride = entityData.GetProperty("DelayOverride", 0.0f);
        // A DelayOverride property above zero replaces the default 1.6 s wait at point 1.
        if (propertyMoveOverride <= 0) { moveBackDelayTotal = 1.6f; }
        else { moveBackDelayTotal = propertyMoveOverride; }
        onSprite.color = new Color(1, 1, 1, 0);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        // On each update the white hit flash eases toward transparent and the squash from
        // RumbleAndMove eases back to unit scale.
        hit.color = Color.Lerp(hit.color, new Color(1, 1, 1, 0), Utilities.deltaTime * 15);
        transform.localScale = Vector2.Lerp(transform.localScale, Vector2.one, Utilities.deltaTime * 15);
        hit.transform.localScale = Vector2.Lerp(hit.transform.localScale, Vector2.one, Utilities.deltaTime * 15);

        if (state == States.Idle)
        {
            UpdateIdle();
        }
        else if (state == States.Rumbling)
        {
            UpdateRumble();
        }
        else if (state == States.Moving)
        {
            UpdateMoving(false);
        }
        else if (state == States.Waiting)
        {
            UpdateWaiting();
        }
        else if (state == States.Return)
        {
            UpdateMoving(true);
        }

        base.UpdateEntity(movement);
    }

    void UpdateWaiting()
    {
        moveBackDelay -= Utilities.deltaTime;

        if (moveBackDelay <= 0)
        {
            state = States.Return;
        }
    }

    private void LateUpdate()
    {
        // on only lights onSprite for the frame in which it was set, because it is cleared after
        // each fade step.
        onSprite.color = Color.Lerp(onSprite.color, new Color(1, 1, 1, on ? 1f : 0f), Utilities.deltaTime * 10);
        on = false;
    }

    void UpdateMoving(bool movingBack)
    {
        // Speed climbs by 1 pixel per update, up to 6 on the way out or 3 on the way back, and
        // DestinationReached resets it to 0.
        speed = Utilities.Approach(speed, movingBack ? 3 : 6, 1);

        // The target is the entity position plus the chosen path point, both times 0.16, minus
        // 0.08 on each axis, snapped to the pixel grid.
        var targetPixel = body.ToPixelGrid(entityData.position * 0.16f + entityData.path[movingBack ? 0 : 1] * 0.16f - new Vector2(0.08f, 0.08f));

        var move = Utilities.Approach(body.pixelPosition, targetPixel, speed) - body.pixelPosition;

        // Horizontal and vertical steps are applied separately, each with its own collision check.
        MoveDir(Axes.Horizontal, move.x);
        MoveDir(Axes.Vertical, move.y);

        if (body.pixelPosition == targetPixel)
        {
            DestinationReached();
        }

        // Leaving the area from -10 to 74 across or from -10 to 50 upward deactivates the block.
        if (body.position.y < -10f)
        {
            gameObject.SetActive(false);
        }

        if (body.position.y > 50)
        {
            gameObject.SetActive(false);
        }

        if (body.position.x < -10)
        {
            gameObject.SetActive(false);
        }

        if (body.position.x > 74)
        {
            gameObject.SetActive(false);
        }
    }

    private void DestinationReached()
    {
        speed = 0;
        // An outward stop, whether at the target or against a wall, starts the wait; a stop on the
        // way back ends the cycle in Idle.
        if (state == States.Moving)
        {
            moveBackDelay = moveBackDelayTotal;
            state = States.Waiting;
        }
        else
        {
            state = States.Idle;
        }
    }

    private void MoveDir(Axes primaryAxis, int moveInt)
    {
        if (moveInt == 0)
        {
            return;
        }

        float move = moveInt / 100f;

        int sign = (int)Mathf.Sign(move);

        Vector2Int direction = primaryAxis == Axes.Horizontal ? Vector2Int.right : Vector2Int.up;

        // Probes the destination; glass doors found there get Impact(1) and do not block.
        if (body.OverlapsAt(body.pixelPosition + direction * moveInt, results, new Box.Filter
        {
            topEdge = true,
            isActor = false,
        }))
        {
            bool hit = false;
            int best = sign == -1 ? int.MinValue : int.MaxValue;
            for (int i = 0; i < results.Count; i++)
            {
                var result = results[i];

                GlassDoor glassDoor = result.GetComponent<GlassDoor>();
                if (glassDoor != null)
                {
                    glassDoor.Impact(1);
                    continue;
                }
                else
                {
                    // Keeps the nearest blocking edge, the face pointing back at this block: the
                    // highest top when moving down and the lowest bottom when moving up, and
                    // likewise sideways.
                    var resultEdge = result.boundingBox.GetEdge(primaryAxis, -sign);
                    if (sign == -1 ? resultEdge > best : resultEdge < best)
                    {
                        best = resultEdge;

                        CameraManager.instance.Rumble(0, 0.04f);
                    }
                    else
                    {
                        continue;
                    }

                    hit = true;
                }
            }

            if (hit)
            {
                // Clips the step to close the gap: moving right 6 pixels with our right edge at
                // 200 and a wall at 203 gives 0.03.
                move = (best - body.boundingBox.GetEdge(primaryAxis, sign)) / 100f;
                DestinationReached();
            }
        }

        body.Move((Vector2)direction * move, null, null);
    }

    private void UpdateIdle()
    {
        if (IsPlayerTouching())
        {
            RumbleAndMove();
        }
    }

    internal void RumbleAndMove(float rumbleDuration = 0.42f)
    {
        // Only an Idle block starts a new cycle.
        if (state == States.Moving || state == States.Rumbling || state == States.Waiting || state == States.Return)
        {
            return;
        }

        if (entityData.path.Count < 2)
        {
            return;
        }

        var difference = entityData.path[1] - entityData.path[0];

        var v = difference.normalized;

        // Rounds the normalized path direction on each axis, so a difference of (5, 1) gives
        // (0.98, 0.2) and then (1, 0).
        var direction = new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));

        // Nothing happens if a solid body already sits one pixel away in that direction.
        if (body.OverlapsAt(body.pixelPosition + direction, results, new Box.Filter
        {
            topEdge = true,
            isActor = false,
        }))
        {
            return;
        }

        FmodSoundPlayer.deflectorActivateAndMove.start();

        this.rumbleDuration = rumbleDuration;
        hit.color = Color.white;
        transform.localScale = Vector2.one * 0.65f;
        // The hit sprite is scaled by the inverse of the 0.65 squash.
        hit.transform.localScale = Vector2.one / 0.65f;
        state = States.Rumbling;
        CameraManager.instance.Rumble(0, 0.02f);
        rumbleTimer = 0;
    }

    private bool IsPlayerTouching()
    {
        if (entityData.path.Count < 2)
        {
            return false;
        }

        return LevelManager.instance.player.body.boundingBox.Touches(body.boundingBox);
    }

    private void UpdateRumble()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }

        rumbleTimer += Utilities.deltaTime;

        var player = LevelManager.instance.player;

        // Crouching with down held while touching ends the rumble at once.
        if (player.crouching && player.downButton)
        {
            if (IsPlayerTouching())
            {
                rumbleTimer = rumbleDuration;
            }
        }

        if (rumbleTimer < rumbleDuration)
        {
            Vector2 rumbleOffset = Random.insideUnitCircle * 0.02f;
            sprite.transform.localPosition = rumbleOffset;
            RumbleChildren(rumbleOffset);
        }
        else
        {
            sprite.transform.localPosition = Vector2.zero;
            RumbleChildren(Vector2.zero);
            state = States.Moving;
        }
    }

    public void JumpedAbove()
    {
        RumbleAndMove();
    }
}
