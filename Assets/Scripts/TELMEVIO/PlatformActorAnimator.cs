/*
 * Drives the actor's sprite Animator from the PlatformActor's gameplay state on every unpaused
 * LateUpdate. It reads the actor's current state and its flags (grounded, crouching, walking,
 * death mode and so on) and picks one of the nested animation-state objects held in States. Anim
 * switches between these objects through Leave, Enter and Update, so a state can refuse to be left
 * or play an intro clip before its loop. The same pass fades the fireball camera filters, shows
 * the fireball sprite and particles, and tracks direction changes that the run and dash states
 * read. It also moves the body along the climb frames and toggles the colour-swap flash when a
 * dash is available. Awake must run first because it builds the states and caches the sibling
 * components.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Miremex;
using Tangent;
using UnityEngine;

namespace TELMEVIO {
	public class PlatformActorAnimator : MonoBehaviour {
		Animator animator;
		PlatformActor actor;
		SpriteRenderer sprite;

		/// <summary>
		/// Its Blend is eased toward 0.65 while the actor is in the fireball state and toward 0
		/// otherwise; both filters are enabled only while Blend is above 0.01.
		/// </summary>
		public CameraFilterPack_Lut_TestModeDuplicate fireballEffect;
		public CameraFilterPack_3D_Anomaly fireballAnomaly;
		/// <summary>
		/// Incremented at the end of each unpaused LateUpdate and never reset here. Zero therefore
		/// means the first animated frame, which lets crouch idle and fast fall skip their intro
		/// clips.
		/// </summary>
		float frameCount = 0;

		[Serializable]
		public class ClimbFrameInfo {
			public Sprite sprite;
			public Vector2 positionOffset;
		}
		/// <summary>
		/// StateClimb indexes the first, last and second-to-last entries, so the list needs at
		/// least two entries.
		/// </summary>
		public List<ClimbFrameInfo> climbFrameInfo;
		/// <summary>
		/// The sprite recorded at the end of the previous LateUpdate while climbing, and null in
		/// every other state. StateClimb compares it to the current sprite to detect a frame
		/// change.
		/// </summary>
		Sprite prevSprite;

		private ColorSwapper colorSwapper;

		/// <summary>
		/// Activated whenever the colour swapper turns on or off, and given the actor's sprite
		/// every frame.
		/// </summary>
		public SpriteRenderer flash;

		#region States
		#region Interfaces
		/// <summary>
		/// Wraps one Animator state whose name is hashed once. Play with layer -1 plays the first
		/// state found with that hash.
		/// </summary>
		public class StateBase {
			public PlatformActorAnimator actor { get; private set; }
			public int animation { get; private set; }
			/// <summary>
			/// When set, the next Update restarts the clip from time 0 once and then clears the
			/// flag. OnChangeState sets it on the climb state whenever the actor enters any state
			/// other than climbing.
			/// </summary>
			public bool reset = false;

			public StateBase(PlatformActorAnimator actor, string animation) {
				this.actor = actor;
				this.animation = Animator.StringToHash(animation);
			}

			public virtual void Enter(PlatformActorAnimator.StateBase prev) {
				actor.animator.Play(this.animation, -1, 0);
			}

			/// <summary>
			/// Play without a time keeps the clip running from its current time if it is already
			/// playing, so calling this every frame does not restart a looping clip.
			/// </summary>
			public virtual void Update() {
				if (this.reset) {
					actor.animator.Play(this.animation, -1, 0f);
					this.reset = false;
				} else {
					actor.animator.Play(this.animation);
				}
			}

			/// <summary>
			/// Returns the state Anim should switch to. Returning this makes Anim stay in the
			/// current state.
			/// </summary>
			public virtual StateBase Leave(PlatformActorAnimator.StateBase other) {
				return other;
			}
		}

		/// <summary>
		/// Anim compares states by reference, so each field must hold its own instance. Idle and
		/// crouchIdle are typed concretely because other states read their flags.
		/// </summary>
		public class States {
			public StateBase run;
			public StateIdle idle;
			public StateBase dash;
			public StateBase jump;
			public StateBase fall;
			public StateBase crouchWalk;
			public StateCrouchIdle crouchIdle;
			public StateBase push;
			public StateBase balance;
			public StateBase wallGlide;
			public StateBase hang;
			public StateBase climb;
			public StateBase death;
			public StateBase electrocuted;
			public StateBase electrocutedBlue;
			public StateBase extinguish;
			public StateBase ceilingHang;
			public StateBase ceilingHangMove;
			public StateBase fireball;
			public StateBase slimed;
			public StateBase teleporting;
			public StateBase reapparing;
			public StateBase fromFireball;
			public StateBase squished;
			public StateBase fastFall;
			public StateBase pet;

			public States(PlatformActorAnimator actor) {
				this.run = new StateRun(actor);
				this.idle = new StateIdle(actor);
				this.dash = new StateDash(actor);
				this.jump = new StateJump(actor);
				this.fall = new StateFall(actor);
				this.crouchWalk = new StateCrouchWalk(actor);
				this.crouchIdle = new StateCrouchIdle(actor);
				this.push = new StateBase(actor, "MiremexPush");
				this.balance = new StateBase(actor, "MiremexBalance");
				this.wallGlide = new StateBase(actor, "MiremexWallglide");
				this.hang = new StateBase(actor, "MiremexHang");
				this.climb = new StateClimb(actor);
				this.death = new StateBase(actor, "MiremexDeath");
				this.squished = new StateBase(actor, "MiremexDeathSquished");
				this.electrocuted = new StateBase(actor, "MiremexElectrocuted");
				this.electrocutedBlue = new StateBase(actor, "MiremexElectrocutedBlue");
				this.extinguish = new StateBase(actor, "MiremexExtinguish");
				this.ceilingHang = new StateBase(actor, "MiremexCeilingHang");
				this.ceilingHangMove = new StateBase(actor, "MiremexCeilingHangMove");
				this.fireball = new StateFireball(actor);
				this.slimed = new StateBase(actor, "MiremexSlimed");
				this.teleporting = new StateBase(actor, "MiremexTeleporting");
				this.reapparing = new StateBase(actor, "MiremexReappearing");
				this.fromFireball = new StateFromFireball(actor);
				this.fastFall = new StateFastFall(actor);
				this.pet = new StateBase(actor, "MiremexPet");
			}
		}
		#endregion

		#region Idle
		/// <summary>
		/// Loops the idle clip and counts completed loops. When the count runs out it plays a
		/// stretch or drink clip, then returns to idle with a new count.
		/// </summary>
		public class StateIdle : StateBase {
			public enum SubStates { Idle, Stretch, Cellphone, StandUp }
			SubStates subState = SubStates.Idle;
			/// <summary>
			/// Random.Range with ints excludes the upper bound, so this is 2 or 3 idle loops before
			/// a variation.
			/// </summary>
			int next;

			public bool waitFrame = false;

			public StateIdle(PlatformActorAnimator actor) : base(actor, "MiremexIdle") {
				this.next = UnityEngine.Random.Range(2, 4);
			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				base.Enter(prev);
				this.subState = SubStates.Idle;
				this.next = UnityEngine.Random.Range(2, 4);
				this.waitFrame = false;

				// Standing up is used only when leaving a crouch idle that has finished its intro
				// and cleared its wait frame. The StandUp sub-state plays the MiremexToCrouch
				// clip.
				if (prev == actor.states.crouchIdle && actor.states.crouchIdle.transitionCompleted && !actor.states.crouchIdle.waitFrame) {
					this.subState = SubStates.StandUp;
					actor.animator.Play("MiremexToCrouch", -1, 0);
				}
			}

			public override void Update() {
				if (this.waitFrame) {
					this.waitFrame = false;
					this.next = UnityEngine.Random.Range(2, 4);
					actor.animator.Play("MiremexIdle", -1, 0);
					return;
				}
				// A normalized time of 1 or more means the current clip has played through at
				// least once.
				if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
					if (subState == SubStates.StandUp) {
						// At this point, the animator will jump from the final frame of stand up to 
						// the first frame of idle. This causes a 1 frame nub before it resummes the
						// animation. To solve this just wait an additional frame before playing the
						// regular idle animation.
						waitFrame = true;
					} else if(subState == SubStates.Idle) {
						next--;

						// While a level script runs, the count is refilled right after the
						// decrement, so it can never reach 0 and no variation plays.
						if (Miremex.LevelManager.instance.executingScript) {
							next = UnityEngine.Random.Range(2, 4);
							actor.animator.Play("MiremexIdle", -1, 0);
						}

						if (next == 0) {
							// Range(0, 2) returns 0 or 1, giving an even choice between stretch
							// and drink.
							if(UnityEngine.Random.Range(0, 2) == 0) { 
								subState = SubStates.Stretch;
								actor.animator.Play("MiremexStretch", -1, 0);
							} else { 
								subState = SubStates.Cellphone;
								actor.animator.Play("MiremexDrinkIdle", -1, 0);
							}
						} else { 
							actor.animator.Play("MiremexIdle", -1, 0);
						}
					} else {
						// A finished stretch or drink clip goes back to idle with a fresh count of
						// 2 or 3.
						this.subState = SubStates.Idle;
						this.next = UnityEngine.Random.Range(2, 4);
						actor.animator.Play("MiremexIdle", -1, 0);
					}
				}
			}

			/// <summary>
			/// Called from the outer Reset, which sets state to idle directly without Enter, so
			/// this restores the sub-state and restarts the clip itself.
			/// </summary>
			internal void Reset() {
				this.subState = SubStates.Idle;
				this.next = UnityEngine.Random.Range(2, 4);
				this.waitFrame = false;
				actor.animator.Play("MiremexIdle", -1, 0);
			}
		}
		#endregion
		#region Run
		/// <summary>
		/// Plays MiremexToRun once, then loops the run clip. On a direction change it plays the
		/// turn clip, and while that clip is unfinished it will not give way to idle.
		/// </summary>
		public class StateRun : StateBase {
			public bool transitionCompleted = false;
			
			public bool waitFrame = false;
			bool turning = false;

			readonly int transitionAnimation = Animator.StringToHash("MiremexToRun");
			readonly int turnAnimation = Animator.StringToHash("MiremexTurn");

			public StateRun(PlatformActorAnimator actor) : base(actor, "MiremexRun") {

			}

			public override StateBase Leave(StateBase other) {
				// Keeps the turn visible when the actor stops mid-turn: idle is refused until the
				// turn clip reaches normalized time 1.
				if (this.turning && other is StateIdle) {
					if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) {
						return this;
					}
				}
				return base.Leave(other);
			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				this.transitionCompleted = false;
				this.turning = false;
				// waitFrame makes the first Update after this Play skip the completion check, so
				// the check reads the new clip rather than the one it replaced.
				this.waitFrame = true;
				actor.animator.Play(transitionAnimation, -1, 0);
			}

			public override void Update() {
				// turnedThisFrame is computed in LateUpdate before Anim runs, so it is true for
				// exactly one Update after a direction change.
				if (actor.turnedThisFrame) {
					this.turning = true;
					this.waitFrame = true;
					actor.animator.Play(turnAnimation, -1, 0);
					
				} 

				if (turning) {
					if (waitFrame) {
						this.waitFrame = false;
						return;
					}

					// When the turn clip ends, the run loop restarts directly; the MiremexToRun
					// intro is not replayed.
					if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
						this.turning = false;
						actor.animator.Play(this.animation, -1, 0);
						return;
					}

				} else { 
					if (this.transitionCompleted) {
						base.Update();
						return;
					}

					if (this.waitFrame) {
						this.waitFrame = false;
						return;
					}

					if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
						this.transitionCompleted = true;
						actor.animator.Play(this.animation, -1, 0);
					}
				}
			}
		}
		#endregion
		#region Dash
		/// <summary>
		/// Plays the dash clip. If the actor turns during a dash, it shows run, jump-loop or fall
		/// clips (chosen by grounded and vertical movement) until the turn flag clears.
		/// </summary>
		public class StateDash : StateBase {
			private bool turned;

			readonly int fallAnimation = Animator.StringToHash("MiremexFall");
			readonly int jumpAnimation = Animator.StringToHash("MiremexJumpLoop");
			readonly int runAnimation = Animator.StringToHash("MiremexRun");

			public StateDash(PlatformActorAnimator actor) : base(actor, "MiremexDash") {

			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				base.Enter(prev);
				this.turned = false;
			}

			public override void Update() {

				// During a modifier dash the turn flag clears once the dash timer is 0.067 or
				// lower, so the dash clip plays again for the rest of the dash.
				if (actor.actor.states.regular.modifier == actor.actor.states.regular.modifiers.dash && turned) {
					if (actor.actor.states.regular.modifiers.dash.timer <= 0.067f) {
						turned = false;
					}
				}

				if (actor.turnedThisFrame) {
					if (actor.actor.states.regular.modifier == actor.actor.states.regular.modifiers.dash) {
						// A turn only counts if more than 0.05 of the dash timer remains.
						if (actor.actor.states.regular.modifiers.dash.timer > 0.05f) {
							turned = true;
						}
					} else if (Mathf.Abs(actor.actor.states.regular.extraVelocity.x) <= 0.1f) {
						turned = true;
					}
				}

				if (turned) {
					if (actor.actor.states.regular.grounded) {
						actor.animator.Play(runAnimation);
					} else if (actor.actor.body.delta.y > 0) {
						actor.animator.Play(jumpAnimation);
					} else {
						actor.animator.Play(fallAnimation);
					}
					return;
				}

				base.Update();
			}
		}
		#endregion
		#region Jump
		/// <summary>
		/// Plays the jump loop. A double jump switches to the double-jump clip, which holds until
		/// the body's vertical delta stops being positive.
		/// </summary>
		public class StateJump : StateBase {
			bool doubleJumping = false;
			readonly int doubleJumpAnimation = Animator.StringToHash("MiremexDoubleJump");

			public StateJump(PlatformActorAnimator actor) : base(actor, "MiremexJumpLoop") {

			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				base.Enter(prev);
				this.doubleJumping = false;
			}

			public override void Update() {
				if (this.actor.actor.doubleJumpedThisFrame) {
					this.doubleJumping = true;
					this.actor.animator.Play(doubleJumpAnimation);
				}

				if (this.doubleJumping) {
					if (this.actor.actor.body.delta.y <= 0) { 
						this.doubleJumping = false;
					}
					return;
				}

				base.Update();
			}
		}
		#endregion
		#region Crouch Idle
		/// <summary>
		/// Plays MiremexToCrouch before looping crouch idle, unless it comes from crouch walk or
		/// from the very first frame.
		/// </summary>
		public class StateCrouchIdle : StateBase {
			public bool transitionCompleted = false;
			public bool waitFrame = false;

			readonly int transitionAnimation = Animator.StringToHash("MiremexToCrouch");

			public StateCrouchIdle(PlatformActorAnimator actor) : base(actor, "MiremexCrouchIdle") {

			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				// When the intro is skipped, transitionCompleted is true at once; StateIdle relies
				// on this to choose its stand-up clip.
				if (prev == actor.states.crouchWalk || actor.frameCount == 0) {
					base.Enter(prev);
					this.transitionCompleted = true;
					return;
				}

				this.transitionCompleted = false;
				this.waitFrame = true;
				actor.animator.Play(transitionAnimation, -1, 0);
			}

			public override void Update() {
				if (this.transitionCompleted) {
					base.Update();
					return;
				}

				if (this.waitFrame) {
					this.waitFrame = false;
					return;
				}

				if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
					this.transitionCompleted = true;
					actor.animator.Play(this.animation, -1, 0);
				}
			}
		}
		#endregion
		#region Crouch Walk
		/// <summary>
		/// Mirrors StateCrouchIdle: coming from crouch idle goes straight to the walk loop, and any
		/// other entry plays MiremexToCrouch first.
		/// </summary>
		public class StateCrouchWalk : StateBase {
			public bool transitionCompleted = false;
			public bool waitFrame = false;

			readonly int transitionAnimation = Animator.StringToHash("MiremexToCrouch");

			public StateCrouchWalk(PlatformActorAnimator actor) : base(actor, "MiremexCrouchWalk") {

			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				if (prev == actor.states.crouchIdle) {
					base.Enter(prev);
					this.transitionCompleted = true;
					return;
				}

				this.transitionCompleted = false;
				this.waitFrame = true;
				actor.animator.Play(transitionAnimation, -1, 0);
			}

			public override void Update() {
				if (this.transitionCompleted) {
					base.Update();
					return;
				}

				if (this.waitFrame) {
					this.waitFrame = false;
					return;
				}

				if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
					this.transitionCompleted = true;
					actor.animator.Play(this.animation, -1, 0);
				}
			}
		}
		#endregion
		#region Fall
		/// <summary>
		/// Every entry into falling plays MiremexJumpToFall once before the fall loop.
		/// </summary>
		public class StateFall : StateBase {
			public bool transitionCompleted = false;
			public bool waitFrame = false;

			readonly int transitionAnimation = Animator.StringToHash("MiremexJumpToFall");

			public StateFall(PlatformActorAnimator actor) : base(actor, "MiremexFall") {
				
			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				this.transitionCompleted = false;
				this.waitFrame = true;
				actor.animator.Play(transitionAnimation, -1, 0);
			}

			public override void Update() {
				if (this.transitionCompleted) {
					base.Update();
					return;
				}

				if (this.waitFrame) {
					this.waitFrame = false;
					return;
				}

				if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
					this.transitionCompleted = true;
					actor.animator.Play(this.animation, -1, 0);
				}
			}
		}
		#endregion
		#region FastFall
		/// <summary>
		/// Coming from the fall state, or on the first frame, this goes straight to the fast-fall
		/// loop; any other entry plays the start clip first.
		/// </summary>
		public class StateFastFall : StateBase {
			public bool transitionCompleted = false;
			public bool waitFrame = false;

			readonly int transitionAnimation = Animator.StringToHash("MiremexFastFallStart");

			public StateFastFall(PlatformActorAnimator actor) : base(actor, "MiremexFastFallLoop") {
				
			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				if (prev == actor.states.fall || actor.frameCount == 0) {
					base.Enter(prev);
					this.transitionCompleted = true;
					return;
				}

				this.transitionCompleted = false;
				this.waitFrame = true;
				actor.animator.Play(transitionAnimation, -1, 0);
			}

			public override void Update() {
				if (this.transitionCompleted) {
					base.Update();
					return;
				}

				if (this.waitFrame) {
					this.waitFrame = false;
					return;
				}

				if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
					this.transitionCompleted = true;
					actor.animator.Play(this.animation, -1, 0);
				}
			}
		}
		#endregion
		#region Climb
		/// <summary>
		/// Moves the body by the climb frame offsets. On each sprite change it computes a pixel
		/// delta and mirrors it by facing. If the target position overlaps, the climb is abandoned;
		/// on the last frame the actor stands up on the ledge.
		/// </summary>
		public class StateClimb : StateBase {
			/// <summary>
			/// Reused buffer passed to OverlapsAt so no list is allocated each frame.
			/// </summary>
			readonly List<Body> results = new List<Body>();

			public StateClimb(PlatformActorAnimator actor) : base(actor, "MiremexClimb") {

			}

			public override void Update() {
				base.Update();

				var sprite = actor.sprite;
				var actorScript = actor.actor;
				var climbFrameInfo = actor.climbFrameInfo;
				var prevSprite = actor.prevSprite;

				if (sprite.sprite != prevSprite) {

					// If frames were skipped, GetClimbFrameInfo sums the offsets of every frame
					// passed, so the body still covers the full path.
					Vector2Int delta = actorScript.body.ToPixelGrid(actor.GetClimbFrameInfo(prevSprite, sprite.sprite));
					// The first climb frame adds the climbing state's own offset on top of the
					// frame offset.
					if (sprite.sprite == climbFrameInfo[0].sprite) {
						delta += actorScript.states.climbing.offset;
					}
					// Multiplying x by direction flips the horizontal sign to match facing.
					delta.x *= actorScript.direction;
					var prev = actorScript.body.pixelPosition;
					// On overlap the body is not moved and the actor returns to the regular state.
					if (actorScript.body.OverlapsAt(prev + delta, results, actorScript.climbFilter)) {
						actorScript.SetState(actorScript.states.regular);
					} else {
						actorScript.body.pixelPosition = prev + delta;
					}
				
					// On the last climb sprite the actor stands up, is marked grounded with a
					// slight downward velocity, and switches to crouch idle if crouching.
					if (sprite.sprite == climbFrameInfo[climbFrameInfo.Count - 1].sprite) {
						// Finished climbing
						actorScript.StandUp();
						actorScript.SetState(actorScript.states.regular);
						actorScript.states.regular.grounded = true;
						actorScript.states.regular.velocity.y = -0.02f;
						if (actorScript.crouching) {
							actor.Anim(actor.states.crouchIdle);
						}
					}
				}

				// This runs on every frame this sprite is shown, not only on the change, so the
				// total drop depends on how many frames the sprite stays up.
				if (sprite.sprite == climbFrameInfo[climbFrameInfo.Count - 2].sprite) {
					// Start tilting towards the ground so that the
					// climb animation completes exactly when we're back on the ground.
					actorScript.body.Move(new Vector2(0, -0.08f), null, null);
				}
			}
		}
		#endregion
		#region Fireball
		/// <summary>
		/// Plays MiremexToFireball once and then loops the fireball clip, using the same wait-frame
		/// pattern as the other intro states.
		/// </summary>
		public class StateFireball : StateBase {
			public bool transitionCompleted = false;
			public bool waitFrame = false;

			readonly int transitionAnimation = Animator.StringToHash("MiremexToFireball");

			public StateFireball(PlatformActorAnimator actor) : base(actor, "MiremexFireball") {

			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				this.transitionCompleted = false;
				this.waitFrame = true;
				actor.animator.Play(transitionAnimation, -1, 0);
			}

			public override void Update() {
				if (this.transitionCompleted) {
					base.Update();
					return;
				}

				if (this.waitFrame) {
					this.waitFrame = false;
					return;
				}

				if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
					this.transitionCompleted = true;
					actor.animator.Play(this.animation, -1, 0);
				}
			}
		}
		#endregion
		#region From Fireball
		/// <summary>
		/// Plays the fireball exit clip, places and restarts the poof effect, and returns the actor
		/// to the regular gameplay state when the clip ends.
		/// </summary>
		public class StateFromFireball : StateBase {

			bool waitFrame = false;

			public StateFromFireball(PlatformActorAnimator actor) : base(actor, "MiremexFromFireball") {

			}

			public override void Enter(PlatformActorAnimator.StateBase prev) {
				base.Enter(prev);
				this.waitFrame = true;

				actor.fireballPoof.transform.position = actor.transform.position + new Vector3(0.00f, 0.24f);
				// Deactivating and then reactivating the object runs its OnEnable again,
				// restarting the effect even if it was still active.
				actor.fireballPoof.SetActive(false);
				actor.fireballPoof.SetActive(true);
			}

			public override void Update() {
				base.Update();
				if (this.waitFrame) {
					this.waitFrame = false;
					return;
				}

				if (actor.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
					// This animation state changes the gameplay state itself. The next LateUpdate
					// then maps the regular state to a new animation.
					actor.actor.SetState(actor.actor.states.regular);
				}
			}
		}
		#endregion

		/// <summary>
		/// The animation state currently playing. It is replaced only through Anim, or directly by
		/// Reset.
		/// </summary>
		public StateBase state;
		#endregion

		#region Methods
		/// <summary>
		/// Switches to the requested animation state, or keeps updating the current one. The
		/// current state's Leave may veto the switch by returning itself.
		/// </summary>
		private void Anim (StateBase newState) {
			if (newState == state) {
				state.Update();
				return;
            }

			newState = state.Leave(newState);

			if (newState == state) {
				state.Update();
				return;
			}

			// Enter receives the outgoing state so it can choose an intro clip. It runs before
			// state is reassigned, and Update runs in the same frame.
			newState.Enter(state);
			newState.Update();
			state = newState;
		}

		/// <summary>
		/// While forceAnim is non-empty it overrides all state-driven animation. forceAnimNext is
		/// played once forceAnim's clip completes, and it then becomes forceAnim.
		/// </summary>
		internal string forceAnim,
			forceAnimNext;

		/// <summary>
		/// Requires Animator, PlatformActor, SpriteRenderer and ColorSwapper on the same
		/// GameObject. The poof object is unparented so it stays where it was placed while the
		/// actor moves.
		/// </summary>
		private void Awake() {
			this.fireballAnomaly.enabled = false;
			this.fireballEffect.enabled = false;
			states = new States(this);
            state = states.idle;
			this.animator = GetComponent<Animator>();
			this.actor = GetComponent<PlatformActor>();
			this.sprite = GetComponent<SpriteRenderer>();
			this.colorSwapper = GetComponent<ColorSwapper>();
			this.actor.OnChangeSate += OnChangeState;

			var em = this.fireballParticles.emission;
			em.enabled = false;
			em = this.fireballParticles2.emission;
			em.enabled = false;

			this.fireballPoof.SetActive(false);
			this.fireballPoof.transform.parent = null;
        }

        private void OnDestroy() {
			this.actor.OnChangeSate -= OnChangeState;
		}

		/// <summary>
		/// Any gameplay state other than climbing marks the climb animation to restart on its next
		/// Update.
		/// </summary>
		private void OnChangeState(PlatformActor.StateBase state) {
			if (state != this.actor.states.climbing) {
				this.states.climb.reset = true;
            }
        }

		/// <summary>
		/// Runs after gameplay updates so it sees this frame's actor state. It is skipped entirely
		/// while paused, unless the chapter is completed.
		/// </summary>
		public void LateUpdate() {
			if (Miremex.LevelManager.instance.paused && !Miremex.LevelManager.instance.chapterCompleted) {
				return;
            }

			var state = this.actor.state;
			var actorStates = this.actor.states;
			bool isFastFallStateActivated = false;

            #region Fire effect
            // The fade-in is faster than the fade-out. With deltaTime 0.016, Blend closes 4.8% of
            // the gap per frame going in and 1.6% going out.
            fireballEffect.Blend = Mathf.Lerp(fireballEffect.Blend, state == actorStates.fireball ? 0.65f : 0f, Utilities.deltaTime * (state == actorStates.fireball ? 3f : 1f));
            fireballAnomaly.Intensity = Mathf.Lerp(fireballAnomaly.Intensity, state == actorStates.fireball ? 0.2f : 0f, Utilities.deltaTime * (state == actorStates.fireball ? 5f : 1f));
			fireballEffect.enabled = fireballAnomaly.enabled = fireballEffect.Blend > 0.01f;
			#endregion

			#region Direction Change
			// True for just the frame in which facing changes. The run and dash states read it
			// during Anim below.
			if (actor.direction != prevDir) {
				turnedThisFrame = true;
			} else {
				turnedThisFrame = false;
			}
			prevDir = actor.direction;
			#endregion

			#region 
			// The fireball sprite shows through fireball and fromFireball, but particles emit only
			// in fireball. The particle container copies the sprite's rotation and scale.
			fireball.gameObject.SetActive(state == actorStates.fireball || state == actorStates.fromFireball);
			var em = this.fireballParticles.emission;
			em.enabled = state == actorStates.fireball;
			em = this.fireballParticles2.emission;
			em.enabled = state == actorStates.fireball;
			fireballParticleContainer.localEulerAngles = this.fireball.transform.localEulerAngles;
			fireballParticleContainer.localScale = this.fireball.transform.localScale;
			#endregion

			#region State animations
			// Death clears any forced animation so the death branch below runs.
			if (state == actorStates.death && forceAnim != null) {
				forceAnim = null;
			}

			// A forced animation bypasses Anim, so the current animation-state object is not
			// updated and does not change.
			if (!string.IsNullOrEmpty(forceAnim)) {
				animator.Play(forceAnim);
				if (!string.IsNullOrEmpty(forceAnimNext)) {
					if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) {
						animator.Play(forceAnimNext);
						forceAnim = forceAnimNext;
						forceAnimNext = "";
					}
				}
				sprite.enabled = true;
			} else if (state == actorStates.fireball) {
				Anim(states.fireball);
				HandleFireballRotation(actorStates.fireball);
			} else if (state == actorStates.petting) {
				if (actorStates.petting.moving) {
					Anim(states.run);
				} else {
					Anim(states.pet);
				}
				HandleFireballRotation(actorStates.fireball);
			} else if (state == actorStates.slimed) {
				Anim(states.slimed);
			} else if (state == actorStates.teleporting) {
				Anim(states.teleporting);
			} else if (state == actorStates.reappearing) {
				Anim(states.reapparing);
			} else if (state == actorStates.fromFireball) {
				Anim(states.fromFireball);
				HandleFireballRotation(actorStates.fireball);
			} else if (state == actorStates.regular) {
				sprite.enabled = true;
				// Order matters: a dash or extra horizontal speed above 0.07 wins over run, and
				// run needs speed above 0.01 while grounded.
				if (actorStates.regular.modifier == actorStates.regular.modifiers.dash || Mathf.Abs(actorStates.regular.extraVelocity.x) > 0.07f) {
					Anim(states.dash);
				} else if (Mathf.Abs(actorStates.regular.extraVelocity.x) > 0.01f && actorStates.regular.grounded) {
					Anim(states.run);
				} else if (actorStates.regular.grounded) {
					if (actor.crouching) {
						if (actorStates.regular.walking) {
							Anim(states.crouchWalk);
						} else {
							Anim(states.crouchIdle);
						}
					} else if (actorStates.regular.walking) {
						if (actorStates.regular.pushing) {
							Anim(states.push);
						} else {
							Anim(states.run);
						}
					} else if (actorStates.regular.balancing) {
						Anim(states.balance);
					} else {
						Anim(states.idle);
					}
				} else if (actorStates.regular.velocity.y >= 0) {
					Anim(states.jump);
				} else if (actorStates.regular.wallgliding) {
					Anim(states.wallGlide);
				} else if (actor.fastFalling) {
					isFastFallStateActivated = true;
					// Post-increment means the fast-fall animation starts on the fifth consecutive
					// fast-falling frame (counter 4). Until then no Anim call runs and the
					// previous animation just continues.
					if (fastFallCounter++ >= 4) { 
						Anim(states.fastFall);
					}
				} else {
					Anim(states.fall);
				}
			} else if (state == actorStates.hanging) {
				sprite.enabled = true;
				Anim(states.hang);
			} else if (state == actorStates.climbing) {
				sprite.enabled = true;
				Anim(states.climb);
			} else if (state == actorStates.death) {
				// A fallen death hides the sprite and disables the Animator; Reset re-enables the
				// Animator.
				if (actor.states.death.mode == PlatformActor.DeathMode.Fallen) {
					this.animator.enabled = false;
					this.sprite.enabled = false;
				} else if (actor.states.death.mode == PlatformActor.DeathMode.Electric) {
					this.sprite.enabled = true;
					Anim(this.states.electrocuted);
				} else if (actor.states.death.mode == PlatformActor.DeathMode.ElectricBlue) {
					this.sprite.enabled = true;
					Anim(this.states.electrocutedBlue);
				} else if (actor.states.death.mode == PlatformActor.DeathMode.Extinguish) {
					this.sprite.enabled = true;
					LevelManager.instance.player.hair.hidden = true;
					Anim(this.states.extinguish);
				} else if (actor.states.death.mode == PlatformActor.DeathMode.Squished) {
					this.sprite.enabled = true;
					LevelManager.instance.player.hair.hidden = true;
					Anim(this.states.squished);
				} else {
					this.sprite.enabled = true;
					Anim(states.death);
				}
			} else if (state == actorStates.railHanging) {
				sprite.enabled = true;
				if (actorStates.railHanging.moving) {
					Anim(states.ceilingHangMove);
				} else {
					Anim(states.ceilingHang);
				}
			} else if (state == actorStates.automove) {
				if (actorStates.automove.zone.axis == Axes.Horizontal) {
					Anim(states.dash);
				} else {
					Anim(states.jump);
				}
			}
			#endregion
			#region Fast Fall based camera lookdown animation
			// Any frame without fast falling restarts the five-frame delay.
			if (!isFastFallStateActivated) { 
				fastFallCounter = 0;
			}
			#endregion

			if (state == actorStates.climbing) {
				prevSprite = sprite.sprite;
			} else {
				prevSprite = null;
			}
            
            // Applies this frame's Play calls at once, so the sprite copied to the flash below
            // matches the chosen animation.
            animator.Update(0f);

			#region Flash
			// While no transition is visible and dash is enabled, the colour swap is on when a
			// dash is ready in the regular state, or in climbing, hanging, slimed, rail-hanging or
			// petting. The death state leaves it unchanged.
			if (!Transition.instance.visible) {
				if (State.Current.buffer.dashEnabled) {
					if (state != actorStates.death) {
						bool enable = false;
						if (state == actorStates.regular && actorStates.regular.dashDelay <= 0) {
							enable = true;
						} else if (state == actorStates.climbing || state == actorStates.hanging || state == actorStates.slimed) {
							enable = true;
						} else if (state == actorStates.railHanging) {
							enable = true;
						} else if (state == actorStates.petting) {
							enable = true;
						}
						// The flash object is activated whenever the swap turns on or off.
						if (enable && !colorSwapper.IsEnabled) {
							flash.gameObject.SetActive(true);
						} else if (!enable && colorSwapper.IsEnabled) {
							flash.gameObject.SetActive(true);
						}
						colorSwapper.IsEnabled = enable;
					}
				} else {
					colorSwapper.IsEnabled = false;
				}
			}
			flash.sprite = sprite.sprite;
			#endregion

			// Counted only on frames that got past the pause check.
			frameCount++;
		}

		/// <summary>
		/// Flips the fireball sprite horizontally against facing and eases it toward an angle
		/// chosen from the diagonal direction. Any other direction targets 0 degrees.
		/// </summary>
		void HandleFireballRotation(PlatformActor.StateFireball state) {
			fireball.transform.localScale = new Vector3(-actor.direction, 1f, 1f);
			var angle = 0f;
			if (state.direction == new Vector2Int(1, 1)) {
				angle = -90f;
			} else if (state.direction == new Vector2Int(1, -1)) {
				angle = 180f;
			} else if (state.direction == new Vector2Int(-1, -1)) {
				angle = 90f;
			} else if (state.direction == new Vector2Int(-1, 1)) {
				angle = 0f;
			}
			// LerpAngle takes the short way around 360, and a factor of 15 times deltaTime makes
			// the rotation catch up within a few frames.
			fireball.transform.eulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(fireball.transform.eulerAngles.z, angle, Utilities.deltaTime * 15f));
		}

		public void BlackHair () {
			LevelManager.instance.player.hair.color = Color.black;
        }

		public void NormalHair () {
			LevelManager.instance.player.hair.color = Color.white;
		}

		/// <summary>
		/// Finds the last index holding prev, then walks forward, summing offsets up to and
		/// including the first entry showing sprite. Example with offsets (0,1), (1,1), (2,0):
		/// moving from frame 0 to frame 2 gives (1,1) + (2,0) = (3,1). A null prev matches no entry
		/// unless one has a null sprite, so the sum starts at index 0. If sprite is not found after
		/// prev, the result is zero.
		/// </summary>
		private Vector2 GetClimbFrameInfo (Sprite prev, Sprite sprite) {
			var prevIndex = -1;
			for (int i = 0; i < climbFrameInfo.Count; i++) {
				if (climbFrameInfo[i].sprite == prev) {
					prevIndex = i;
				}
			}
			var total = Vector2.zero;
			for (int i = prevIndex + 1; i < climbFrameInfo.Count; i++) {
				var info = climbFrameInfo[i];
				if (info.sprite == sprite) {
					return info.positionOffset + total;
				}
				total += info.positionOffset;
			}
			return Vector2.zero;
		}

		/// <summary>
		/// Jumps straight to idle without Leave or Enter. Neither frameCount nor fastFallCounter is
		/// cleared.
		/// </summary>
		internal void Reset () {
			this.state = states.idle;
			forceAnim = null;
			animator.enabled = true;
			turnedThisFrame = false;
			this.prevDir = actor.direction;
			states.idle.Reset();
			fireballEffect.Blend = 0f;
			fireballAnomaly.Intensity = 0f;

			fireballPoof.SetActive(false);

			fireballParticles.Clear();
			fireballParticles2.Clear();
			colorSwapper.flashing = false;
			var em = this.fireballParticles.emission;
			em.enabled = false;
			em = this.fireballParticles2.emission;
			em.enabled = false;
		}

		public UnityEngine.SpriteRenderer fireball;
		public UnityEngine.GameObject fireballPoof;
		public UnityEngine.Transform fireballParticleContainer;
		public UnityEngine.ParticleSystem fireballParticles;
		public UnityEngine.ParticleSystem fireballParticles2;
		public States states;

		/// <summary>
		/// Compared against prevDir each LateUpdate; Reset syncs prevDir to the current facing so
		/// no turn is reported after a reset.
		/// </summary>
		bool turnedThisFrame;
		int prevDir;
		/// <summary>
		/// Counts consecutive fast-falling frames in the regular state.
		/// </summary>
		int fastFallCounter;
		#endregion
	}
}
