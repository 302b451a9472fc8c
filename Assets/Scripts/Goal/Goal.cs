using System.Collections.Generic;
using UnityEngine;
using Triggered;
using UnityEngine.SceneManagement;
using Miremex;

/// <summary>
/// The level exit. Player contact ends the level, either at once or through a black flash.
/// </summary>
public class Goal : MonoBehaviour {
    internal Trigger trigger;
    public GameObject particles;
    internal Level.Entity entityData;
    public SpriteRenderer sprite;
    public List<Sprite> frames;
    float animTimer;

    public GoalCollected collected;

    void Awake () {
        collected.gameObject.SetActive (false);
        trigger = GetComponent<Trigger> ();
        particles.SetActive (false);
        trigger.OnEnter += Trigger_OnEnter;
    }

    void OnDestroy () {
        trigger.OnEnter -= Trigger_OnEnter;
    }

    // If the player has touched the goal.
    void Trigger_OnEnter (Trigger trigger, Activator activator) {
        // Activators without a Player in their parents do nothing.
        Player player = activator.GetComponentInParent<Player> ();

        // Don't trigger if the player is dying.
        if (player != null && player.state == player.states.death) {
            return;
        }

        // Don't trigger if the LevelManager is already exiting at the same time.
        if (LevelManager.instance.exiting) {
            return;
        }

        // Trigger! Level complete!
        if (player != null) {

            // Play some particles.
            particles.transform.position = transform.position;
            // The particles are unparented so they stay where the goal was.
            particles.transform.parent = null;
            particles.SetActive (true);

            // Play a goal collected sound.
            FmodSoundPlayer.goal.start ();

            // Play an animation locally, that lingers after the goal is destroyed.
            collected.gameObject.SetActive (true);
            collected.transform.parent = null;
            collected.transform.position = transform.position;

            // A null entityData counts as a normal goal. A reload goal hides and disables itself
            // so it cannot fire twice, and the flash calls LevelManager.Next once it is opaque.
            if (entityData?.reloadLevel == true) {
                // Let the script manager handle this goal.
                sprite.enabled = false;
                trigger.enabled = false;
                FlashTransition.Show (true, Color.black, false);
            } else {
                // Or if it's a normal goal, just go to the next level!
                LevelManager.instance.Next (true, false);
            }
        }
    }

    void Update () {
        Animate ();
    }

    void Animate () {
        // The animation loops at 10 frames per second.
        int frame = Mathf.FloorToInt (animTimer * 10);
        frame %= frames.Count;
        sprite.sprite = frames[frame];
        animTimer += Utilities.deltaTime;
    }
}
