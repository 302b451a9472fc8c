/*
 * Runs a spike floor trap. A grounded player standing on it arms the spikes; they shake for a
 * warning delay, rise and turn lethal, then after 1.4 s they sink and can be armed again.
 * Trigger_OnStay handles arming and killing, UpdateEntity animates the spikes and advances the
 * timers, and Init resets sizes and state. After Init, waitFrames makes the trigger ignore the
 * player for two updates.
 */
using static Level;


using UnityEngine;

using TELMEVIO;

using Miremex;



public class SpikesTrap : EntityBase, IThreat
{
    bool activated;

    public SpriteMask mask;
    public SpriteRenderer spikes;
    public SpriteRenderer blood;
    float delay;
    float timer;
    /// <summary>
    /// Counts down once per UpdateEntity; while it is above zero the stay callback returns at once.
    /// </summary>
    int waitFrames = 0;

    public Transform spikeContainer;


    public override void Prepare()
    {
        base.Prepare();
        this.trigger.OnStay += Trigger_OnStay;
    }

    void Trigger_OnStay(Triggered.Trigger trigger, Triggered.Activator activator, int frames)
    {
        if (this.waitFrames > 0)
            return;

        Player player = LevelManager.instance.player;
        if (player.state != player.states.regular)
            return;

        if (!player.states.regular.grounded)
            return;

        if (!this.activated)
        {
            this.activated = true;
            this.spikes.gameObject.SetActive(true);
            // Warning time before the spikes become lethal: 1.0 s in easy mode, 0.6 s otherwise.
            this.delay = State.Current.EasyMode ? 1.0f : 0.6f;
            // Makes the trigger 0.02 wider and 0.06 taller than the half-height trigger set in
            // Init.
            trigger.size = new Vector2(entityData.size.x * 0.16f, entityData.size.y * 0.08f) + new Vector2(0.02f, 0.06f);

            return;
        }
        else
        {
            // A stay after the warning has run out kills the player; blood is shown only if the
            // user setting allows it.
            if (this.delay <= 0.0f)
            {
                Miremex.LevelManager.instance.player.Die(PlatformActor.DeathMode.Normal);
                this.blood.gameObject.SetActive(UserSettings.blood);
            }
        }


    }

    public override void Init(Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        // Entity size is scaled by 0.16, so a 4 by 1 entity gives a 0.64 by 0.16 sprite; the
        // trigger keeps only half that height.
        Vector2 size = new Vector2(entityData.size.x * 0.16f, entityData.size.y * 0.16f);

        sprite.size = size;
        spikes.size = size;
        this.blood.size = size;
        this.blood.gameObject.SetActive(false);
        this.trigger.size= new Vector2(entityData.size.x * 0.16f, entityData.size.y * 0.08f);
        this.activated = false;
        spikes.transform.localPosition = new Vector2(0.0f, -0.1f);
        mask.transform.localScale = size;
        waitFrames = 2;
        Rumble(Vector2.zero);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        if (this.waitFrames > 0)
            this.waitFrames--;
        if (this.activated)
        {
            if (this.delay > 0.0f)
            {
                // During the warning, the spikes jitter up to 0.01 around their lowered rest
                // position.
                spikes.transform.localPosition = new Vector2(0.0f, -0.1f) + UnityEngine.Random.insideUnitCircle * 0.01f;

                this.delay -= Utilities.deltaTime;
                if (this.delay <= 0.0f)
                {
                    spikes.transform.localPosition = new Vector2(0.0f, -0.1f);
                    this.timer = 0.0f;
                }

                return;
            }

            spikes.transform.localPosition = Utilities.Approach((Vector2)spikes.transform.localPosition, new Vector2(0.0f, -0.02f), 0.01f);

            timer += Utilities.deltaTime;
            // After 1.4 s raised, activated clears and the spikes ease back to y -0.10. The next
            // stay then arms them again.
            if (timer >= 1.4f)
            {
                this.activated = false;
            }
        }
        else
        {
            spikes.transform.localPosition = Utilities.Approach((Vector2)spikes.transform.localPosition, new Vector2(0.0f, -0.10f), 0.01f);
        }
    }
    internal override void Rumble(Vector2 rumbleOffset)
    {
        base.Rumble(rumbleOffset);
        sprite.transform.localPosition = rumbleOffset;
        mask.transform.localPosition = rumbleOffset;

        spikeContainer.localPosition = rumbleOffset;
    }

    public bool IsThreatTo(PlatformActor actor)
    {
        // Dangerous only in the raised phase, after the warning delay has run out.
        return activated && this.delay <= 0.0f;
    }

    public bool PlaySpikeJumpSound()
    {
        return true;
    }
}
