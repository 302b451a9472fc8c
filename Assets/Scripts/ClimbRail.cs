/*
 * Grabbable rail: while the player's hitbox overlaps it, UpdateEntity tries to put the player into
 * rail-hanging, carries the player along when the rail moves, and releases them once the overlap
 * ends. A local hanging flag is kept in step with the player's state on each update. A short
 * cooldown follows a slip-off, a grab starts the fall of a FallingBlock parent, and fragile rails
 * shake and then break.
 */
using System.Collections.Generic;
using FMOD;
using FMODUnity;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class ClimbRail : BoxEntity2
{

    public bool fragile;
    /// <summary>
    /// Seconds since a fragile rail was first grabbed; it keeps running after release, because
    /// activated is only cleared in Init.
    /// </summary>
    private float fragileTimer;
    private bool activated;
    private bool hanging;
    private int disabledFrames;

    public BoxSprite boxSpriteRegular;
    public BoxSprite boxSpriteFragile;
    private float animTimer;
    public List<BoxSprite> shakeFrames;
    public List<BoxSprite> breakFrames;

    private bool broken;

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        fragile = entityData.fragile;
        // The sprite is chosen before base.Init runs; fragile rails later replace it frame by
        // frame in Animate.
        boxSprite.BoxSprite = fragile ? boxSpriteFragile : boxSpriteRegular;

        base.Init(entityData, immediate, referencePosition);

        activated = false;
        hanging = false;
        fragileTimer = 0;
        disabledFrames = 0;
        broken = false;

        ThemeManager.Theme theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);

        boxSprite.Material = theme.railMateral;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        Player player = LevelManager.instance.player;

        // Clears hanging if the player has left the rail-hanging state or now hangs on a different
        // rail.
        if (hanging)
        {
            if (player.state != player.states.railHanging)
            {
                hanging = false;
            }
            else
            {
                if (player.states.railHanging.climbRail != this)
                {
                    hanging = false;
                }
            }
        }

        if (hanging && movement != Vector2Int.zero)
        {
            // A moving rail moves the player by the same pixels; if the body was blocked short of
            // that and no longer overlaps the rail, the grip ends.
            var maintainedMovement = player.body.Move(player.body.FromPixelGrid(movement));
            if (player.body.ToPixelGrid(maintainedMovement) != movement)
            {
                if (!player.isActiveAndEnabled || !box.boundingBox.Overlaps(player.hitbox.boundingBox))
                {
                    player.EndRailClimbing(this);
                    hanging = false;
                }
            }
        }

        var grabbable = player.isActiveAndEnabled && box.boundingBox.Overlaps(player.hitbox.boundingBox);

        if (broken)
        {
            grabbable = false;
        }

        if (disabledFrames > 0)
        {
            disabledFrames--;
        }
        
        if (hanging)
        {
            if (!grabbable)
            {
                player.EndRailClimbing(this);
                hanging = false;
                // Regrabbing then waits five updates, unless a check below clears the count.
                disabledFrames = 5;
            }
        }
        else
        {
            
            // Rising, or facing the rail from beside it (left of it facing right, or right of it
            // facing left), cancels the cooldown.
            if (player.states.regular.velocity.y > 0)
            {
                disabledFrames = 0;
            }
            
            if (player.body.pixelPosition.x < box.pixelPosition.x && player.direction == 1)
            {
                disabledFrames = 0;
            }

            if (player.body.pixelPosition.x > box.pixelPosition.x && player.direction == -1)
            {
                disabledFrames = 0;
            }

            if (grabbable && disabledFrames <= 0 && player.StartRailClimbing(this))
            {
                if (parent != null)
                {
                    if (parent is FallingBlock)
                    {
                        (parent as FallingBlock).RumbleAndFall();
                    }
                }

                activated = true;
                hanging = true;
                if (fragile)
                {
                    animTimer = 0;
                }
            }
        }

        if (activated)
        {
            if (fragile)
            {
                float fragileLimit = 0.75f;

                // This runs once: after 0.75 s the timer stops, a player hanging on this rail goes
                // back to the regular state, and broken blocks further grabs.
                if (fragileTimer < fragileLimit)
                {
                    fragileTimer += Utilities.deltaTime;

                    if (fragileTimer >= fragileLimit)
                    {
                        animTimer = 0;

                        if (player.state == player.states.railHanging)
                        {
                            if (player.states.railHanging.climbRail == this)
                            {
                                player.SetState(player.states.regular);
                            }
                        }

                        broken = true;
                    }
                }

                if (fragileTimer >= fragileLimit)
                {
                    // The break frames play once at 30 fps from the first frame, since animTimer
                    // was reset at the break; before that the shake frames loop at 15 fps.
                    Animate(breakFrames, false, 30);
                }
                else
                {
                    Animate(shakeFrames, true, 15);
                }
            }
        }
    }

    internal override void Rumble(Vector2 rumbleOffset)
    {
        base.Rumble(rumbleOffset);
    }

    private void Animate(List<BoxSprite> frames, bool loop, int fps)
    {
        // For example, animTimer 0.25 at 15 fps gives frame 3; looping wraps by modulo, otherwise
        // the last frame is held. frames must not be empty.
        int frame = Mathf.FloorToInt(animTimer * fps);

        if (loop)
        {
            frame %= frames.Count;
        }
        else
        {
            frame = Mathf.Min(frame, frames.Count - 1);
        }

        boxSprite.BoxSprite = frames[frame];
        animTimer += Utilities.deltaTime;
    }
}
