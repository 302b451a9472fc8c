/*
 * Puts the player into the teleporting state when their hitbox enters the trigger and hands over
 * this teleporter. Its dest is the exit point, computed in Init from the entity's second path
 * point. Each Init takes the next value of the static counter, which picks the material and glow
 * color for both ends, so successive teleporters cycle through the lists. Update animates the
 * entry and exit sprites together at 15 frames per second.
 */
using System.Collections.Generic;

using Miremex;

using UnityEngine;

public class Teleporter : EntityBase
{
    [System.NonSerialized]
    public Vector2 dest;
    public Transform target;
    public SpriteRenderer targetSprite;
    public static int counter;
    [System.Serializable]
    public class Frames
    {
        public List<Sprite> frames;
    }
    public List<Sprite> frames;
    public List<Sprite> framesExit;
    public List<Material> materials;
    float animTimer;
    int index;
    public List<Color> glowColors;
    public SpriteRenderer glow;
    public SpriteRenderer targetGlow;

    public override void Prepare()
    {
        base.Prepare();
        this.trigger.OnEnter += Trigger_OnEnter;
    }

    void OnDestroy()
    {
        if (this.trigger != null)
            this.trigger.OnEnter -= Trigger_OnEnter;
    }

    void Trigger_OnEnter(Triggered.Trigger trigger, Triggered.Activator activator)
    {
        if (activator == Miremex.LevelManager.instance.player.hitbox)
        {
            // A dead player is ignored.
            if (Miremex.LevelManager.instance.player.state == Miremex.LevelManager.instance.player.states.death)
                return;
            // Assigned before SetState, so the reference is already in place when the state
            // changes.
            Miremex.LevelManager.instance.player.states.teleporting.teleporter = this;
            FmodSoundPlayer.teleporter.start();
            Miremex.LevelManager.instance.player.SetState(Miremex.LevelManager.instance.player.states.teleporting);
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        // Converts the entity's pixel position to units and shifts it by 0.08 on each axis;
        // path[1] is a pixel offset added to that point.
        var middle = entityData.position * TELMEVIO.PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f);
        dest = middle + entityData.path[1] * TELMEVIO.PixelGrid.UnitsInAPixel;

        this.target.transform.position = dest;
        // Post-increment: the first Init gets 0, the next gets 1, and so on.
        index = counter++;

        sprite.sharedMaterial = materials[index % materials.Count];
        targetSprite.sharedMaterial = materials[index % materials.Count];
        glow.color = glowColors[index % materials.Count];
        targetGlow.color = glowColors[index % materials.Count];
        animTimer = 0.0f;
    }

    void Update()
    {
        Animate();
    }

    void Animate()
    {
        int frame = Mathf.FloorToInt(animTimer * 15.0f);
        frame %= frames.Count;
        this.sprite.sprite = frames[frame];
        // The exit sprite uses the same frame index, so framesExit needs at least as many sprites
        // as frames.
        this.targetSprite.sprite = framesExit[frame];

        animTimer += Utilities.deltaTime;
    }
}
