/*
 * Breaker boxes that a dashing player smashes. Each one keeps the static list as a registry of the
 * boxes still counted. When a box breaks, it bounces the player, sets off a blast and starts a
 * short delay before it leaves the list. Breaking the last listed box shows the goal and the final
 * entities. When the list empties, level entities are hidden, and the level advances unless a
 * "Trigger" entity exists to be enabled instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miremex;
using static Level;

public class BreakerBox : EntityBase
{
    /// <summary>
    /// Broken boxes stay listed until their removeDelay runs out. Because of this, Count == 1 in
    /// UpdateNormal means no other box is still listed.
    /// </summary>
    static List<BreakerBox> list = new List<BreakerBox>();
    bool dashing;
    /// <summary>
    /// Holds the previous frame's dashing value, so a touch still counts on the frame right after a
    /// dash ends.
    /// </summary>
    bool prevDashing;
    public bool broken;
    /// <summary>
    /// Seconds left after breaking before this box leaves the list. It is only above zero once per
    /// break.
    /// </summary>
    float removeDelay;
    float animTimer;

    public List<Sprite> frames;
    public List<Sprite> framesBroken;
    public ParticleSystem particles;

    private void OnEnable()
    {
        list.Add(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        list.Remove(this);
    }

    private void OnDestroy()
    {
        list.Remove(this);
    }

    public override void Init(Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        broken = false;
        particles.gameObject.SetActive(false);
        animTimer = 0;
    }

    /// <summary>
    /// Checks if the player is touching the box, but also checks where a dash that changed
    /// direction would put them. This allows the generosity of letting the player hit the box
    /// while they're jumping over it before they can touch it with their body.
    /// </summary>
    bool IsPlayerTouching(int enlarge)
    {
        // Touches are only counted while the player is dashing or has just stopped.
        if (!dashing && !prevDashing)
        {
            return false;
        }
        if (!body.enabled)
        {
            return false;
        }

        var player = LevelManager.instance.player;
        if (player.state == player.states.regular && player.states.regular.modifier == player.states.regular.modifiers.dash)
        {
            var dash = player.states.regular.modifiers.dash;
            if (dash.changedDir && dash.boundingBoxWouldBeAt.Overlaps(body.boundingBox))
            {
                return true;
            }
        }

        var playerBox = player.body.boundingBox;
        var entityBox = body.boundingBox;
        // Grows the box sideways by enlarge pixels on each side, by 1 at the bottom and by 10 at
        // the top. With enlarge 1, a 16-pixel-wide box is tested as 18 wide.
        entityBox.left -= enlarge;
        entityBox.right += enlarge;
        entityBox.bottom += 1;
        entityBox.top -= 10;
        return playerBox.Touches(entityBox);
    }

    public void Update()
    {
        // Counts as dashing when the player is in the regular state and either the dash modifier
        // is active or the horizontal extra velocity is above 0.05 in magnitude.
        dashing = LevelManager.instance.player.state == LevelManager.instance.player.states.regular && (LevelManager.instance.player.states.regular.modifier == LevelManager.instance.player.states.regular.modifiers.dash || Mathf.Abs(LevelManager.instance.player.states.regular.extraVelocity.x) > 0.05f);
        if (!broken)
        {
            UpdateNormal();
        }
        else
        {
            UpdateBroken();
        }
        // Stored after both update paths, so that IsPlayerTouching saw the previous frame's value.
        prevDashing = dashing;
        // Broken frames play once and hold on the last frame, while normal frames loop.
        Animate(broken ? framesBroken : frames, !broken);
    }

    private void UpdateNormal()
    {
        if (IsPlayerTouching(1))
        {
            FmodSoundPlayer.breakerBoxBreak.start();
            Bounce();
            broken = true;
            animTimer = 0;
            // A tiny delay, so removal from the list and the end-of-level check happen in a later
            // UpdateBroken, not on the frame of the hit.
            removeDelay = 0.01f;
            LevelManager.instance.Boom(this.body, 48, strength : 1);
            particles.gameObject.SetActive(true);

            if(list.Count == 1)
            {
                ForegroundFlash.instance.Show(0.5f);
                LevelManager.instance.goal.gameObject.SetActive(true);
                for (int i = 0; i < LevelManager.instance.entities.Count; i++)
                {
                    var entity = LevelManager.instance.entities[i];
                    if(entity.entityData.name == "FinalPlaceholder")
                    {
                        entity.gameObject.SetActive(true);
                    }
                    else if(entity is LaserShooterNew)
                    {
                        (entity as LaserShooterNew).shooting = false;
                    }
                    else if(entity is IndicatorArrows)
                    {
                        entity.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    private void Bounce()
    {
        FmodSoundPlayer.breakerBoxBounce.start();
        var player = LevelManager.instance.player;
        // The entity data picks which bounce modifier is used. Both take the same direction rule.
        if (entityData.lowerBounce)
        {
            player.states.regular.ActivateModifier(player.states.regular.modifiers.breakerBounceLower);
            // dir is 1 when the player's x is less than the box's, otherwise -1.
            player.states.regular.modifiers.breakerBounceLower.dir = player.body.position.x < body.position.x ? 1 : -1;
        }
        else
        {
            player.states.regular.ActivateModifier(player.states.regular.modifiers.breakerBounce);
            player.states.regular.modifiers.breakerBounce.dir = player.body.position.x < body.position.x ? 1 : -1;
        }
    }

    void UpdateBroken()
    {
        // While the player is dead, no bounce happens and the removal countdown pauses.
        if(LevelManager.instance.player.state == LevelManager.instance.player.states.death)
        {
            return;
        }

        if (IsPlayerTouching(1))
        {
            // A broken box still bounces a dashing player and restarts its broken animation.
            Bounce();
            animTimer = 0;
        }

        if (removeDelay > 0)
        {
            removeDelay -= Utilities.deltaTime;
            if (removeDelay <= 0)
            {
                list.Remove(this);
                // Only the box whose delay runs out last sees an empty list and runs the cleanup.
                if (list.Count == 0)
                {
                    bool hasTrigger = false;
                    for(int i = 0; i < LevelManager.instance.entities.Count; i++)
                    {
                        var entity = LevelManager.instance.entities[i];
                        if(entity is NoticeBlock)
                        {
                            entity.gameObject.SetActive(false);
                            entity.lightSource.gameObject.SetActive(false);
                            for (int j = 0; j < entity.children.Count; j++)
                            {
                                entity.children[j].gameObject.SetActive(false);
                            }
                        }
                        else if(entity is ThwompRail)
                        {
                            entity.gameObject.SetActive(false);
                        }
                        else if(entity is TemporaryPlatform)
                        {
                            entity.gameObject.SetActive(false);
                            for (int j = 0; j < entity.children.Count; j++)
                            {
                                entity.children[j].gameObject.SetActive(false);
                            }
                        }
                        else if(entity is MovingBlock)
                        {
                            // MovingBlock sets its position whenever it enables, and the player spawning code disables boxes at the start,
                            // so all moving blocks have been left accidentally enabled and planted in weird places. Obviously a lazy and incorrect
                            // fix - this code should be called prior to player code.
                            entity.gameObject.SetActive(false);
                            for (int j = 0; j < entity.children.Count; j++)
                            {
                                entity.children[j].gameObject.SetActive(false);
                            }
                        }
                        else if(entity.entityData.name == "Trigger")
                        {
                            hasTrigger = true;
                            entity.gameObject.SetActive(true);
                        }
                    }
                    // The level only advances by itself when no "Trigger" entity was found.
                    // Otherwise that entity is left enabled.
                    if(!hasTrigger)
                    {
                        LevelManager.instance.Next();
                    }
                }
            }
            return;
        }
    }

    private void Animate(List<Sprite> frames, bool loop)
    {
        // Frame index at 15 frames per second. For example, animTimer 0.5 gives index 7. With 4
        // frames this becomes 3 when looping (7 % 4) and 3 when held (min of 7 and 3).
        int frameIndex = Mathf.FloorToInt(animTimer * 15f);
        if (loop)
        {
            frameIndex = frameIndex % frames.Count;
        }
        else
        {
            frameIndex = Mathf.Min(frameIndex, frames.Count - 1);
        }
        sprite.sprite = frames[frameIndex];

        animTimer += Utilities.deltaTime;
    }
}
