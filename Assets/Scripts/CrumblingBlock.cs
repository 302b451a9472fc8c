/*
 * Block that drops once the player has stood on it and then leaves. UpdateEntity runs one state
 * step before base.UpdateEntity. Idle becomes PlayerOn when the player rides the block or jumps
 * above it, and PlayerOn becomes Rumbling once they stop riding. Rumbling shakes the block and its
 * children for 0.6 s, and Falling accelerates it downward until something below stops it, which
 * returns it to Idle. A FallingBlock sound starts with the rumble, and its Ended parameter is
 * raised on landing.
 */
using FMOD;
using FMODUnity;
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class CrumblingBlock : BoxEntity2, IActivateWhenJumpedAbove
{
    public States state;
    private float rumbleTimer;
    private float dropSpeed;
    private FMOD.Studio.EventInstance fallSound;
    public ParticleSystem fog;
    /// <summary>
    /// Reused buffer that OverlapsAt fills with the bodies found at the probed position.
    /// </summary>
    private List<Body> results = new List<Body>();

    public enum States
    {
        Idle,
        PlayerOn,
        Rumbling,
        Falling
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        ThemeManager.Theme theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);

        boxSprite.BoxSprite = theme.startBlock;

        var fogShape = fog.shape;
        // The fog spans the block width and its rate scales with it: width 4 gives shape x 0.64
        // and 2.6 particles per second. It sits at the block's top edge.
        fogShape.scale = new Vector3(entityData.size.x * 0.16f, 0.5f);
        var fogEmission = fog.emission;
        fogEmission.rateOverTime = entityData.size.x * 0.65f;
        var main = fog.main;
        main.startColor = theme.fogColor;

        fog.transform.localPosition = new Vector2(0, entityData.size.y / 2f * 0.16f);

        (body as WreckingBody).wrecking = false;

        base.Init(entityData, immediate, referencePosition);
        state = States.Idle;
        UpdateIdle();

        // Clears any rumble offset that an earlier run left on the children.
        RumbleChildren(Vector2.zero);
    }

    public override void Prepare()
    {
        base.Prepare();

        // The sound instance is loaded once here and released in OnDestroy.
        fallSound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/FallingBlock");
    }

    private void OnDestroy()
    {
        if (fallSound.hasHandle())
        {
            fallSound.release();
            fallSound.clearHandle();
        }
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        if (state == States.Idle)
        {
            UpdateIdle();
        }
        else if (state == States.PlayerOn)
        {
            UpdatePlayerOn();
        }
        else if (state == States.Rumbling)
        {
            UpdateRumble();
        }
        else if (state == States.Falling)
        {
            UpdateFalling();
        }

        base.UpdateEntity(movement);
    }

    private void UpdateIdle()
    {
        if (IsPlayerRiding())
        {
            state = States.PlayerOn;
        }
    }

    /// <summary>
    /// The player counts as riding when standing on the body, grazing it, or hanging on a child
    /// rail. When not rising, the player also counts if their bottom edge is within 2 of the block
    /// top while they overlap the block horizontally by more than a touch.
    /// </summary>
    bool IsPlayerRiding()
    {
        var player = LevelManager.instance.player;

        if (player.body.IsRiding(body, Axes.Vertical))
        {
            return true;
        }

        if (player.grazedWith == body)
        {
            return true;
        }

        for (int i = 0; i < children.Count; i++)
        {
            var child = children[i];
            if (player.state == player.states.railHanging)
            {
                if (player.states.railHanging.climbRail == child)
                {
                    return true;
                }
            }
        }

        if (player.states.regular.velocity.y > 0)
        {
            return false;
        }

        var boundingBox = body.boundingBox;

        var playerBottom = player.body.GetEdge(Axes.Vertical, -1, boundingBox);
        var ourTop = body.GetEdge(Axes.Vertical, 1, boundingBox);

        // Example: with ourTop 50, a playerBottom of 50, 51 or 52 passes, while 49 or 53 does not.
        if (playerBottom < ourTop)
        {

            return false;
        }

        if (playerBottom > ourTop + 2)
        {
            return false;
        }

        if (player.body.GetEdge(Axes.Horizontal, -1, boundingBox) >= body.GetEdge(Axes.Horizontal, 1, boundingBox))
        {
            return false;
        }

        if (player.body.GetEdge(Axes.Horizontal, 1, boundingBox) <= body.GetEdge(Axes.Horizontal, -1, boundingBox))
        {
            return false;
        }

        return true;
    }

    private void UpdatePlayerOn()
    {
        // The crumble starts when the player steps off, not when they land; wrecking is switched
        // on here, after being off since Init.
        if (!IsPlayerRiding())
        {
            state = States.Rumbling;
            (body as WreckingBody).wrecking = true;
            CameraManager.instance.Rumble(0, 0.02f);
            rumbleTimer = 0;

            fallSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            fallSound.setParameterByName("Ended", 0f);
            fallSound.start();
        }
    }

    private void UpdateRumble()
    {
        // The rumble clock stops while the game is paused.
        if (Time.timeScale == 0f)
        {
            return;
        }

        rumbleTimer += Utilities.deltaTime;

        var player = LevelManager.instance.player;

        // Holding down while crouched on the block skips the rest of the rumble.
        if (player.crouching && player.downButton)
        {
            if (IsPlayerRiding())
            {
                rumbleTimer = 0.6f;
            }
        }


        if (rumbleTimer < 0.6f)
        {
            Vector2 rumbleOffset = Random.insideUnitCircle * 0.02f;
            RumbleChildren(rumbleOffset);
            boxSprite.container.localPosition = rumbleOffset;
        }
        else
        {
            RumbleChildren(Vector2.zero);
            boxSprite.container.localPosition = Vector2.zero;
            state = States.Falling;
            dropSpeed = 0;
        }
    }

    private void UpdateFalling()
    {
        // Speed grows by 0.0025 per update and caps at 0.08 after 32 updates; crouching with down
        // held while riding multiplies the step by 1.75, up to 0.14.
        dropSpeed += 0.0025f;
        dropSpeed = Mathf.Min(dropSpeed, 0.08f);
        float movement = -dropSpeed;

        var player = LevelManager.instance.player;

        if (player.crouching && player.downButton)
        {
            if (IsPlayerRiding())
            {
                movement *= 1.75f;
            }
        }

        // Probes the landing spot in pixels: a movement of -0.0375 becomes -3, because the int
        // cast truncates.
        if (body.OverlapsAt(body.pixelPosition + new Vector2Int(0, (int)(movement * 100)), results, new Box.Filter
        {
            topEdge = true,
            isActor = false,
        }))
        {
            CameraManager.instance.Rumble(0, 0.1f);

            LevelManager.instance.Boom(body, 66, 1);

            fallSound.setParameterByName("Ended", 1f);

            if (body.OverlapsAt(body.pixelPosition + new Vector2Int(0, (int)(movement * 100)), results, new Box.Filter
            {
                topEdge = true,
                isActor = false,
            }))
            {
                var best = int.MinValue;

                for (int i = 0; i < results.Count; i++)
                {
                    var result = results[i];

                    var resultTop = result.boundingBox.GetEdge(Axes.Vertical, 1);
                    if (resultTop > best)
                    {
                        best = resultTop;
                    }
                }

                // Shortens the step so the block bottom lands on the highest top among the
                // overlapping bodies, then rests in Idle, ready to be triggered again.
                movement = (best - body.boundingBox.GetEdge(Axes.Vertical, -1)) / 100f;
                state = States.Idle;
            }
        }

        body.MoveTo(body.position + new Vector2(0, movement));

        // Dis-able the object if it falls to the bottom of the level
        if (body.position.y < -10f)
        {
            gameObject.SetActive(false);
        }
    }

    public void JumpedAbove()
    {
        // Skips Idle, so the next update in which the player is not riding starts the rumble.
        state = States.PlayerOn;
    }
}
