/*
 * Runs a pixel-grid platformer character as a state machine whose nested states and velocity
 * modifiers all work on one shared actor and its Body. Each frame, Update clears per-frame flags
 * and ticks shared timers, lets the current state move the body, then crouches or stands the
 * actor. The regular state builds a velocity from input, gravity, decaying extra momentum and an
 * optional modifier, then moves horizontally before vertically, with corner correction and ledge
 * grabs. Every transition goes through SetState, which runs the new state's Enter before making it
 * current. Callbacks set on the body in Awake answer squishes, pushes and rides.
 */
using FMODUnity;
using LightsOut;
using Miremex;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TELMEVIO {
	/// <summary>
	/// Needs a Body on the same GameObject, because Awake fetches it with GetComponent and every
	/// state moves the actor through it.
	/// </summary>
	public class PlatformActor : MonoBehaviour {
		public float gravity;
		public float terminalVelocity;
		public bool canClimb;
		/// <summary>
		/// These boxes are probes, not colliders. balanceCheckFront sets balancing on landing,
		/// hangCheck drives ledge grabs in CheckHang and StillHanging, the two climb-over boxes
		/// gate stepping onto low ledges, and fireballBox supplies the body shape in the fireball
		/// state.
		/// </summary>
		public Box balanceCheckFront;
		public Box balanceCheckBack;
		public Box hangCheck;
		public Box climbOverCheckTop;
		public Box climbOverCheckBottom;
		public Box fireballBox;
		public bool canDoubleJump = true;
		/// <summary>
		/// Cleared by ResetFlags every frame and set only by the early-landing jump in HandleJump,
		/// so it is true for at most the frame that jump happened.
		/// </summary>
		public bool jumpedBeforeLanding;

		public LightSource lightSource;

		/// <summary>
		/// SetHeight puts the body offset at half of these heights, so the bottom edge stays on
		/// pixelPosition when switching between them.
		/// </summary>
		public float normalHeight;
		public float crouchingHeight;

		public Box hitbox;

		/// <summary>
		/// The setter also mirrors the transform. A direction change in the regular state, with no
		/// dash active, re-fires the dash if the last dash hit a wall early
		/// (retryDashOnDirectionChange) and was still running within the last 4 frames.
		/// </summary>
		public int direction {
			get => _direction;
			set {
				if(_direction != value) {
					if(state == states.regular && states.regular.modifier != states.regular.modifiers.dash) {
						// Example: the dash last ran on frame 100 and the opposite direction
						// arrives on frame 103. 103 - 100 = 3 ≤ 4, so the dash restarts.
						// ActivateModifier runs before _direction is stored, so Activate records
						// the old direction. The dash's first Modify tick, at a timer under 0.067,
						// then adopts the new direction.
						if(states.regular.modifiers.dash.retryDashOnDirectionChange && Time.frameCount - states.regular.modifiers.dash.lastDashFrame <= 4) {
							states.regular.ActivateModifier(states.regular.modifiers.dash);
							// Clears the flag that Activate just raised, so a retried dash does
							// not count as a fresh dash for the landing reset in
							// StateRegular.Update.
							dashedThisFrame = false;
						}
					}
				}
				_direction = value;
				// The x scale is the direction itself, so a value of 1 or -1 mirrors the actor,
				// while any other value would also stretch it.
				transform.localScale = new Vector3(value, 1, 1);
			}
		}
		int _direction = 1;

		public virtual void SetDirection(int direction) {
			this.direction = direction;
		}

		/// <summary>
		/// Button state is written from outside and read during Update. Reset clears the jump,
		/// dash, down, left and right fields, but not dashButtonHold or overrideMovement.
		/// </summary>
		[NonSerialized] public bool rightButton;
		[NonSerialized] public bool leftButton;
		[NonSerialized] public bool overrideMovement;
		[NonSerialized] public bool jumpButton;
		[NonSerialized] public bool downButton;
		[NonSerialized] public bool dashButton;
		[NonSerialized] public bool dashButtonHold;

		/// <summary>
		/// Scratch list shared by the actor-level overlap queries. Its contents are only meaningful
		/// right after the query that filled it.
		/// </summary>
		List<Body> results = new List<Body>();

		public float walkSpeed = 0.04F;

		/// <summary>
		/// Fixed at 1. It still multiplies gravity, horizontal movement and frame velocity, so
		/// changing it here scales all of them at once.
		/// </summary>
		internal float speedModifier {
			get {
				return 1;
			}
		}

		public float jumpStrength = 0.068F;
		/// <summary>
		/// With the higherJumps option on, 0.068 becomes 0.080.
		/// </summary>
		public float JumpStrengthAssist => State.Current.higherJumps ? jumpStrength + 0.012f : jumpStrength;
		internal float bunnyHopStrength = 0.023f;
		internal float doubleJumpStrength = 0.0654F;
		/// <summary>
		/// With the higherDoubleJumps option on, 0.0654 becomes 0.0774.
		/// </summary>
		public float DoubleJumpStrengthAssist => State.Current.higherDoubleJumps ? doubleJumpStrength + 0.012f : doubleJumpStrength;
		internal float sideJumpStrength = 0.045F;

		/// <summary>
		/// solidFilter excludes actors and is used for movement and wall checks. climbFilter adds
		/// the edge flags and is used for stand-up, ledge and climbing queries.
		/// </summary>
		internal Box.Filter solidFilter = new Box.Filter() { isActor = false };
		internal Box.Filter climbFilter = new Box.Filter() { isActor = false, bottomEdge = true, topEdge = true };

		/// <summary>
		/// Side steps tried in this order when squished from above: nearest first, alternating left
		/// and right, up to 5 pixels.
		/// </summary>
		int[] squishSideStepOffset = new int[] { -2, 2, -3, 3, -5, 5 };
		internal bool canWallGlide = true;

		public ParticleSystem dashParticles;

		public SpriteTrail spriteTrail;

		/// <summary>
		/// hangingOn is the ledge body in the hanging state and climbingOn the one being climbed.
		/// SetState nulls each when leaving its state. hangingOnPrev keeps the ledge for the rest
		/// of the frame in which hanging ended.
		/// </summary>
		internal Body hangingOn;
		internal Body hangingOnPrev;
		internal Body climbingOn;
		internal Body grazedWith;

		internal bool crouching;
		/// <summary>
		/// Utilities frame of the last dash start. A dash within the last 5 frames widens the
		/// step-up corner correction from 16 to 26 pixels.
		/// </summary>
		int lastDashFrame;
		/// <summary>
		/// Seconds during which StartRailClimbing refuses. Set to 0.15 after dashing off a rail and
		/// to 0.2 after dropping off one.
		/// </summary>
		float railHangDisabled;
		internal Vector2Int jumpedBeforeLandingPos;
		internal bool grazedThisFrame;
		internal bool fastFalling;

		/// <summary>
		/// These three countdowns are in frames and tick down in ResetFlags. wavedIntoWallCountDown
		/// (14) lets a jump become a wall jump after momentum hit a wall. turnJumpIntoWaveCountDown
		/// (8) turns a double jump into a dash cancel after a dash hit a wall.
		/// </summary>
		internal int wavedIntoWallCountDown;
		internal int turnJumpIntoWaveCountDown;
		int wavedIntoWallDirection;
		/// <summary>
		/// Set to 25 frames by a corner boost. While it is positive, the next WallJump becomes a
		/// mega wall jump. ResetFlags zeroes it whenever the actor is grounded or outside the
		/// regular state.
		/// </summary>
		int cornerBoosterCountDown;

		int lastGrazeFrame;
		internal bool cornerBoostedThisFrame;
		/// <summary>
		/// After letting go of a ledge or rail, this delays the fast fall for 0.25 s. Update forces
		/// it to 0 as soon as down is released, the actor lands or rises, or the state changes, so
		/// it only counts down during one unbroken held-down fall.
		/// </summary>
		float downDelay;
		/// <summary>
		/// Set to 0.5 s when dropping from a ledge or rail, and it scales gravity in ApplyGravity.
		/// Update zeroes it on landing, rising or leaving the regular state.
		/// </summary>
		float gravityDampTimer;
		/// <summary>
		/// Set after LetGo so that a down press which is still held does not count as a new one. It
		/// suppresses the down checks in StartRailClimbing and in the rail drop, and is cleared
		/// once down is released or the regular state is entered.
		/// </summary>
		bool requireDownRelease;
		internal float crouchInvincibility;

		/// <summary>
		/// Per-frame event flags. ResetFlags clears all of them at the start of Update except
		/// railHangThisFrame, which only SetState and outside code write.
		/// </summary>
		public bool jumpedThisFrame { get; private set; }
		public bool spikeJumpedThisFrame { get; private set; }
		public bool cancelledWhileGroundedThisFrame { get; private set; }
		public bool doubleJumpedThisFrame { get; private set; }

		public bool dashedThisFrame { get; private set; }
		public bool hangThisFrame { get; private set; }
		public bool railHangThisFrame { get; set; }
		public bool climbThisFrame { get; private set; }
		internal bool bumpedHeadThisFrame { get; private set; }
		public Body body { get; private set; }

		public States states { get; private set; }
		public StateBase state { get; private set; }

		/// <summary>
		/// Builds one instance of every state and modifier and starts in the regular state. The
		/// state is assigned directly, so no Enter runs for this first state.
		/// </summary>
		public virtual void Awake() {
			if(dashParticles != null) {
				dashParticles.gameObject.SetActive(false);
			}
			states = new States(this);
			state = states.regular;
			body = GetComponent<Body>();
			// Squish handling tries, in order: a sideways step out from under a downward push, a
			// crouch shifted by the push, a crouch in place, then death. When invincible, it lets
			// the squishing body negate the squish or resets that body's type.
			body.OnSquish += (Body other, Axes axis, int amount, BoundingBox otherBB) => {
				if(state == states.death) return;

				// A negative vertical amount is a downward push. Each offset is tested with a
				// full-height box away from both the squisher and other solids, and the first free
				// one wins. Example: if -2 is blocked and 2 is free, the actor moves 2 pixels
				// right and stays standing.
				if(axis == Axes.Vertical && amount < 0) {
					for(int i = 0; i < squishSideStepOffset.Length; i++) {
						int sideStep = squishSideStepOffset[i];
						BoundingBox normalBox = GetNormalBoundingBoxAt(body.pixelPosition + new Vector2Int(sideStep, 0));
						if(!otherBB.Overlaps(normalBox) && !body.OverlapsAt(normalBox, results, solidFilter)) {
							// The box bottom equals the feet, so the body is placed at the box's x
							// and bottom.
							body.pixelPosition = new Vector2Int(normalBox.position.x, normalBox.bottom);
							return;
						}
					}
				}

				// Crouching is only tried while standing in a ground-like state. It first tests
				// the crouch box moved by the push amount along the push axis, then the crouch box
				// where the actor already is.
				if(!crouching && state != states.hanging && state != states.climbing && state != states.railHanging) {
					Vector2Int pushDir = axis == Axes.Horizontal ? Vector2Int.right : Vector2Int.up;
					BoundingBox crouchBox = GetCrouchingBoundingBoxAt(body.pixelPosition + pushDir * amount);
					if(!otherBB.Overlaps(crouchBox) && !body.OverlapsAt(crouchBox, results, solidFilter)) {
						Crouch();
						body.pixelPosition = body.pixelPosition + pushDir * amount;
						return;
					}
					crouchBox = GetCrouchingBoundingBoxAt(body.pixelPosition);
					if(!otherBB.Overlaps(crouchBox) && !body.OverlapsAt(crouchBox, results, solidFilter)) {
						Crouch();
						body.pixelPosition = body.pixelPosition;
						return;
					}
				}

				// Death also turns off and unregisters the body right away, so no more callbacks
				// arrive from the squishing body.
				if(!State.Current.invincibility) {
					Die(DeathMode.Squished, playerTriggered: false);
					enabled = false;
					body.enabled = false;
					body.Unregister();
					return;
				}

				ISquishNegator negator = other.GetComponent<ISquishNegator>();
				if(negator != null) {
					negator.NegateSquish();
					return;
				}
				other.type = default(Body.Types);
			};
			// An upward push from a body other than the one being climbed or hung on, or any
			// upward push while rail hanging, drops the actor into the regular state.
			body.AfterPushCallback = (Body other, Axes axis, int amount) => {
				if(axis == Axes.Vertical && amount > 0 && state == states.climbing && climbingOn != other) {
					SetState(states.regular);
				} else if(axis == Axes.Vertical && amount > 0 && state == states.hanging && hangingOn != other) {
					SetState(states.regular);
				} else if(axis == Axes.Vertical && amount > 0 && state == states.railHanging) {
					SetState(states.regular);
				}
			};
			// Riding a body that moves down re-runs CheckHang with that movement, so the actor can
			// grab a ledge that passes while being carried. Upward rides end a climb, hang or rail
			// hang just as AfterPushCallback does.
			body.AfterRideCallback = (Body other, Axes axis, int amount) => {
				if(axis == Axes.Vertical && amount < 0 && state == states.regular && states.regular.CheckHang(amount)) {
					SetState(states.hanging);
				} else if(axis == Axes.Vertical && amount > 0 && state == states.climbing && climbingOn != other) {
					SetState(states.regular);
				} else if(axis == Axes.Vertical && amount > 0 && state == states.hanging && hangingOn != other) {
					SetState(states.regular);
				} else if(axis == Axes.Vertical && amount > 0 && state == states.railHanging) {
					SetState(states.regular);
				}
			};
			// Decides whether the actor moves with another body. The rules are checked in this
			// order: never while rail hanging, dashing or dead. Always with the body hung on or
			// climbed. Never with other bodies while climbing or hanging. Not when the actor's
			// vertical speed exceeds the body's by 5 or more within two frames of landing.
			// Otherwise the body's default rule applies.
			body.IsRidingCallback = (Body other, Axes axis, int dir, int speed) => {
				if(state == states.railHanging) return false;
				if(state == states.regular && states.regular.modifier == states.regular.modifiers.dash) return false;
				if(state == states.death) return false;
				if(hangingOn == other) return true;
				if(climbingOn == other) return true;
				if(state == states.climbing || state == states.hanging) return false;
				if(Mathf.Abs(states.regular.velocity.y) - other.environment.FromPixelGrid(speed) >= 5 && state == states.regular && states.regular.groundedCounter < 2) return false;
				return body.IsRidingDefault(other);
			};
		}

		/// <summary>
		/// Flags are cleared before the state runs, so anything set during state.Update is visible
		/// to other code for the rest of this frame. hangingOnPrev is cleared here and only set
		/// again by a SetState that leaves hanging this frame.
		/// </summary>
		public virtual void Update() {
			ResetFlags();
			// These assist options refill the dash and the double jump every frame.
			if(State.Current.infiniteDashes) states.regular.dashDelay = 0;
			if(State.Current.infiniteJumps) states.regular.doubleJumped = false;
			hangingOnPrev = null;
			if(railHangDisabled > 0) railHangDisabled -= Utilities.deltaTime;

			Vector2Int prevPos = body.pixelPosition;

			// Example: LetGo sets downDelay to 0.25 with down held. Keeping down held while
			// falling lets it count down, and the fast fall starts 0.25 s later. Releasing down
			// zeroes it at once.
			if(state != states.regular || states.regular.grounded || !downButton || states.regular.velocity.y > 0) {
				downDelay = 0;
			} else if(downDelay > 0) {
				downDelay -= Utilities.deltaTime;
			}

			if(state != states.regular || states.regular.grounded || states.regular.velocity.y > 0) {
				gravityDampTimer = 0;
			} else if(gravityDampTimer > 0) {
				gravityDampTimer -= Utilities.deltaTime;
			}

			state.Update();

			// Crouch or stand is decided after the state has moved the actor. StandUp can fail
			// when there is no headroom, which leaves the actor crouched.
			if((state == states.regular && states.regular.modifier == states.regular.modifiers.dash) || state == states.climbing || state == states.hanging || (downButton && state == states.regular && states.regular.grounded)) {
				Crouch();
			} else {
				StandUp();
			}

			Vector2Int newPos = body.pixelPosition;
			float moved = Vector2Int.Distance(prevPos, newPos);
			// Any jump of 64 or more pixel units in one frame, outside the reappearing and death
			// states, logs both positions and pauses the editor through Debug.Break.
			if(moved >= 64 && state != states.reappearing && state != states.death) {
				Debug.Log(moved);
				Debug.Log(prevPos);
				Debug.Log(newPos);
				Debug.Log("break");
				Debug.Break();
			}
		}

		/// <summary>
		/// Also ticks the frame-based countdowns. This runs once per Update and once from Reset.
		/// </summary>
		void ResetFlags() {
			states.regular.balancing = false;
			cornerBoostedThisFrame = false;
			grazedThisFrame = false;
			jumpedThisFrame = false;
			doubleJumpedThisFrame = false;
			spikeJumpedThisFrame = false;
			cancelledWhileGroundedThisFrame = false;
			dashedThisFrame = false;
			hangThisFrame = false;
			climbThisFrame = false;
			jumpedBeforeLanding = false;
			bumpedHeadThisFrame = false;
			fastFalling = false;
			if(wavedIntoWallCountDown > 0) wavedIntoWallCountDown--;
			if(turnJumpIntoWaveCountDown > 0) turnJumpIntoWaveCountDown--;
			if(cornerBoosterCountDown > 0) cornerBoosterCountDown--;
			if(state != states.regular || states.regular.grounded) cornerBoosterCountDown = 0;
		}

		/// <summary>
		/// Does nothing when already crouched. The hitbox is shorter in the regular state than in
		/// hanging or climbing, where it keeps the standing size.
		/// </summary>
		public void Crouch() {
			if(crouching) return;
			crouching = true;
			SetHeight(crouchingHeight);
			if(hitbox != null) {
				if(state == states.regular) {
					hitbox.size.y = 0.22f;
					hitbox.offset.y = 0.15f;
				} else {
					hitbox.size.y = 0.3f;
					hitbox.offset.y = 0.18f;
				}
			}
		}

		/// <summary>
		/// Stands only if a full-height box at the current position overlaps nothing under
		/// climbFilter. It returns false and stays crouched otherwise, and returns true when
		/// already standing.
		/// </summary>
		public bool StandUp() {
			if(!crouching) return true;
			BoundingBox bb = GetNormalBoundingBoxAt(body.pixelPosition);
			if(!body.OverlapsAt(bb, results, climbFilter)) {
				SetHeight(normalHeight);
				if(hitbox != null) {
					hitbox.size.y = 0.3f;
					hitbox.offset.y = 0.18f;
				}
				crouching = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The box center is pixelPosition plus the horizontal offset and half the height, and the
		/// half-size is half of width and height. Its bottom therefore sits on pixelPosition.y,
		/// which lets standing and crouching boxes be compared on the same feet.
		/// </summary>
		public BoundingBox GetNormalBoundingBoxAt(Vector2Int pixelPosition) {
			return new BoundingBox(pixelPosition + body.ToPixelGrid(new Vector2(body.offset.x, normalHeight / 2)), body.ToPixelGrid(new Vector2(body.size.x, normalHeight) / 2));
		}

		public BoundingBox GetCrouchingBoundingBoxAt(Vector2Int pixelPosition) {
			return new BoundingBox(pixelPosition + body.ToPixelGrid(new Vector2(body.offset.x, crouchingHeight / 2)), body.ToPixelGrid(new Vector2(body.size.x, crouchingHeight) / 2));
		}

		/// <summary>
		/// The offset of half the height keeps the body's bottom fixed while its height changes.
		/// </summary>
		void SetHeight(float height) {
			body.size.y = height;
			body.offset.y = height / 2;
		}

		public event Action<StateBase> OnChangeSate;

		/// <summary>
		/// Enter runs while this.state is still the old state, and hangingOn and climbingOn are
		/// cleared only afterwards, so StateClimbing.Enter can still copy the ledge. Re-entering
		/// the current state is allowed and runs Enter again. Some Enter methods zero regular-state
		/// fields, so callers set velocities only after SetState.
		/// </summary>
		public void SetState(StateBase state) {
			if(this.state == states.hanging && state != states.hanging) {
				hangingOnPrev = hangingOn;
			}
			if(this.state != states.railHanging && state == states.railHanging) {
				railHangThisFrame = true;
			}
			state.Enter(this.state);
			this.state = state;
			OnChangeSate?.Invoke(state);
			if(state != states.hanging) hangingOn = null;
			if(state != states.climbing) climbingOn = null;
		}

		/// <summary>
		/// Repeated deaths are ignored. The mode is stored before entering death so StateDeath and
		/// its listeners can read it.
		/// </summary>
		public virtual void Die(DeathMode mode, bool playerTriggered = false) {
			if(state == states.death) return;
			states.death.mode = mode;
			SetState(states.death);
		}

		/// <summary>
		/// Returns true only when the actor switched to rail hanging. Horizontal momentum refuses
		/// the grab: above 0.1, within 5 frames of a dash cancel, or between 0.045 and 0.1, where
		/// the momentum is cut by a quarter on each try. Example: 0.08 becomes 0.06 and then 0.045,
		/// which no longer exceeds 0.045, so the next try can grab.
		/// </summary>
		public bool StartRailClimbing(ClimbRail climbRail) {
			if(state != states.regular) return false;
			if(railHangDisabled > 0) return false;
			if(downButton && !requireDownRelease) return false;
			// A dash in the facing direction that is younger than 0.12 s passes under the rail
			// instead of grabbing it.
			if(states.regular.modifier == states.regular.modifiers.dash && states.regular.modifiers.dash.dir == direction && states.regular.modifiers.dash.timer < 0.12f) return false;
			if(body.delta.y > 0) return false;
			if(Mathf.Abs(states.regular.extraVelocity.x) > 0.1f) return false;
			if(Time.frameCount - states.regular.extraVelocityFrame <= 5) return false;
			if(Mathf.Abs(states.regular.extraVelocity.x) > 0.045f) {
				states.regular.extraVelocity.x *= 0.75f;
				return false;
			}
			if(states.regular.velocity.y > 0) return false;
			if(states.railHanging.CanHang(climbRail)) {
				states.railHanging.climbRail = climbRail;
				SetState(states.railHanging);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only ends the hang for the rail being held. The 0.1 s of coyote time still allows a
		/// ground-style jump just after sliding off the rail's end.
		/// </summary>
		public void EndRailClimbing(ClimbRail climbRail) {
			if(state == states.railHanging && states.railHanging.climbRail == climbRail) {
				SetState(states.regular);
				states.regular.coyoteCountDown = 0.1f;
			}
		}

		/// <summary>
		/// Restores the default body and hitbox shape, which the fireball state overrides with its
		/// own.
		/// </summary>
		public void ResetBody() {
			body.size = new Vector2(0.16f, 0.36f);
			body.offset = new Vector2(0, 0.18f);
			SetHeight(normalHeight);
			if(hitbox) {
				hitbox.size = new Vector2(0.1f, 0.3f);
				hitbox.offset = new Vector2(0, 0.18f);
			}
		}

		/// <summary>
		/// The order matters. SetState(regular) runs Enter, which wipes momentum and buffers, and
		/// the modifier and grounded flag are set afterwards. The animator is reset and then run
		/// once through LateUpdate, so the pose matches the reset state at once.
		/// </summary>
		public virtual void Reset() {
			enabled = true;
			body.delta = default;
			crouchInvincibility = 0;
			ResetFlags();
			ResetBody();
			SetState(states.regular);
			body.enabled = true;
			states.regular.modifier = null;
			states.regular.grounded = true;
			StandUp();
			jumpButton = dashButton = downButton = leftButton = rightButton = false;
			if(dashParticles) dashParticles.gameObject.SetActive(false);
			if(spriteTrail) spriteTrail.Reset();
			PlatformActorAnimator animator = GetComponent<PlatformActorAnimator>();
			if(animator != null) {
				animator.Reset();
				animator.LateUpdate();
			}
			states.regular.modifiers.dash.firstDash = false;
			states.regular.modifiers.dash.downDisabledCounter = 0;
		}

		/// <summary>
		/// True on the frame down is first pressed, or while crouchInvincibility is above zero.
		/// </summary>
		public bool CrouchInvincibility {
			get {
				if(InputManager.instance.inputs[InputAsset.Input.Type.PlayerDown].pressedThisFrame) return true;
				return crouchInvincibility > 0;
			}
		}

		/// <summary>
		/// Every state keeps a back reference to its actor and is reused for the actor's whole
		/// lifetime. Enter receives the state being left, which may be the same state.
		/// </summary>
		public abstract class StateBase {
			public PlatformActor actor { get; private set; }
			public StateBase(PlatformActor actor) {
				this.actor = actor;
			}
			public abstract void Enter(StateBase prevState);
			public abstract void Update();
		}

		/// <summary>
		/// One instance per state. Transitions and checks compare these references, so a state must
		/// never be replaced by a new instance.
		/// </summary>
		public class States {
			public StateRegular regular;
			public StateHanging hanging;
			public StateClimbing climbing;
			public StateDeath death;
			public StateRailHanging railHanging;
			public StateFireball fireball;
			public StateSlimed slimed;
			public StateFromFireball fromFireball;
			public StateAutoMove automove;
			public StateTeleporting teleporting;
			public StateReappearing reappearing;
			public StatePetting petting;
			public StateMaul maul;
			public States(PlatformActor actor) {
				regular = new StateRegular(actor);
				hanging = new StateHanging(actor);
				climbing = new StateClimbing(actor);
				death = new StateDeath(actor);
				railHanging = new StateRailHanging(actor);

				fireball = new StateFireball(actor);
				slimed = new StateSlimed(actor);
				fromFireball = new StateFromFireball(actor);
				automove = new StateAutoMove(actor);
				teleporting = new StateTeleporting(actor);
				reappearing = new StateReappearing(actor);

				petting = new StatePetting(actor);
				maul = new StateMaul(actor);
			}
		}

		public enum DeathMode {
			Normal,
			Fallen,
			Electric,
			Extinguish,
			Burn,
			Squished,
			ElectricBlue,
		}

		/// <summary>
		/// A modifier is installed through StateRegular.ActivateModifier, which calls Activate.
		/// Modify reshapes the combined velocity each frame in CalculateVelocity. HitHorizontal
		/// runs when horizontal movement is blocked without corner correction. Cancel runs when a
		/// jump is used while the modifier is active. A modifier ends itself by setting
		/// regular.modifier to null.
		/// </summary>
		public abstract class VelocityModifierBase {
			public PlatformActor actor { get; private set; }
			public VelocityModifierBase(PlatformActor actor) {
				this.actor = actor;
			}

			public abstract void Activate();
			public abstract Vector2 Modify(Vector2 vel);
			public abstract void HitVertical();
			public abstract void HitHorizontal();
			public abstract void Cancel();
		}

		/// <summary>
		/// The bounce variants differ only in their upward speed. walljump and megaWallJump are
		/// BounceModifiers that cannot chain into another wall jump from their Cancel.
		/// </summary>
		public class VelocityModifiers {
			public DashModifier dash;
			public VelocityModifierBase walljump;
			public VelocityModifierBase megaWallJump;
			public BounceUpModifier bounceUp;
			public BounceModifier barrelBounce;
			public BounceModifier breakerBounce;
			public BounceModifier breakerBounceLower;
			public BounceModifier shootBlockBounce;
			public SideJumpModifier sideJump;

			public VelocityModifiers(PlatformActor actor) {
				dash = new DashModifier(actor);
				bounceUp = new BounceUpModifier(actor);
				barrelBounce = new BounceModifier(actor, 0.051f, canBecomeWallJump: true);
				breakerBounce = new BounceModifier(actor, 0.053f, canBecomeWallJump: true);
				breakerBounceLower = new BounceModifier(actor, 0.048f, canBecomeWallJump: true);
				shootBlockBounce = new BounceModifier(actor, 0.055f, canBecomeWallJump: true);
				walljump = new BounceModifier(actor, 0.074F, canBecomeWallJump: false);
				megaWallJump = new BounceModifier(actor, 0.115F, canBecomeWallJump: false);
				sideJump = new SideJumpModifier(actor);
			}
		}

		public class StateRegular : StateBase {
			/// <summary>
			/// velocity comes from input and gravity. extraVelocity is momentum from dashes, boosts
			/// and zones that decays toward zero, and CalculateVelocity merges the two.
			/// </summary>
			public Vector2 velocity;
			public Vector2 extraVelocity;
			public bool walking;
			public bool pushing;
			private bool _grounded;
			public bool grounded {
				get {
					return _grounded;
				}
				set {
					_grounded = value;
				}
			}
			private bool _balancing;
			public bool balancing {
				get {
					return _balancing;
				}
				set {
					if(value != _balancing) {
						_balancing = value;
					}
				}
			}
			List<Body> collisions = new List<Body>();
			/// <summary>
			/// Set to 0.085 s on landing and ticked down in HandleVerticalMovement. While it is
			/// positive, a jump press still counts as a ground jump.
			/// </summary>
			public float coyoteCountDown;
			public bool doubleJumped;
			/// <summary>
			/// Set to 0.07 s by a jump pressed while falling with no double jump left. Only the
			/// grounded branch of HandleJump and the two wall-jump branches can consume it.
			/// </summary>
			public float jumpBufferCountDown { get; set; }
			/// <summary>
			/// While positive, an airborne jump becomes a full-strength jump built from the current
			/// velocity and does not use up the double jump. It is set after side jumps, dashes out
			/// of hanging or slime, and reappearing.
			/// </summary>
			public float turnDoubleJumpIntoJumpCountdown;
			public VelocityModifierBase modifier;
			public VelocityModifiers modifiers;
			private float _dashDelay;
			/// <summary>
			/// Only counts down while grounded. An airborne dash therefore blocks further dashes
			/// until landing, or until something zeroes it, such as a corner boost, an early
			/// landing, a graze or a mega wall jump.
			/// </summary>
			public float dashDelay {
				get {
					return _dashDelay;
				}
				set {
					_dashDelay = value;
				}
			}
			public int cantDashUntilFrame;
			internal List<Body> standingOn = new List<Body>();
			bool tryWallGlide;
			public bool wallgliding;
			List<Body> results = new List<Body>();
			List<Box> boxResults = new List<Box>();
			/// <summary>
			/// Example: dash pressed on frame N while unavailable sets 5. Frames N+1 to N+4 see 4,
			/// 3, 2 and 1 and retry, and frame N+5 sees 0 and stops. Decrementing at 0 leaves it at
			/// -1, which also counts as no buffer.
			/// </summary>
			internal int bufferedDash;
			/// <summary>
			/// Gravity is zero while this is positive, and any jump press clears it.
			/// </summary>
			internal float gravityDelay;
			/// <summary>
			/// Consecutive grounded frames, zeroed in the air. IsRidingCallback uses it to spot a
			/// landing one frame old.
			/// </summary>
			internal int groundedCounter;
			/// <summary>
			/// Frame on which a dash cancel turned the dash into extraVelocity. It gates rail grabs
			/// within 5 frames and times the corner boost.
			/// </summary>
			internal int extraVelocityFrame;
			Vector2 prevVelocity;
			/// <summary>
			/// Bunny hop window: 0.06 s after landing with horizontal momentum above 0.03, in which
			/// a jump adds bunnyHopStrength.
			/// </summary>
			float bunnyHopTimer;
			float bunnyHopDirection;
			/// <summary>
			/// Set when horizontal movement applied a corner correction, so vertical movement does
			/// not apply a second one in the same frame.
			/// </summary>
			bool cornerCorrectedAlready;
			/// <summary>
			/// Frames spent refusing to climb because a threat sits at the climb spot. Refusal
			/// stops after six frames and clears once the actor is not pushing.
			/// </summary>
			int safetyDelay;

			public StateRegular(PlatformActor actor) : base(actor) {
				modifiers = new VelocityModifiers(actor);
			}

			/// <summary>
			/// Zeroes both velocities and every buffer, so any code that enters this state must set
			/// jump speeds or momentum after SetState.
			/// </summary>
			public override void Enter(StateBase prevState) {
				modifier = null;
				doubleJumped = false;
				walking = false;
				coyoteCountDown = 0;
				jumpBufferCountDown = 0;
				velocity = Vector2.zero;
				extraVelocity = Vector2.zero;
				dashDelay = 0;
				bufferedDash = 0;
				groundedCounter = 0;
				bunnyHopTimer = 0;
				actor.requireDownRelease = false;
			}

			/// <summary>
			/// wasGrounded is taken before input and movement, so the checks below detect landing
			/// and leaving the ground in this frame.
			/// </summary>
			public override void Update() {
				if(bunnyHopTimer > 0) bunnyHopTimer -= Utilities.deltaTime;

				prevVelocity = velocity;
				jumpBufferCountDown -= Utilities.deltaTime;
				if(grounded) dashDelay -= Utilities.deltaTime;
				if(gravityDelay > 0) gravityDelay -= Utilities.deltaTime;

				bool wasGrounded = grounded;

				HandleInput();

				HandleMovement();

				if(!actor.downButton && actor.requireDownRelease) actor.requireDownRelease = false;

				// Landing restores the dash and the double jump unless a dash started this frame,
				// so a dash fired on the landing frame is not refunded.
				if(!wasGrounded && grounded && !actor.dashedThisFrame) {
					dashDelay = 0;
					doubleJumped = false;
				}

				if(!wasGrounded && grounded && Mathf.Abs(extraVelocity.x) > 0.03f) {
					//bunnyHop
					bunnyHopTimer = 0.06f;
					bunnyHopDirection = Mathf.Sign(extraVelocity.x);
				}

				// Grounded velocity is held at -0.02 (see HandleVerticalMovement). Walking off an
				// edge clamps it to -0.01 so the fall starts gently.
				if(wasGrounded && !grounded) {
					if(velocity.y < -0.01f) {
						velocity.y = -0.01f;
					}
				}

				turnDoubleJumpIntoJumpCountdown -= Utilities.deltaTime;

				if(grounded) {
					groundedCounter++;
				} else {
					groundedCounter = 0;
				}
			}

			/// <summary>
			/// Horizontal input, then dash, then jump. A jump in the same frame as a dash therefore
			/// finds the dash active and cancels it into extraVelocity.
			/// </summary>
			void HandleInput() {
				if(actor.overrideMovement) {
					walking = Mathf.Abs(velocity.x) > 0.01f;
				} else {
					if(actor.rightButton) {
						HandleInputHorizontal(1);
					} else if(actor.leftButton) {
						HandleInputHorizontal(-1);
					} else {
						// With no direction held, speed drops by 0.01 per frame. Example: walk
						// speed 0.04 reaches 0 in 4 frames.
						velocity.x = velocity.x.Approach(0, 0.01f);
						walking = Mathf.Abs(velocity.x) > 0.01f;
					}
				}

				HandleDash();

				HandleJump();
			}

			void HandleDash() {
				if(bufferedDash >= 0)
					bufferedDash--;

				if(State.Current.buffer.dashEnabled) {
					if(actor.dashButton || bufferedDash > 0) {
						if(dashDelay <= 0 && Utilities.frameCount >= cantDashUntilFrame) {

							// A dash within 10 frames of rail hanging first lifts the body 0.16 so
							// it clears the rail.
							if(!grounded && Utilities.frameCount - actor.states.railHanging.lastRailHangFrame < 10) {
								actor.body.MoveDir(Axes.Vertical, 0.16f);
							}
							bufferedDash = 0;
							ActivateModifier(modifiers.dash);
							dashDelay = 0.075f;
						} else {
							if(actor.dashButton)
								bufferedDash = 5;
						}
					}
				}
			}

			/// <summary>
			/// Replacing an active modifier does not call its Cancel, so its momentum is dropped
			/// rather than converted.
			/// </summary>
			public void ActivateModifier(VelocityModifierBase modifier) {
				modifiers.dash.retryDashOnDirectionChange = false;
				this.modifier = modifier;
				modifier.Activate();
			}

			/// <summary>
			/// Crouching caps speed at 0.02 and pushing a wall snaps to walk speed. Otherwise speed
			/// approaches walk speed by 0.01 per frame.
			/// </summary>
			void HandleInputHorizontal(int dir) {
				walking = true;
				if(actor.crouching) {
					velocity.x = velocity.x.Approach(dir * 0.02f, 0.01f);
				} else if(pushing) {
					velocity.x = dir * actor.walkSpeed;
				} else {
					velocity.x = velocity.x.Approach(dir * actor.walkSpeed, 0.01f);
				}
				actor.direction = dir;
			}

			/// <summary>
			/// Branches in priority order: a wall jump after momentum hit a wall, a wall jump from
			/// fast momentum about to hit one, a ground, coyote or rail jump, an early landing
			/// jump, then a double jump, a buffered jump or a converted side-jump jump. The later
			/// branches need a fresh press, so a buffered jump only fires on the ground or against
			/// a wall.
			/// </summary>
			void HandleJump() {
				if(actor.jumpButton || jumpBufferCountDown > 0) {
					gravityDelay = 0;
					if(modifier == null && !grounded && actor.wavedIntoWallCountDown > 0 && actor.body.OverlapsAt(actor.body.pixelPosition + new Vector2Int(actor.wavedIntoWallDirection * 2, 0), results, actor.solidFilter)) {
						WallJump(actor.wavedIntoWallDirection, allowRegular: true);
						jumpBufferCountDown = 0;
					} else if(modifier == null && Mathf.Sign(extraVelocity.x) == actor.direction && Mathf.Abs(extraVelocity.x) >= 0.085f && !grounded && actor.body.OverlapsAt(actor.body.pixelPosition + new Vector2Int((Mathf.CeilToInt(extraVelocity.x * 100) + (actor.direction * 2)), 0), results, actor.solidFilter)) {
						WallJump(actor.direction, allowRegular: true);
						jumpBufferCountDown = 0;
					} else if(grounded || actor.jumpButton && (coyoteCountDown > 0 || Utilities.frameCount - actor.states.railHanging.lastRailHangFrame <= 4)) {

						// A crouched jump first checks a 3-pixel strip above the head, inset 6
						// pixels per side. If it is blocked there is no jump and the buffer stays.
						if(actor.crouching) {
							BoundingBox bb = actor.body.boundingBox;
							BoundingBox box = new BoundingBox(bb.left + 6, bb.right - 6, bb.top, bb.top + 3);
							if(actor.body.OverlapsAt(box, results, actor.solidFilter)) return;
						}

						velocity.y = actor.JumpStrengthAssist;
						coyoteCountDown = 0;
						// Example: 0.068 + 0.023 = 0.091 without the assist option.
						if(bunnyHopTimer > 0) {
							velocity.y += actor.bunnyHopStrength;
							BackgroundFlash.instance.Show(0.35f);
						}
						jumpBufferCountDown = 0;
						// Jumping during a modifier cancels it, which for a dash produces extra
						// momentum, and reports cancelledWhileGrounded instead of jumpedThisFrame.
						if(modifier != null) {
							modifier.Cancel();
							actor.cancelledWhileGroundedThisFrame = true;
						} else {
							actor.jumpedThisFrame = true;
							actor.spikeJumpedThisFrame = OverlapsSpikes();
						}
					} else if(actor.jumpButton) {
						bool hitHead = false;
						// While falling, overlapping something 5 pixels below counts as landing
						// early, but only if every such body's top is at or below the feet, so
						// walls beside the actor are ignored. The body is moved down 8 pixel
						// units, then jumps with the dash and double jump refilled.
						if(velocity.y <= 0 && actor.body.OverlapsAt(actor.body.pixelPosition - new Vector2Int(0, 5), results, actor.solidFilter)) {

							int maxY = int.MinValue;
							for(int i = 0; i < results.Count; i++) {
								Body b = results[i];
								maxY = Mathf.Max(maxY, b.boundingBox.top);
							}
							if(maxY <= actor.body.boundingBox.bottom) {
								hitHead = true;
								actor.body.MoveDir(Axes.Vertical, actor.body.FromPixelGrid(-8));
								velocity.y = actor.JumpStrengthAssist;
								coyoteCountDown = 0;
								if(Mathf.Abs(extraVelocity.x) > 0.03f) {
									velocity.y += actor.bunnyHopStrength;
									BackgroundFlash.instance.Show(0.35f);
								}
								jumpBufferCountDown = 0;
								doubleJumped = false;
								actor.jumpedBeforeLanding = true;
								actor.jumpedBeforeLandingPos = new Vector2Int(actor.body.pixelPosition.x, maxY);
								dashDelay = 0;
								if(modifier != null) {
									modifier.Cancel();
									actor.jumpedThisFrame = true;
								} else {
									actor.spikeJumpedThisFrame = OverlapsSpikes();
								}

								//People gonna bounce
								for(int i = 0; i < results.Count; i++) {
									// Bodies landed on this way are told they were jumped on.
									results[i].GetComponent<IActivateWhenJumpedAbove>()?.JumpedAbove();
								}
							}
						}
						if(!hitHead) {
							if(turnDoubleJumpIntoJumpCountdown <= 0) {
								if(!doubleJumped && actor.canDoubleJump) {
									doubleJumped = true;
									// A double jump never slows a faster rise. Example without
									// assist: at 0.08 it adds 0.0654 / 5 = 0.01308, giving
									// 0.09308. At 0.02 it sets 0.0654.
									if(velocity.y > actor.DoubleJumpStrengthAssist) {
										velocity.y += actor.DoubleJumpStrengthAssist / 5;
									} else {
										velocity.y = actor.DoubleJumpStrengthAssist;
									}
									if(modifier != null) {
										modifier.Cancel();
									} else if(actor.turnJumpIntoWaveCountDown > 0) {
										modifiers.dash.Cancel();
									}
									actor.doubleJumpedThisFrame = true;
								} else {
									// When out of double jumps and falling, the press is buffered
									// for 0.07 s so it fires on landing.
									if(velocity.y < 0) {
										jumpBufferCountDown = 0.07f;
									}
								}
							} else {
								// Example without assist: 0.04 + (0.068 - 0.045) = 0.063, and the
								// max with 0.0654 gives 0.0654. Starting from 0.045 gives 0.068.
								// The double jump is not consumed.
								actor.states.regular.velocity.y = velocity.y = Mathf.Max(velocity.y + (actor.JumpStrengthAssist - actor.sideJumpStrength), actor.DoubleJumpStrengthAssist);
								jumpBufferCountDown = 0;
								turnDoubleJumpIntoJumpCountdown = 0;
								if(modifier != null) {
									modifier.Cancel();
									actor.doubleJumpedThisFrame = true;
								} else {
									actor.spikeJumpedThisFrame = OverlapsSpikes();
								}
							}
						}
					}
				}
				if(actor.spikeJumpedThisFrame)
					BackgroundFlash.instance.Show(0.5f);
			}

			/// <summary>
			/// Only reports whether the hitbox touches a threat to this actor that wants the
			/// spike-jump sound. The flag set from it only drives a flash and effects.
			/// </summary>
			private bool OverlapsSpikes() {
				if(actor.hitbox == null)
					return false;
				BoundingBox bounds = actor.hitbox.boundingBox;
				if(actor.body.environment.Overlap(bounds, boxResults)) {
					for(int i = 0; i < boxResults.Count; i++) {
						Box box = boxResults[i];
						if(box == actor.body) continue;
						IThreat threat = box.GetComponent<IThreat>();
						if(threat != null && threat.IsThreatTo(actor) && threat.PlaySpikeJumpSound()) {
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Direction is set to the wall's side only while the modifier activates, so the bounce
			/// captures it and pushes away from the wall. It is then restored. With allowRegular
			/// false, nothing happens unless the corner booster is active.
			/// </summary>
			internal void WallJump(int dir, bool allowRegular) {
				int prevDir = actor.direction;
				actor.direction = dir;
				if(actor.cornerBoosterCountDown > 0) {
					BackgroundFlash.instance.Show(0.75f);
					FmodSoundPlayer.megaWallJump.start();
					ActivateModifier(modifiers.megaWallJump);
					CameraManager.instance.Rumble(0, 0.15f);
					dashDelay = 0;
				} else if(allowRegular) {
					FmodSoundPlayer.wallJump.start();
					BackgroundFlash.instance.Show(0.5f);
					ActivateModifier(modifiers.walljump);
					CameraManager.instance.Rumble(0, 0.075f);
				}
				actor.direction = prevDir;
			}

			/// <summary>
			/// Horizontal movement runs before vertical and may leave the regular state, which
			/// vertical movement checks before doing anything.
			/// </summary>
			void HandleMovement() {
				wallgliding = false;
				Vector2 velocity = CalculateVelocity();
				cornerCorrectedAlready = false;
				HandleHorizontalMovement(velocity * Time.timeScale);
				HandleVerticalMovement(velocity * Time.timeScale);
			}

			/// <summary>
			/// Gravity is applied before tryWallGlide is cleared, so ApplyGravity sees the wall
			/// contact found in the previous frame. Extra momentum decays by deltaTime / 4 per
			/// frame on the ground and deltaTime / 8 in the air.
			/// </summary>
			Vector2 CalculateVelocity() {
				ApplyGravity();
				tryWallGlide = false;

				extraVelocity = Utilities.Approach(extraVelocity, Vector2.zero, Utilities.deltaTime / ((grounded && extraVelocity.y <= 0.005) ? 4 : 8));
				// Holding down drains upward momentum faster and stops any rise.
				if(actor.downButton && extraVelocity.y > 0) {
					extraVelocity = Utilities.Approach(extraVelocity, Vector2.zero, Utilities.deltaTime);
					if(velocity.y > 0) velocity.y = 0;
				}
				Vector2 vel = velocity;
				// Same signs take the larger magnitude and opposite signs add. Example: 0.04 with
				// 0.1 gives 0.1, and -0.04 with 0.1 gives 0.06. Mathf.Sign(0) is 1, so zero is
				// treated as positive.
				if(Mathf.Sign(extraVelocity.x) == Mathf.Sign(vel.x)) {
					if(extraVelocity.x > 0 || vel.x > 0) {
						vel.x = Mathf.Max(velocity.x, extraVelocity.x);
					} else {
						vel.x = Mathf.Min(velocity.x, extraVelocity.x);
					}
				} else {
					vel.x = velocity.x + extraVelocity.x;
				}

				if(Mathf.Sign(extraVelocity.y) == Mathf.Sign(vel.y)) {
					if(extraVelocity.y > 0 || vel.y > 0) {
						vel.y = Mathf.Max(velocity.y, extraVelocity.y);
					} else {
						vel.y = Mathf.Min(velocity.y, extraVelocity.y);
					}
				} else {
					vel.y = velocity.y + extraVelocity.y;
				}
				if(modifier != null) {
					vel = modifier.Modify(vel);
				}

				return vel;
			}

			/// <summary>
			/// Falling uses 65% of gravity. Near the apex gravity fades toward 40%, and at full
			/// strength from a speed of 0.05 up. Example: at a vertical speed of 0.02, t = 0.4 and
			/// gravity × (0.4 + 0.6 × 0.4) = 0.64 × gravity.
			/// </summary>
			void ApplyGravity() {
				float gravity = (velocity.y > 0) ? actor.gravity : (actor.gravity * 0.65f);

				gravity = Mathf.Lerp(gravity * 0.4f, gravity, Mathf.Abs(velocity.y) * 20);

				float terminalVelocity = actor.terminalVelocity;

				// A wall glide divides gravity by 3 and caps the fall at 5/300. A fast fall
				// multiplies gravity by 1.5 and lowers the floor to -0.07.
				if(actor.canWallGlide && tryWallGlide && velocity.y < 0 && !grounded) {
					gravity /= 3;
					wallgliding = true;
				} else if((actor.downButton && actor.downDelay <= 0) && !grounded) {
					gravity *= 1.5f;
					terminalVelocity = -0.07f;
					actor.fastFalling = true;
				}
				// Example: the factor is 1 with 0.5 s left, 0.525 with 0.25 s left, and nears 0.05
				// just before the timer ends. After that full gravity applies.
				if(actor.gravityDampTimer > 0) {
					float amt = Mathf.Lerp(0.05f, 1, actor.gravityDampTimer / 0.5f);
					gravity *= amt;
				}
				if(gravityDelay > 0) {
					gravity = 0;
				}

				velocity.y += gravity * actor.speedModifier;
				// terminalVelocity is a floor, so it must be negative.
				velocity.y = Mathf.Max(wallgliding ? -(5f / 300) : terminalVelocity, velocity.y);
			}

			/// <summary>
			/// MoveDir returns how far the body actually moved and fills collisions with what
			/// stopped it.
			/// </summary>
			void HandleHorizontalMovement(Vector2 velocity) {
				float actualMovement = actor.body.MoveDir(Axes.Horizontal, velocity.x * actor.speedModifier, collisions);
				pushing = false;
				if(collisions.Count > 0) {
					// A wall glide needs the button held into the wall and a wall whose top
					// reaches at least 5 pixels below the actor's top.
					if(velocity.x > 0 && actor.rightButton || velocity.x < 0 && actor.leftButton) {
						int maxY = int.MinValue;
						for(int i = 0; i < collisions.Count; i++) {
							maxY = Mathf.Max(collisions[i].boundingBox.GetEdge(Axes.Vertical, 1), maxY);
						}
						if(maxY >= actor.body.boundingBox.GetEdge(Axes.Vertical, 1) - 5) {
							tryWallGlide = true;
						}
					}

					// The blocked remainder in pixels. If a crouch box shifted by it is clear, the
					// actor crouches and slides on, and returns when nothing blocks it any more.
					int remainderPixelGridX = actor.body.ToPixelGrid(velocity.x - actualMovement);
					if(!actor.crouching) {
						BoundingBox box = actor.GetCrouchingBoundingBoxAt(actor.body.pixelPosition);
						box.position += new Vector2Int(remainderPixelGridX, 0);
						if(!actor.body.OverlapsAt(box, results, actor.solidFilter)) {
							actor.Crouch();
							actor.body.MoveDir(Axes.Horizontal, actor.body.FromPixelGrid(remainderPixelGridX), collisions);
							if(collisions.Count == 0) return;
						}
					}

					// Only dashes and momentum get corner correction. In this loop, top is the
					// lowest underside among solid colliders, and bottom is the highest top
					// surface, with botBody as its body.
					int cornerCorrection = 0;
					if(modifier == modifiers.dash || Mathf.Abs(extraVelocity.x) > 0.01f) {
						int top = int.MaxValue;
						int bottom = int.MinValue;
						Body botBody = null;
						bool rising = false;
						for(int i = 0; i < collisions.Count; i++) {
							Body e = collisions[i];
							if(e.type == Body.Types.Solid) {
								rising = true;
								BoundingBox bb = e.boundingBox;
								top = Mathf.Min(top, bb.GetEdge(Axes.Vertical, -1));
								if(bb.GetEdge(Axes.Vertical, 1) > bottom) {
									bottom = bb.GetEdge(Axes.Vertical, 1);
									botBody = e;
								}
							}
						}

						// Example: correctionUp measures slipping under and correctionDown
						// stepping up. A ledge 20 pixels above the feet, 3 frames after a dash, is
						// within 26, so the correction becomes +20 unless slipping under is
						// shorter.
						if(botBody.cornerCorrection) {
							if(rising) {
								int cornerCorrectionThreshhold = 16;
								if(Utilities.frameCount - actor.lastDashFrame < 5) cornerCorrectionThreshhold += 10;
								int correctionUp = Mathf.Abs(top - actor.body.boundingBox.top);
								int correctionDown = Mathf.Abs(bottom - actor.body.boundingBox.bottom);
								if(correctionUp <= 16 || correctionDown <= cornerCorrectionThreshhold) {
									cornerCorrection = correctionUp < correctionDown ? -correctionUp : correctionDown;
								}
								// An airborne actor moving forward into a ledge too high to step
								// onto, but at most 28 pixels up, grabs it if the space just above
								// it is free. The body is placed with its feet 24 pixels below the
								// ledge top.
								if(!grounded && correctionDown > cornerCorrectionThreshhold && (int)Mathf.Sign(actualMovement) == actor.direction && correctionDown <= 28) {
									BoundingBox bb = new BoundingBox(new Vector2Int(actor.body.pixelPosition.x + actor.direction, bottom + 4), new Vector2Int(actor.body.boundingBox.halfSize.x, 4));
									if(!actor.body.OverlapsAt(bb, results)) {
										if(actor.body.TryMoveToPixelGrid(actor.body.pixelPosition.x, bottom - 24)) {
											actor.crouching = false;
											actor.states.regular.modifier = null;
											actor.SetState(actor.states.hanging);
											actor.hangingOn = botBody;
										}
									}
								}
							}
						}
					}

					// A ledge grab above already switched state, so nothing else here may run.
					if(actor.state != actor.states.regular) return;

					// The correction moves vertically first, then covers the blocked horizontal
					// distance. If it fails, the modifier and all horizontal speed are dropped.
					if(cornerCorrection != 0 && remainderPixelGridX != 0) {
						if(actor.body.TryMovePixelGridVerticalFirst(remainderPixelGridX, cornerCorrection)) {
							cornerCorrectedAlready = true;
							// A step up while carried upward by momentum refills the double jump.
							// The dash is refilled too unless the actor hung within 3 frames and
							// the momentum is that fresh. Momentum at most 6 frames old is
							// boosted: x × 1.25 and y × 1.75, for example 0.024 up becomes 0.042.
							// The boost also arms the mega wall jump for 25 frames.
							if(extraVelocity.y >= 0.01f && cornerCorrection > 0) {
								doubleJumped = false;
								int extraFrames = Time.frameCount - extraVelocityFrame;
								if(Time.frameCount - actor.states.hanging.lastHangFrame > 3 || extraFrames > 3) {
									dashDelay = 0;
									if(extraFrames <= 6) {
										extraVelocity.x *= 1.25f;
										extraVelocity.y *= 1.75f;
										for(int i = 0; i < results.Count; i++) {
											results[i].GetComponent<IActivateWhenJumpedAbove>()?.JumpedAbove();
										}
										actor.cornerBoosterCountDown = 25;
										actor.cornerBoostedThisFrame = true;
										BackgroundFlash.instance.Show(0.5f);
									}
								}
							}
						} else {
							modifier = null;
							this.velocity.x = 0;
							extraVelocity.x = 0;
						}
					} else {
						// With no correction, hard momentum (0.072 or more) arms the 14-frame
						// wall-jump window before being zeroed. A modifier handles the hit itself.
						if(Mathf.Abs(extraVelocity.x) >= 0.072f) {
							actor.wavedIntoWallCountDown = 14;
							actor.wavedIntoWallDirection = actor.direction;
						}
						extraVelocity.x = 0;
						if(modifier != null) {
							modifier.HitHorizontal();
						} else {
							// Grounded and pushing toward a low ledge: the top probe is clear, the
							// bottom probe is blocked, and a crouch box 14 ahead and 16 up fits,
							// so the actor climbs over it.
							if(grounded && actor.canClimb && ((actor.direction == 1 && actor.rightButton) || (actor.direction == -1 && actor.leftButton))) {
								if(!actor.climbOverCheckTop.Overlaps(results, actor.solidFilter) && actor.climbOverCheckBottom.Overlaps(results, actor.solidFilter) && !actor.body.OverlapsAt(actor.GetCrouchingBoundingBoxAt(actor.body.pixelPosition + new Vector2Int(14 * actor.direction, 16)), results, actor.solidFilter)) {
									velocity.y = 0;
									// A threat at the landing spot holds the climb for up to six
									// frames of pushing, then the climb goes ahead.
									if(!actor.states.hanging.SafeToClimb(-8) && safetyDelay <= 5) {
										safetyDelay++;
										pushing = true;
									} else {
										actor.SetState(actor.states.climbing);
										actor.states.climbing.offset = new Vector2Int(0, -8);
									}
								} else {
									pushing = true;
									this.velocity.x = 0;
									extraVelocity.x = 0;
								}
							} else {
								pushing = true;
								this.velocity.x = 0;
								extraVelocity.x = 0;
							}
						}
					}
				}
				// safetyDelay only adds up over consecutive pushing frames.
				if(!pushing) safetyDelay = 0;
			}

			/// <summary>
			/// frameVelocity comes from Utilities.GetFrameVelocity using this and the previous
			/// frame's speed. The pixel distance actually moved feeds CheckHang, so a fall can snap
			/// to a ledge before grounding is worked out.
			/// </summary>
			void HandleVerticalMovement(Vector2 velocity) {
				if(actor.state != actor.states.regular) return;
				float frameVelocity = Utilities.GetFrameVelocity(velocity.y, prevVelocity.y, actor.speedModifier);
				float actualMovement = actor.body.MoveDir(Axes.Vertical, frameVelocity, collisions);
				int remainderPixelGridY = actor.body.ToPixelGrid(actualMovement);
				actor.grazedWith = null;
				if(remainderPixelGridY < 0 && CheckHang(remainderPixelGridY)) {
					actor.crouching = false;
					actor.states.regular.modifier = null;
					actor.SetState(actor.states.hanging);
					return;
				}

				// grounded is recomputed from scratch each frame. standingOn receives every
				// collider hit, including ceilings.
				grounded = false;
				coyoteCountDown -= Utilities.deltaTime;
				standingOn.Clear();

				if(collisions.Count > 0) {
					bool rising = false;
					for(int i = 0; i < collisions.Count; i++) {
						Body e = collisions[i];
						standingOn.Add(e);
					}

					int cornerCorrection = 0;
					// When rising, only Solid colliders stop the actor. In this loop, top holds
					// the leftmost left edge and bottom the rightmost right edge of those solids.
					if(velocity.y > 0) {
						actor.bumpedHeadThisFrame = true;
						int top = int.MaxValue;
						int bottom = int.MinValue;
						for(int i = 0; i < collisions.Count; i++) {
							Body e = collisions[i];
							if(e.type == Body.Types.Solid) {
								rising = true;
								top = Mathf.Min(top, e.boundingBox.GetEdge(Axes.Horizontal, -1));
								bottom = Mathf.Max(bottom, e.boundingBox.GetEdge(Axes.Horizontal, 1));
							}
						}
						if(rising) {
							extraVelocity.y *= 0.75f;
							// Pressing forward while bumping a ceiling looks for a crouch-height
							// gap 2 pixels ahead that a standing box cannot enter. If found, the
							// actor crouches, rises by the height difference, moves 2 forward and
							// 2 down.
							BoundingBox crouchCheck = actor.GetCrouchingBoundingBoxAt(actor.body.pixelPosition + new Vector2Int(2 * actor.direction, actor.body.ToPixelGrid(actor.normalHeight - actor.crouchingHeight)));
							BoundingBox normalCheck = actor.GetNormalBoundingBoxAt(actor.body.pixelPosition + new Vector2Int(2 * actor.direction, 0));
							if(actor.direction == 1 && actor.rightButton || actor.direction == -1 && actor.leftButton) {
								if(!actor.body.OverlapsAt(crouchCheck, results, actor.solidFilter) && actor.body.OverlapsAt(normalCheck, results, actor.solidFilter)) {
									actor.Crouch();
									actor.body.MoveDir(Axes.Vertical, actor.normalHeight - actor.crouchingHeight, null);
									actor.body.MoveDir(Axes.Horizontal, actor.body.FromPixelGrid(2 * actor.direction), null);
									actor.body.MoveDir(Axes.Vertical, actor.body.FromPixelGrid(-2), null);
									velocity.y = 0;
								}
							}
							// Example: a block whose left edge is 4 pixels left of the actor's
							// right edge gives correctionLeft 4 ≤ 6, so the actor shifts 4 left
							// around the corner. Within 10 frames of a rail hang the allowance
							// widens to 20 toward the held direction, or 16 on both sides.
							int correctionLeft = Mathf.Abs(top - actor.body.boundingBox.right);
							int correctionRight = Mathf.Abs(bottom - actor.body.boundingBox.left);
							int leftCornerCorrectOffset = 6;
							int rightCornerCorrectOffset = 6;
							if(Utilities.frameCount - actor.states.railHanging.lastRailHangFrame < 10) {
								if(actor.leftButton) {
									leftCornerCorrectOffset = 20;
									rightCornerCorrectOffset = 6;
								} else if(actor.rightButton) {
									rightCornerCorrectOffset = 20;
									leftCornerCorrectOffset = 6;
								} else {
									rightCornerCorrectOffset = 16;
									leftCornerCorrectOffset = 16;
								}
							}
							if(correctionLeft <= leftCornerCorrectOffset || correctionRight <= rightCornerCorrectOffset) {
								cornerCorrection = correctionLeft < correctionRight ? -correctionLeft : correctionRight;
							}
						}
					} else {
						rising = true; //If you aren't moving up, you're always grounded.
					}

					if(rising) {
						// On landing, a speed of -0.02 keeps the body pressed into the ground.
						// balancing is set when the front probe finds no support.
						if(velocity.y <= 0) {
							this.velocity.y = -0.02f;
							grounded = true;
							if(actor.balanceCheckFront != null) {
								balancing = !actor.balanceCheckFront.Overlaps(results, actor.solidFilter);
							}
							coyoteCountDown = 0.085f;
							doubleJumped = false;
						} else {
							// The unfinished upward distance is moved horizontally first by the
							// corner correction, unless horizontal movement already corrected this
							// frame. Otherwise the rise stops.
							int remainderY = actor.body.ToPixelGrid(velocity.y - actualMovement);
							if(cornerCorrection != 0 && remainderY > 0 && !cornerCorrectedAlready) {
								if(!actor.body.TryMovePixelGridHorizontalFirst(cornerCorrection, remainderY)) {
									this.velocity.y = 0;
								}
							} else {
								this.velocity.y = 0;
							}
						}
					}
				}
				// Nearly still with solid ground 1 pixel below also counts as grounded, so the
				// actor stays grounded while not actually moving into the floor.
				if(!grounded && velocity.y <= 0 && velocity.y >= -0.01f && actor.body.CollideAt(actor.body.pixelPosition + new Vector2Int(0, -1), Vector2Int.down, collisions, actor.solidFilter)) {
					grounded = true;
				}
			}

			//Should be called before actual movement!
			public bool CheckHang(int moved) {
				if(!actor.canClimb) return false;
				Box box = actor.hangCheck;
				Vector2Int pos = box.pixelPosition;
				if(!grounded && moved <= 0) {
					moved -= 4;
				}
				int dir = (int)Mathf.Sign(moved);
				pos.y -= moved;
				if(box.OverlapsAt(pos, results, actor.climbFilter)) return false;
				for(int i = 0; i < Mathf.Abs(moved); i++) {
					pos.y += dir;
					if(box.OverlapsAt(pos, results, actor.climbFilter)) {
						int error = -(moved - (i * dir));
						Vector2Int p2 = actor.body.pixelPosition;
						p2.y += error;

						//Check if hitbox moved will overlap wall
						Body hangingOn = results[0];
						// The grab fails if the adjusted body would overlap anything under
						// climbFilter.
						if(actor.body.OverlapsAt(p2, results, actor.climbFilter)) return false;

						// Holding down grazes past the ledge instead of grabbing it. The dash and
						// double jump are refilled, and the graze event fires at most every 10
						// frames and not within 6 frames of a hang.
						if(actor.downButton) {
							actor.states.regular.dashDelay = 0;
							actor.states.regular.doubleJumped = false;
							if(Time.frameCount - actor.lastGrazeFrame >= 10 && Time.frameCount - actor.states.hanging.lastHangFrame >= 6) {
								actor.grazedThisFrame = true;
								actor.lastGrazeFrame = Time.frameCount;
							}
							actor.grazedWith = hangingOn;
							return false;
						}
						actor.body.pixelPosition = p2;
						actor.hangingOn = hangingOn;
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The timeline runs a 0.13 s drive at full speed, with normal velocity zeroed, then a 0.2
		/// s blend back, ending at 0.33 s. The direction can flip during the first 0.067 s. Holding
		/// down after downDisabledCounter frames ages the dash 1.5 times as fast and bends it
		/// downward.
		/// </summary>
		public class DashModifier : VelocityModifierBase {
			public int dir;
			public float timer;
			private float maxSpeed = 0.1f;
			private float dashTime = 0.13f;
			private float returnTime = 0.2f;
			public float speed;
			public int lastDashFrame;
			internal bool retryDashOnDirectionChange;
			public bool changedDir;
			public BoundingBox boundingBoxWouldBeAt;

			public DashModifier(PlatformActor actor) : base(actor) {

			}

			/// <summary>
			/// Lerp clamps its factor, so x is the full 0.1 × dir up to a timer of 0.18, half at
			/// 0.21 and zero from 0.24. y is always 0.024.
			/// </summary>
			public override void Cancel() {
				actor.states.regular.extraVelocityFrame = Time.frameCount;
				actor.states.regular.extraVelocity = new Vector2(Mathf.Lerp(0.1f * dir, 0, (timer - 0.18f) / 0.06f), 0.024f);
				// Example: a very early cancel gives (0.11, 0.0264). At a timer of 0.12 the later
				// factor is 0.75 × 0.75, giving (0.05625, 0.0135).
				if(timer < 0.06f) {
					actor.states.regular.extraVelocity *= 1.1f;
				}
				if(timer >= 0.1f) {
					actor.states.regular.extraVelocity *= Mathf.Lerp(1, 0.5f, (timer - 0.08f) / 0.08f) * 0.75f;
				}
				actor.states.regular.modifier = null;
			}

			/// <summary>
			/// Hitting a wall ends the dash, opens an 8-frame window in which a double jump becomes
			/// a dash cancel, and allows a retry on direction change if the hit came within the
			/// first 0.06 s.
			/// </summary>
			public override void HitHorizontal() {
				actor.states.regular.modifier = null;
				actor.turnJumpIntoWaveCountDown = 8;
				retryDashOnDirectionChange = timer <= 0.06f;
			}

			public override void HitVertical() {

			}

			public bool dampen;

			/// <summary>
			/// Zeroes both velocities so the dash starts from rest. The first dash after firstDash
			/// is set waits 20 frames before down can bend it, and later dashes wait 5.
			/// </summary>
			public override void Activate() {
				retryDashOnDirectionChange = false;
				actor.dashedThisFrame = true;
				actor.lastDashFrame = Utilities.frameCount;
				actor.states.regular.velocity = Vector2.zero;
				actor.states.regular.extraVelocity = Vector2.zero;
				dir = actor.direction;
				CameraManager.instance.Rumble(dir * 0.1f, 0.1f);
				timer = 0;
				TimeManager.FreezeTime(2);
				ShockwaveManager.instance.DoShockWave("Dash", actor.transform.position);
				actor.dashParticles.gameObject.SetActive(true);
				actor.dashParticles.Play();
				dampen = false;
				downSpeed = 0;
				if(firstDash) {
					firstDash = false;
					downDisabledCounter = 20;
				} else {
					downDisabledCounter = 5;
				}
			}

			float downSpeed;

			internal bool firstDash;
			internal int downDisabledCounter;

			public override Vector2 Modify(Vector2 vel) {
				// Refreshed on every active frame. The direction setter's 4-frame retry window
				// counts from here.
				lastDashFrame = Time.frameCount;
				timer += Utilities.deltaTime;
				if(downDisabledCounter > 0)
					downDisabledCounter--;

				changedDir = false;
				if(timer <= 0.067f && actor.direction != dir) {
					changedDir = true;
					dir = actor.direction;
					actor.states.regular.dashDelay = 0.075f;
				}

				if(timer <= 0.05) {
					speed = Mathf.Lerp(0, maxSpeed, timer / 0.05f);
					speed = maxSpeed;
				} else {
					speed = maxSpeed;
				}

				float duration = dashTime + returnTime;
				if(timer >= duration) {
					actor.states.regular.modifier = null;
					return vel;
				}
				// During the drive phase the base velocity is zeroed every frame, so gravity
				// cannot build up under the dash.
				if(timer <= dashTime) {
					actor.states.regular.velocity = vel = Vector2.zero;
				}
				Vector2 target = new Vector2(speed * dir, 0);
				// On a flip, the box is shifted against 1.5 times the blended velocity and stored
				// in boundingBoxWouldBeAt for outside readers.
				if(changedDir) {
					BoundingBox bb = actor.body.boundingBox;
					Vector2 n  = Vector2.Lerp(vel, target, dashLerpAmount);
					n.x *= 1.5f;
					Vector2Int shift = actor.body.environment.ToPixelGrid(n);
					shift.x = -shift.x;
					bb.position += shift;
					boundingBoxWouldBeAt = bb;
				}
				dampen = false;
				// Example: downSpeed moves 0.005 per frame toward -0.04, reaching it in 8 frames,
				// and falls back at 0.01 per frame once released.
				if(actor.downButton && downDisabledCounter <= 0) {
					timer += Utilities.deltaTime / 2f;
					downSpeed = downSpeed.Approach(-0.04f, 0.005f);
				} else {
					downSpeed = downSpeed.Approach(0, 0.01f);
				}
				target.y = downSpeed;

				return Vector2.Lerp(vel, target, dashLerpAmount);
			}

			/// <summary>
			/// The value is above 1 before 0.13 s, and Lerp clamps it there. It is 0.5 at 0.23 s
			/// and 0 at 0.33 s, which blends the result from the dash target back to the normal
			/// velocity.
			/// </summary>
			public float dashLerpAmount => 1 - ((timer - dashTime) / returnTime);
		}

		public class WallJumpModifier : VelocityModifierBase {
			int dir;
			float timer;

			public WallJumpModifier(PlatformActor actor) : base(actor) {

			}

			public override void Cancel() {
				actor.states.regular.modifier = null;
			}

			public override void HitHorizontal() {
				actor.states.regular.modifier = null;
			}

			public override void HitVertical() {
				timer += 0.1f;
			}

			public override void Activate() {
				dir = actor.direction;
				actor.states.regular.velocity.y = actor.jumpStrength;
				actor.states.regular.doubleJumped = false;
				timer = 0;
			}

			public override Vector2 Modify(Vector2 vel) {
				float duration = 0.4f;
				timer += Utilities.deltaTime;
				if(timer >= duration) {
					actor.states.regular.modifier = null;
				}

				return new Vector2(Mathf.Lerp(-dir * 0.04f, vel.x, timer / duration), vel.y);
			}
		}

		/// <summary>
		/// Sets an upward speed and forces the x speed away from the wall (-dir × 0.05), blending
		/// back to normal over 0.35 s.
		/// </summary>
		public class BounceModifier : VelocityModifierBase {
			public int dir;
			float timer;
			int frames;
			float bounce;
			bool canBecomeWallJump;

			public BounceModifier(PlatformActor actor, float bounce, bool canBecomeWallJump) : base(actor) {
				this.bounce = bounce;
				this.canBecomeWallJump = canBecomeWallJump;
			}

			/// <summary>
			/// The remaining push becomes decaying momentum. Example: at 0.175 s, x is -dir ×
			/// 0.025. A chaining bounce with jump held within 8 frames calls WallJump without
			/// allowRegular, which only fires while the corner booster is armed.
			/// </summary>
			public override void Cancel() {
				actor.states.regular.extraVelocity = new Vector2(Mathf.Lerp(0.05f * -dir, 0, timer / 0.35f), 0);
				actor.states.regular.modifier = null;
				if(canBecomeWallJump && actor.jumpButton && frames <= 8) {
					actor.states.regular.WallJump(dir, false);
				}
			}

			public override void HitHorizontal() {
				actor.states.regular.modifier = null;
			}

			public override void HitVertical() {
				timer += 0.1f;
			}

			public override void Activate() {
				dir = actor.direction;
				actor.states.regular.extraVelocity = Vector2.zero;
				actor.states.regular.velocity.y = bounce;
				actor.states.regular.doubleJumped = false;
				timer = 0;
				frames = 0;
			}

			public override Vector2 Modify(Vector2 vel) {
				float duration = 0.35f;
				timer += Utilities.deltaTime;
				if(timer >= duration) {
					actor.states.regular.modifier = null;
				}
				frames++;
				// Example: at 0.175 s the factor is 0.5, halfway between -dir × 0.05 and the
				// normal x speed.
				return new Vector2(Mathf.Lerp(-dir * 0.05f, vel.x, timer / duration), vel.y);
			}
		}

		public class SideJumpModifier : VelocityModifierBase {
			public int dir;
			float timer;

			public SideJumpModifier(PlatformActor actor) : base(actor) {

			}

			public override void Cancel() {
				actor.states.regular.modifier = null;
			}

			public override void HitHorizontal() {
				actor.states.regular.modifier = null;
			}

			public override void HitVertical() {
				timer += 0.1f;
			}

			public override void Activate() {
				dir = actor.direction;
				actor.states.regular.extraVelocity = Vector2.zero;
				timer = 0;
			}

			/// <summary>
			/// x blends from dir × 0.05 and y holds 0.02 for 0.1 s before blending back. Releasing
			/// the button toward dir hands the current result to the base velocity and ends the
			/// modifier.
			/// </summary>
			public override Vector2 Modify(Vector2 vel) {
				float duration = 0.35f;
				timer += Utilities.deltaTime;
				if(timer >= duration) {
					actor.states.regular.modifier = null;
				}

				Vector2 target = new Vector2(Mathf.Lerp(dir * 0.05f, vel.x, timer / duration), Mathf.Lerp(0.02f, vel.y, (timer - 0.1f) / (duration - 0.1f)));
				if(dir == 1 && !actor.rightButton || dir == -1 && !actor.leftButton) {
					actor.states.regular.velocity = target;
					actor.states.regular.modifier = null;
				}
				return target;
			}
		}

		/// <summary>
		/// Launches at 0.093 and blocks dashing for 4 frames. x starts at 0 and regains normal
		/// control over 0.3 s. A cancelling jump is reported as a double jump.
		/// </summary>
		public class BounceUpModifier : VelocityModifierBase {
			float timer;

			public BounceUpModifier(PlatformActor actor) : base(actor) {
			}

			public override void Cancel() {
				actor.states.regular.modifier = null;
				actor.doubleJumpedThisFrame = true;
			}

			public override void HitHorizontal() {
				actor.states.regular.modifier = null;
			}

			public override void HitVertical() {
				timer += 0.1f;
			}

			public override void Activate() {
				actor.states.regular.velocity.y = 0.093f;
				actor.states.regular.doubleJumped = false;
				actor.states.regular.cantDashUntilFrame = Utilities.frameCount + 4;
				timer = 0;
			}

			public override Vector2 Modify(Vector2 vel) {
				float duration = 0.3f;
				timer += Utilities.deltaTime;
				if(timer >= duration) {
					actor.states.regular.modifier = null;
				}

				return new Vector2(Mathf.Lerp(0, vel.x, timer / duration), vel.y);
			}
		}

		public class StateHanging : StateBase {
			float timer;
			public List<Body> results = new List<Body>();
			List<Box> boxResults = new List<Box>();
			public int lastHangFrame;
			bool canClimbIntoSpikes;

			public StateHanging(PlatformActor actor) : base(actor) {
			}

			/// <summary>
			/// Nudges the body 0.08 toward the wall so it stays in contact. If the button toward
			/// the wall was already held on entry, canClimbIntoSpikes stays false until it is
			/// released, so that held press never climbs into a threat.
			/// </summary>
			public override void Enter(StateBase prevState) {
				timer = 0;
				actor.body.MoveDir(Axes.Horizontal, actor.direction * 0.08f);
				if(prevState != this) {
					actor.hangThisFrame = true;
				}
				safetyDelay = 0;
				lastHangFrame = Time.frameCount;
				canClimbIntoSpikes = (actor.direction != -1 || !actor.leftButton) && !(actor.direction == 1 && actor.rightButton);
			}

			internal int safetyDelay;

			/// <summary>
			/// Priority order: dash, jump, let go, climb (toward the wall, after 0.12 s of
			/// hanging), then side jump (away from the wall). Losing the ledge drops to the regular
			/// state first.
			/// </summary>
			public override void Update() {
				if(!StillHanging()) {
					actor.SetState(actor.states.regular);
					return;
				}

				lastHangFrame = Time.frameCount;

				if(actor.dashButton && State.Current.buffer.dashEnabled) {
					Dash();
				} else if(actor.jumpButton) {
					JumpUp();
				} else if(actor.downButton) {
					LetGo();
				} else if(actor.direction == 1 && actor.rightButton && timer >= 0.12f) {
					Climb();
				} else if(actor.direction == -1 && actor.leftButton && timer >= 0.12f) {
					Climb();
				} else if(actor.direction == 1 && actor.leftButton) {
					SideJump();
				} else if(actor.direction == -1 && actor.rightButton) {
					SideJump();
				} else {
					safetyDelay = 0;
				}

				if((actor.direction != -1 || !actor.leftButton) && !(actor.direction == 1 && actor.rightButton)) {
					canClimbIntoSpikes = true;
				}

				timer += Utilities.deltaTime;
			}

			/// <summary>
			/// The state changes first because Enter zeroes velocity. The 0.14 lift clears the
			/// ledge before the dash starts.
			/// </summary>
			void Dash() {
				actor.SetState(actor.states.regular);
				actor.body.MoveDir(Axes.Vertical, 0.14F);
				actor.states.regular.ActivateModifier(actor.states.regular.modifiers.dash);
				actor.states.regular.turnDoubleJumpIntoJumpCountdown = 0.05f;
				actor.states.regular.dashDelay = 0.075f;
			}

			/// <summary>
			/// Searches sectors 32 pixels around hangCheck for bodies whose side edge touches the
			/// actor's front edge exactly. Among those whose top moved from at or below the probe's
			/// bottom to at or above it this frame, it keeps the highest. A rising ledge lifts the
			/// actor by the difference, and fails the hang if that move is blocked.
			/// </summary>
			bool StillHanging() {
				BoundingBox bb = actor.hangCheck.boundingBox;
				BoundingBox p = actor.body.boundingBox;
				Environment environment = actor.body.environment;
				int minSectorX = Mathf.FloorToInt((bb.left - 32f) / environment.sectorSizePixelGrid);
				int maxSectorX = Mathf.FloorToInt((bb.right + 32f) / environment.sectorSizePixelGrid);
				int minSectorY = Mathf.FloorToInt((bb.bottom - 32f) / environment.sectorSizePixelGrid);
				int maxSectorY = Mathf.FloorToInt((bb.top + 32f) / environment.sectorSizePixelGrid);
				Body top = null;
				for(int x = minSectorX; x <= maxSectorX; x++) {
					for(int y = minSectorY; y <= maxSectorY; y++) {
						Environment.Sector sector = environment.GetSector(x, y);
						for(int i = 0; i < sector.boxes.Count; i++) {
							Box box = sector.boxes[i];
							if(box == actor.body) continue;
							if(!(box is Body)) continue;
							if(actor.direction == 1) {
								if(box.boundingBox.left != p.right) continue;
							} else if(actor.direction == -1) {
								if(box.boundingBox.right != p.left) continue;
							}
							Body body = box as Body;
							if(body.prevBox.top <= bb.bottom && body.boundingBox.top >= bb.bottom) {
								if(top == null || body.boundingBox.top >= top.boundingBox.top) {
									top = body;
								}
							}
						}
					}
				}
				if(top != null) {
					int delta = top.boundingBox.top - bb.bottom;
					if(delta > 0 && !actor.body.TryMovePixelGridVerticalFirst(0, delta)) {
						return false;
					}
				} else {
					return false;
				}

				// The hang fails if the probe itself is now inside something. The body 1 pixel
				// below the probe becomes the new hangingOn.
				if(actor.hangCheck.Overlaps(results, actor.climbFilter)) return false;
				if(actor.hangCheck.OverlapsAt(actor.hangCheck.pixelPosition + new Vector2Int(0, -1), results, actor.climbFilter)) {
					actor.hangingOn = results[0];
				}

				return true;
			}

			/// <summary>
			/// An 8 by 8 pixel box 12 ahead and 28 + offset up. Any threat to this actor inside it
			/// fails the check.
			/// </summary>
			public bool SafeToClimb(int offset = 0) {
				BoundingBox bb = new BoundingBox(actor.body.pixelPosition + new Vector2Int(actor.direction * 12, 28 + offset), new Vector2Int(4, 4));
				if(actor.body.environment.Overlap(bb, boxResults)) {
					for(int i = 0; i < boxResults.Count; i++) {
						Box box = boxResults[i];
						IThreat threat = box.GetComponent<IThreat>();
						if(threat != null && threat.IsThreatTo(actor)) {
							return false;
						}
					}
				}
				return true;
			}

			/// <summary>
			/// LetGo sets requireDownRelease after SetState, because Enter clears it. The starting
			/// speed is a single frame of gravity, with a 0.1 drop to leave the ledge.
			/// </summary>
			void LetGo() {
				actor.SetState(actor.states.regular);
				actor.states.regular.velocity.y = actor.gravity;
				actor.body.MoveDir(Axes.Vertical, -0.1f);
				actor.downDelay = 0.25f;
				actor.gravityDampTimer = 0.5f;
				actor.requireDownRelease = true;
			}

			/// <summary>
			/// Jumps away from the wall at 0.045 with 0.02 of outward momentum, turns around, and
			/// gives 0.1 s in which an air jump becomes a full jump.
			/// </summary>
			void SideJump() {
				actor.SetState(actor.states.regular);
				actor.states.regular.velocity.y = actor.sideJumpStrength;
				actor.states.regular.extraVelocity.x = -actor.direction * 0.02f;
				actor.direction *= -1;
				actor.jumpedThisFrame = true;
				actor.states.regular.turnDoubleJumpIntoJumpCountdown = 0.1f;
			}

			void JumpUp() {
				actor.SetState(actor.states.regular);
				actor.states.regular.velocity.y = actor.JumpStrengthAssist;
				actor.jumpedThisFrame = true;


			}

			void Climb() {
				// No climb if the body would overlap something 14 ahead and 24 up.
				if(actor.body.OverlapsAt(actor.body.pixelPosition + new Vector2Int(14 * actor.direction, 24), results, actor.climbFilter)) return;

				// Without canClimbIntoSpikes the delay never grows, so the climb keeps being
				// refused while the entry press is held.
				if(!SafeToClimb() && safetyDelay <= 5) {
					if(canClimbIntoSpikes) safetyDelay++;
					return;
				}

				actor.SetState(actor.states.climbing);
			}
		}

		public class StateRailHanging : StateBase {
			List<Body> results = new List<Body>();
			public float vel;
			internal ClimbRail climbRail;
			float leftOverMomentum;
			public int lastRailHangFrame;
			bool snap;
			internal bool moving;

			public StateRailHanging(PlatformActor actor) : base(actor) {
			}

			/// <summary>
			/// Momentum is carried onto the rail at 75%. Example: at full dash speed, 0.1 × dir ×
			/// 0.75 × 1 = 0.075. A carried grab snaps the feet 30 pixels below the rail's bottom
			/// edge at once.
			/// </summary>
			public override void Enter(StateBase prevState) {
				snap = false;
				moving = false;
				leftOverMomentum = 0;
				if(prevState == actor.states.regular) {
					if(actor.states.regular.modifier == actor.states.regular.modifiers.dash) {
						leftOverMomentum = actor.states.regular.modifiers.dash.speed * actor.states.regular.modifiers.dash.dir * 0.75f * actor.states.regular.modifiers.dash.dashLerpAmount;
						snap = true;
					} else if(actor.states.regular.extraVelocity.x != 0) {
						leftOverMomentum = actor.states.regular.extraVelocity.x * 0.75f;
						snap = true;
					}
				}
				if(snap) {
					int target = climbRail.box.boundingBox.GetEdge(Axes.Vertical, -1) - 30;
					actor.body.MoveDir(Axes.Vertical, actor.body.FromPixelGrid(target - actor.body.pixelPosition.y), results);
					snap = false;
				}
				actor.states.regular.velocity = Vector2.zero;
				actor.states.regular.extraVelocity = Vector2.zero;
			}


			/// <summary>
			/// A dash buffered in the regular state fires at once and blocks re-grabbing for 0.15
			/// s. Otherwise the rail gives a slow shuffle (0.02 cap) plus decaying momentum, and
			/// eases toward the hang height by 0.02, or 0.01 within a pixel.
			/// </summary>
			public override void Update() {
				lastRailHangFrame = Utilities.frameCount;
				if(actor.states.regular.bufferedDash > 0) {
					actor.states.regular.bufferedDash = 0;
					actor.railHangDisabled = 0.15f;
					Dash();
					return;
				}

				if(actor.leftButton) {
					HandleInputHorizontal(-1);
					moving = true;
				} else if(actor.rightButton) {
					HandleInputHorizontal(1);
					moving = true;
				} else {
					vel = vel.Approach(0, 0.01f);
					moving = false;
				}
				leftOverMomentum = leftOverMomentum.Approach(0, 0.01f);
				actor.body.MoveDir(Axes.Horizontal, vel + leftOverMomentum, results);

				int target = climbRail.box.boundingBox.GetEdge(Axes.Vertical, -1) - 30;
				if(snap) {
					actor.body.MoveDir(Axes.Vertical, actor.body.FromPixelGrid(target - actor.body.pixelPosition.y), results);
				} else  if(actor.body.pixelPosition.y > target) {
					if(Mathf.Abs(actor.body.pixelPosition.y - target) > 1) {
						actor.body.MoveDir(Axes.Vertical, -0.02f, results);
					} else {
						actor.body.MoveDir(Axes.Vertical, -0.01f, results);
					}
				}else  if(actor.body.pixelPosition.y < target) {
					if(Mathf.Abs(actor.body.pixelPosition.y - target) > 1) {
						actor.body.MoveDir(Axes.Vertical, 0.02f, results);
					} else {
						actor.body.MoveDir(Axes.Vertical, 0.01f, results);
					}
				}

				// Checked after moving, so sliding off the rail or into a blocked spot drops the
				// actor.
				if(!CanHang(climbRail)) {
					actor.SetState(actor.states.regular);
					return;
				}

				if(actor.jumpButton) {
					actor.SetState(actor.states.regular);
					actor.states.regular.grounded = false;
					actor.states.regular.velocity.y = actor.JumpStrengthAssist;
					actor.jumpedThisFrame = true;
				} else if(actor.downButton && !actor.requireDownRelease) {
					// Zeroing the frame stops the post-rail helpers, such as the late jump, the
					// dash lift and the wider corner correction, after a deliberate drop.
					lastRailHangFrame = 0;
					actor.SetState(actor.states.regular);
					actor.railHangDisabled = 0.2f;
					actor.downDelay = 0.25f;
					actor.gravityDampTimer = 0.5f;
				}

				// Checked after a jump or drop, so a dash pressed on the same frame still fires
				// from the regular state.
				if(actor.dashButton&& State.Current.buffer.dashEnabled) {
					Dash();
				}
			}

			void Dash() {
				actor.body.MoveDir(Axes.Vertical, 0.16f);
				actor.SetState(actor.states.regular);
				actor.states.regular.ActivateModifier(actor.states.regular.modifiers.dash);
				actor.states.regular.dashDelay = 0.075f;
			}

			void HandleInputHorizontal(int dir) {
				vel = vel.Approach(dir * 0.02f, 0.01f);
				actor.direction = dir;
			}

			/// <summary>
			/// The actor must fit 30 pixels below the rail. Ground directly beneath that spot
			/// refuses the hang if any of its bodies did not move this frame, while moving
			/// platforms still allow it.
			/// </summary>
			internal bool CanHang(ClimbRail climbRail) {
				if(!climbRail.isActiveAndEnabled) return false;
				int ceiling = climbRail.box.boundingBox.GetEdge(Axes.Vertical, -1);
				if(actor.body.OverlapsAt(new Vector2Int(actor.body.pixelPosition.x, ceiling - 30), results)) {
					return false;
				}
				if(actor.body.CollideAt(new Vector2Int(actor.body.pixelPosition.x, ceiling - 31), Vector2Int.down, results, actor.solidFilter)) {
					for(int i = 0; i < results.Count; i++) {
						if(results[i].delta == Vector2Int.zero) {
							return false;
						}
					}
				}
				return true;
			}
		}

		public class StateClimbing : StateBase {
			public StateClimbing(PlatformActor actor) : base(actor) {
			}

			internal Vector2Int offset = default;
			List<Body> results = new List<Body>();
			int frameCounter;

			public override void Enter(StateBase prevState) {
				if(prevState == actor.states.hanging) {
					actor.climbingOn = actor.hangingOn;
				}
				offset = new Vector2Int(0, 0);
				frameCounter = 0;
				if(prevState != this) {
					actor.climbThisFrame = true;
				}
			}

			/// <summary>
			/// A dash scans up to 24 pixels upward for the first crouch-height spot 1 pixel ahead
			/// that is clear, moves there, then dashes.
			/// </summary>
			public override void Update() {
				if(actor.dashButton && State.Current.buffer.dashEnabled) {
					actor.SetState(actor.states.regular);

					int bestYOffset = -1;
					for(int i = 0; i <= 24; i++) {
						BoundingBox bb = actor.GetCrouchingBoundingBoxAt(actor.body.pixelPosition + new Vector2Int(actor.direction, i));
						actor.body.OverlapsAt(bb, results, actor.climbFilter);
						if(results.Count == 0) {
							bestYOffset = i;
							break;
						}
					}
					if(bestYOffset != -1) {
						actor.body.MoveDir(Axes.Vertical, actor.body.FromPixelGrid(bestYOffset));
					}
					actor.states.regular.ActivateModifier(actor.states.regular.modifiers.dash);
					return;
				} else if(actor.jumpButton) {
					if(actor.climbingOn != null) {
						int bottom = actor.body.boundingBox.bottom;
						int top = actor.climbingOn.boundingBox.top;

						int delta = top - bottom;
						if(top > bottom && delta <= 16) {
							actor.body.MoveDir(Axes.Vertical, Mathf.Min(delta, 8) * 0.01f);
						}
					}
					actor.SetState(actor.states.regular);
					actor.states.regular.grounded = false;
					actor.states.regular.velocity.y = actor.JumpStrengthAssist;
					actor.jumpedThisFrame = true;
				}
				frameCounter++;
			}
		}

		public class StateDeath : StateBase {
			public int counter;
			internal DeathMode mode;

			public StateDeath(PlatformActor actor) : base(actor) {
			}

			/// <summary>
			/// Hides the light and adds blood only at a height of 0 or more.
			/// </summary>
			public override void Enter(StateBase prevState) {
				counter = 0;
				actor.lightSource.gameObject.SetActive(false);
				Vector2 bloodPos = actor.body.position + new Vector2(0, 0.16f);
				if(bloodPos.y >= 0) {
					State.Current.AddBloodSplatter(bloodPos);
				}
			}

			/// <summary>
			/// The counter starts at 0, so the actor and body are disabled on the 11th Update after
			/// death.
			/// </summary>
			public override void Update() {
				if(counter++ >= 10) {
					actor.enabled = false;
					actor.body.enabled = false;
					actor.body.Unregister();
				}
			}
		}

		/// <summary>
		/// For the first 0.1 s the body eases toward center, 0.18 lower, then snaps there. After
		/// that it flies along a diagonal, can reverse vertically, and exits on collision either to
		/// the regular state with a dash or to the from-fireball state.
		/// </summary>
		public class StateFireball : StateBase {
			public Vector2Int direction;
			public Vector2 center;
			float speed;
			public float inputDelay;
			int dashBuffer;
			internal bool halted;
			internal bool inputDisabled;
			internal int lastFrame;
			float angle;
			Transform rotationHelper;

			public StateFireball(PlatformActor actor) : base(actor) {
				rotationHelper = new GameObject("FireballRotationHelper").transform;
			}

			public override void Enter(StateBase prevState) {
				inputDelay = 0.1f;
				speed = 0;
				actor.states.regular.doubleJumped = false;
				actor.states.regular.dashDelay = 0;
				// Mathf.Sign(0) is 1, so a zero x faces right.
				actor.direction = (int)Mathf.Sign(direction.x);
				angle = DirToAngle(direction);
				ResizeBody();
				if(!(prevState is StateFireball)) {
					float eulerAngle = 0;
					if(direction == new Vector2Int(1, 1)) {
						eulerAngle = -90; //upright
					} else if(direction == new Vector2Int(1, -1)) {
						eulerAngle = 180; //rightdown
					} else if(direction == new Vector2Int(-1, -1)) {
						eulerAngle = 90; //downleft
					} else if(direction == new Vector2Int(-1, 1)) {
						eulerAngle = 0; //leftup
					}
					actor.fireballBox.transform.eulerAngles = new Vector3(0, 0, eulerAngle);
				}
				requireDashRelease = false;
			}

			internal bool requireDashRelease;

			public float DirToAngle(Vector2 v) {
				// Example: (1, 1) gives 45 - 90 = -45. Rotating the local up by that yields about
				// (0.707, 0.707), which × 1.4142137 gives (1, 1) in Update.
				return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg - 90;
			}

			public override void Update() {
				// The heading turns smoothly by deltaTime × 20 per frame instead of snapping.
				angle = Mathf.LerpAngle(angle, DirToAngle(direction), Utilities.deltaTime * 20);
				rotationHelper.localEulerAngles = new Vector3(0, 0, angle);

				lastFrame = Utilities.frameCount;

				if(requireDashRelease && !actor.dashButtonHold) {
					requireDashRelease = false;
				}

				if(inputDelay > 0) {
					inputDelay -= Utilities.deltaTime;
					if(inputDelay <= 0) {
						Vector2 target = center + new Vector2(0, 0 - 0.18f);
						this.actor.body.position = target;
						this.actor.body.MoveTo(target);
					} else {
						Vector2 pos = Utilities.Approach(this.actor.body.position, center + new Vector2(0, 0 - 0.18f), 0.05f);
						this.actor.body.MoveTo(pos);
						this.actor.body.position = pos;
					}

					return;
				}

				if(inputDelay > 0) {
					inputDelay -= Utilities.deltaTime;
				}
				// Turning means pressing jump, or holding the vertical opposite to the current
				// heading on the stick or d-pad. In the editor, page keys also count.
				bool up = actor.jumpButton;
				if(Application.isEditor) up = (direction.y > 0 && Input.GetKey(KeyCode.PageDown)) || up;
				if(Application.isEditor) up = (direction.y < 0 && Input.GetKey(KeyCode.PageUp)) || up;
				up = up || (direction.y > 0 && (InputManager.GetElementState(GamepadElements.elementId_leftStickDown).pressed || InputManager.GetElementState(GamepadElements.elementId_dPadDown).pressed));
				up = up || (direction.y < 0 && (InputManager.GetElementState(GamepadElements.elementId_leftStickUp).pressed || InputManager.GetElementState(GamepadElements.elementId_dPadUp).pressed));
				if((inputDelay <= 0 && !inputDisabled) && up) {
					Turn();
				}

				if(actor.dashButton) {
					dashBuffer = 6;
				} else {
					dashBuffer--;
				}

				// Holding dash speeds flight to 0.04 instead of 0.03, unless a dash release is
				// still required or input is disabled.
				speed = speed.Approach(!requireDashRelease && actor.dashButtonHold && !inputDisabled ? 0.04f : 0.03f, 0.01f);

				ResizeBody();
				Vector2 movement = rotationHelper.TransformPoint(new Vector2(0f, 1f)) * 1.4142137f;
				// Clearing the remainder stops fractional leftovers from carrying between frames.
				// halted freezes motion until Turn.
				actor.body.remainder = Vector2.zero;
				if(!halted) actor.body.Move(movement * speed * Utilities.fs, horizontal, vertical);
				if(horizontal.Count > 0 || vertical.Count > 0) {
					actor.ResetBody();

					BoundingBox bb = actor.fireballBox.boundingBox;
					BoundingBox p = actor.body.boundingBox;
					Vector2Int moveStep;

					moveStep = default;
					if(movement.x > 0)
						moveStep.x = 1;
					else if(movement.x < 0)
						moveStep.x = -1;

					if(movement.y > 0)
						moveStep.y = 1;
					else if(movement.y < 0)
						moveStep.y = -1;

					// Restores the standing body, then shifts it diagonally back by how far its
					// top or bottom sticks past the fireball box, so the actor lines up with the
					// wall it hit.
					if(vertical.Count > 0) {
						if(movement.y > 0) {
							int delta = p.top - bb.top;
							actor.body.pixelPosition += new Vector2Int(-delta * (int)Mathf.Sign(movement.x), -delta);
						} else if(movement.y < 0) {
							int delta = bb.bottom - p.bottom;
							actor.body.pixelPosition += new Vector2Int(-delta * (int)Mathf.Sign(movement.x), delta);
						}
					}
					// Unsticking tries 1 pixel vertically, then up to 21 steps back along the
					// flight line, then up to 21 steps with the vertical flipped. If all of these
					// fail it pauses the editor and kills the actor.
					if(actor.body.Overlaps(results)) {
						if(movement.y > 0) {
							actor.body.pixelPosition -= new Vector2Int(0, 1);
						} else if(movement.y < 0) {
							actor.body.pixelPosition += new Vector2Int(0, 1);
						}
						if(actor.body.Overlaps(results)) {
							int i = 0;
							Vector2Int stuckPosition = actor.body.pixelPosition;
							while(actor.body.Overlaps(results)) {
								actor.body.pixelPosition -= moveStep;
								if(i++ >= 20) {
									actor.body.pixelPosition = stuckPosition;
									i = 0;
									while(actor.body.Overlaps(results)) {
										Vector2Int flippedStep = moveStep;
										flippedStep.y *= -1;
										actor.body.pixelPosition -= flippedStep;
										if(i++ >= 20) {
											Debug.Log("break " + moveStep);
											Debug.Log(movement.y);
											Debug.Log(moveStep.y);

											Debug.Break();
											actor.Die(PlatformActor.DeathMode.Normal, playerTriggered: true);
											return;
										}
									}
								}
							}
						}
					}

					// Creeps forward along the flight line until touching, at most 9 pixel steps.
					int steps = 0;
					while(!actor.body.OverlapsAt(actor.body.pixelPosition + moveStep, results)) {
						actor.body.pixelPosition += moveStep;
						if(steps++ == 8) {
							break;
						}
					}
					// A dash pressed in the last 6 frames leaves straight into a dash.
					if(dashBuffer > 0) {
						actor.SetState(actor.states.regular);
						actor.states.regular.ActivateModifier(actor.states.regular.modifiers.dash);
						actor.states.regular.dashDelay = 0.075f;
					} else {
						actor.SetState(actor.states.fromFireball);
						// Hitting a floor while flying down marks the landing as grounded, which
						// allows a ground jump.
						if(vertical.Count > 0 && direction.y < 0) {
							for(int i = 0; i < vertical.Count; i++) {
								if(vertical[i].boundingBox.top <= actor.body.boundingBox.bottom) {
									actor.states.fromFireball.grounded = true;
									break;
								}
							}
						}
					}
					actor.hitbox.size = new Vector2(0.1f, 0.3f);
					actor.hitbox.offset = new Vector2(0, 0.18f);

					LevelManager.instance.Boom(actor.body, 5, 1);
				}
			}

			public void Turn() {
				speed = 0.01f;
				direction.y = -direction.y;
				halted = false;
			}

			List<Body> results = new List<Body>();
			List<Body> vertical = new List<Body>();
			List<Body> horizontal = new List<Body>();

			/// <summary>
			/// The code treats offsets × 100 as pixel-grid distances. The body takes the fireball
			/// box's size, and an offset that puts its center where the rotated box is.
			/// </summary>
			void ResizeBody() {
				actor.body.size = actor.fireballBox.size;
				Vector2 pos = (Vector2)actor.fireballBox.pixelPosition + actor.fireballBox.offset * 100;
				actor.body.offset = (pos - (Vector2)actor.body.pixelPosition) / 100;
				actor.hitbox.size = new Vector2(0.1f, 0.1f);
				actor.hitbox.offset = new Vector2(0, 0.21f);
			}
		}

		public class StateFromFireball : StateBase {
			internal bool grounded;
			public StateFromFireball(PlatformActor actor) : base(actor) {
				grounded = false;
			}

			public override void Enter(StateBase prevState) {
			}

			/// <summary>
			/// Waits after a fireball. Dash leaves dashing. Jump leaves with a full jump when
			/// grounded, or with a double jump that is used up. On the ground, any direction or
			/// down also leaves. Airborne with no input, it stays.
			/// </summary>
			public override void Update() {
				if(actor.dashButton) {
					actor.SetState(actor.states.regular);
					actor.states.regular.ActivateModifier(actor.states.regular.modifiers.dash);
					actor.states.regular.dashDelay = 0.075f;
				} else if(actor.jumpButton) {
					actor.SetState(actor.states.regular);
					if(grounded) {
						actor.states.regular.velocity.y = actor.JumpStrengthAssist;
						actor.jumpedThisFrame = true;
					} else {
						actor.states.regular.velocity.y = actor.DoubleJumpStrengthAssist;
						actor.doubleJumpedThisFrame = true;
						actor.states.regular.doubleJumped = true;
					}
				} else {
					if(grounded) {
						if(actor.leftButton || actor.rightButton || actor.downButton) {
							actor.SetState(actor.states.regular);
						}
					}
				}
			}
		}

		public class StateSlimed : StateBase {
			public float inputDelay;
			int dashBuffer;
			int jumpBuffer;
			float timer;
			internal SlimeBlob blob;

			public StateSlimed(PlatformActor actor) : base(actor) {
			}

			public override void Enter(StateBase prevState) {
				inputDelay = 0.1f;
				dashBuffer = 0;
				jumpBuffer = 0;
				actor.states.regular.doubleJumped = false;
				actor.states.regular.dashDelay = 0;
				timer = 0;
				if(prevState == actor.states.fireball) {
					actor.ResetBody();
				}
			}

			/// <summary>
			/// Each frame the body is pulled 0.05 toward a point 0.18 below the blob's trigger.
			/// </summary>
			public override void Update() {
				{
					Vector2 pos = blob.trigger.position;
					Vector2 target = pos + new Vector2(0, 0 - 0.18f);
					Vector2 destination = Utilities.Approach(this.actor.body.position, target, 0.05f);
					actor.body.TryMoveToPixelGrid(actor.body.environment.ToPixelGrid(destination.x), actor.body.environment.ToPixelGrid(destination.y));
				}

				if(actor.leftButton) {
					actor.direction = -1;
				}
				if(actor.rightButton) {
					actor.direction = 1;
				}
				{
					if(dashBuffer > 0) dashBuffer--;
					if(jumpBuffer > 0) jumpBuffer--;

					// During the first 0.1 s, presses are only stored for 3 frames, so a press
					// just before the delay ends still escapes.
					if(inputDelay > 0) {
						inputDelay -= Utilities.deltaTime;
						if(actor.dashButton) dashBuffer = 3;
						if(actor.jumpButton) jumpBuffer = 3;
					} else {
						bool dashButton = actor.dashButton;
						bool jumpButton = actor.jumpButton;
						if(!dashButton && dashBuffer > 0) dashButton = true;
						if(!jumpButton && jumpBuffer > 0) jumpButton = true;

						if(dashButton && State.Current.buffer.dashEnabled) {
							Dash();
						} else if(jumpButton) {
							JumpUp();
						}
					}
				}
				// Dash and JumpUp change the state, so the timer must stop here.
				if(actor.state != actor.states.slimed) return;
				timer += Utilities.deltaTime;
				// Staying slimed for 0.8 s kills the actor unless invincibility or easy mode is
				// on. Toggling the particles off and on restarts them.
				if(timer >= 0.8f && !State.Current.invincibility && !State.Current.EasyMode) {
					actor.Die(PlatformActor.DeathMode.Normal, playerTriggered: false);
					blob.particles.gameObject.SetActive(false);
					blob.particles.gameObject.SetActive(true);
					blob.sprite.enabled = false;
				}
			}

			void Dash() {
				blob.Deactivate();
				actor.SetState(actor.states.regular);
				actor.states.regular.ActivateModifier(actor.states.regular.modifiers.dash);
				actor.states.regular.turnDoubleJumpIntoJumpCountdown = 0.05f;
				actor.states.regular.dashDelay = 0.075f;
			}

			void JumpUp() {
				blob.Deactivate();
				actor.SetState(actor.states.regular);
				actor.states.regular.velocity.y = actor.JumpStrengthAssist;
				actor.jumpedThisFrame = true;
			}
		}

		public class StateAutoMove : StateBase {
			public MoveZone zone;
			public float speed;

			public StateAutoMove(PlatformActor actor) : base(actor) {
			}

			public override void Enter(StateBase prevState) {
				speed = 0;
			}

			/// <summary>
			/// Call this after SetState, because Enter zeroes speed. Entering a horizontal zone in
			/// its own direction keeps momentum. Example: delta.x 15 gives max(0.15, 0.1) = 0.15. A
			/// vertical zone moves at once.
			/// </summary>
			public void Init(MoveZone zone) {
				this.zone = zone;
				if(zone.axis == Axes.Horizontal) {
					if(Mathf.Sign(actor.body.delta.x) == zone.direction) {
						speed = Mathf.Max(Mathf.Abs(actor.body.delta.x) * 0.01f, 0.1f);
					}
				} else {
					Update();
				}
			}

			public override void Update() {
				if(zone.axis == Axes.Horizontal) {
					actor.direction = zone.direction;
					UpdateHorizontal();
				} else {
					UpdateVertical();
				}
			}

			/// <summary>
			/// Holds x inside the zone with a 0.1 margin, easing toward it by 0.05, and speeds up
			/// by 0.01 per frame to 0.12. A blocked move ends the zone ride.
			/// </summary>
			private void UpdateVertical() {
				float min = zone.box.boundingBox.left * 0.01f + 0.1f;
				float max = zone.box.boundingBox.right * 0.01f - 0.1f;
				float x = Mathf.Clamp(actor.body.position.x, min, max);
				Vector2 pos = Utilities.Approach(this.actor.body.position, new Vector2(x, this.actor.body.position.y), 0.05f);
				speed = speed.Approach(0.12f, 0.01f);
				pos.y += (zone.direction * speed);
				if(!actor.body.TryMoveToPixelGrid(actor.body.environment.ToPixelGrid(pos.x), actor.body.environment.ToPixelGrid(pos.y))) {
					End();
				}
			}

			/// <summary>
			/// Holds y between 0.04 above the zone bottom and 0.3 below its top, and speeds up to
			/// 0.1.
			/// </summary>
			private void UpdateHorizontal() {
				float max = zone.box.boundingBox.top * 0.01f - 0.3f;
				float min = zone.box.boundingBox.bottom * 0.01f + 0.04f;
				float y = Mathf.Clamp(actor.body.position.y, min, max);
				Vector2 pos = Utilities.Approach(this.actor.body.position, new Vector2(this.actor.body.position.x, y), 0.05f);
				speed = speed.Approach(0.1f, 0.01f);
				pos.x += (zone.direction * speed);
				if(!actor.body.TryMoveToPixelGrid(actor.body.environment.ToPixelGrid(pos.x), actor.body.environment.ToPixelGrid(pos.y))) {
					End();
				}
			}

			/// <summary>
			/// Marks the zone disabled, returns to the regular state, and then sets exit momentum,
			/// since Enter would wipe it: (dir × 0.1, 0.02) for horizontal zones and 0.08 along dir
			/// for vertical ones.
			/// </summary>
			internal void End() {
				if(zone != null) {
					zone.disabled = 1;
				}
				actor.SetState(actor.states.regular);
				if(zone.axis == Axes.Horizontal) {
					actor.states.regular.extraVelocity = new Vector2(zone.direction * 0.1f, 0.02f);
					actor.states.regular.velocity.y = 0;
				} else {
					actor.states.regular.extraVelocity = new Vector2(0, zone.direction * 0.08f);
				}
				zone = null;
			}
		}

		public class StateTeleporting : StateBase {
			internal Teleporter teleporter;
			float timer;
			readonly List<Body> results = new List<Body>();
			bool bufferedDash;
			bool bufferedJump;

			public StateTeleporting(PlatformActor actor) : base(actor) {
			}

			public override void Enter(StateBase prevState) {
				actor.states.regular.doubleJumped = false;
				actor.states.regular.dashDelay = 0;
				timer = 0;
				if(prevState == actor.states.fireball) {
					actor.ResetBody();
				}
				bufferedJump = bufferedDash = false;
			}

			/// <summary>
			/// Pulls the body toward a point 0.18 below the teleporter, and after 0.2667 s moves it
			/// to the destination and starts reappearing.
			/// </summary>
			public override void Update() {
				{
					Vector2 pos = teleporter.trigger.position;
					Vector2 target = pos + new Vector2(0, 0 - 0.18f);
					Vector2 destination = Utilities.Approach(this.actor.body.position, target, 0.05f);
					actor.body.TryMoveToPixelGrid(actor.body.environment.ToPixelGrid(destination.x), actor.body.environment.ToPixelGrid(destination.y));
				}
				timer += Utilities.deltaTime;

				if(timer >= 0.26666668f) {
					actor.transform.position = teleporter.dest + new Vector2(0, 0 - 0.18f);
					// Copying the new box into prevBox means checks that compare prevBox with
					// boundingBox, like StillHanging, see no movement across the jump.
					actor.body.prevBox = actor.body.boundingBox;
					actor.SetState(actor.states.reappearing);
					if(bufferedDash) {
						if(Application.isEditor) Debug.Log("Buffered dash");
						actor.states.reappearing.dashBuffer = true;
					}
					if(bufferedJump) {
						if(Application.isEditor) Debug.Log("Buffered jump");
						actor.states.reappearing.jumpBuffer = true;
					}

					// If the destination is occupied, invincibility negates or deactivates each
					// blocker, and otherwise the actor dies squished.
					if(actor.body.Overlaps(results, actor.solidFilter)) {
						if(State.Current.invincibility) {
							foreach(var item in results) {
								ISquishNegator sn = item.GetComponent< ISquishNegator>();
								if(sn != null) {
									sn.NegateSquish();
								} else {
									item.gameObject.SetActive(false);
								}
							}
						} else {
							actor.Die(PlatformActor.DeathMode.Squished, playerTriggered: false);
						}
					}
				}
			}
		}

		public class StateReappearing : StateBase {
			public float inputDelay;
			internal bool dashBuffer;
			internal bool jumpBuffer;
			float timer;

			public StateReappearing(PlatformActor actor) : base(actor) {
			}

			public override void Enter(StateBase prevState) {
				inputDelay = 0.05f;
				dashBuffer = false;
				jumpBuffer = false;
				actor.states.regular.doubleJumped = false;
				actor.states.regular.dashDelay = 0;
				timer = 0;
				if(prevState == actor.states.fireball) {
					actor.ResetBody();
				}
			}

			/// <summary>
			/// Presses during the first 0.05 s are remembered as booleans until the delay ends.
			/// After 0.2667 s without input the actor returns to the regular state, with a 1/6 s
			/// window in which an air jump is a full jump.
			/// </summary>
			public override void Update() {
				if(inputDelay > 0) {
					inputDelay -= Utilities.deltaTime;
					if(actor.dashButton) dashBuffer = true;
					if(actor.jumpButton) jumpBuffer = true;
				} else {
					bool dashButton = actor.dashButton;
					bool jumpButton = actor.jumpButton;
					if(!dashButton && dashBuffer) dashButton = true;
					if(!jumpButton && jumpBuffer) jumpButton = true;

					if(dashButton && State.Current.buffer.dashEnabled) {
						Dash();
					} else if(jumpButton) {
						JumpUp();
					}
				}

				// Dash or jump already left this state, so the timer must not run.
				if(actor.state != actor.states.reappearing) return;
				timer += Utilities.deltaTime;
				if(timer >= 0.26666668f) {
					actor.SetState(actor.states.regular);
					actor.states.regular.turnDoubleJumpIntoJumpCountdown = 0.16666667f;
				}
			}

			void Dash() {
				actor.SetState(actor.states.regular);
				actor.states.regular.ActivateModifier(actor.states.regular.modifiers.dash);
				actor.states.regular.turnDoubleJumpIntoJumpCountdown = 0.05f;
				actor.states.regular.dashDelay = 0.075f;
			}

			void JumpUp() {
				actor.SetState(actor.states.regular);
				actor.states.regular.velocity.y = actor.JumpStrengthAssist;
				actor.jumpedThisFrame = true;


			}
		}

		public class StatePetting : StateBase {
			public CatController cat;
			float delay;
			public bool moving;
			bool soundPlayed;

			public StatePetting(PlatformActor actor) : base(actor) {
			}

			/// <summary>
			/// Counts the pet, then runs Update at once, so the walk starts on the entry frame.
			/// </summary>
			public override void Enter(StateBase prevState) {
				delay = 2;
				soundPlayed = false;
				State.Current.catPettedCounter++;
				Update();
			}

			/// <summary>
			/// Walks 3 pixels per frame to a spot 18 pixels in front of the cat. Once there, it
			/// faces the cat, purrs once, and returns to the regular state after 2 s.
			/// </summary>
			public override void Update() {
				int dir = cat.direction;
				int target = cat.body.pixelPosition.x + (dir * 18);
				int myX = actor.body.pixelPosition.x;
				if(myX != target) {
					actor.direction = myX > target ? -1 : 1;
					myX = myX.Approach(target, 3);
					actor.body.MoveToPixelGrid(myX, actor.body.pixelPosition.y);
					moving = true;
				} else {
					if(!soundPlayed) FmodSoundPlayer.purr.start();
					soundPlayed = true;
					actor.direction = myX > cat.body.pixelPosition.x ? -1 : 1;
					moving = false;
					if(delay > 0) {
						delay -= Utilities.deltaTime;
					} else {
						actor.SetState(actor.states.regular);
					}
				}
			}
		}

		public class StateMaul : StateBase {
			public float timer;

			public StateMaul(PlatformActor actor) : base(actor) {
			}

			public override void Enter(StateBase prevState) {
				timer = 0;
			}

			/// <summary>
			/// Only counts time in this state.
			/// </summary>
			public override void Update() {
				timer += Utilities.deltaTime;
			}
		}
	}
}
