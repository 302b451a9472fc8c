/*
 * Belt that nudges a player standing on it sideways by 0.01 on each update, toward Direction, and
 * loops its sprite frames at 60 fps.
 */
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class ConveyorBelt : BoxEntity2
{
    public Direction direction;
    private float animTimer;
    public List<BoxSprite> frames;

    public enum Direction
    {
        Left,
        Right
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        if (PlayerAbove())
        {
            var player = LevelManager.instance.player;
            player.body.MoveDir(Axes.Horizontal, direction == Direction.Left ? -0.01f : 0.01f);
        }

        Animate();
    }

    bool PlayerAbove()
    {
        var player = LevelManager.instance.player;

        BoundingBox boundingBox = player.body.boundingBox;
        BoundingBox boundingBox2 = body.boundingBox;

        if (player.state != player.states.regular)
        {
            return false;
        }

        // Edges that merely touch still count as horizontal overlap, since only a strict gap
        // rejects.
        if (boundingBox.left > boundingBox2.right)
        {
            return false;
        }

        if (boundingBox.right < boundingBox2.left)
        {
            return false;
        }

        if (boundingBox.top < boundingBox2.bottom)
        {
            return false;
        }

        // The player's bottom must lie between the belt top and one unit above it: with a top of
        // 20, bottoms of 20 and 21 pass, while 19 and 22 fail.
        if (boundingBox.bottom > boundingBox2.top + 1)
        {
            return false;
        }

        if (boundingBox.bottom < boundingBox2.top)
        {
            return false;
        }

        return true;
    }

    private void Animate()
    {
        // The frame advances 60 times per second of animTimer and wraps by modulo, so frames must
        // not be empty.
        int frame = Mathf.FloorToInt(animTimer * 60);

        frame %= frames.Count;

        boxSprite.BoxSprite = frames[frame];
        animTimer += Utilities.deltaTime;
    }


    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        // The animation restarts from its first frame on each Init.
        animTimer = 0;
    }

}
