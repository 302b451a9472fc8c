/*
 * A saw hazard whose trigger hits anything that enters it, while its frames loop at 30 per second.
 * After a hit, the blood frames are used if the blood setting is on and such frames exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Triggered;
using Miremex;

public class BuzzSaw : EntityBase
{
    bool playerKilled;
    public List<Sprite> frames;
    public List<Sprite> framesBlood;
    float animTimer;

    public override void Prepare()
    {
        base.Prepare();
        trigger.OnEnter += Trigger_OnEnter;
    }

    private void Trigger_OnEnter(Trigger trigger, Triggered.Activator activator)
    {
        activator.Hit(this, PlatformActor.DeathMode.Normal);
        // The saw only switches to the blood frames if the player was not invincible at the hit.
        playerKilled = !State.Current.invincibility;
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        sprite.sprite = frames[0];
        playerKilled = false;
        animTimer = 0;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        Animate();
    }

    private void Animate()
    {
        // framesBlood.Count > 0 keeps the modulo below from dividing by zero on an empty list.
        var frames = (playerKilled && UserSettings.blood && framesBlood.Count > 0) ? framesBlood : this.frames;

        int frameIndex = Mathf.FloorToInt(animTimer * 30f);
        frameIndex = frameIndex % frames.Count;
        sprite.sprite = frames[frameIndex];

        animTimer += Utilities.deltaTime;
    }

    private void OnDestroy()
    {
        if(trigger != null)
        {
            trigger.OnEnter -= Trigger_OnEnter;
        }
    }
}
