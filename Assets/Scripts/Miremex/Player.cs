/*
 * Drives the player character each frame. It turns raw directional, jump and dash inputs into
 * button flags and passes them to the PlatformActor base update. It then reads the state and
 * per-frame flags the base leaves behind to drive FMOD sound events and parameters, fall recovery,
 * and hair and particle visibility. Input is ignored while a transition is visible, cleared while
 * a script runs or the game is paused, and narrowed to dash alone while onlyDash is set. Die
 * records the death and starts a coroutine that reloads the active scene, and Reset returns the
 * player, inputs, particles and sound parameters to a respawn-ready state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TELMEVIO;

namespace Miremex
{
    public class Player : PlatformActor
    {
        public DustManager dust;
        public DoubleJumpEffect doubleJumpEffect;
        /// <summary>
        /// Handles fetched from InputManager in Awake; left, right and down are read for their held
        /// state, jump and dash for their presses.
        /// </summary>
        InputAsset.Input inputLeft, inputRight, inputDown, inputJump, inputDash;

        public ParticleSystem bloodParticles;
        public ParticleSystem bloodlessParticles;
        public ParticleSystem wallGlideParticles;

        /// <summary>
        /// Needs InputManager.instance to exist before this Awake runs; base.Awake is called last,
        /// after the inputs are configured.
        /// </summary>
        public override void Awake()
        {
            inputLeft = InputManager.instance.inputs[InputAsset.Input.Type.PlayerLeft];
            inputRight = InputManager.instance.inputs[InputAsset.Input.Type.PlayerRight];
            inputDown = InputManager.instance.inputs[InputAsset.Input.Type.PlayerDown];
            inputJump = InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump];
            inputDash = InputManager.instance.inputs[InputAsset.Input.Type.PlayerDash];

            inputJump.waitFrames = 2;
            inputDash.waitFrames = 2;

            inputJump.requirePress = true;
            inputDash.requirePress = true;

            inputLeft.Reset();
            inputRight.Reset();
            inputDown.Reset();
            

            // The wall glide particle system runs from the start and is switched on and off later
            // through its emission module, not by stopping the system.
            wallGlideParticles.Play();

            base.Awake();
        }

        /// <summary>
        /// Starts the footsteps, rail hang move and fireball events once; afterwards they are
        /// driven through parameters rather than restarted, so they begin with their parameters at
        /// 0 and the fireball at full volume.
        /// </summary>
        private void Start()
        {
            FmodSoundPlayer.footsteps.start();
            FmodSoundPlayer.railHangMove.start();
            FmodSoundPlayer.fireball.start();
            FmodSoundPlayer.fireball.setParameterByName("FireballExtinguished", 0);
            FmodSoundPlayer.fireball.setParameterByName("FireballOn", 0);
            FmodSoundPlayer.fireball.setParameterByName("FireballDirectionChanged", 0);
            FmodSoundPlayer.fireball.setVolume(1);
        }

        /// <summary>
        /// Stops the events started in Start so they do not keep playing after the player is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            FmodSoundPlayer.footsteps.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            FmodSoundPlayer.railHangMove.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            FmodSoundPlayer.fireball.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        public override void Update()
        {
            // While a transition is visible nothing below runs, including base.Update, so the
            // player is frozen.
            if (Transition.instance.visible) return;

            FmodSoundPlayer.fireball.getVolume(out float fireballVolume);

            // Pausing steps the fireball volume toward 0 by 0.025 per frame, and unpausing steps
            // it back toward 1 by 0.05; from full volume the fade-out takes 40 frames and the
            // fade-in 20.
            if (LevelManager.instance.paused)
                FmodSoundPlayer.fireball.setVolume(Utilities.Approach(fireballVolume, 0f, 0.025f));
            else
                FmodSoundPlayer.fireball.setVolume(Utilities.Approach(fireballVolume, 1f, 0.05f));

            if (!LevelManager.instance.executingScript && !LevelManager.instance.paused)
            {
                // While onlyDash is set, the movement, down and jump inputs are reset and their
                // flags cleared every frame, so only the dash press below is acted on.
                if (onlyDash)
                {
                    inputLeft.Reset();
                    inputRight.Reset();
                    inputDown.Reset();
                    inputJump.Reset();
                    leftButton = rightButton = downButton = jumpButton = false;
                }

                // Editor-only shortcut that sets the upward velocity just above jumpStrength.
                if (Application.isEditor && Input.GetKeyDown(KeyCode.T))
                    states.regular.velocity.y = jumpStrength + 0.01f;

                // The most recent press wins: pressing right while holding left switches to right,
                // and releasing right while left is still held hands control back to left. If both
                // are pressed in the same frame, the right block runs second and right wins. While
                // both stay held with no new press or release, the previous direction is kept.
                if (inputLeft.pressedThisFrame || (inputLeft.isPressed && !inputRight.isPressed))
                {
                    leftButton = true;
                    rightButton = false;
                }
                if (inputRight.pressedThisFrame || (inputRight.isPressed && !inputLeft.isPressed))
                {
                    rightButton = true;
                    leftButton = false;
                }
                if (inputLeft.releasedThisFrame)
                {
                    leftButton = false;
                    if (inputRight.isPressed)
                        rightButton = true;
                }
                if (inputRight.releasedThisFrame)
                {
                    rightButton = false;
                    if (inputLeft.isPressed)
                        leftButton = true;
                }

                downButton = inputDown.isPressed;

                // Jump and dash register only on the frame they are pressed; dashButtonHold tracks
                // the held dash separately.
                jumpButton = inputJump.pressedThisFrame;

                dashButton = inputDash.pressedThisFrame;
                dashButtonHold = inputDash.isPressed;

                // force dash, will only actually dash if you press once
                if (onlyDash && dashButton)
                {
                    // Pressing dash ends the dash-only mode and marks the next dash as the first
                    // one.
                    onlyDash = false;
                    states.regular.modifiers.dash.firstDash = true;
                }
            }
            else
            if (LevelManager.instance.executingScript)
            {
                // During a script, the modifier, extra velocity and both buffers are cleared so
                // the scripted sequence starts from rest. The pause branch below keeps the
                // modifier and extra velocity, so motion resumes afterwards.
                states.regular.modifier = null;
                states.regular.extraVelocity = Vector2.zero;
                states.regular.bufferedDash = 0;
                states.regular.jumpBufferCountDown = 0;

                leftButton = rightButton = downButton = jumpButton = dashButton = false;
                dashButtonHold = false;

                inputLeft.Reset();
                inputRight.Reset();
            }
            else
            {
                states.regular.bufferedDash = 0;
                states.regular.jumpBufferCountDown = 0;

                leftButton = rightButton = downButton = jumpButton = dashButton = false;
                dashButtonHold = false;

                inputLeft.Reset();
                inputRight.Reset();
            }

            // crouchInvincibility counts down by Utilities.deltaTime. It is refilled whenever down
            // is pressed, even while paused or scripted, since inputDown is read outside those
            // branches.
            if (crouchInvincibility > 0)
                crouchInvincibility -= Utilities.deltaTime;

            if (inputDown.pressedThisFrame)
            {
                crouchInvincibility = 0.10000001f;
                if (Application.isEditor)
                    Debug.Log(Time.frameCount);
            }

            // overrideMovement is recomputed every frame. A startled player keeps it set while
            // airborne, with horizontal velocity eased toward -0.02 by 0.01 per frame, until
            // landing clears startled.
            overrideMovement = false;
            if (startled)
            {
                if (states.regular.grounded)
                    startled = false;
                else
                {
                    overrideMovement = true;
                    states.regular.velocity.x = Utilities.Approach(states.regular.velocity.x, -0.02f, 0.01f);
                }
            }

            // The sound code below reads the flags the base update sets for this frame, so it must
            // run after base.Update.
            base.Update();

            #region Sound

            // Sound flags come from the current state: climbing counts as walking and grounded,
            // hanging and petting count as grounded, and walking in the regular state excludes
            // dashing.
            bool walking = false, grounded = false, hang = false;
            bool pushing = false;
            bool wallgliding = false;

            if (state == states.regular)
            {
                grounded = states.regular.grounded;
                if (states.regular.grounded && states.regular.walking && states.regular.modifier != states.regular.modifiers.dash)
                    walking = true;

                if (states.regular.pushing)
                    pushing = true;

                if (states.regular.wallgliding)
                    wallgliding = true;
            }
            else
                if (state == states.climbing)
                {
                    walking = true;
                    grounded = true;
                }
                else if (state == states.hanging)
                {
                    hang = true;
                    grounded = true;
                }
                else if (state == states.petting)
                {
                    grounded = true;
                }

            if (cornerBoostedThisFrame)
                FmodSoundPlayer.cornerBoost.start();

            // The wall glide sound starts only on the frame gliding begins, detected by comparing
            // with prevWallgliding, and stops immediately when gliding ends.
            if (wallgliding)
            {
                if (!prevWallgliding)
                    FmodSoundPlayer.wallGlide.start();
            }
            else
                FmodSoundPlayer.wallGlide.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            prevWallgliding = wallgliding;
            // FootstepSpeed 0 silences steps during footstepDelay after a landing or ledge climb,
            // 1 gives the pace for crouching or pushing, and 2 the normal pace.
            if (walking)
            {
                if (footstepDelay > 0)
                    FmodSoundPlayer.footsteps.setParameterByName("FootstepSpeed", 0);
                else
                if (crouching || pushing)
                    FmodSoundPlayer.footsteps.setParameterByName("FootstepSpeed", 1);
                else
                    FmodSoundPlayer.footsteps.setParameterByName("FootstepSpeed", 2);
            }
            else
            {
                FmodSoundPlayer.footsteps.setParameterByName("FootstepSpeed", 0);
            }

            // A spike jump plays its own sound instead of the normal jump sound; either one cuts
            // off the ledge climb sound.
            if (spikeJumpedThisFrame)
            {
                FmodSoundPlayer.spikeJump.start();
                FmodSoundPlayer.climbOverLedge.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
            else
            if (jumpedThisFrame || cancelledWhileGroundedThisFrame)
            {
                FmodSoundPlayer.jump.start();
                FmodSoundPlayer.climbOverLedge.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }

            if (doubleJumpedThisFrame)
            {
                FmodSoundPlayer.doubleJump.start();
                doubleJumpEffect.Show();
            }

            // footstepDelay counts down every frame and may go negative; only its sign is tested
            // above.
            footstepDelay -= Utilities.deltaTime;

            // Because && binds tighter than ||, jumpedBeforeLanding plays the landing sound on its
            // own; otherwise the sound needs a fresh landing in the regular state outside a dash.
            // A spike jump on the landing frame suppresses the normal landing sound but not the
            // bed one.
            if (grounded && !prevGrounded 
                && state == states.regular && states.regular.modifier != states.regular.modifiers.dash || jumpedBeforeLanding)
            {
                if (aboveBed)
                    FmodSoundPlayer.landBed.start();
                else if (!spikeJumpedThisFrame)
                    FmodSoundPlayer.land.start();

                footstepDelay = 0.1f;
            }

            if (dashedThisFrame)
            {
                FmodSoundPlayer.dash.start();
                dashPlaying = true;
            }

            // The dash sound keeps playing only while the regular state's dash modifier is active
            // with a timer of at most 0.07; on any other frame it is stopped immediately.
            bool dashtoolong = state == states.regular && states.regular.modifier == states.regular.modifiers.dash && states.regular.modifiers.dash.timer <= 0.07f;
            if (dashPlaying && !dashtoolong)
            {
                FmodSoundPlayer.dash.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                dashPlaying = false;
            }

            if (hangThisFrame || grazedThisFrame)
                FmodSoundPlayer.hangLedge.start();

            // Rail hang and ledge climb sounds can each restart at most once per 0.1 of
            // accumulated Utilities.deltaTime, so repeated triggers close together play once.
            if (railHangSoundDelay > 0f)
                railHangSoundDelay -= Utilities.deltaTime;

            if (railHangThisFrame && railHangSoundDelay <= 0f)
            {
                railHangSoundDelay = 0.1f;
                FmodSoundPlayer.railHangStart.start();
                railHangThisFrame = false;
            }

            if (ledgeClimbDelay > 0f)
                ledgeClimbDelay -= Utilities.deltaTime;

            if (climbThisFrame && ledgeClimbDelay <= 0f)
            {
                ledgeClimbDelay = 0.1f;
                FmodSoundPlayer.climbOverLedge.start();
                // A ledge climb also holds footsteps at speed 0 for 0.15.
                footstepDelay = 0.15f;
            }

            if (state == states.railHanging && states.railHanging.moving)
            {
                FmodSoundPlayer.railHangMove.setParameterByName("RailMoveSpeed", 1);
            }
            else
            {
                FmodSoundPlayer.railHangMove.setParameterByName("RailMoveSpeed", 0);
            }

            if (state == states.fireball)
            {
                FmodSoundPlayer.fireball.setParameterByName("FireballOn", 1);
            }
            else
            {
                FmodSoundPlayer.fireball.setParameterByName("FireballOn", 0);
            }

            // Saved for the next frame's edge checks, which compare against the previous frame's
            // values.
            prevGrounded = grounded;
            prevHanging = hang;

            #endregion

            // With invincibility, or in easy mode while a fireball, a fall off the bottom is
            // undone instead of killing the player; without either, dropping below -60 kills the
            // player with Fallen.
            if (State.Current.invincibility || (State.Current.EasyMode && state == states.fireball))
            {
                if (state == states.fireball)
                {
                    // A fireball below -20 that is still moving down is turned around.
                    if (body.pixelPosition.y <= -20 && states.fireball.direction.y < 0) //abort fireball
                        states.fireball.Turn();
                }
                else
                    if (body.pixelPosition.y <= -16)
                {
                    // Any other state below -16 is forced into the regular state, placed at y =
                    // -16 and lifted out of solids.
                    if (state != states.regular)
                        SetState(states.regular);

                    body.pixelPosition = new Vector2Int(body.pixelPosition.x, -16);

                    // Each pass raises the body to the highest top among the solids it overlaps
                    // and stops once nothing overlaps. Reaching the tenth pass kills the player
                    // with playerTriggered true, so invincibility does not block the death.
                    for (int i = 0; i < 10; i++)
                    {
                        if (i == 9)
                            Die(DeathMode.Normal, true);

                        if (!body.Overlaps(results, solidFilter)) break;
                        int top = body.pixelPosition.y;
                        foreach (var result in results)
                            if (result.boundingBox.top > top)
                                top = result.boundingBox.top;

                        body.pixelPosition = new Vector2Int(body.pixelPosition.x, top);
                    }

                    // The player is then bounced up with JumpStrengthAssist, with the dash delay
                    // cleared and the double jump restored.
                    states.regular.dashDelay = 0;
                    states.regular.velocity.y = JumpStrengthAssist;
                    states.regular.doubleJumped = false;
                }
            }
            else
                if (body.pixelPosition.y <= -60)
                Die(DeathMode.Fallen, false); //fall

            // With infiniteJumps, y = 400 acts as a ceiling: the player is forced into the regular
            // state and loses any upward velocity there.
            if (State.Current.infiniteJumps)
                if (body.pixelPosition.y >= 400)
                {
                    if (state != states.regular)
                        SetState(states.regular);

                    if (states.regular.velocity.y > 0)
                        states.regular.velocity.y = 0;
                }

            // Hair is hidden while a fireball and after a Fallen death.
            if (state == states.fireball)
                hair.hidden = true;
            else if (state == states.death)
                hair.hidden = states.death.mode == DeathMode.Fallen;
            else
                hair.hidden = false;

            var em = wallGlideParticles.emission;
            em.enabled = wallgliding;
        }

        /// <summary>
        /// Does nothing if the player is already dead, or under invincibility unless
        /// playerTriggered is true. The object and hair are reactivated before the transition
        /// check, so they are active even when that check returns early. Otherwise the base death
        /// runs, the death is recorded and CoDie starts.
        /// </summary>
        public override void Die(DeathMode mode, bool playerTriggered = false)
        {
            if (state == states.death) return;
            if (State.Current.invincibility && !playerTriggered) return;

            gameObject.SetActive(true);
            hair.gameObject.SetActive(true);

            if (Application.isEditor)
                Debug.Log("DIE " + Time.frameCount);

            if (Transition.instance.visible) return;

            base.Die(mode, playerTriggered);

            SkipWidget.Hide();
            Dialog.instance.Hide();

            State.Current.RecordDeath();

            if (mode == DeathMode.Fallen)
                hair.hidden = true;

            StartCoroutine(CoDie());

            // The death sound depends on the mode. Extinguish sets a parameter on the running
            // fireball event rather than starting a new one, and modes without their own sound
            // choose the blood or bloodless sound from UserSettings.blood.
            if (mode == DeathMode.Electric)
                FmodSoundPlayer.electrocuted.start();
            else if (mode == DeathMode.ElectricBlue)
                FmodSoundPlayer.electrocuted.start();
            else if (mode == DeathMode.Extinguish)
                FmodSoundPlayer.fireball.setParameterByName("FireballExtinguished", 1);
            else if (mode == DeathMode.Fallen)
                FmodSoundPlayer.fallDeath.start();
            else
            if (UserSettings.blood)
                FmodSoundPlayer.death.start();
            else
                FmodSoundPlayer.deathAlt.start();

            // Wall glide particles and sound are switched off on death.
            var em = wallGlideParticles.emission;
            em.enabled = false;
            FmodSoundPlayer.wallGlide.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        /// <summary>
        /// After waiting 0.75 s of scaled time, reloads the active scene through Transition.Show,
        /// unless a transition is already visible or the chapter is completed.
        /// </summary>
        IEnumerator CoDie()
        {
            yield return new WaitForSeconds(0.75f);
            if (Transition.instance.visible) yield break;
            if (LevelManager.instance.chapterCompleted) yield break;

            Transition.Show(SceneManager.GetActiveScene().name, false, true, true);
        }

        /// <summary>
        /// Pairs with OnEnable, so footsteps stop while the player object is inactive and restart
        /// when it becomes active.
        /// </summary>
        private void OnDisable()
        {
            FmodSoundPlayer.footsteps.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        private void OnEnable()
        {
            FmodSoundPlayer.footsteps.start();
        }

        internal void ResetHair()
        {
            hair.Reset();
        }

        /// <summary>
        /// While the player is alive, the blood or bloodless particle object is enabled to match
        /// UserSettings.blood. During death with blood off, only the blood particles are disabled;
        /// with blood on, nothing changes.
        /// </summary>
        private void LateUpdate()
        {
            if (state == states.death)
            {
                if (!UserSettings.blood)
                {
                    bloodParticles.gameObject.SetActive(false);
                    return;
                }
            }
            else
            {
                bloodParticles.gameObject.SetActive(UserSettings.blood);
                bloodlessParticles.gameObject.SetActive(!UserSettings.blood);
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (Application.isPlaying) return;

            if (Application.isPlaying)
            {
                var bodiesBelow = new List<Body>();
                body.OverlapsAt(body.pixelPosition + new Vector2Int(0, -1), bodiesBelow);

                for (int i = 0; i < bodiesBelow.Count; i++)
                {
                }
            }
        }

        /// <summary>
        /// base.Reset runs first; StopAllCoroutines then cancels a pending CoDie, so an earlier
        /// death does not reload the scene after a respawn.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            StopAllCoroutines();

            gameObject.SetActive(true);
            hair.gameObject.SetActive(true);

            ResetHair();

            aboveBed = false;

            onlyDash = false;
            onlyLeft = false;

            // prevGrounded starts true so the first grounded frame after a reset does not play the
            // landing sound.
            prevGrounded = true;
            prevHanging = false;
            prevWallgliding = false;
            footstepDelay = 0;

            inputLeft.Reset();
            inputRight.Reset();
            inputDown.Reset();

            // Jump is reset along with movement; dash is not reset, but both have requirePress
            // reapplied.
            inputJump.Reset();
            inputJump.requirePress = true;
            inputDash.requirePress = true;

            // Both particle objects start hidden until LateUpdate enables the one matching the
            // blood setting.
            bloodParticles.gameObject.SetActive(false);
            bloodlessParticles.gameObject.SetActive(false);
            dust.Reset();

            if (lightSource)
                lightSource.gameObject.SetActive(true);

            // Fireball and footstep parameters return to 0 so no extinguish, fireball or footstep
            // sound carries over.
            FmodSoundPlayer.fireball.setParameterByName("FireballExtinguished", 0);
            FmodSoundPlayer.footsteps.setParameterByName("FootstepSpeed", 0);
            FmodSoundPlayer.fireball.setParameterByName("FireballOn", 0);
        }

        /// <summary>
        /// Launches the player upward at half jumpStrength; Update then keeps movement overridden
        /// and horizontal velocity drifting until the player lands.
        /// </summary>
        internal void Startle()
        {
            states.regular.grounded = false;
            states.regular.velocity.y = jumpStrength / 2f;

            startled = true;
        }

        /// <summary>
        /// Previous-frame values for edge detection in the sound code.
        /// </summary>
        bool prevGrounded = true, prevHanging = false;
        bool prevWallgliding = false;
        float footstepDelay = 0;

        /// <summary>
        /// onlyDash restricts input to dash until dash is pressed; both flags are cleared on Reset.
        /// </summary>
        internal bool onlyDash, onlyLeft;

        float railHangSoundDelay;

        public HairRenderer hair;

        float ledgeClimbDelay;

        /// <summary>
        /// Reused buffer for solid overlaps during fall recovery.
        /// </summary>
        readonly List<Body> results = new List<Body>();
        bool startled;
        private bool dashPlaying;

        /// <summary>
        /// Selects the bed landing sound instead of the normal one.
        /// </summary>
        internal bool aboveBed;
    }
}
