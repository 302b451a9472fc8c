/*
 * A box hazard that alternates between live and dead phases on the level's shared cycle timer, and
 * hits any activator staying in its trigger while it is live and almost fully faded in. Init works
 * out the cycle length and phase from level data and sets the visuals to the starting state.
 * UpdateEntity then recomputes the phase each frame, eases a 0..1 onness value toward it, and
 * feeds that into both outlines and the glow sprite. A block skips the switch-on sound when the
 * level manager's shared flag is already set.
 */
using Miremex;
using System;
using Triggered;
using UnityEngine;

public class ElectricBlock : BoxEntity2
{
    public bool alt;

    private float offset;
    private float cycleLength;

    private bool on;
    private float onness;

    private float delay;

    public ElectricOutline outline1, outline2;
    public SpriteRenderer onSprite;

    public override void Prepare()
    {
        base.Prepare();

        trigger.OnStay += OnStay;
    }

    private void OnStay(Trigger trigger, Triggered.Activator activator, int frames)
    {
        // Requiring onness of 0.85 or more means a block that has just switched on harms nothing
        // until its fade-in is nearly complete.
        if (on && onness >= 0.85f)
        {
            if (frames >= 0)
            {
                activator.Hit(this, TELMEVIO.PlatformActor.DeathMode.Electric);
            }
        }
    }

    private float cycleScale = 1;
    
    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        cycleScale = entityData.cycleScale;
        cycleLength = LevelManager.instance.cycleLength * cycleScale;

        // Alt blocks are shifted by half a cycle, so they are live while the normal blocks are
        // dead.
        offset = alt ? cycleLength / 2 : 0;

        float cycleOffset = LevelManager.instance.level.cycleOffset;

        // A negative level cycle offset becomes a wait, in seconds, before the block starts
        // following the timer; a positive offset is ignored here.
        if(cycleOffset < 0)
        {
            delay = -cycleOffset;
        }
        else
        {
            delay = 0;
        }

        on = !alt;

        if (on && !LevelManager.instance.electricityStartedThisFrame)
        {
            FmodSoundPlayer.electricityOn.start();
            LevelManager.instance.electricityStartedThisFrame = true;
        }

        onness = on ? 1 : 0;

        boxSprite.Color = new Color(1, 1, 1, 0.5f);

        outline1.size = entityData.size;
        outline2.size = entityData.size;

        outline1.alpha = onness;
        outline2.alpha = onness;

        outline1.intensity = onness;
        outline2.intensity = onness;

        onSprite.size = (Vector2)entityData.size * 0.16f;
        onSprite.color = new Color(1, 1, 1, onness);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        if(delay > 0)
        {
            delay -= Utilities.deltaTime;
            return;
        }

        // With cycleLength 4 and offset 0, a timer of 1.2 gives time 1.2, which is live because
        // the live window ends at 4/2 - 0.5 = 1.5. A time of 3 is dead, so the live part is
        // shorter than the dead part.
        float time = (LevelManager.instance.cycleTimer + offset) % cycleLength;

        bool wasOn = on;
        on = time <= cycleLength / 2 - 0.5f;

        if(on && !wasOn && !LevelManager.instance.electricityStartedThisFrame)
        {
            FmodSoundPlayer.electricityOn.start();
            LevelManager.instance.electricityStartedThisFrame = true;
        }

        // At a deltaTime of 1/60, onness closes a quarter of the remaining gap each frame.
        onness = Mathf.Lerp(onness, (on ? 1 : 0), Utilities.deltaTime * 15);

        outline1.alpha = onness;
        outline2.alpha = onness;

        outline1.intensity = onness;
        outline2.intensity = onness;

        // The flicker factor runs from 0.4 to 1.0 and is then halved, so a fully on block glows at
        // between 0.2 and 0.5 alpha.
        onSprite.color = new Color(1, 1, 1, onness * (0.7f + Mathf.Sin(Time.time * 20) * 0.3f) / 2);
    }
}
