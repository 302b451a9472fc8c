/*
 * Floating figure that drifts around the spot where Init left it and faces the player. It fades in
 * or out through the material's _FadeAmount value, and its scale goes from 1 at fade 0 to 1.5 at
 * fade 1. A scriptActor Disappearing event starts the fade-out and stops the dadGlitch sound. Once
 * the figure has fully faded, or while the script is being skipped, the object deactivates.
 */
using FMOD;
using FMODUnity;
using Miremex;
using UnityEngine;

public class DadGlitch : EntityBase
{
    Vector2 center;

    public Material material;
    private float fade;
    private bool disappearing;

    public override void Prepare()
    {
        base.Prepare();

        scriptActor.Disappearing += ScriptActor_Disappearing;
    }

    private void OnDestroy()
    {
        if(scriptActor != null)
        {
            scriptActor.Disappearing -= ScriptActor_Disappearing;
        }
    }

    void ScriptActor_Disappearing()
    {
        disappearing = true;

        FmodSoundPlayer.dadGlitch.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        center = transform.position;
        // With immediate the figure shows at once; otherwise it starts fully faded and reaches 0
        // after 40 updates of 0.025 each.
        fade = immediate ? 0f : 1f;
        material.SetFloat("_FadeAmount", fade);
        transform.localScale = Vector2.one * Mathf.Lerp(1f, 1.5f, fade);
        disappearing = false;
    }

    private void OnEnable()
    {
        fade = 1f;
        material.SetFloat("_FadeAmount", fade);
        transform.localScale = Vector2.one * Mathf.Lerp(1f, 1.5f, fade);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        sprite.flipX = LevelManager.instance.player.transform.position.x < transform.position.x;

        var time = LevelManager.instance.cycleTimer / 2f;
        // x runs one sine cycle per 2 units of cycleTimer and y one per 4, tracing a figure-eight
        // with amplitude 0.03.
        var offset = new Vector2(Mathf.Sin(time * 360 * Mathf.Deg2Rad) * 0.03f, Mathf.Sin(time * 180 * Mathf.Deg2Rad) * 0.03f);

        transform.position = center + offset;

        if (disappearing)
        {
            fade = Utilities.Approach(fade, 1f, 0.025f);

            if (LevelManager.instance.skippingScript || fade == 1f)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            fade = Utilities.Approach(fade, 0f, 0.025f);
        }

        material.SetFloat("_FadeAmount", fade);
        transform.localScale = Vector2.one * Mathf.Lerp(1f, 1.5f, fade);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        FmodSoundPlayer.dadGlitch.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    internal void ShowFromScript()
    {
        // The sound is not started while the script is being skipped.
        if (!LevelManager.instance.skippingScript)
        {
            FmodSoundPlayer.dadGlitch.start();
        }
    }
}
