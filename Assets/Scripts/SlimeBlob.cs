/*
 * Makes a slime blob that grabs the player on contact. It puts the player in the slimed state and
 * tells the FMOD event through its SlimeState parameter: 0 when idle, 1 when it has grabbed, 2
 * after Deactivate. After Deactivate it stays disabled for 1.5 seconds, then regrows.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using Miremex;
using UnityEngine;

public class SlimeBlob : EntityBase
{
    public override void Prepare()
    {
        base.Prepare();
        // A grab needs the blob enabled and regrown to at least 0.8 scale and 0.8 alpha. It is
        // also skipped while the player is dead or already slimed.
        trigger.OnStay += delegate (Triggered.Trigger trigger, Triggered.Activator actor, int frames)
                {
                    if (disabledTimer > 0f)
                    {
                        return;
                    }
                    if (sprite.transform.localScale.x < 0.8f)
                    {
                        return;
                    }
                    if (sprite.color.a < 0.8f)
                    {
                        return;
                    }
                    Player player = LevelManager.instance.player;
                    if (player.state == player.states.death)
                    {
                        return;
                    }
                    if (player.state == player.states.slimed)
                    {
                        return;
                    }
                    player.states.slimed.blob = this;
                    player.SetState(player.states.slimed);
                    sound.setParameterByName("SlimeState", 1f, false);
                };
        sound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/Slime");
    }

    public override void OnDisable()
    {
        base.OnDisable();
        sound.stop(STOP_MODE.ALLOWFADEOUT);
    }

    private void OnDestroy()
    {
        if (sound.hasHandle())
        {
            sound.release();
            sound.clearHandle();
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        particles.gameObject.SetActive(false);
        disabledTimer = 0f;
        // The blob is at full size at once when immediate; otherwise it starts at zero and the
        // Update lerp grows it.
        sprite.transform.localScale = (immediate ? Vector3.one : Vector3.zero);
        sprite.enabled = true;
        outline.color = new Color(1f, 1f, 1f, 0f);
        animTimer = 0f;
        sound.setParameterByName("SlimeState", 0f, false);
        sound.start();
    }

    internal void Deactivate()
    {
        disabledTimer = 1.5f;
        sprite.enabled = false;
        particles.gameObject.SetActive(false);
        // Turning the particles off and then on restarts their burst even if they were already
        // active.
        particles.gameObject.SetActive(true);
        sound.setParameterByName("SlimeState", 2f, false);
        outline.color = new Color(1f, 1f, 1f, 0f);
        outline.transform.localScale = Vector2.zero;
    }

    private void Update()
    {
        if (disabledTimer > 0f)
        {
            disabledTimer -= Utilities.deltaTime;
            outline.color = Color.Lerp(outline.color, Color.white, Utilities.deltaTime * 10f);
            outline.transform.localScale = Vector2.Lerp(outline.transform.localScale, Vector2.one, Utilities.deltaTime * 10f);
            // When the timer runs out the sprite comes back at zero scale and zero alpha. It
            // regrows at rate 15 and fades in at 7.5, so grabs wait until both reach 0.8.
            if (disabledTimer <= 0f)
            {
                sprite.enabled = true;
                sprite.color = new Color(1f, 1f, 1f, 0f);
                sprite.transform.localScale = Vector3.zero;
                return;
            }
        }
        else
        {
            sprite.transform.localScale = Vector3.Lerp(sprite.transform.localScale, Vector3.one, Utilities.deltaTime * 15f);
            sprite.color = new Color(1f, 1f, 1f, Mathf.Lerp(sprite.color.a, 1f, Utilities.deltaTime * 7.5f));
            outline.color = Color.Lerp(outline.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 10f);
            Animate();
        }
    }

    private void Animate()
    {
        // Frames advance at 15 per second and wrap around; frames must not be empty for the
        // modulo. Example: animTimer 0.5 gives frame 7, which is 1 with 6 frames.
        int frame = Mathf.FloorToInt(animTimer * 15f);
        frame %= frames.Count;
        sprite.sprite = frames[frame];
        animTimer += Utilities.deltaTime;
    }

    private float disabledTimer;

    public ParticleSystem particles;

    public SpriteRenderer outline;

    public List<Sprite> frames;

    private float animTimer;

    private EventInstance sound;
}
