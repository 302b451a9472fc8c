/*
 * Drives a small spider's animations, music and sounds. Init registers it in the static instance.
 * It plays its startle animation once the cat controller drops to y 0.64 or lower, then loops
 * StartleIdle after the startle finishes. GetWrecked plays its death once and stops the music.
 */
using FMOD.Studio;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class SmallSpider : EntityBase
{
    public override void Prepare()
    {
        base.Prepare();
        placeholder.SetActive(false);
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        skip = false;
        dead = false;
        // The last initialised spider is the one reachable through instance.
        SmallSpider.instance = this;
        startled = false;
        startledIdle = false;
    }

    public void TriggerDangerMusic()
    {
        FModMusicPlayer.PlaySong(9, 0);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        if (skip)
        {
            skip = false;
            animator.Play("SmallSpiderIdle");
            TriggerDangerMusic();
        }
        // The return means the startle-finished check waits at least until the next update.
        if (!startled && PlayableCatController.instance != null)
        {
            if (PlayableCatController.instance.transform.position.y <= 0.64f)
            {
                startled = true;
                startledIdle = false;
                animator.Play("SmallSpiderStartle");
                return;
            }
        }
        else if (startled && !startledIdle && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
        {
            // A normalizedTime of 1 or more means the startle clip has played through once.
            startledIdle = true;
            animator.Play("SmallSpiderStartleIdle");
        }
    }

    public void ShowFromScript()
    {
        // When the script is being skipped, the next UpdateEntity jumps to the idle animation and
        // starts the danger music.
        skip = LevelManager.instance.skippingScript;
    }

    internal void GetWrecked()
    {
        // The dead flag makes repeat calls do nothing, so the break sound and the music stop
        // happen only once.
        if (dead)
        {
            return;
        }
        FmodSoundPlayer.smallSpiderBreak.start();
        animator.Play("SmallSpiderDeath");
        dead = true;
        FModMusicPlayer.Stop();
    }

    public void TriggerFootsteps()
    {
        FmodSoundPlayer.smallSpiderWalking.start();
    }

    public void StopFootsteps()
    {
        FmodSoundPlayer.smallSpiderWalking.stop(STOP_MODE.ALLOWFADEOUT);
    }

    public static SmallSpider instance;

    private bool startled;

    private bool startledIdle;

    public GameObject placeholder;

    public Animator animator;

    public Box hitBox;

    private bool skip;

    private bool dead;
}
