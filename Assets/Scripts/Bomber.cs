/*
 * A boss entity run by a per-frame state machine. UpdateEntity dispatches on state, then animates
 * the eyes, LEDs and missile light and restores body solidity each frame. Show starts the
 * entrance, which lowers the body from 2 units above its origin; after that it alternates between
 * two stops, pausing its BulletShooter children while it shakes, extends its side spikes and
 * slides across. A player riding the body or lid while it is idle, or during the early pre-move
 * shake, makes it fall until it lands on something other than its power cell; the lid then rises,
 * and a Hit costs one hp at most once per fall, since only UpdateFalling clears wasHit. At zero hp
 * it shakes for one second, then explodes and runs the entity script; every body move must be
 * followed by UpdateLid so the lid and power cell stay attached.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miremex;
using TMPro;
using UnityEngine.UI;
using FMODUnity;
using FMOD.Studio;
using System;

public class Bomber : EntityBase, ISquishNegator
{
    /// <summary>
    /// Set to the most recently initialized Bomber in Init.
    /// </summary>
    public static Bomber instance;

    /// <summary>
    /// Stored by Show and invoked when the entrance ends, either at the end of UpdateEntering or in
    /// SkipIntro.
    /// </summary>
    Script.IntrinsicCallback callback;

    public BomberState state;
    public enum BomberState
    {
        BeforeEntrance,
        Entering,
        Idle,
        PreMove,
        Moving,
        Falling,
        Fallen,
        LidOpened,
        Return,
        Dying,
        Dead
    }

    /// <summary>
    /// Set and cleared by TelegraphMissile and StopTelegraphingMissile; UpdateEntity fades
    /// missileLed toward 0.75 alpha while it is set and toward 0 otherwise.
    /// </summary>
    bool telegraphingMissile;

    /// <summary>
    /// Downward speed in world units per frame while falling: reset to 0 when a fall starts, grows
    /// by 0.0025 per frame and is capped at 0.08, which it reaches after 32 frames.
    /// </summary>
    float dropSpeed;

    /// <summary>
    /// Reused buffer that OverlapsAt fills with the bodies below the falling bomber.
    /// </summary>
    public List<Body> results;

    /// <summary>
    /// The two side stops, rebuilt in Init from path[1] and path[2]; posIndex picks the current
    /// one, and only indices 0 and 1 are ever used.
    /// </summary>
    public List<Vector2> positions;
    int posIndex;
    /// <summary>
    /// Seconds left in Idle before the next pre-move: 1.1 after Init and 4 after each side impact.
    /// </summary>
    float moveDelay;

    /// <summary>
    /// Set in Init to 3, or 1 in easy mode; Hit shows sprite frame 3 - hp, so a hit at 3 shows
    /// frame 1 and a hit at 2 shows frame 2.
    /// </summary>
    internal int hp = 3;

    public Body lid;
    public SpriteRenderer lidSprite;
    /// <summary>
    /// How long the player has been off the rising lid; at most 0.085 seconds still lets the lid
    /// launch them.
    /// </summary>
    float playerOffTimer;

    public Transform eyes;
    public float eyePos;
    public List<SpriteRenderer> eyeSprites;
    public SpriteRenderer eyeFlash;

    public List<Sprite> sprites;
    public List<Sprite> spritesLid;

    public SpriteRenderer outline;
    public SpriteRenderer outlineLid;

    public Body lidBody;

    public Body powerCellBody;

    public SpriteRenderer missileLed;

    Animator animator;
    /// <summary>
    /// Blocks repeat Hit calls until UpdateFalling clears it, so at most one hp is lost between
    /// falls.
    /// </summary>
    bool wasHit;

    public BomberPowerCell powerCell;

    public Triggered.Trigger spikesLeft;
    public Triggered.Trigger spikesRight;
    public Triggered.Trigger spikesTop;

    float rumbleTimer;
    /// <summary>
    /// A 0-to-1 blend that sets each side spike's offset between 0.2 and 0.4 units from the body
    /// centre.
    /// </summary>
    float sideSpikeExtension;

    public SpriteRenderer ledsLeft;
    public SpriteRenderer ledsRight;

    /// <summary>
    /// Once the first pre-move has ended, by a fall or by a move, the shake before the spikes
    /// extend drops from 1.4 to 0.75 seconds.
    /// </summary>
    bool hasMoved = false;

    public override void Prepare() 
    {
        base.Prepare();
    }

    void Start()
    {
        // Side spikes hit any activator that stays inside them; UpdatePreMove enables them outside
        // easy mode, and they stay on through the move until Idle turns them off.
        spikesLeft.OnStay += (trigger, activator, frames) =>
        {
            activator.Hit(null, PlatformActor.DeathMode.Normal);
        };
        spikesRight.OnStay += (trigger, activator, frames) =>
        {
            activator.Hit(null, PlatformActor.DeathMode.Normal);
        };

        animator = GetComponent<Animator>();
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        outline.gameObject.SetActive(false);
        outlineLid.gameObject.SetActive(false);

        instance = this;

        hasMoved = false;

        // Entity coordinates are scaled by 0.16 and shifted down-left by 0.08; for example
        // position (10, 5) gives an origin of (1.52, 0.72), and the path points are offsets from
        // it.
        Vector2 bomberFakeOrigin = entityData.position * 0.16f - new Vector2(0.08f, 0.08f);
        positions.Clear();
        positions.Add(bomberFakeOrigin + entityData.path[1] * 0.16f);
        positions.Add(bomberFakeOrigin + entityData.path[2] * 0.16f);
        // Starts at 1 because PreMove flips it before each move, so the first move heads to
        // positions[0].
        posIndex = 1;
        moveDelay = 1.1f;
        state = BomberState.BeforeEntrance;
        telegraphingMissile = false;

        hp = State.Current.EasyMode ? 1 : 3;

        sprite.sprite = sprites[0];
        lidSprite.sprite = spritesLid[0];

        playerOffTimer = 0f;
        wasHit = false;
        lidExtended = 0f;

        // The lid rests 0.2 units above the body; Fallen, LidOpened and Dying add lidExtended to
        // this offset.
        lid.position = new Vector2(body.position.x, body.position.y + 0.2f);

        missileLed.color = new Color(1f, 1f, 1f, 0f);
        eyeFlash.color = new Color(eyeFlash.color.r, eyeFlash.color.g, eyeFlash.color.b, 1);
        eyeSpeed = 0f;
        eyePos = 0f;

        for (int i = 0; i < eyeSprites.Count; i++)
        {
            SpriteRenderer renderer = eyeSprites[i];
            // Alpha and x-scale pulse between 0.4 and 0.8.
            renderer.color = new Color(1f, 1f, 1f, Mathf.Sin(Time.time * 8f) * 0.2f + 0.6f);
            renderer.transform.localScale = new Vector3(Mathf.Sin(Time.time * 8f) * 0.2f + 0.6f, 1f, 1f);
        }

        ledsLeft.color = new Color(1f, 1f, 1f, 0f);
        ledsRight.color = new Color(1f, 1f, 1f, 0f);

        // Shooters stay paused until the first side impact resumes them.
        PauseChildren();
        SetBulletShooterSpeed();

        rumbleTimer = 0f;

        sprite.transform.localPosition = Vector2.zero;
    }

    public override void InitCompleted()
    {
        base.InitCompleted();

        // Lifts the body by 200 pixels (2 world units), and lifts the children and attached bodies
        // by the same amount, so that UpdateEntering can lower everything into place.
        body.pixelPosition += new Vector2Int(0, 200);
        for (int i = 0; i < children.Count; i++)
        {
            EntityBase child = children[i];
            child.transform.position += new Vector3(0, 2f);
            child.pathFollower.initialPosition += new Vector2(0, 2f);
        }
        // Each attached body is pulled back by the offset and then carried forward by Move, so the
        // lid and power cell keep following the body.
        UpdateLid(new Vector2(0f, 2f));
    }

    internal void TelegraphMissile()
    {
        telegraphingMissile = true;
    }

    internal void StopTelegraphingMissile()
    {
        telegraphingMissile = false;
    }

    bool IsPlayerRiding()
    {
        return IsPlayerRiding(body) || IsPlayerRiding(lid);
    }

    /// <summary>
    /// Riding means standing on the given body, grazing it, hanging from a rail that is one of this
    /// bomber's children, or, when not rising, having feet 0 to 2 pixels above its top with some
    /// horizontal overlap.
    /// </summary>
    bool IsPlayerRiding(Body body)
    {
        Player player = Miremex.LevelManager.instance.player;

        if (player.body.IsRiding(body, Axes.Horizontal, -1, 1))
            return true;

        if (player.grazedWith == body)
            return true;

        for (int i = 0; i < children.Count; i++)
        {
            EntityBase child = children[i];

            if (player.state == player.states.railHanging && player.states.railHanging.climbRail == child)
            {
                return true;
            }
        }

        // Moving upward never passes the geometric check, so jumping up past the top edge does not
        // count as riding.
        if (player.states.regular.velocity.y > 0f)
            return false;

        BoundingBox overlap = body.boundingBox;

        int playerBottom = player.body.GetEdge(Axes.Vertical, -1, overlap, false);
        int bodyTop = body.GetEdge(Axes.Vertical, 1, overlap, false);

        // For example, with the body's top at 500, player bottoms of 500, 501 or 502 pass.
        if (playerBottom < bodyTop || playerBottom > bodyTop + 2)
            return false;

        // The horizontal overlap must be strict, so a player who only touches the side edge does
        // not count.
        if (player.body.GetEdge(Axes.Horizontal, -1, overlap, false) >= body.GetEdge(Axes.Horizontal, 1, overlap, false))
            return false;

        if (player.body.GetEdge(Axes.Horizontal, 1, overlap, false) <= body.GetEdge(Axes.Horizontal, -1, overlap, false))
            return false;

        return true;
    }

    internal void Hit()
    {
        if (hp == 0)
            return;

        if (wasHit)
            return;

        animator.Play("BomberHit", -1, 0f);

        ImpactManager.instance.Impact(body.pixelPosition + new Vector2Int(0, 48), ImpactManager.Side.Bottom, 64);

        wasHit = true;
        hp--;

        // For example, the first hit takes hp from 3 to 2 and shows sprites[1]; when hp reaches 0
        // the sprites are left unchanged.
        if (hp > 0)
        {
            sprite.sprite = sprites[3 - hp];
            lidSprite.sprite = spritesLid[3 - hp];
        }

        FmodSoundPlayer.breakerBoxBreak.start();

        if (Application.isEditor)
            Debug.Log("HP: " + hp);

        // At zero hp the dying sequence replaces the lid reaction, with a one-second countdown to
        // Explode.
        if (hp == 0)
        {
            state = BomberState.Dying;
            explodeDelay = 1f;
            return;
        }

        // A closeDelay of 0 makes the lid start closing on the next update.
        state = BomberState.LidOpened;
        closeDelay = 0f;

        SetBulletShooterSpeed();
    }


    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        switch (state)
        {
            case BomberState.BeforeEntrance:
                UpdateBeforeEntrance();
                break;
            case BomberState.Entering:
                UpdateEntering();
                break;
            case BomberState.Idle:
                UpdateIdle();
                break;
            case BomberState.PreMove:
                UpdatePreMove();
                break;
            case BomberState.Moving:
                UpdateMoving();
                break;
            case BomberState.Falling:
                UpdateFalling();
                break;
            case BomberState.Fallen:
                UpdateFallen();
                break;
            case BomberState.LidOpened:
                UpdateLidOpened();
                break;
            case BomberState.Return:
                UpdateReturn();
                break;
            case BomberState.Dying:
                UpdateDying();
                break;
        }

        // The power cell's size follows how far the lid is raised.
        powerCell.SetSize(lidExtended);

        // When eyeSpeed is zero, the eyes drift back to centre at 0.01 per frame and flicker;
        // otherwise they scroll and ease toward full white at unit scale.
        if (eyeSpeed == 0f)
        {
            eyePos = Utilities.Approach(eyePos, 0f, 0.01f);

            for (int i = 0; i < eyeSprites.Count; i++)
            {
                SpriteRenderer renderer = eyeSprites[i];
                renderer.color = new Color(1f, 1f, 1f, Mathf.Sin(Time.time * 8f) * 0.2f + 0.6f);
                renderer.transform.localScale = new Vector3(Mathf.Sin(Time.time * 8f) * 0.2f + 0.6f, 1f, 1f);
            }
        }
        else
        {
            eyePos += eyeSpeed;

            for (int i = 0; i < eyeSprites.Count; i++)
            {
                SpriteRenderer renderer = eyeSprites[i];
                renderer.color = Color.Lerp(renderer.color, Color.white, Utilities.deltaTime * 10f);
                renderer.transform.localScale = Vector3.Lerp(renderer.transform.localScale, Vector2.one, Utilities.deltaTime * 10f);
            }
        }

        // Wraps eyePos into the range -0.32 to 0.32; for example 0.35 becomes -0.29.
        while (eyePos < -0.32f)
            eyePos += 0.64f;

        while (eyePos > 0.32f)
            eyePos -= 0.64f;

        if (state == BomberState.PreMove)
        {
            eyeFlash.color = Color.Lerp(eyeFlash.color, new Color(eyeFlash.color.r, eyeFlash.color.g, eyeFlash.color.b, 1f), Utilities.deltaTime * 2.5f);
        }
        else
        {
            // Outside PreMove the flash pulses between alpha 0 and 0.3.
            eyeFlash.color = Color.Lerp(eyeFlash.color, new Color(eyeFlash.color.r, eyeFlash.color.g, eyeFlash.color.b, Mathf.Sin(Time.time * 10f) * 0.15f + 0.15f), Utilities.deltaTime * 10f);
        }

        eyes.localPosition = new Vector2(eyePos, 0f);

        // The left LEDs light during PreMove or Return when posIndex is 1, and the right ones when
        // it is 0; because PreMove flips posIndex, the lit side is the one the next move heads to,
        // and index 0 lands with a left-side impact.
        ledsLeft.color = Color.Lerp(ledsLeft.color, new Color(1f, 1f, 1f, (state == BomberState.PreMove || state == BomberState.Return) && posIndex == 1 ? 1f : 0f), Utilities.deltaTime * 10f);
        ledsRight.color = Color.Lerp(ledsRight.color, new Color(1f, 1f, 1f, (state == BomberState.PreMove || state == BomberState.Return) && posIndex == 0 ? 1f : 0f), Utilities.deltaTime * 10f);

        missileLed.color = Color.Lerp(missileLed.color, new Color(1f, 1f, 1f, telegraphingMissile ? 0.75f : 0f), Utilities.deltaTime * (telegraphingMissile ? 15f : 5f));

        // With invincibility on, a non-solid bomber becomes solid again only after the player has
        // stayed clear of all three boxes, each grown by 2 pixels on every side, for about 0.02
        // seconds since the last overlap; without invincibility it becomes solid at once.
        if (body.type != Body.Types.Solid)
        {
            if (State.Current.invincibility)
            {
                var bodyBox = this.body.boundingBox;
                bodyBox.top += 2;
                bodyBox.bottom -= 2;
                bodyBox.left -= 2;
                bodyBox.right += 2;

                var lidBox = this.lidBody.boundingBox;
                lidBox.top += 2;
                lidBox.bottom -= 2;
                lidBox.left -= 2;
                lidBox.right += 2;

                var powerCellBox = this.powerCellBody.boundingBox;
                powerCellBox.top += 2;
                powerCellBox.bottom -= 2;
                powerCellBox.left -= 2;
                powerCellBox.right += 2;


                if (!bodyBox.Overlaps(LevelManager.instance.player.body.boundingBox) && 
                    !lidBox.Overlaps(LevelManager.instance.player.body.boundingBox) && 
                    !powerCellBox.Overlaps(LevelManager.instance.player.body.boundingBox))
                {

                    if (reenableTimer <= 0)
                    {
                        this.body.type = Body.Types.Solid;
                        this.lidBody.type = Body.Types.Solid;
                        this.powerCellBody.type = Body.Types.Solid;
                        this.outline.gameObject.SetActive(false);
                        this.outlineLid.gameObject.SetActive(false);
                    }
                    else
                        reenableTimer -= Utilities.deltaTime;

                }
                else
                {

                    reenableTimer = 0.02f;

                }

            }
            else
            {
                this.outline.gameObject.SetActive(false);
                this.outlineLid.gameObject.SetActive(false);
                this.body.type = Body.Types.Solid;
                this.lidBody.type = Body.Types.Solid;
                this.powerCellBody.type = Body.Types.Solid;
            }
        }

    }

    void UpdateEntering()
    {
        // Skipping partway through the entrance snaps the body to the origin without moving the
        // children, unlike the skip made from Show.
        if (LevelManager.instance.skippingScript)
        {
            SkipIntro(moveChildren: false);
            return;
        }

        PauseChildren();

        Vector2 bomberFakeOrigin = entityData.position * 0.16f - new Vector2(0.08f, 0.08f);

        // Lowers the body 0.02 units per frame toward the origin.
        Vector2 newPos = Utilities.Approach(body.position, bomberFakeOrigin, 0.02f);
        Vector2 moved = body.MoveTo(newPos);

        UpdateLid(moved);

        // Arriving ends the entrance: the Sandworm is shown outside easy mode, Idle begins and the
        // Show callback fires.
        if (newPos == bomberFakeOrigin)
        {
            if (!State.Current.EasyMode)
                Sandworm.instance.Show();
            state = BomberState.Idle;
            callback?.Invoke(null);
        }
    }

    void SkipIntro(bool moveChildren)
    {
        Vector2 bomberFakeOrigin = entityData.position * 0.16f - new Vector2(0.08f, 0.08f);

        Vector2 moved = body.MoveTo(bomberFakeOrigin);


        UpdateLid(moved);

        if (moveChildren)
        {
            for (int i = 0; i < children.Count; i++)
            {
                EntityBase child = children[i];
                child.transform.position += (Vector3)moved;
                child.pathFollower.initialPosition += moved;
            }
        }

        state = BomberState.Idle;

        if (!State.Current.EasyMode)
            Sandworm.instance.Show();

        callback?.Invoke(null);

        // Breaks the fake ceiling immediately; Show then also calls Break(immediate: false) after
        // the skip.
        FakeCeiling.instance.Break(immediate: true);
    }

    void UpdateBeforeEntrance()
    {
        PauseChildren();
    }

    /// <summary>
    /// Starts the entrance and keeps the callback; if the script is being skipped, the entrance
    /// finishes at once through SkipIntro.
    /// </summary>
    internal void Show(Script.IntrinsicCallback callback)
    {
        this.callback = callback;

        state = BomberState.Entering;

        if (LevelManager.instance.skippingScript)
            SkipIntro(moveChildren: true);

        FakeCeiling.instance.Break(immediate: false);
    }

    void UpdateIdle()
    {
        spikesLeft.gameObject.SetActive(false);
        spikesRight.gameObject.SetActive(false);

        // The spikes retract by 0.05 per frame, taking 20 frames from fully out.
        sideSpikeExtension = Utilities.Approach(sideSpikeExtension, 0f, 0.05f);

        spikesLeft.position = body.position + Vector2.Lerp(new Vector2(-0.2f, 0f), new Vector2(-0.4f, 0f), sideSpikeExtension);
        spikesRight.position = body.position + Vector2.Lerp(new Vector2(0.2f, 0f), new Vector2(0.4f, 0f), sideSpikeExtension);

        if (moveDelay > 0)
        {
            moveDelay -= Utilities.deltaTime;
            if (moveDelay <= 0)
            {
                state = BomberState.PreMove;
                FmodSoundPlayer.mineBossSwitchSides.start();
                PauseChildren();

                sideSpikeExtension = 0f;

                rumbleTimer = 0f;
            }
        }

        // This runs after the countdown, so riding wins if both happen in the same frame; all
        // explosive bullets are disarmed and a fall starts at zero speed.
        if (IsPlayerRiding())
        {
            for (int i = 0; i < Bullet.bullets.Count; i++)
            {
                Bullet bullet = Bullet.bullets[i];
                if (bullet.explosive)
                    bullet.disarmed = true;
            }

            state = BomberState.Falling;
            PauseChildren();
            dropSpeed = 0f;
        }
    }

    void PauseChildren()
    {
        for (int i = 0; i < children.Count; i++)
        {
            EntityBase child = children[i];
            // Only BulletShooter children are paused or resumed.
            if (child is BulletShooter)
                (child as BulletShooter).paused = true;
        }
    }

    void ResumeChildren()
    {
        for (int i = 0; i < children.Count; i++)
        {
            EntityBase child = children[i];
            if (child is BulletShooter)
                (child as BulletShooter).paused = false;
        }
    }

    void SetBulletShooterSpeed()
    {
        for (int i = 0; i < children.Count; i++)
        {
            EntityBase child = children[i];
            if (child is BulletShooter)
                (child as BulletShooter).cycleScale = Mathf.Lerp(0.75f, 1.00f, (hp - 1) / 4f);
        }
    }

    void UpdatePreMove()
    {
        // The eyes scroll toward the stop the coming move targets.
        eyeSpeed = posIndex == 0 ? 0.01f : -0.01f;

        spikesLeft.gameObject.SetActive(!State.Current.EasyMode);
        spikesRight.gameObject.SetActive(!State.Current.EasyMode);

        rumbleTimer += Utilities.deltaTime;

        // The shake window is 1.4 seconds the first time and 0.75 seconds after that, and riding
        // can still drop the bomber during it; Return enters with rumbleTimer at 2, which skips
        // straight to the spike phase.
        if (rumbleTimer < (hasMoved ? 0.75f : 1.4f))
        {
            Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * 0.01f;
            sprite.transform.localPosition = randomOffset;

            if (IsPlayerRiding())
            {
                hasMoved = true;

                state = BomberState.Falling;
                PauseChildren();
                dropSpeed = 0f;
                sprite.transform.localPosition = Vector2.zero;
            }
        }
        else
        {
            Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * 0.01f;
            sprite.transform.localPosition = randomOffset;

            sideSpikeExtension = Utilities.Approach(sideSpikeExtension, 1f, 0.05f);

            if (!State.Current.EasyMode)
            {
                spikesLeft.position = body.position + Vector2.Lerp(new Vector2(-0.2f, 0f), new Vector2(-0.4f, 0f), sideSpikeExtension);
                spikesRight.position = body.position + Vector2.Lerp(new Vector2(0.2f, 0f), new Vector2(0.4f, 0f), sideSpikeExtension);
            }

            // Once the spikes are fully out, which takes about 20 frames, the move starts and
            // posIndex flips to the other stop.
            if (sideSpikeExtension == 1)
            {
                hasMoved = true;

                state = BomberState.Moving;
                sprite.transform.localPosition = Vector2.zero;
                PauseChildren();
                posIndex = posIndex == 0 ? 1 : 0;
            }
        }
    }

    void UpdateMoving()
    {
        // The eyes scroll five times faster than in PreMove.
        eyeSpeed = posIndex == 0 ? 0.05f : -0.05f;

        Vector2 end = positions[posIndex];

        // Slides 0.12 units per frame toward the target.
        Vector2 newPos = Utilities.Approach(body.position, end, 0.12f);
        Vector2 moved = body.MoveTo(newPos);

        UpdateLid(moved);


        // Landing within 0.001 of the stop triggers the side impact, debris, camera rumble and
        // resumed shooters, followed by 4 seconds of Idle.
        if (Vector2.Distance(body.position, end) < 0.001f)
        {
            if (posIndex == 0)
                ImpactManager.instance.Impact(body, ImpactManager.Side.Left, false);
            else
                ImpactManager.instance.Impact(body, ImpactManager.Side.Right, false);

            LevelManager.instance.debrisLoop.gameObject.SetActive(true);
            LevelManager.instance.debrisBurst.Emit(20);
            state = BomberState.Idle;
            eyeSpeed = 0f;
            ResumeChildren();
            moveDelay = 4.0f;

            FmodSoundPlayer.mineBossSideImpact.start();

            CameraManager.instance.Rumble(0f, 0.2f);
        }
    }

    void UpdateLid(Vector2 moved)
    {
        lid.position -= moved;
        lid.Move(moved);
        powerCell.body.position -= moved;
        powerCell.body.Move(moved);
    }

    void UpdateFalling()
    {
        // Clearing wasHit here lets Hit take effect once more after this fall.
        wasHit = false;

        spikesLeft.gameObject.SetActive(false);
        spikesRight.gameObject.SetActive(false);

        dropSpeed += 0.0025f;
        dropSpeed = Mathf.Min(dropSpeed, 0.08f);
        float speedY = -dropSpeed;

        // Probes one step below, converting to pixels by multiplying by 100 and truncating, so at
        // a speed of 0.0025 the probe offset is 0.
        if (this.body.OverlapsAt(this.body.pixelPosition + new Vector2Int(0, (int)(speedY * 100f)), results, new Box.Filter { topEdge = true, isActor = false }))
        {
            
            if (this.body.OverlapsAt(this.body.pixelPosition + new Vector2Int(0, (int)(speedY * 100f)), results, new Box.Filter { topEdge = true, isActor = false }))
            {
                int edge = int.MinValue;
                bool powerCellInvolved = true;

                // Landing needs at least one body other than the power cell, and the highest top
                // edge among those bodies becomes the floor; if the only hit is the power cell, or
                // there is no hit, the fall continues.
                for (int i = 0; i < results.Count; i++)
                {
                    if (results[i] != powerCell.body)
                    {
                        powerCellInvolved = false;
                        int edgeTemp = results[i].boundingBox.GetEdge(Axes.Vertical, 1);
                        if (edgeTemp > edge)
                        {
                            edge = edgeTemp;
                        }
                    }
                }

                if (!powerCellInvolved)
                {
                    FmodSoundPlayer.mineBossFallen.start();
                    CameraManager.instance.Rumble(0f, 0.2f);

                    ImpactManager.instance.Impact(body, ImpactManager.Side.Bottom);
                    LevelManager.instance.Boom(body, 66, 1);

                    // Shortens the step so the bomber's bottom lands exactly on that top edge.
                    speedY = (edge - this.body.boundingBox.GetEdge(Axes.Vertical, -1)) / 100f;

                    LevelManager.instance.debrisBurst.Emit(20);




                    state = BomberState.Fallen;
                    lidExtended = 0f;
                }



            }

        }

        Vector2 moved = body.MoveTo(this.body.position + new Vector2(0f, speedY));


        UpdateLid(moved);

        // Falling below y = -100 with nothing to land on disables the object.
        if (body.position.y < -100f)
        {
            gameObject.SetActive(false);
        }
    }

    float lidExtended;

    void UpdateFallen()
    {
        spikesLeft.gameObject.SetActive(false);
        spikesRight.gameObject.SetActive(false);

        // The lid rises 0.08 per frame to 0.48 above its rest, which takes six frames.
        lidExtended = Utilities.Approach(lidExtended, 0.48f, 0.08f);
        lid.MoveTo(new Vector2(body.position.x, body.position.y + 0.2f + lidExtended));

        Player player = Miremex.LevelManager.instance.player;

        // Standing on the lid resets the timer; in the regular state, being off the lid adds time,
        // and being grounded, rising or having a modifier sets it to 100 so no launch happens.
        if (player.body.IsRiding(lid, Axes.Horizontal, -1, 1))
            playerOffTimer = 0f;
        else if (player.state == player.states.regular)
        {
            playerOffTimer += Utilities.deltaTime;

            if (player.states.regular.grounded)
                playerOffTimer = 100f;

            if (player.states.regular.velocity.y > 0f)
                playerOffTimer = 100f;

            if (player.states.regular.modifier != null)
                playerOffTimer = 100f;
        }

        if (lidExtended == 0.48f)
        {
            state = BomberState.LidOpened;
            // The lid stays open for Lerp(1, 2.5, (hp-1)/3) seconds: 2 at hp 3, 1.5 at hp 2 and 1
            // at hp 1.
            closeDelay = Mathf.Lerp(1f, 2.5f, (hp - 1) / 3f);

            // A living player who is on the lid, or has been off it for at most 0.085 seconds, is
            // launched upward at 0.085; a player who was hanging also gets a 0.03 push away from
            // the body's centre.
            if (playerOffTimer <= 0.085f)
            {
                if (player.state != player.states.death)
                {
                    bool wasHanging = player.state == player.states.hanging;

                    player.SetState(player.states.regular);
                    player.states.regular.velocity.y = 0.085f;

                    if (wasHanging)
                    {
                        player.states.regular.extraVelocity.x = 0.03f * (
                            player.body.position.x < body.position.x ? -1 : 1
                        );
                    }
                }
            }
        }
    }

    float closeDelay;

    void UpdateLidOpened()
    {
        closeDelay -= Utilities.deltaTime;

        if (closeDelay <= 0)
        {
            // Once closeDelay runs out, the lid lowers by 0.04 per frame, taking 12 frames from
            // full height, before the bomber returns.
            lidExtended = Utilities.Approach(lidExtended, 0f, 0.04f);
            lid.MoveTo(new Vector2(body.position.x, body.position.y + 0.2f + lidExtended));
            if (lidExtended == 0)
            {
                FmodSoundPlayer.mineBossLidClose.start();
                state = BomberState.Return;
            }
        }
    }

    void UpdateReturn()
    {
        Vector2 end = positions[posIndex];

        Vector2 newPos = Utilities.Approach(body.position, end, 0.10f);
        Vector2 moved = body.MoveTo(newPos);

        UpdateLid(moved);

        // Ends when a frame's move is under 0.001, that is, once the body stops moving.
        if (Mathf.Abs(moved.magnitude) < 0.001f)
        {
            state = BomberState.PreMove;
            FmodSoundPlayer.mineBossSwitchSides.start();
            PauseChildren();

            sideSpikeExtension = 0f;

            // A value of 2 is past either shake window, so PreMove goes straight to extending the
            // spikes.
            rumbleTimer = 2f;
        }
    }

    float explodeDelay;
    float eyeSpeed;
    float reenableTimer;

    void UpdateDying()
    {
        lidExtended = Utilities.Approach(lidExtended, 0f, 0.02f);
        lid.MoveTo(new Vector2(body.position.x, body.position.y + 0.2f + lidExtended));

        explodeDelay -= Utilities.deltaTime;

        if (explodeDelay > 0f)
        {
            // The shake grows from 0.01 to 0.04 units as explodeDelay runs from 1 down to 0.
            float powerRumble = Mathf.Lerp(0.01f, 0.04f, 1f - explodeDelay / 1f);
            Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * powerRumble;
            sprite.transform.localPosition = randomOffset;
        }
        else
        {
            Explode();
            state = BomberState.Dead;
        }
    }

    void Explode()
    {
        gameObject.SetActive(false);
        LevelManager.instance.explosionPool.Get(false).Init(transform.position, deadly: false);
        FmodSoundPlayer.explosion.start();

        LevelManager.instance.debrisLoop.gameObject.SetActive(false);

        // The entity's script runs only if the player is not dead.
        if (LevelManager.instance.player.state != LevelManager.instance.player.states.death)
        {
            LevelManager.instance.ExecuteScript(entityData.script);
        }

        // Turns on every IndicatorArrows entity in the level.
        for (int i = 0; i < LevelManager.instance.entities.Count; i++)
        {
            EntityBase entity = LevelManager.instance.entities[i];
            if (entity is IndicatorArrows)
            {
                entity.gameObject.SetActive(true);
            }
        }
    }

    public void NegateSquish()
    {
        // A squish sets off the explosion at once, skipping the hp and dying sequence.
        Explode();
    }
}
