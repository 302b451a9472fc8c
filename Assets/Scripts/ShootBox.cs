/*
 * Drives a block that the player launches by dashing into it. On a hit it bounces the player,
 * squashes and rumbles for a time that depends on its direction, then slides along one axis with
 * rising speed. When it reaches a solid body it stops flush, reverses direction, and relaunches at
 * once if another hit came in the last eight frames. UpdateEntity works out each frame whether the
 * player counts as dashing, then hands off by state, and every state handler passes through
 * CheckInteraction. Three FMOD events are loaded in Prepare, stopped on disable and released on
 * destroy.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class ShootBox : BoxEntity2
{
    public Vector2Int vector
    {
        get
        {
            switch (direction)
            {
                case Direction.Up:
                    return Vector2Int.up;
                case Direction.Down:
                    return Vector2Int.down;
                case Direction.Left:
                    return Vector2Int.left;
                case Direction.Right:
                    return Vector2Int.right;
                default:
                    return Vector2Int.zero;
            }
        }
    }

    /// <summary>
    /// This is +1 for Up and Right and -1 for Down and Left; UpdateMoving uses it to sign the step
    /// and to pick which edges to compare.
    /// </summary>
    public int axisDirection
    {
        get
        {
            if (direction != Direction.Up && direction != Direction.Right)
            {
                return -1;
            }
            return 1;
        }
    }

    public Axes primaryAxis
    {
        get
        {
            if (direction != Direction.Up && direction != Direction.Down)
            {
                return Axes.Horizontal;
            }
            return Axes.Vertical;
        }
    }

    /// <summary>
    /// The player must be dashing now or on the previous frame, and a dash that changed direction
    /// counts as soon as its predicted box overlaps the block; otherwise the player must face the
    /// block and touch it.
    /// </summary>
    private bool IsPlayerTouching()
    {
        if (!dashing && !prevDashing)
        {
            return false;
        }
        if (!body.enabled)
        {
            return false;
        }
        if (FlashTransition.instance.visible)
        {
            return false;
        }
        Player player = LevelManager.instance.player;
        if (player.state == player.states.regular && player.states.regular.modifier == player.states.regular.modifiers.dash && player.states.regular.modifiers.dash.changedDir && player.states.regular.modifiers.dash.boundingBoxWouldBeAt.Overlaps(body.boundingBox))
        {
            return true;
        }
        // A player on the right facing right (direction 1), or on the left facing left, is heading
        // away, so it is not a hit.
        if (player.body.pixelPosition.x > body.pixelPosition.x)
        {
            if (player.direction == 1)
            {
                return false;
            }
        }
        else if (player.direction == -1)
        {
            return false;
        }
        BoundingBox playerBox = player.body.boundingBox;
        BoundingBox blockBox = body.boundingBox;
        // Bottom is raised by one and top lowered by one before the touch test, so the vertical
        // range checked differs by one unit at each end from the body's own box.
        blockBox.bottom++;
        blockBox.top--;
        arrow.transform.localPosition = Vector2.zero;
        return playerBox.Touches(blockBox);
    }

    public override void Prepare()
    {
        base.Prepare();
        // Init restores this value, because every collision reverses direction.
        initDirection = direction;
        wreckingBody = (body as WreckingBody);
        moveSound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/DirectionalBlock");
        impactSound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/DirectionalBlockImpact");
        hitSound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/DirectionalBlockHit");
    }

    private void OnDestroy()
    {
        if (moveSound.hasHandle())
        {
            moveSound.release();
            moveSound.clearHandle();
        }
        if (impactSound.hasHandle())
        {
            impactSound.release();
            impactSound.clearHandle();
        }
        if (hitSound.hasHandle())
        {
            hitSound.release();
            hitSound.clearHandle();
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        moveSound.stop(STOP_MODE.ALLOWFADEOUT);
        impactSound.stop(STOP_MODE.ALLOWFADEOUT);
        hitSound.stop(STOP_MODE.ALLOWFADEOUT);
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        state = BlockState.Idle;
        direction = initDirection;
        wreckingBody.wrecking = false;
        prevIdlePos = body.pixelPosition;
        hit.color = new Color(1f, 1f, 1f, 0f);
        hit.size = (Vector2)entityData.size * PixelGrid.UnitsInAPixel;
        arrow.Init();
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        Player player = LevelManager.instance.player;
        // The player counts as dashing in the regular state when the dash modifier is active with
        // its timer at or below 0.7, or when horizontal extra velocity exceeds 0.05 in size.
        dashing = (player.state == player.states.regular && ((player.states.regular.modifier == player.states.regular.modifiers.dash && player.states.regular.modifiers.dash.timer <= 0.7f) || Mathf.Abs(player.states.regular.extraVelocity.x) > 0.05f));
        // The flash and both scales ease back by a factor of deltaTime*15 (about 0.25 per frame at
        // 60 fps), which undoes the 0.65 squash set in RumbleAndMove.
        hit.color = Color.Lerp(hit.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
        base.transform.localScale = Vector2.Lerp(base.transform.localScale, Vector2.one, Utilities.deltaTime * 15f);
        hit.transform.localScale = Vector2.Lerp(hit.transform.localScale, Vector2.one, Utilities.deltaTime * 15f);
        switch (state)
        {
            case BlockState.Idle:
                UpdateIdle();
                break;
            case BlockState.Rumble:
                UpdateRumbling();
                break;
            case BlockState.Moving:
                UpdateMoving();
                break;
        }
        boxSprite.Scale = ((base.transform.localScale.x < 0.98f) ? 1.08f : 1f);
        base.UpdateEntity(movement);
        prevDashing = dashing;
    }

    private void UpdateIdle()
    {
        CheckInteraction();
    }

    private void CheckInteraction()
    {
        if (!IsPlayerTouching())
        {
            return;
        }
        Player player = LevelManager.instance.player;
        if (player.state == player.states.hanging || player.state == player.states.climbing)
        {
            player.SetState(player.states.regular);
        }
        // The bounce dir is 1 when the player is left of the block's position and -1 otherwise.
        LevelManager.instance.player.states.regular.ActivateModifier(LevelManager.instance.player.states.regular.modifiers.shootBlockBounce);
        LevelManager.instance.player.states.regular.modifiers.shootBlockBounce.dir = ((LevelManager.instance.player.body.position.x < body.position.x) ? 1 : -1);
        hitSound.start();
        // Only an idle block launches; a hit during Rumble or Moving only records the frame for
        // the buffered relaunch.
        if (state == BlockState.Idle)
        {
            RumbleAndMove(0f);
            return;
        }
        bufferedFrame = Time.frameCount;
    }

    /// <summary>
    /// A rumbleDuration of 0 picks a default by direction: 0.32 s for Down, 0.55 s for Up and 0.6 s
    /// sideways. Easy mode adds 0.15 s to any duration, so Down becomes 0.47 s.
    /// </summary>
    internal void RumbleAndMove(float rumbleDuration = 0f)
    {
        if (state == BlockState.Moving)
        {
            return;
        }
        if (state == BlockState.Rumble)
        {
            return;
        }
        hit.color = Color.white;
        base.transform.localScale = Vector2.one * 0.65f;
        hit.transform.localScale = Vector2.one / 0.65f;
        if (rumbleDuration == 0f)
        {
            if (direction == Direction.Down)
            {
                rumbleDuration = 0.32f;
            }
            else if (direction == Direction.Up)
            {
                rumbleDuration = 0.55f;
            }
            else
            {
                rumbleDuration = 0.6f;
            }
        }
        if (State.Current.EasyMode)
        {
            rumbleDuration += 0.15f;
        }
        this.rumbleDuration = rumbleDuration;
        state = BlockState.Rumble;
        CameraManager.instance.Rumble(0f, 0.02f);
        rumbleTimer = 0f;
        // UpdateMoving plays the impact only if the block stops somewhere other than this start
        // position.
        prevIdlePos = body.pixelPosition;
    }

    private void UpdateRumbling()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }
        rumbleTimer += Utilities.deltaTime;
        // Wrecking is switched on here, and only Init sets it back to false.
        wreckingBody.wrecking = true;
        if (rumbleTimer < rumbleDuration)
        {
            Vector2 amount = UnityEngine.Random.insideUnitCircle * 0.02f;
            boxSprite.container.localPosition = amount;
            arrow.transform.localPosition = amount;
            RumbleChildren(amount);
        }
        else
        {
            boxSprite.container.localPosition = default(Vector3);
            arrow.transform.localPosition = Vector2.zero;
            RumbleChildren(Vector2.zero);
            state = BlockState.Moving;
            moveSound.start();
            speed = 0f;
        }
        CheckInteraction();
    }

    private void UpdateMoving()
    {
        // Speed rises by 0.01 per frame to 0.07, so the block is at full speed on the seventh
        // frame (0.05 on the fifth in easy mode).
        speed = Utilities.Approach(speed, State.Current.EasyMode ? 0.05f : 0.07f, 0.01f);
        float movedAmount = speed * axisDirection;
        Vector2Int axisMovement = (primaryAxis == Axes.Horizontal) ? Vector2Int.right : Vector2Int.up;
        Vector2Int collisionCheck = body.GetPositionForMovementPixelGrid(movedAmount / 0.01f * (Vector2)axisMovement);
        if (body.OverlapsAt(collisionCheck, results, new Box.Filter
        {
            topEdge = true,
            isActor = false
        }))
        {
            bool collided = false;
            // The block stops at the nearest blocker. Moving negatively it keeps the largest
            // facing edge, moving positively the smallest, and the opposite int extreme means the
            // first solid body always replaces it. Glass doors only take an impact.
            int edge = (axisDirection == -1) ? int.MinValue : int.MaxValue;
            for (int i = 0; i < results.Count; i++)
            {
                Body result = results[i];
                GlassDoor glassDoor = result.GetComponent<GlassDoor>();
                if (glassDoor != null)
                {
                    glassDoor.Impact(1);
                }
                else
                {
                    int other = result.boundingBox.GetEdge(primaryAxis, -axisDirection);
                    if ((axisDirection == -1) ? (other > edge) : (other < edge))
                    {
                        edge = other;
                        CameraManager.instance.Rumble(0f, 0.04f);
                        collided = true;
                    }
                }
            }
            // Example: moving Down with the block's bottom at 42 and blockers' facing edges at 40
            // and 35, edge becomes 40 and movedAmount becomes (40 - 42) / 100 = -0.02, which lands
            // the block flush with the nearer blocker.
            if (collided)
            {
                body.remainder = Vector2.zero;
                movedAmount = (edge - body.boundingBox.GetEdge(primaryAxis, axisDirection)) / 100f;
                state = BlockState.Idle;
                if (body.pixelPosition != prevIdlePos)
                {
                    Impact();
                    LevelManager.instance.Boom(body, 66, 1);
                }
                // Impact has already used the travel direction, so it is safe to flip it now.
                switch (direction)
                {
                    case Direction.Up:
                        direction = Direction.Down;
                        break;
                    case Direction.Down:
                        direction = Direction.Up;
                        break;
                    case Direction.Left:
                        direction = Direction.Right;
                        break;
                    case Direction.Right:
                        direction = Direction.Left;
                        break;
                }
                if (Time.frameCount - bufferedFrame <= 8)
                {
                    RumbleAndMove(0f);
                }
            }
        }
        // This runs after collision handling, so a player still touching on the stopping frame
        // relaunches the now idle block at once.
        CheckInteraction();
        body.Move(movedAmount * (Vector2)axisMovement, null, null);
        // The block is deactivated once it leaves x from -10 to 74 or y from -10 to 50.
        if (body.position.y < -10f)
        {
            base.gameObject.SetActive(false);
        }
        if (body.position.y > 50f)
        {
            base.gameObject.SetActive(false);
        }
        if (body.position.x < -10f)
        {
            base.gameObject.SetActive(false);
        }
        if (body.position.x > 74f)
        {
            base.gameObject.SetActive(false);
        }
    }

    private void Impact()
    {
        moveSound.stop(STOP_MODE.ALLOWFADEOUT);
        impactSound.start();
        impactSound.start();
        switch (direction)
        {
            case Direction.Up:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Top, false);
                return;
            case Direction.Down:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Bottom, false);
                return;
            case Direction.Left:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Left, false);
                return;
            case Direction.Right:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Right, false);
                return;
            default:
                return;
        }
    }

    private bool dashing;

    private bool prevDashing;

    public ShootBox.Direction direction;

    internal ShootBox.Direction initDirection;

    private WreckingBody wreckingBody;

    public ShootBoxArrow arrow;

    public SpriteRenderer hit;

    private EventInstance moveSound;

    private EventInstance impactSound;

    private EventInstance hitSound;

    internal ShootBox.BlockState state;

    private float rumbleTimer;

    private float rumbleDuration;

    private Vector2Int prevIdlePos;

    public List<Body> results;

    private float speed;

    /// <summary>
    /// This holds the frame of the last hit taken while not idle; a collision within 8 frames of it
    /// relaunches the block.
    /// </summary>
    private int bufferedFrame;

    public enum BlockState
    {
        Idle,
        Rumble,
        Moving
    }

    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }
}
