/*
 * A block that sits still until activated, then accelerates in one fixed direction and breaks on
 * the first solid body in its way. Init reads that direction from the second path point and
 * rotates the arrow to match. Activate moves it from Idle to Moving. Waiting counts moveBackDelay
 * down and then switches to Falling, which travels the same way. Either moving state snaps flush
 * to the obstacle and calls Impact, which deactivates the block and its children.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class MineBlock : BoxEntity2
{
    public enum State
    {
        Idle,
        Moving,
        Waiting,
        Gone,
        Falling
    }

    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Every enabled block; the deactivation in Impact takes a block out through OnDisable.
    /// </summary>
    public static List<MineBlock> blocks = new();

    private State state;
    /// <summary>
    /// World units per update, eased toward 0.08.
    /// </summary>
    private float speed;
    public Direction direction;
    /// <summary>
    /// Filled by body.OverlapsAt with the bodies in the block's path.
    /// </summary>
    public List<Body> results;
    private float moveBackDelay;
    public Transform arrow;

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        state = State.Idle;
        body.enabled = true;
        speed = 0f;

        // Vertical offset wins over horizontal, anything within 0.01 of zero counts as none, and a
        // path with fewer than two points or no offset defaults to Up.
        if (entityData.path.Count > 1)
        {
            Vector2 dir = entityData.path[1];
            if (dir.y > 0.01f)
            {
                direction = Direction.Up;
            }
            else if (dir.y < -0.01f)
            {
                direction = Direction.Down;
            }
            else if (dir.x > 0.01f)
            {
                direction = Direction.Right;
            }
            else if (dir.x < -0.01f)
            {
                direction = Direction.Left;
            }
            else
            {
                direction = Direction.Up;
            }
        }
        else
        {
            direction = Direction.Up;
        }
        // Right is 0 degrees and the other directions are the matching turns about z.
        switch (direction)
        {
            case Direction.Up: arrow.localEulerAngles = new Vector3() { z = 90f }; break;
            case Direction.Down: arrow.localEulerAngles = new Vector3() { z = -90f }; break;
            case Direction.Left: arrow.localEulerAngles = new Vector3() { z = 180f }; break;
            case Direction.Right: arrow.localEulerAngles = new Vector3() { z = 0f }; break;
        }
    }

    private void OnEnable()
    {
        blocks.Add(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        blocks.Remove(this);
    }

    internal void Activate()
    {
        // Activation only counts from Idle, so a moving or broken block ignores it.
        if (state != State.Idle) return;
        state = State.Moving;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        if (state == State.Idle)
        {
            UpdateIdle();
        }
        else if (state == State.Moving)
        {
            UpdateMoving();
        }
        else if (state == State.Waiting)
        {
            UpdateWaiting();
        }
        else if (state == State.Falling)
        {
            UpdateFalling();
        }
        // The base update runs after the state step on every update, whatever the state.
        base.UpdateEntity(movement);
    }

    private void UpdateWaiting()
    {
        moveBackDelay -= Utilities.deltaTime;
        if (moveBackDelay <= 0f)
        {
            state = State.Falling;
        }
    }

    public Axes primaryAxis
    {
        get
        {
            if (direction == Direction.Up || direction == Direction.Down) return Axes.Vertical;
            else return Axes.Horizontal;
        }
    }
    public Axes perpendicularAxis
    {
        get
        {
            if (direction == Direction.Up || direction == Direction.Down) return Axes.Horizontal;
            else return Axes.Vertical;
        }
    }
    /// <summary>
    /// Sign of travel along primaryAxis: -1 for Left and Down, +1 for Up and Right.
    /// </summary>
    public int axisDirection
    {
        get
        {
            if (direction == Direction.Left || direction == Direction.Down) return -1;
            else return 1;
        }
    }

    private void UpdateIdle()
    {

    }

    private void UpdateMoving()
    {
        // Speed rises by 0.01 per update up to 0.08, so the block reaches full speed after eight
        // updates.
        speed = Utilities.Approach(speed, 0.08f, 0.01f);
        float displacement = speed * axisDirection;
        // The look-ahead is the speed in pixels rounded up: 0.01 gives 1 pixel and 0.08 gives 8.
        int pixels = Mathf.CeilToInt(speed * 100f) * axisDirection;
        Vector2Int normal = primaryAxis == Axes.Horizontal ? Vector2Int.right : Vector2Int.up;
        if (body.OverlapsAt<Body>(body.pixelPosition + normal * pixels, results, new TELMEVIO.Box.Filter()
        {
            topEdge = true,
            isActor = false,
        }))
        {
            int collidedEdge = axisDirection == -1 ? int.MinValue : int.MaxValue;
            bool success = false;
            for (int i = 0; i < results.Count; ++i)
            {
                Body collided = results[i];
                // See-through bodies are cracked through their GlassDoor and skipped, so glass
                // alone never stops the block.
                if (collided.seeThrough)
                {
                    collided.GetComponent<GlassDoor>().Impact(1);
                    continue;
                }
                // Keeps the nearest facing edge: the smallest when moving positive and the largest
                // when moving negative.
                int thisEdge = collided.boundingBox.GetEdge(primaryAxis, -axisDirection);
                if (axisDirection == -1 ? (thisEdge > collidedEdge) : (thisEdge < collidedEdge))
                {
                    collidedEdge = thisEdge;
                }
                success = true;
            }
            if (success)
            {
                // Moves exactly up to the obstacle: a leading edge at 100 and a nearest edge at
                // 105 give 0.05 units.
                displacement = (collidedEdge - body.boundingBox.GetEdge(primaryAxis, axisDirection)) / 100f;
                CameraManager.instance.Rumble(0f, 0.04f);
                Miremex.LevelManager.instance.Boom(this.body, 40, 1);
                Impact();
            }
        }
        // The move still applies after Impact, so the deactivated block ends flush with the
        // obstacle.
        body.Move(displacement * (Vector2)normal);
    }

    /// <summary>
    /// Repeats the Moving step with the same direction and acceleration; only the Impact argument
    /// differs.
    /// </summary>
    private void UpdateFalling()
    {
        speed = Utilities.Approach(speed, 0.08f, 0.01f);
        float displacement = speed * axisDirection;
        int pixels = Mathf.CeilToInt(speed * 100f) * axisDirection;
        Vector2Int normal = primaryAxis == Axes.Horizontal ? Vector2Int.right : Vector2Int.up;
        if (body.OverlapsAt<Body>(body.pixelPosition + normal * pixels, results, new TELMEVIO.Box.Filter()
        {
            topEdge = true,
            isActor = false,
        }))
        {
            int collidedEdge = axisDirection == -1 ? int.MinValue : int.MaxValue;
            bool success = false;
            for(int i = 0; i < results.Count; ++i)
            {
                Body collided = results[i];
                if (collided.seeThrough)
                {
                    collided.GetComponent<GlassDoor>().Impact(1);
                    continue;
                }
                success = true;
                int thisEdge = collided.boundingBox.GetEdge(primaryAxis, -axisDirection);
                if (axisDirection == -1 ? (thisEdge > collidedEdge) : (thisEdge < collidedEdge))
                {
                    collidedEdge = thisEdge;
                }
            }
            if (success)
            {
                displacement = (collidedEdge - body.boundingBox.GetEdge(primaryAxis, axisDirection)) / 100f;
                CameraManager.instance.Rumble(0f, 0.04f);
                Miremex.LevelManager.instance.Boom(this.body, 40, 1);
                Impact(true);
            }
        }
        body.Move(displacement * (Vector2)normal);
    }

    /// <summary>
    /// Marks the block Gone before deactivating it, so later Activate calls are ignored, then
    /// reports the side that faced its direction of travel.
    /// </summary>
    private void Impact(bool falling = false)
    {
        state = State.Gone;
        FmodSoundPlayer.mineBlockBreaking.start();
        gameObject.SetActive(false);
        for (int i = 0; i < children.Count; ++i)
        {
            children[i].gameObject.SetActive(false);
        }
        switch (direction)
        {
            case Direction.Up:
            {
                ImpactManager.instance.Impact(body, ImpactManager.Side.Top, true);
                break;
            }
            case Direction.Down:
            {
                ImpactManager.instance.Impact(body, ImpactManager.Side.Bottom, true);
                break;
            }
            case Direction.Left:
            {
                ImpactManager.instance.Impact(body, ImpactManager.Side.Left, true);
                break;
            }
            case Direction.Right:
            {
                ImpactManager.instance.Impact(body, ImpactManager.Side.Right, true);
                break;
            }
        }
    }
}
