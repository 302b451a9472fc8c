/*
 * A zone that puts the player into the automove state while they overlap it and carries them along
 * with the movement this zone is given. Overlap starts automove unless the player is already in
 * automove or dead, and leaving the zone ends it. A positive disabled timer pauses all of this and
 * shows offFrame. Frames otherwise cycle at six per second of animTimer.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miremex;

public class MoveZone : BoxEntity2
{
    public Axes axis;
    public int direction;
    /// <summary>
    /// Seconds of pause left, counted down by Utilities.deltaTime.
    /// </summary>
    internal float disabled;

    private float animTimer;

    public List<BoxSprite> frames;
    public BoxSprite offFrame;

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        disabled = 0f;
        boxSprite.Color = new Color(1f, 1f, 1f, 1f);
        animTimer = 0f;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        Vector2Int lastPos = box.pixelPosition;
        base.UpdateEntity(movement);
        Vector2Int diff = box.pixelPosition - lastPos;
        Miremex.Player player = LevelManager.instance.player;

        if (disabled > 0f)
        {
            disabled -= Utilities.deltaTime;
            if(offFrame != null) boxSprite.BoxSprite = offFrame;
            return;
        }

        Animate();

        // Only the zone that started automove moves the player, by the movement passed to this
        // update, vertical first.
        if (player.state == player.states.automove
            && player.states.automove.zone == this)
        {
            player.body.TryMovePixelGridVerticalFirst(movement.x, movement.y);
        }

        if (player.hitbox.boundingBox.Overlaps(box.boundingBox))
        {
            if (player.state != player.states.automove && player.state != player.states.death)
            {
                FmodSoundPlayer.moveZone.start();
                player.SetState(player.states.automove);
                player.states.automove.Init(this);
            }
            // Vertical velocity is zeroed on every update of overlap, even when automove is
            // already running.
            player.states.regular.velocity.y = 0f;
        }
        else
        {
            if (player.state == player.states.automove
                && player.states.automove.zone == this)
            {
                player.states.automove.End();
            }
        }
    }

    private void Animate()
    {
        if (frames.Count == 0) return;
        // With four frames, 0.9 s gives index 5, which wraps to 1.
        int index = Mathf.FloorToInt(animTimer * 6f);
        index %= frames.Count;
        boxSprite.BoxSprite = frames[index];
        animTimer += Utilities.deltaTime;
    }
}
