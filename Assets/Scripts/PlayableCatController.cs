/*
 * Player-controlled cat that maps input to the base actor's buttons, with wall gliding off and
 * double jumps blocked. The dash input becomes a grounded maul attack. A maul that hits the spider
 * starts a 2 second sleep countdown, then a 2 second end countdown that advances to the next
 * level. Walk, jump, land and attack sounds are cued from state changes.
 */
using UnityEngine;
using TELMEVIO;
using System;
using Miremex;

public class PlayableCatController : PlatformActor {

    #region Singleton
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable only if it still points to this cat.
    /// </summary>
    public static PlayableCatController instance;
    #endregion

    InputAsset.Input inputLeft;
    InputAsset.Input inputRight;
    InputAsset.Input inputJump;
    InputAsset.Input inputDash;
    InputAsset.Input inputDown;
    public Animator animator;
    public Box attackBox;

    /// <summary>
    /// Countdowns in seconds; while either is positive, Update skips input and physics.
    /// </summary>
    float sleepIn;
    float endIn;
    bool walkSoundPlaying;

    public override void Awake () {
        animator = GetComponent<Animator> ();

        // Initialize movement inputs
        inputLeft = InputManager.instance.inputs[InputAsset.Input.Type.PlayerLeft];
        inputRight = InputManager.instance.inputs[InputAsset.Input.Type.PlayerRight];
        inputJump = InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump];
        inputDash = InputManager.instance.inputs[InputAsset.Input.Type.PlayerDash];
        inputDown = InputManager.instance.inputs[InputAsset.Input.Type.PlayerDown];

        inputJump.waitFrames = 2;
        inputDash.waitFrames = 2;
        inputJump.requirePress = true;
        inputDash.requirePress = true;

        inputLeft.Reset ();
        inputRight.Reset ();

        base.Awake ();

        canWallGlide = false;
    }

    void OnEnable () {
        direction = 1;
        sleepIn = 0;
        instance = this;
        endIn = 0;
        leftButton = rightButton = false;
        // Every enable starts the cat grounded, in the regular state, facing right with no held
        // direction.
        states.regular.grounded = true;
        SetState (states.regular);
    }

    void OnDisable () {
        if (instance == this)
            instance = null;
        FmodSoundPlayer.catWalk.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public override void Update () {
        // Grounded state before base.Update, compared afterward to detect landing.
        bool grounded = states.regular.grounded;

        if (LevelManager.instance.paused) {
            // While paused, every button is cleared and the update returns before physics runs.
            leftButton = rightButton = downButton = jumpButton = dashButton = false;
            dashButtonHold = false;
            inputLeft.Reset ();
            inputRight.Reset ();
            return;
        } else if (sleepIn>0) {
            // When the sleep countdown expires, the sleep animation and purr start along with the
            // end countdown. Meanwhile a maul still playing returns to idle once its clip has
            // finished.
            sleepIn -= Utilities.deltaTime;
            if (sleepIn <= 0) {
                animator.Play ("CatSleep");
                endIn = 2;
                FmodSoundPlayer.purr.start ();
            }
            if (state == states.maul) {
                if (animator.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1) {
                    SetState (states.regular);
                    animator.Play ("CatIdle");
                }
            }
            return;
        } else if (endIn>0) {
            endIn -= Utilities.deltaTime;
            if (endIn<=0) {
                // Disabling runs OnDisable, which stops the walk sound, before the level advances.
                enabled = false;
                LevelManager.instance.Next (true, false);
            }
            return;
        }

        // Process inputs.
        if (!LevelManager.instance.executingScript && !LevelManager.instance.paused) {
            // The most recent press wins. Holding left and then pressing right moves right;
            // releasing right while left is still held moves left again.
            if (inputLeft.pressedThisFrame || (inputLeft.isPressed && !inputRight.isPressed)) {
                leftButton = true;
                rightButton = false;
            }
            if (inputRight.pressedThisFrame || (inputRight.isPressed && !inputLeft.isPressed)) {
                rightButton = true;
                leftButton = false;
            }
            if (inputLeft.releasedThisFrame) {
                leftButton = false;
                if (inputRight.isPressed)
                    rightButton = true;
            }
            if (inputRight.releasedThisFrame) {
                rightButton = false;
                if (inputLeft.isPressed)
                    leftButton = true;
            }
            jumpButton = inputJump.pressedThisFrame;
        } else if (LevelManager.instance.executingScript) {
            // During scripts, movement modifiers, extra velocity, buffered dash and jump are
            // cleared so nothing carries over afterward.
            states.regular.modifier = null;
            states.regular.extraVelocity = Vector2.zero;
            states.regular.bufferedDash = 0;
            states.regular.jumpBufferCountDown = 0;
            leftButton = rightButton = downButton = jumpButton = dashButton = false;
            dashButtonHold = false;
            inputLeft.Reset ();
            inputRight.Reset ();
        } else {
            states.regular.bufferedDash = 0;
            states.regular.jumpBufferCountDown = 0;
            leftButton = rightButton = downButton = jumpButton = dashButton = false;
            dashButtonHold = false;
            inputLeft.Reset ();
            inputRight.Reset ();
        }

        // Disallow multiple jumps.
        overrideMovement = false;
        states.regular.doubleJumped = true;

        bool maul = false;
        // A maul starts only on a dash press while grounded in the regular state, and its
        // animation restarts from time 0.
        if (state == states.regular && states.regular.grounded && inputDash.pressedThisFrame) {
            SetState (states.maul);
            animator.Play ("CatMaul", -1, 0f);
            maul = true;
        }

        base.Update ();

        // Read after base.Update so it reflects this frame's movement.
        bool walk = states.regular.walking && state == states.regular && states.regular.grounded;

        if (walk) {
            // The flag keeps the walk event from restarting every frame.
            if (!walkSoundPlaying) {
                FmodSoundPlayer.catWalk.start ();
                walkSoundPlaying = true;
            }
        } else if (walkSoundPlaying) {
            FmodSoundPlayer.catWalk.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            walkSoundPlaying = false;
        }

        if (jumpedThisFrame)
            FmodSoundPlayer.catJump.start ();

        if (states.regular.grounded) {
            // The land sound plays only on the transition from airborne to grounded.
            if (!grounded) {
                FmodSoundPlayer.catLand.start ();
            }
        }

        if (maul)
            FmodSoundPlayer.catAttack.start ();

        if (state == states.maul) {
            animator.Play ("CatMaul");

            // Kill and sleep!
            if (states.maul.timer >= 0.12f) {
                // From maul timer 0.12 onward, an overlap between the attack box and the spider's
                // hit box kills the spider and starts the sleep countdown.
                if (SmallSpider.instance.hitBox.boundingBox.Overlaps (attackBox.boundingBox)) {
                    SmallSpider.instance.GetWrecked ();
                    sleepIn = 2;
                }
            }

            // Skipped on the frame the maul began, when Play has just been called; afterward the
            // maul ends once the clip completes.
            if (animator.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1 && !maul) {
                SetState (states.regular);
            }
        } else {
            if (states.regular.grounded) {
                if (walk) {
                    animator.Play ("CatWalk");
                } else {
                    // Holding down while standing still shows the sleep pose.
                    if (inputDown.isPressed)
                        animator.Play ("CatSleep");
                    else
                        animator.Play ("CatIdle");
                }
            } else {
                if (states.regular.velocity.y > 0)
                    animator.Play ("CatJump");
                else
                    animator.Play ("CatFall");
            }
        }
    }
}
