/*
 * Runs a solid block that watches along one facing direction. When the player is in its lane with
 * a clear line of sight, it shakes briefly, charges along that axis until it strikes a solid body,
 * pauses, and then slides back to where it started. UpdateEntity runs each frame, eases the flash
 * and squash effects, and dispatches on the state field through Idle, Noticed, Moving,
 * WaitToMoveBack and MoveBack in that order; each update method sets the next state and its timer.
 * Init depends on the sound instance that Prepare loads. Easy mode lengthens the timers and lowers
 * the charge speed.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public partial class NoticeBlock : BoxEntity2
{
    /// <summary>
    /// The side the block watches and charges toward; primaryAxis, perpendicularAxis and
    /// axisDirection are all derived from it.
    /// </summary>
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    public TELMEVIO.Axes primaryAxis
    {
        get
        {
            if(direction == Direction.Up || direction == Direction.Down)return TELMEVIO.Axes.Vertical;
            return TELMEVIO.Axes.Horizontal;
        }
    }
    public TELMEVIO.Axes perpendicularAxis
    {
        get
        {
            if (direction == Direction.Up || direction == Direction.Down) return TELMEVIO.Axes.Horizontal;
            return TELMEVIO.Axes.Vertical;
        }
    }
    public int axisDirection //1 for up or right, -1 for down or left
    {
        get
        {
            if (direction == Direction.Down || direction == Direction.Left) return -1;
            return 1;
        }
    }

    /// <summary>
    /// One full cycle runs Idle, Noticed, Moving, WaitToMoveBack, MoveBack and back to Idle; no
    /// state is skipped.
    /// </summary>
    public enum States
    {
        Idle,
        Noticed,
        Moving,
        WaitToMoveBack,
        MoveBack
    }

    /// <summary>
    /// Read once in Init, so a mode change only takes effect on the next Init.
    /// </summary>
    bool easy;
    /// <summary>
    /// World position recorded at Init; MoveBack approaches it and ends when the pixel position
    /// matches it.
    /// </summary>
    Vector2 idlePos;

    public States state;
    /// <summary>
    /// Seconds Idle waits before watching again; set to 0.25 each time the block returns.
    /// </summary>
    float idleDelay;
    float moveBackDelay;

    /// <summary>
    /// Distance per frame in world units, ramped by Approach in steps of 0.01 and reset to zero on
    /// entering Moving and MoveBack.
    /// </summary>
    float speed;

    float noticedTimer;

    public Direction direction;

    /// <summary>
    /// Reused buffer that body.OverlapsAt fills with the bodies found at a probed position.
    /// </summary>
    public List<Body> results;

    public SpriteRenderer face;
    public Sprite faceIdle;
    public Sprite faceNoticed;
    public Sprite faceMoveBack;

    public Material materialNormal;
    public Material materialEvil;

    /// <summary>
    /// White flash overlay: set opaque on notice, then faded to transparent by UpdateEntity.
    /// </summary>
    public SpriteRenderer hit;

    /// <summary>
    /// One event instance shared by every state; its ThwompState parameter is set to 0 on notice, 1
    /// while charging, 2 on impact and 3 while returning.
    /// </summary>
    FMOD.Studio.EventInstance sound;

    public override void Prepare()
    {
        base.Prepare();

        sound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/Thwomp");
    }

    private void OnDestroy()
    {
        // Releases only a loaded instance and clears the handle, so a second release is not
        // attempted.
        if (sound.hasHandle())
        {
            sound.release();
            sound.clearHandle();
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        easy = State.Current.EasyMode;

        idlePos = transform.position;

        state = States.Idle;
        idleDelay = 0.0f;

        {
            Material material = materialNormal;

            if (Miremex.LevelManager.instance.level.theme == Level.Theme.Chapter6B)
            {
                material = materialEvil;
            }

            boxSprite.Material = material;
        }

        face.transform.localPosition = Vector3.zero;
        // Places the light at the centre of the facing edge, half the sprite size out, converted
        // from pixels to units; a sprite 32 high facing Up gets an offset of 16 pixels upward.
        switch (direction)
        {
            case Direction.Up:
                lightSource.followOffset = new Vector2(0.0f, boxSprite.Size.y / 2f) * PixelGrid.UnitsInAPixel;
                break;
            case Direction.Down:
                lightSource.followOffset = new Vector2(0.0f, -boxSprite.Size.y / 2f) * PixelGrid.UnitsInAPixel;
                break;
            case Direction.Left:
                lightSource.followOffset = new Vector2(-boxSprite.Size.x / 2f, 0.0f) * PixelGrid.UnitsInAPixel;
                break;
            case Direction.Right:
                lightSource.followOffset = new Vector2(boxSprite.Size.x / 2f, 0.0f) * PixelGrid.UnitsInAPixel;
                break;
        }

        // Unparenting stops the light from inheriting the block's squash scale, and follow keeps
        // it tracking the block's position.
        lightSource.transform.parent = null;
        lightSource.follow = transform;

        hit.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        hit.size = (Vector2)entityData.size * PixelGrid.UnitsInAPixel;

        sound.setParameterByName("ThwompState", 0.0f);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        sound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        // Each frame closes a fraction of the gap between the current value and its rest value; at
        // 60 fps, deltaTime * 15 is 0.25, so the flash loses a quarter of its remaining alpha per
        // frame.
        hit.color = Color.Lerp(hit.color, new Color(1, 1, 1, 0), Utilities.deltaTime * 15.0f);
        transform.localScale = (Vector3) Vector2.Lerp(transform.localScale, Vector2.one, Utilities.deltaTime * 18.0f);
        hit.transform.localScale = Vector2.Lerp(hit.transform.localScale, Vector2.one, Utilities.deltaTime * 18.0f);

        if (state == States.Idle)
        {
            UpdateIdle();
        }
        else if (state == States.Noticed)
        {
            UpdateNoticed();
        }
        else if (state == States.Moving)
        {
            UpdateMoving();
        }
        else if(state == States.WaitToMoveBack)
        {
            UpdateWaitToMoveBack();
        }
        else if (state == States.MoveBack)
        {
            UpdateMoveBack();
        }

        // While the squash is still visible (scale below 0.982) the box sprite is drawn at 1.1.
        boxSprite.Scale = transform.localScale.x < 0.982f ? 1.1f : 1f;

        base.UpdateEntity(movement);
    }

    void UpdateIdle()
    {
        face.sprite = faceIdle;

        if(idleDelay > 0f)
        {
            idleDelay -= Utilities.deltaTime;
            return;
        }

        Miremex.Player player = Miremex.LevelManager.instance.player;

        // True when the player's near edge is at or beyond the block's facing edge. Multiplying
        // both sides by axisDirection flips the test for Down and Left: for Left (-1),
        // -playerRight >= -blockLeft means playerRight <= blockLeft.
        if (player.body.boundingBox.GetEdge(primaryAxis, -axisDirection) * axisDirection >= body.boundingBox.GetEdge(primaryAxis, axisDirection) * axisDirection)
        {
            // Strict overlap on the perpendicular axis, so merely touching a side does not count.
            if(player.body.boundingBox.GetEdge(perpendicularAxis, -1) < body.boundingBox.GetEdge(perpendicularAxis, 1)
                && player.body.boundingBox.GetEdge(perpendicularAxis, 1) > body.boundingBox.GetEdge(perpendicularAxis, -1))
            {
                if (CanSee())
                {
                    state = States.Noticed;

                    sound.setParameterByName("ThwompState", 0.0f, false);
                    sound.start();

                    CameraManager.instance.Rumble(0.0f, 0.01f);
                    // Reaction time before the charge: 0.5 s in easy mode, 0.25 s otherwise.
                    noticedTimer = (easy ? 0.5f : 0.25f);
                    hit.color = Color.white;
                    // Squashes the block to 0.65 and enlarges the flash to 1/0.58 (about 1.72);
                    // UpdateEntity eases both back to 1.
                    transform.localScale = Vector2.one * 0.65f;
                    hit.transform.localScale = Vector2.one / 0.58f;
                }
            }
        }
    }

    /// <summary>
    /// Repeats the lane and side checks with inclusive bounds, then casts rays from the two corners
    /// of the player's edge that faces the block. The result is true if either ray reaches this
    /// block before any other opaque solid body.
    /// </summary>
    bool CanSee()
    {
        BoundingBox box = body.boundingBox;
        BoundingBox playerBox = Miremex.LevelManager.instance.player.body.boundingBox;

        if (direction == Direction.Up || direction == Direction.Down)
        {
            if (playerBox.left > box.right) return false;
            if (playerBox.right < box.left) return false;
        }
        else
        {
            if (playerBox.bottom > box.top) return false;
            if (playerBox.top < box.bottom) return false;
        }

        switch (direction)
        {
            case Direction.Up:
                // The player must sit fully on the watched side; any overlap with the facing edge
                // returns false before a ray is cast.
                if (playerBox.bottom < box.top) return false;
                Vector2Int topA = new Vector2Int(playerBox.left, playerBox.bottom);
                Vector2Int topB = new Vector2Int(playerBox.right, playerBox.bottom);
                if (CanSee(topA, Vector2Int.down, Mathf.Abs(playerBox.bottom - box.top))) return true;
                if (CanSee(topB, Vector2Int.down, Mathf.Abs(playerBox.bottom - box.top))) return true;
                break;
            case Direction.Down:
                if (playerBox.top > box.bottom) return false;
                Vector2Int bottomA = new Vector2Int(playerBox.left, playerBox.top);
                Vector2Int bottomB = new Vector2Int(playerBox.right, playerBox.top);
                if (CanSee(bottomA, Vector2Int.up, Mathf.Abs(playerBox.top - box.bottom))) return true;
                if (CanSee(bottomB, Vector2Int.up, Mathf.Abs(playerBox.top - box.bottom))) return true;
                break;
            case Direction.Left:
                if (playerBox.right > box.left) return false;
                Vector2Int leftA = new Vector2Int(playerBox.right, playerBox.top);
                // For horizontal facing, the lower ray starts one pixel above the player's bottom
                // edge.
                Vector2Int leftB = new Vector2Int(playerBox.right, playerBox.bottom + 1);
                if (CanSee(leftA, Vector2Int.right, Mathf.Abs(playerBox.right - box.left))) return true;
                if (CanSee(leftB, Vector2Int.right, Mathf.Abs(playerBox.right - box.left))) return true;
                break;
            case Direction.Right:
                if (playerBox.left < box.right) return false;
                Vector2Int rightA = new Vector2Int(playerBox.left, playerBox.top);
                Vector2Int rightB = new Vector2Int(playerBox.left, playerBox.bottom + 1);
                if (CanSee(rightA, Vector2Int.left, Mathf.Abs(playerBox.left - box.right))) return true;
                if (CanSee(rightB, Vector2Int.left, Mathf.Abs(playerBox.left - box.right))) return true;
                break;
        }

        return false;
    }

    /// <summary>
    /// Samples points from point along dir every PixelGrid.Chunk pixels. The post-decrement loop
    /// takes steps + 1 samples: with distance 20 and Chunk 8, steps is 3, giving offsets 0, 8, 16
    /// and 24. The first opaque solid body that contains a sample decides the result: true if it is
    /// this block, false otherwise. If no sample hits one, the result is false.
    /// </summary>
    bool CanSee(Vector2Int point, Vector2Int dir, int distance, bool debug = false)
    {
        Vector2Int step = dir * PixelGrid.Chunk;
        int steps = Mathf.CeilToInt(distance / (float)PixelGrid.Chunk);

        Vector2Int origin = point;
        while (steps-- >= 0)
        {
            Environment.Sector sector = Environment.defaultInstance.GetSectorForCoordinates(point);
            for (int i = 0; i < sector.bodies.Count; i++)
            {
                Body body = sector.bodies[i];
                if (body.boundingBox.ContainsPoint(point) && body.type == Body.Types.Solid && !body.seeThrough)
                {
                    if (body != this.body)
                    {
                        return false;
                    }
                    return true;
                }
            }

            point += step;

            if (debug)
            {
                Debug.DrawLine(Environment.defaultInstance.FromPixelGrid(point), Environment.defaultInstance.FromPixelGrid(origin), Color.green);
            }
        }

        return false;
    }

    /// <summary>
    /// Shakes the face, the box container and the children by a random offset of up to 0.02 each
    /// frame. When the timer expires, all three offsets are zeroed before charging.
    /// </summary>
    void UpdateNoticed()
    {
        face.sprite = faceNoticed;

        noticedTimer -= Utilities.deltaTime;
        if(noticedTimer <= 0.0f)
        {
            state = States.Moving;

            sound.setParameterByName("ThwompState", 1.0f, false);

            speed = 0.0f;

            face.transform.localPosition = new Vector3();
            boxSprite.container.localPosition = new Vector3();
            RumbleChildren(Vector2.zero);
        }
        else
        {
            Vector2 amount = UnityEngine.Random.insideUnitCircle * 0.02f;

            face.transform.localPosition = amount;
            boxSprite.container.localPosition = amount;
            RumbleChildren(amount);
        }
    }

    void UpdateMoving()
    {
        face.sprite = faceNoticed;

        // Top speed is 0.14 in easy mode, 0.18 for slightlySlower entities and 0.22 otherwise;
        // from 0, reaching 0.22 takes 22 frames.
        speed = Utilities.Approach(speed, easy ? 0.14f : (entityData.slightlySlower ? 0.18f : 0.22f), 0.01f);

        float movedAmount = speed * axisDirection;

        Vector2Int axisMovement = primaryAxis == TELMEVIO.Axes.Horizontal ? Vector2Int.right : (Vector2Int.up);
        // The division by 0.01 here and the division by 100 below are reciprocal scalings between
        // world movement and the pixel-grid probe; a speed of 0.22 is passed as 22.
        Vector2Int collisionCheck = body.GetPositionForMovementPixelGrid(movedAmount / 0.01f * (Vector2)axisMovement);

        if(body.OverlapsAt(collisionCheck, results, new Box.Filter { topEdge = true, isActor = false }))
        {
            // Starts at the far extreme so the first solid hit replaces it; the loop keeps the
            // obstacle edge nearest along the charge direction.
            int edge = axisDirection == -1 ? int.MinValue : int.MaxValue;

            bool collided = false;

            for(int i = 0; i < results.Count; i++)
            {
                Body target = results[i];
                // See-through bodies get GlassDoor.Impact(1) and do not stop the block.
                if(target.seeThrough)
                {
                    target.GetComponent<GlassDoor>().Impact(1);
                    continue;
                }

                collided = true;

                int other = target.boundingBox.GetEdge(primaryAxis, -axisDirection);
                // Effects and the state change run each time a nearer edge is found, so several
                // hits in one frame can trigger them more than once.
                if (axisDirection == -1 ? (other > edge) : (other < edge))
                {
                    edge = other;

                    sound.setParameterByName("ThwompState", 2.0f, false);

                    CameraManager.instance.Rumble(0.0f, 0.04f);
                    Miremex.LevelManager.instance.Boom(body, 40);

                    Impact();

                    state = States.WaitToMoveBack;
                    moveBackDelay = easy ? 1.5f : 1f;
                }
            }

            if (collided)
            {
                body.remainder = Vector2.zero;
                // Replaces this frame's step with the exact gap to the nearest edge, after
                // dropping any sub-pixel remainder. An obstacle edge at 500 with the block's
                // leading edge at 488 gives 0.12.
                movedAmount = (edge - body.boundingBox.GetEdge(primaryAxis, axisDirection)) / 100f;
            }
        }

        body.Move(movedAmount * (Vector2)axisMovement);
    }

    /// <summary>
    /// Maps the facing direction to the block side reported to ImpactManager.
    /// </summary>
    void Impact()
    {
        switch (direction)
        {
            case Direction.Up:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Top);
                break;
            case Direction.Down:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Bottom);
                break;
            case Direction.Left:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Left);
                break;
            case Direction.Right:
                ImpactManager.instance.Impact(body, ImpactManager.Side.Right);
                break;
        }
    }

    void UpdateWaitToMoveBack()
    {
        face.sprite = faceNoticed;

        moveBackDelay -= Utilities.deltaTime;
        if(moveBackDelay <= 0.0f)
        {
            state = States.MoveBack;

            sound.setParameterByName("ThwompState", 3.0f, false);

            speed = 0.0f;
        }
    }

    /// <summary>
    /// Returns slowly, at up to 0.03 per frame, toward idlePos, using only the primary-axis part of
    /// the step.
    /// </summary>
    void UpdateMoveBack()
    {
        face.sprite = faceMoveBack;

        speed = Utilities.Approach(speed, 0.03f, 0.01f);

        Vector2 target = Utilities.Approach((Vector2)transform.position, idlePos, speed);

        Vector2Int axisMovement = primaryAxis == TELMEVIO.Axes.Horizontal ? Vector2Int.right : (Vector2Int.up);

        Vector2 diff = target - (Vector2) body.position;
        float movedAmount = primaryAxis == TELMEVIO.Axes.Horizontal ? diff.x : diff.y;
        Vector2Int collisionCheck = body.GetPositionForMovementPixelGrid(movedAmount / 0.01f * (Vector2)axisMovement);

        if (body.OverlapsAt(collisionCheck, results, new Box.Filter { topEdge = true, isActor = false }))
        {
            // The return runs against axisDirection, so the obstacle's edge on the axisDirection
            // side is the one that faces the block.
            int edge = axisDirection == 1 ? int.MinValue : int.MaxValue;
            body.remainder = Vector2.zero;

            for (int i = 0; i < results.Count; i++)
            {
                Body target_ = results[i];

                int other = target_.boundingBox.GetEdge(primaryAxis, axisDirection);
                if (axisDirection == 1 ? (other > edge) : (other < edge))
                {
                    edge = other;

                    CameraManager.instance.Rumble(0.0f, 0.04f);
                    sound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

                    // An obstacle on the way back ends the return early; idlePos is unchanged, so
                    // the next return again aims for the original spot.
                    state = States.Idle;
                    idleDelay = 0.25f;
                }
            }

            movedAmount = (edge - body.boundingBox.GetEdge(primaryAxis, -axisDirection)) / 100f;
        }

        body.Move(movedAmount * (Vector2)axisMovement);

        // Compared on the pixel grid, so sub-pixel differences still count as arrived.
        if (body.pixelPosition == body.ToPixelGrid(idlePos))
        {
            sound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            state = States.Idle;
            idleDelay = 0.25f;
        }
    }

    public override Color GetMapColor(ThemeManager.Theme theme)
    {
        return theme.mapThwompColor;
    }
}
