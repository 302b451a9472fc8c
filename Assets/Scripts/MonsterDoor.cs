/*
 * A door that stays shut while any enemy is alive and slides open once the enemy list is empty.
 * For the first five updates it does nothing, not even the base update. While opening, each sprite
 * part rises 0.02 world units per update up to a height cap, and the solid body is rebuilt to
 * cover the parts' current pixel span. Once every part reaches the cap, the door deactivates
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class MonsterDoor : BoxEntityDefault
{
    private int delay;
    private bool prevOpen;

    public override void Prepare()
    {
        base.Prepare();
        boxSprite.PreWarm<BoxSpritePart>(1, 8);
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        delay = 5;
        body.offset = Vector2.zero;
        prevOpen = false;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        if (delay > 0)
        {
            delay--;
            return;
        }
        else
        {
            if (Miremex.LevelManager.instance.enemies.Count == 0)
            {
                if (!prevOpen)
                {
                    prevOpen = true;
                    // prevOpen plays the opening sound once per opening; it resets whenever
                    // enemies are present, while the parts stay where they are.
                    FmodSoundPlayer.droneDoorOpen.start();
                }

                // The cap is half the entity height times 0.16 plus 0.08; a height of 4 gives
                // 0.40.
                float maxY = entityData.size.y / 2f * 0.16f + 0.08f;
                int bottom = int.MaxValue;
                int top = int.MinValue;
                bool allDone = true;
                foreach (KeyValuePair<Vector2Int, BoxSpritePart> part in boxSprite.parts)
                {
                    Component partSprite = part.Value;
                    Vector3 pos = partSprite.transform.localPosition;
                    pos.y += 20f / 1000f;
                    pos.y = Mathf.Min(pos.y, maxY);
                    if (pos.y != maxY) allDone = false;
                    partSprite.transform.localPosition = pos;

                    // Each part counts as 8 pixels either side of its converted y.
                    bottom = Mathf.Min(bottom, body.environment.ToPixelGrid(pos.y) - 16 / 2);
                    top = Mathf.Max(top, body.environment.ToPixelGrid(pos.y) + 16 / 2);
                }
                if (allDone)
                {
                    gameObject.SetActive(false);
                }
                body.size = new Vector2(0.16f, body.environment.FromPixelGrid(top - bottom));
                body.offset = new Vector2(0f, body.environment.FromPixelGrid(top + bottom) / 2f);
                body.Register();
            }
            else
            {
                prevOpen = false;
            }
        }
        base.UpdateEntity(movement);
    }
}
