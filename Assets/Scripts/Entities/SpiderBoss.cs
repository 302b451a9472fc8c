/*
 * Runs a scripted spider boss fight as a two-level state machine: the boss owns a list of phases,
 * each phase owns an ordered list of states, and every UpdateEntity call advances the current
 * phase, which advances its current state and moves on once that state reports completed. States
 * complete either on their own timers or when the animator reports that an animation finished,
 * through AnimationCompleted and AnimationCompletedIn, which are forwarded to the current phase's
 * current state. The player can only damage the boss during StateDown. Each hit lowers HP, which
 * swaps face and eye objects, and a main phase ends once it has been hit. Separately, LateUpdate
 * mirrors the player's hitbox onto a proxy collider, steps 2D physics and kills the player on
 * contact with any deadly collider, while shared static helpers hide and show electric blockers
 * and beams during attacks and on death.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using TELMEVIO;

/// <summary>
/// Spider boss fight
/// </summary>
public class SpiderBoss : Miremex.EntityBase {
    /// <summary>
    /// Set to the most recently initialised boss in Init.
    /// </summary>
    public static SpiderBoss instance;

    // Fields set from inspector
    public List<Collider2D> deadlyColliders;
    /// <summary>
    /// Raised to sorting order 20 when HP reaches 0.
    /// </summary>
    public SortingGroup sortingGroup;
    public ParticleSystem laserHitLeft;
    public ParticleSystem laserHitRight;
    public GameObject facePieces1;
    public GameObject facePieces2;
    /// <summary>
    /// Each of these four sprite lists is animated in Animate by lighting only the entry whose
    /// index equals the current electric frame (0 to 3).
    /// </summary>
    public List<SpriteRenderer> electricFaces;
    public List<SpriteRenderer> electricFacesSpider;
    public List<SpriteRenderer> electricBladesLeft;
    public List<SpriteRenderer> electricBladesRight;
    public Animator animator;
    /// <summary>
    /// Rebuilt in Init. phaseIndex selects the active entry through the phase property.
    /// </summary>
    public List<Phase> phases;
    public int phaseIndex;
    public GameObject frame;
    /// <summary>
    /// A proxy collider resized and moved every LateUpdate to match the player's hitbox, so deadly
    /// colliders can be tested against it.
    /// </summary>
    public BoxCollider2D playerCollider;
    public List<GameObject> faces;
    public SpiderBossPowerCell powercell;

    public enum Sound {
        LegsAppear,
        FrontLegLeft,
        FrontLegRight,
        BackLegLeft,
        BackLegRight,
        SingleBladeAttack,
        DualBladeAttack,
        LaserSweep1,
        LaserSweep2,
        LaserSweep3,
        Death,
        DeathFlash,
        BlueOrbAppears,
        HitPowerCell,
        JumpUp,
        FallDown,
        ShakeFree,
        LegWallLeft,
        LegWallRight,
        PreSingleBladeAttack,
        PreDualBladeAttack,
        PreLaserSweep1,
        PreLaserSweep2,
        PreLaserSweep3
    }

    /// <summary>
    /// Maps each Sound value to its event instance held by FmodSoundPlayer. Every declared enum
    /// value has a case, so the default instance is returned only for an integer cast to Sound
    /// outside the declared range.
    /// </summary>
    private EventInstance GetSound(Sound sound) {
        switch (sound) {
            case Sound.LegsAppear: return FmodSoundPlayer.spiderLegsAppear;
            case Sound.FrontLegLeft: return FmodSoundPlayer.spiderFrontLegLeft;
            case Sound.FrontLegRight: return FmodSoundPlayer.spiderFrontLegRight;
            case Sound.BackLegLeft: return FmodSoundPlayer.spiderBackLegLeft;
            case Sound.BackLegRight: return FmodSoundPlayer.spiderBackLegRight;
            case Sound.SingleBladeAttack: return FmodSoundPlayer.spiderSingleBladeAttack;
            case Sound.DualBladeAttack: return FmodSoundPlayer.spiderDualBladeAttack;
            case Sound.LaserSweep1: return FmodSoundPlayer.spiderLaserSweep1;
            case Sound.LaserSweep2: return FmodSoundPlayer.spiderLaserSweep2;
            case Sound.LaserSweep3: return FmodSoundPlayer.spiderLaserSweep3;
            case Sound.Death: return FmodSoundPlayer.spiderDeath;
            case Sound.DeathFlash: return FmodSoundPlayer.spiderDeathFlash;
            case Sound.BlueOrbAppears: return FmodSoundPlayer.spiderBlueOrbAppears;
            case Sound.HitPowerCell: return FmodSoundPlayer.spiderHitPowerCell;
            case Sound.JumpUp: return FmodSoundPlayer.spiderJumpUp;
            case Sound.FallDown: return FmodSoundPlayer.spiderFallDown;
            case Sound.ShakeFree: return FmodSoundPlayer.spiderShakeFree;
            case Sound.LegWallLeft: return FmodSoundPlayer.spiderLegWallLeft;
            case Sound.LegWallRight: return FmodSoundPlayer.spiderLegWallRight;
            case Sound.PreSingleBladeAttack: return FmodSoundPlayer.spiderPreSingleBladeAttack;
            case Sound.PreDualBladeAttack: return FmodSoundPlayer.spiderPreDualBladeAttack;
            case Sound.PreLaserSweep1: return FmodSoundPlayer.spiderPreLaserSweep1;
            case Sound.PreLaserSweep2: return FmodSoundPlayer.spiderPreLaserSweep2;
            case Sound.PreLaserSweep3: return FmodSoundPlayer.spiderPreLaserSweep3;
        }
        return default(EventInstance);
    }

    public void TriggerSound(Sound sound) {
        GetSound(sound).start();
    }

    public void StopSound(Sound sound) {
        // Stops the mapped event immediately, with no fade-out.
        GetSound(sound).stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
   
    internal bool CanHit() {
        // Only the StateDown window counts as hittable, which is when the power cell is shown.
        return phase.state is StateDown;
    }

    internal void Hit() {
        // HP is lowered before the state's Hit runs, so StateDown.Hit sees the new value and can
        // tell whether this was the killing blow.
        HP--;
        phase.state.Hit();
    }

    /// <summary>
    /// Base for one step of a phase. Enter fires the animator trigger, if any, and Phase.Update
    /// watches completed to move on.
    /// </summary>
    public abstract class SpiderState {
        public SpiderBoss spider;
        public Phase phase;

        /// <summary>
        /// When true, the state can be completed by the animator reports, either immediately or
        /// after a delay. States with false complete only through their own Update logic.
        /// </summary>
        public abstract bool AutoComplete { get; }
        public abstract string AnimationTrigger { get; }

        // How long should it wait after the animation completes before completing (if AutoComplete is true)
        private float completedIn;
        public bool completed;
        // Some delay before running the state so that all State interactions can be done in their Enter (since Updates happen before LateUpdates)
        private int delayFrames;

        public virtual void Enter(SpiderBoss spider, Phase phase) {
            this.spider = spider;
            this.phase = phase;
            completed = false;
            // A null trigger means the state keeps whatever animation is already playing.
            if (AnimationTrigger != null) {
                spider.animator.SetTrigger(AnimationTrigger);
            }
        }

        public virtual void Exit() {
        }

        public virtual void Update() {
            if (delayFrames > 0) {
                delayFrames--;
                return;
            }
            // completedIn is a countdown armed by AnimationCompletedIn. For example, with 0.3
            // armed and 0.1-second frames, completed becomes true on the third frame after arming.
            if (AutoComplete && completedIn > 0) {
                completedIn -= Utilities.deltaTime;
                if (completedIn <= 0) {
                    completed = true;
                }
            }
        }

        /// <summary>
        /// Non-auto-completing states ignore these reports, so an idle that happens to end an
        /// animation is not cut short.
        /// </summary>
        internal void AnimationCompleted() {
            if (AutoComplete) {
                completed = true;
            }
        }

        internal void AnimationCompletedIn(float seconds) {
            if (AutoComplete) {
                completedIn = seconds;
            }
        }

        internal virtual void Hit() {
        }
    }

    /// <summary>
    /// A phase walks its states in order. The phase's Loop decides whether it restarts at state 0
    /// after the last state or finishes and tells the boss to enter the next phase.
    /// </summary>
    public abstract class Phase {
        public SpiderBoss spider;
        public bool completed;
        public List<SpiderState> states;
        public int stateIndex;

        public abstract bool Loop { get; }

        /// <summary>
        /// Unchecked index. stateIndex is only moved inside Update, which wraps or finishes it
        /// before it is read past the end.
        /// </summary>
        public SpiderState state {
            get {
                return states[stateIndex];
            }
        }

        public virtual void Enter(SpiderBoss spider) {
            this.spider = spider;
            completed = false;
            stateIndex = 0;
            state.Enter(spider, this);
        }

        public virtual void Update() {
            // Reaching here means the boss kept calling a phase after it had handed over to the
            // next one.
            if (completed) {
                throw new Exception("Trying to run a completed state");
            }
            state.Update();
            if (state.completed) {
                // The trigger is reset so that, if the animator did not consume it, it cannot
                // replay the same animation after the state has moved on.
                if (state.AnimationTrigger != null) {
                    spider.animator.ResetTrigger(state.AnimationTrigger);
                }
                state.Exit();
                stateIndex++;
                if (stateIndex >= states.Count) {
                    // Re-entering resets each state's completed flag and timers, so a looping
                    // phase replays its list from a clean start.
                    if (Loop) {
                        stateIndex = 0;
                        state.Enter(spider, this);
                    } else {
                        completed = true;
                        // NextPhase immediately enters the following phase, so the boss's phase
                        // property points at the new phase from the next update.
                        spider.NextPhase();
                    }
                } else {
                    state.Enter(spider, this);

                }
            }
        }

        public void AnimationCompleted() {
            // Reports that arrive after the current state has already completed are dropped, so
            // they cannot complete a state that has not started yet.
            if (!state.completed) {
                state.AnimationCompleted();
            }
        }

        internal void AnimationCompletedIn(float seconds) {
            if (!state.completed) {
                state.AnimationCompletedIn(seconds);
            }
        }
    }

    /// <summary>
    /// Has no trigger and auto-completes, so it finishes only when the animator reports the
    /// appearance animation done.
    /// </summary>
    public class StateAppear : SpiderState {
        public override bool AutoComplete {
            get {
                return true;
            }
        }
        public override string AnimationTrigger {
            get {
                return null;
            }
        }
    }

    /// <summary>
    /// Plays "Idle" and completes after totalTime seconds. A negative totalTime keeps it running
    /// until something outside the state moves on, as PhaseWait does with -1.
    /// </summary>
    public class StateIdle : SpiderState {
        public float totalTime;
        public float timer;
        public override bool AutoComplete {
            get {
                return false;
            }
        }
        public override string AnimationTrigger {
            get {

                return "Idle";
            }
        }

        public StateIdle(float time) {
            this.totalTime = time;
        }

        public override void Enter(SpiderBoss spider, Phase phase) {
            base.Enter(spider, phase);
            timer = 0;
        }

        public override void Update() {
            base.Update();
            // Example: with totalTime 0.5 and 0.2-second frames, timer reaches 0.6 on the third
            // frame, which completes the state.
            if (totalTime >= 0) {
                timer += Utilities.deltaTime;
                if (timer >= totalTime) {
                    completed = true;
                }
            }
        }
    }

    public enum Side { Left, Right }

    /// <summary>
    /// Side picks the left or right attack trigger. Completion comes from the animator reports.
    /// </summary>
    public class StateAttack : SpiderState {
        private Side side;
        public override bool AutoComplete {
            get {
                return true;
            }
        }
        public override string AnimationTrigger {
            get {
                return side == Side.Left ? animationTriggerLeft : animationTriggerRight;
            }
        }

        public StateAttack(Side side) {
            this.side = side;
        }

        public override void Enter(SpiderBoss spider, Phase phase) {
            base.Enter(spider, phase);
            // This cast assumes the state sits in a MainPhase. Every attack in the second main
            // phase (num 1) also plays the orb sound and shows all circle beams for 1.5 seconds.
            if ((phase as MainPhase).num == 1) {
                spider.TriggerSound(Sound.BlueOrbAppears);
                CircleBeam.ShowAll(1.5f);
            }
        }

        /// <summary>
        /// StateLaserAttack uses the same two trigger names, so both kinds of attack start the same
        /// animator transitions.
        /// </summary>
        public static string animationTriggerLeft = "AttackLeft";
        public static string animationTriggerRight = "AttackRight";
    }

    /// <summary>
    /// A side attack that also opens that side's electric blockers in two steps while it plays,
    /// then schedules them to close again after it exits.
    /// </summary>
    public class StateLaserAttack : SpiderState {
        private Side side;
        public float timer;
        public override bool AutoComplete {
            get {
                return true;
            }
        }
        public override string AnimationTrigger {
            get {
                return side == Side.Left ? animationTriggerLeft : animationTriggerRight;
            }
        }

        public StateLaserAttack(Side side) {
            this.side = side;
        }

        public override void Enter(SpiderBoss spider, Phase phase) {
            base.Enter(spider, phase);
            timer = 0;
        }

        public override void Update() {
            // Comparing the previous and new timer against each threshold fires each hide exactly
            // once per entry, even when a long frame jumps well past it. For example, 0.48 to 0.52
            // crosses 0.5.
            float prevTimer = timer;
            timer += Utilities.deltaTime;
            float firstAppearPoint = 0.5f;
            float secondAppearPoint = 1f;
            if (timer >= firstAppearPoint && prevTimer < firstAppearPoint) {
                if (side == Side.Left) {
                    // The left side uses blockers 0 and 1 and the right side uses 3 and 2. This
                    // matches the pairs UpdateEntity shows again.
                    ElectricBlocker.GetBlocker(0).Hide();
                } else {
                    ElectricBlocker.GetBlocker(3).Hide();
                }
            }
            if (timer >= secondAppearPoint && prevTimer < secondAppearPoint) {
                if (side == Side.Left) {
                    ElectricBlocker.GetBlocker(1).Hide();
                } else {
                    ElectricBlocker.GetBlocker(2).Hide();
                }
            }
            // Runs after the threshold checks, so the completedIn countdown is applied after the
            // blocker timing for this frame.
            base.Update();
        }

        public override void Exit() {
            base.Exit();
            if (side == Side.Left) {
                // Hands a 2-second countdown to UpdateEntity, which re-shows blockers 0 and 1 when
                // it expires. Blockers 2 and 3 use the right-side countdown.
                spider.showLeftBlockers = 2f;
            }
            if (side == Side.Right) {
                spider.showRightBlockers = 2f;
            }
        }

        public static string animationTriggerLeft = "AttackLeft";
        public static string animationTriggerRight = "AttackRight";
    }

    public class StateAttackBoth : SpiderState {
        public override bool AutoComplete {
            get {
                return true;
            }
        }
        public override string AnimationTrigger {
            get {
                return "AttackBoth";
            }
        }
    }

    public class StateMoveUp : SpiderState {
        public override bool AutoComplete {
            get {
                return true;
            }
        }
        public override string AnimationTrigger {
            get {
                return "MoveUp";
            }
        }
    }

    /// <summary>
    /// Behaves the same as StateIdle and uses the same "Idle" trigger. It is placed in the lists
    /// while the spider is in its raised position.
    /// </summary>
    public class StateUpIdle : SpiderState {
        public float totalTime;
        public float timer;
        public override bool AutoComplete {
            get {
                return false;
            }
        }
        public override string AnimationTrigger {
            get {

                return "Idle";
            }
        }

        public StateUpIdle(float time) {
            this.totalTime = time;
        }

        public override void Enter(SpiderBoss spider, Phase phase) {
            base.Enter(spider, phase);
            timer = 0;
        }

        public override void Update() {
            base.Update();
            if (totalTime >= 0) {
                timer += Utilities.deltaTime;
                if (timer >= totalTime) {
                    completed = true;
                }
            }
        }
    }

    public class StateMoveDown : SpiderState {
        public override bool AutoComplete {
            get {
                return true;
            }
        }
        public override string AnimationTrigger {
            get {
                return "MoveDown";
            }
        }
    }

    /// <summary>
    /// Starts at 3. Init then sets 1 in easy mode or 3 otherwise.
    /// </summary>
    private int _hp = 3;
    public int HP {
        get {
            return _hp;
        }
        set {
            // Negative values are clamped, so repeated hits never go below 0.
            if (value < 0) {
                value = 0;
            }
            _hp = value;
            if (_hp == 0) {
                sortingGroup.sortingOrder = 20;
            }
            // Easy mode has a single hit point: face 0 shows while HP is 1, and the first
            // face-pieces object appears at 0.
            if (State.Current.EasyMode) {
                faces[0].SetActive(_hp == 1);
                faces[1].SetActive(false);
                facePieces1.SetActive(_hp == 0);
                facePieces2.SetActive(false);
                followEyesSmall.gameObject.SetActive(false);
            } else {
                // Normal mode: at 3 face 0 shows, at 2 face 1 and the first pieces show, at 1 the
                // second pieces and the small eyes show. At 0 only the small eyes stay active.
                faces[0].SetActive(_hp == 3);
                faces[1].SetActive(_hp == 2);
                facePieces1.SetActive(_hp == 2);
                facePieces2.SetActive(_hp == 1);
                followEyesSmall.gameObject.SetActive(_hp <= 1);
            }
        }
    }

    public Eyes followEyes;
    public Eyes followEyesSmall;

    public void DisappearEyes() {
        // Sets the disappearing flag on both eye objects at once.
        followEyesSmall.disappearing = followEyes.disappearing = true;
    }

    /// <summary>
    /// The vulnerable window. The power cell is shown, stays for 2 seconds, then hides, and the
    /// state ends half a second later unless a hit shortens it.
    /// </summary>
    public class StateDown : SpiderState {
        public override bool AutoComplete {
            get {
                return false;
            }
        }
        public override string AnimationTrigger {
            get {
                return null;
            }
        }

        private float timer;

        public override void Enter(SpiderBoss spider, Phase phase) {
            base.Enter(spider, phase);
            spider.powercell.gameObject.SetActive(true);
            timer = 0;
        }
        public override void Update() {
            base.Update();

            timer += Utilities.deltaTime;
            // At 2 seconds the cell is told to hide, and 0.5 seconds later the state completes.
            // The stale "Hit" trigger is cleared at that point so it cannot fire later.
            if (timer >= 2f) {
                spider.powercell.hiding = true;
            }
            if (timer >= 2.5f) {
                spider.animator.ResetTrigger("Hit");
                completed = true;
            }
        }

        internal override void Hit() {
            // Jumping the timer to 2 hides the cell on the next update and ends the state 0.5
            // seconds later, so each visit accepts one hit.
            timer = 2;
            // On the killing hit, phase updates stop for good, because UpdateEntity returns early
            // once HP is 0. The death animation, beams, blockers and music are handled here
            // instead.
            if (spider.HP == 0) {
                // Only the first ScriptTrigger found in the level's entity list is activated.
                foreach (Miremex.EntityBase item in Miremex.LevelManager.instance.entities) {
                    if (item is ScriptTrigger) {
                        item.gameObject.SetActive(true);
                        break;
                    }
                }
                spider.animator.SetTrigger("Dead");
                CircleBeam.HideAll();
                for (int i = 0; i < 4; i++) {
                    // In easy mode the blockers are left as they are.
                    if (!State.Current.EasyMode) {
                        ElectricBlocker.GetBlocker(i).Hide();
                    }
                }
                FModMusicPlayer.Stop();
            } else {
                // Marking the phase as hit turns its Loop off, so it finishes after the remaining
                // states instead of restarting.
                spider.animator.SetTrigger("Hit");
                (phase as MainPhase).hit = true;
            }
        }
    }

    /// <summary>
    /// Holds only StateAppear, so it ends as soon as the appearance animation is reported complete.
    /// </summary>
    public class PhaseAppear : Phase {
        public override bool Loop {
            get {
                return false;
            }
        }

        public PhaseAppear() {
            states = new List<SpiderState> {
                new StateAppear()
            };
        }
    }

    /// <summary>
    /// Idles forever because its only state never completes. The boss moves on only once LateUpdate
    /// has latched playerMoved.
    /// </summary>
    public class PhaseWait : Phase {
        public override bool Loop {
            get {
                return true;
            }
        }

        public PhaseWait() {
            states = new List<SpiderState> {
                new StateIdle(-1)
            };
        }

        public override void Update() {
            base.Update();
            if (spider.playerMoved) {
                // Loop is true, so base.Update never calls NextPhase here, and this is the only
                // way out of the phase.
                spider.NextPhase();
            }
        }
    }

    /// <summary>
    /// One attack cycle that repeats until the spider is hit during StateDown. num selects the
    /// normal-mode pattern; in easy mode all three phases share one slower pattern.
    /// </summary>
    public class MainPhase : Phase {
        public int num;
        internal bool hit;
        /// <summary>
        /// Looping stops only after a hit, so the phase ends at the end of the cycle in which the
        /// hit landed.
        /// </summary>
        public override bool Loop {
            get {
                return !hit;
            }
        }
        public MainPhase(int num) {
            this.num = num;
            bool easyMode = State.Current.EasyMode;
            if (easyMode) {
                states = new List<SpiderState> {
                    new StateIdle(0.5f),
                    new StateAttack(Side.Right),
                    new StateIdle(0.5f),
                    new StateAttack(Side.Left),
                    new StateIdle(0.5f),
                    new StateMoveUp(),
                    new StateUpIdle(0.5f),
                    new StateAttackBoth(),
                    new StateUpIdle(0.5f),
                    new StateMoveDown(),
                    new StateDown(),
                    new StateIdle(0.25f)
                };
            } else
            switch (num) {
                case 0:
                    states = new List<SpiderState> {
                        new StateIdle(0.5f),
                        new StateAttack(Side.Right),
                        new StateIdle(0.2f),
                        new StateAttackBoth(),
                        new StateIdle(0.2f),
                        new StateMoveUp(),
                        new StateUpIdle(0.2f),
                        new StateLaserAttack(Side.Left),
                        new StateUpIdle(0.2f),
                        new StateAttackBoth(),
                        new StateUpIdle(0.2f),
                        new StateMoveDown(),
                        new StateDown(),
                        new StateIdle(0.25f)
                    };
                    break;
                case 1:
                    states = new List<SpiderState> {
                        new StateIdle(0.5f),
                        new StateAttack(Side.Left),
                        new StateIdle(0.2f),
                        new StateAttackBoth(),
                        new StateIdle(0.2f),
                        new StateMoveUp(),
                        new StateUpIdle(0.2f),
                        new StateLaserAttack(Side.Right),
                        new StateUpIdle(0.2f),
                        new StateAttackBoth(),
                        new StateUpIdle(0.2f),
                        new StateMoveDown(),
                        new StateDown(),
                        new StateIdle(0.25f)
                    };
                    break;
                case 2:
                    states = new List<SpiderState> {
                        new StateIdle(0.5f),
                        new StateAttack(Side.Right),
                        new StateIdle(0.2f),
                        new StateAttack(Side.Left),
                        new StateIdle(0.2f),
                        new StateAttackBoth(),
                        new StateIdle(0.2f),
                        new StateMoveUp(),
                        new StateUpIdle(0.2f),
                        new StateLaserAttack(Side.Right),
                        new StateUpIdle(0.2f),
                        new StateLaserAttack(Side.Left),
                        new StateUpIdle(0.2f),
                        new StateAttackBoth(),
                        new StateUpIdle(0.2f),
                        new StateMoveDown(),
                        new StateDown(),
                        new StateIdle(0.25f)
                    };
                    break;
            }
        }

        public override void Enter(SpiderBoss spider) {
            base.Enter(spider);
        }

        public override void Update() {
            base.Update();
            // By this point base.Update has already entered the next phase. Clearing hit leaves
            // this instance ready to loop again if it is entered later.
            if (completed) {
                hit = false;
            }
        }
    }

    // Other fields
    public float deadlyDelay;
    /// <summary>
    /// Latched to true in LateUpdate once the player reaches pixel x 224. Nothing resets it except
    /// Init.
    /// </summary>
    private bool playerMoved;
    /// <summary>
    /// Seconds until that side's blockers are shown again. A value of 0 or below means nothing is
    /// pending.
    /// </summary>
    private float showLeftBlockers;
    private float showRightBlockers;

    // Updates
    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition) {
        // Builds fresh phase and state objects on every Init, so no timers or hit flags carry over
        // from an earlier run. The three main phases line up with the three normal-mode hit
        // points.
        base.Init(entityData, immediate, referencePosition);
        phases = new List<Phase> {
            new PhaseAppear(),
            new PhaseWait(),
            new MainPhase(0),
            new MainPhase(1),
            new MainPhase(2)
        };
        instance = this;
        phaseIndex = 0;
        // The first phase is entered before HP is set. This only fires animator triggers and sets
        // state fields.
        phase.Enter(this);
        HP = State.Current.EasyMode ? 1 : 3;
        // A half-second grace period during which the deadly colliders are not checked.
        deadlyDelay = 0.5f;
        if (frame != null) {
            frame.SetActive(false);
        }
        powercell.gameObject.SetActive(false);
        playerMoved = false;
        facePieces1.SetActive(false);
        facePieces2.SetActive(false);
        followEyesSmall.gameObject.SetActive(false);
    }

    public override void UpdateEntity(Vector2Int movement) {
        base.UpdateEntity(movement);
        // Once dead, the boss only eases the camera rumble toward 0.05 and disables the power
        // cell's body. No phase, blocker or electric animation runs again.
        if (HP == 0) {
            CameraManager.instance.rumbleConstant = Mathf.Lerp(CameraManager.instance.rumbleConstant, 0.05f, Utilities.deltaTime * 1);
            powercell.body.enabled = false;
            return;
        }
        // The power cell is updated before the phase, so any hit it reports this frame is already
        // reflected in the state checked by phase.Update.
        powercell.DoUpdate();
        phase.Update();
        if (showLeftBlockers > 0) {
            showLeftBlockers -= Utilities.deltaTime;
            // Both blockers of a side are shown together, when their shared countdown crosses 0.
            if (showLeftBlockers <= 0) {
                ElectricBlocker.GetBlocker(0).Show();
                ElectricBlocker.GetBlocker(1).Show();
            }
        }
        if (showRightBlockers > 0) {
            showRightBlockers -= Utilities.deltaTime;
            if (showRightBlockers <= 0) {
                ElectricBlocker.GetBlocker(2).Show();
                ElectricBlocker.GetBlocker(3).Show();
            }
        }
        Animate();
    }

    public float normalizedTime {
        get {
            // The normalized playback time of the current state on animator layer 0.
            return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }
    }

    public Phase phase {
        get {
            return phases[phaseIndex];
        }
    }

    /// <summary>
    /// Called from the nested phase classes, which can reach this private method. Past the last
    /// phase, no Enter is called.
    /// </summary>
    private void NextPhase() {
        phaseIndex++;
        if (phaseIndex < phases.Count) {
            phase.Enter(this);
        }
    }

    private float animTimer;

    /// <summary>
    /// Cycles the electric overlays at 15 frames per second over four frames. For example,
    /// animTimer 0.3 gives floor(4.5) = 4, and 4 mod 4 = 0, so the first sprite of each list is
    /// lit.
    /// </summary>
    private void Animate() {
        int electicIndex = Mathf.FloorToInt(animTimer * 15);
        electicIndex %= 4;
        for (int i = 0; i < electricFaces.Count; i++) {
            // Boss face overlays show at full health in normal mode, or at any nonzero HP in easy
            // mode. The spider-face overlays below cover HP 1 and 2 in normal mode.
            electricFaces[i].enabled = i == electicIndex && _hp > 0 && (_hp > 2 || State.Current.EasyMode);
        }
        if (!State.Current.EasyMode) {
            for (int i = 0; i < electricFacesSpider.Count; i++) {
                electricFacesSpider[i].enabled = i == electicIndex && _hp > 0 && _hp <= 2;
            }
        } else {
            for (int i = 0; i < electricFacesSpider.Count; i++) {
                electricFacesSpider[i].enabled = false;
            }
        }
        for (int i = 0; i < electricBladesLeft.Count; i++) {
            electricBladesLeft[i].enabled = i == electicIndex && _hp > 0;
        }
        for (int i = 0; i < electricBladesRight.Count; i++) {
            electricBladesRight[i].enabled = i == electicIndex && _hp > 0;
        }

        animTimer += Utilities.deltaTime;
    }

    /// <summary>
    /// Entry points for the animator's completion reports. They go to whichever phase and state are
    /// current.
    /// </summary>
    public void AnimationCompleted() {
        phase.AnimationCompleted();
    }

    public void AnimationCompletedIn(float seconds) {
        phase.AnimationCompletedIn(seconds);
    }

    private void Start() {
        // Clears both laser-hit particle systems when the scene starts.
        laserHitLeft.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        laserHitRight.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    public void ShowImpactParticles() {
        // Fires a bottom-side impact at pixel position (312, 88) with a width of 96, and adds a
        // short camera rumble.
        ImpactManager.instance.Impact(new Vector2Int(312, 32 * 3 - 8), ImpactManager.Side.Bottom, 32 * 3, false);
        CameraManager.instance.Rumble(0f, 0.1f);
    }

    private void LateUpdate() {
        // Contact damage and the playerMoved latch stop once the boss is dead.
        if (HP == 0) {
            return;
        }
        if (deadlyDelay > 0) {
            deadlyDelay -= Utilities.deltaTime;
        }
        if (Miremex.LevelManager.instance.player.body.pixelPosition.x >= 224) {
            playerMoved = true;
        }
        // The proxy is moved to the player's hitbox centre and resized before stepping physics, so
        // the contact data reflects this frame's position.
        playerCollider.transform.position = Miremex.LevelManager.instance.player.transform.position + (Vector3)Miremex.LevelManager.instance.player.hitbox.offset;
        playerCollider.size = Miremex.LevelManager.instance.player.hitbox.size;
        // Steps the 2D physics world by one frame, so IsTouching reads contacts that include the
        // moved proxy.
        Physics2D.Simulate(Utilities.deltaTime);
        if (deadlyDelay <= 0) {
            for (int i = 0; i < deadlyColliders.Count; i++) {
                if (deadlyColliders[i].IsTouching(playerCollider)) {
                    // Called once for each deadly collider touching the proxy, so several can
                    // trigger Die in the same frame.
                    Miremex.LevelManager.instance.player.Die(PlatformActor.DeathMode.ElectricBlue, false);
                }
            }
        }
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method from builds where UNITY_EDITOR is not
    /// defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private static void DrawPoint(Vector2 point) {
        // Draws 100 short red lines in random directions, 0.05 units long, which shows up as a
        // small dot in the scene view.
        for (int i = 0; i < 100; i++) {
            Debug.DrawLine(point, point + UnityEngine.Random.insideUnitCircle * 0.05f, Color.red);
        }
    }
    
    public void DeathAnimComplete() {
        FlashTransition.Show(true, Color.white, true);
        // Moves the rumble toward 0 by a single Lerp step with factor deltaTime × 10.
        CameraManager.instance.rumbleConstant = Mathf.Lerp(CameraManager.instance.rumbleConstant, 0, Utilities.deltaTime * 10);

    }
}
