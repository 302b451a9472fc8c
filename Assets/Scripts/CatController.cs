/*
 * Drives a scripted, non-player cat by setting the base actor's button flags, or by moving its
 * body straight toward a target position. There is a two-phase walk-off-and-jump sequence for
 * going downstairs. While the cat is outside that sequence, it offers petting when the player
 * stands close, and it picks an animation each frame. MoveTo either retargets at once or queues
 * the target until the stairs sequence ends. Reset arms a one-shot refresh that the next SetAnim
 * call performs.
 */
using UnityEngine;
using TELMEVIO;

public class CatController : PlatformActor {
    #region Accessors
    private CatStates _catState;
    public CatStates catState {
        get { return _catState; }
        set {
            // Assigning the current state again does nothing; otherwise the new state is just
            // stored.
            if (value == _catState)
                return;
            _catState = value;
        }
    }
    #endregion
    #region Disabling
    void OnDisable () {
        if (lightSource)
            lightSource.gameObject.SetActive (false);
    }
    void OnEnable () {
        lightSource.gameObject.SetActive (true);
        // Chapter index 5 gets lastChapterMaterial; every other chapter, or a null State.Current,
        // gets regularMaterial.
        if (State.Current != null && State.Current.ChapterIndex == 5)
            sprite.material = lastChapterMaterial;
        else
            sprite.material = regularMaterial;
    }
    #endregion

    #region Managing Movement
    /// <summary>
    /// Facing applied once the cat has reached targetPos; it is set through SetDirection.
    /// </summary>
    int desiredDirection = 1;
    internal Vector2 targetPos;
    public enum CatStates {
        Idle = 0,
        Sleeping = 1,
        MovingDownstairsPhase1 = 2,
        MovingDownstairsPhase2 = 3,
        MovingDownstairsPhase3 = 4,
    }
    #endregion

    /// <summary>
    /// Captured in Awake so Reset can put the cat back where the scene placed it.
    /// </summary>
    Vector3 initPos;
    Animator animator;
    public SpriteRenderer sprite;

    public Material regularMaterial;
    public Material lastChapterMaterial;

    public override void Awake () {
        base.Awake ();
        initPos = transform.position;
        animator = GetComponent<Animator> ();
    }

    public void MoveDownstairs () {
        catState = CatStates.MovingDownstairsPhase1;
    }

    public override void SetDirection (int direction) {
        base.SetDirection (direction);
        desiredDirection = direction;
    }

    /// <summary>
    /// Only the value "Sleeping" changes behaviour here: the cat sleeps instead of idling while
    /// grounded and not walking.
    /// </summary>
    string anim = "";
    /// <summary>
    /// Set by Reset and consumed by the next SetAnim call.
    /// </summary>
    bool requireReset = false;

    public override void Update () {
        // DoUpdate runs first so the button flags it sets are used by base.Update in the same
        // frame.
        DoUpdate ();
        base.Update ();
    }


    void DoUpdate () {
        bool animateWalk = false;

        var player = Miremex.LevelManager.instance.player;

        if (catState == CatStates.MovingDownstairsPhase1) { // Walk off screen
            // Phase 1 holds left until pixel x reaches 450, snaps to exactly 450, presses jump for
            // one frame and moves to phase 2.
            leftButton = true;
            if (body.pixelPosition.x <= 450) {
                body.pixelPosition = new Vector2Int (450, body.pixelPosition.y);
                jumpButton = true;
                catState = CatStates.MovingDownstairsPhase2;
            }

        } else if (catState == CatStates.MovingDownstairsPhase2) {
            // Releasing jump on the next frame turns phase 1's press into a single-frame jump.
            jumpButton = false;
            leftButton = true;
            // Past x 318 and airborne, left is released so the cat stops steering left mid-air.
            if (body.pixelPosition.x <= 318 && !states.regular.grounded) {
                leftButton = false;
            }
            // At x 136 the cat snaps into place and goes idle. It adopts a target queued by
            // MoveTo, or else its current position, so the idle branch does not pull it back to an
            // older target.
            if (body.pixelPosition.x <= 136) {
                body.pixelPosition = new Vector2Int (136, body.pixelPosition.y);
                catState = CatStates.Idle;
                if (setAfterMovePos) {
                    targetPos = afterMovePos;
                    setAfterMovePos = false;
                } else {
                    targetPos = body.position;
                }
                leftButton = false;
            }

        } else {

            if (targetPos.y == 1.68f)
                targetPos.y = 1.63f;

            // Outside the stairs sequence, the body steps toward targetPos by Utilities.Approach
            // with .01 per frame. Until they match, it faces the target and walks.
            body.position = Utilities.Approach (body.position, targetPos, .01f);
            if (body.position != targetPos) {
                if (body.position.x < targetPos.x)
                    direction = 1;
                else
                    direction = -1;
                animateWalk = true;
            } else {
                // On arrival it turns to the direction last given to SetDirection.
                direction = desiredDirection;
            }

            // Petting

            var levelManager = Miremex.LevelManager.instance;

            bool sit = false;

            if (player.state == player.states.regular) {
                // Petting needs the player grounded in the regular state at pixel y exactly 24,
                // and within 29 pixels horizontally. For example, a cat at x 200 accepts a player
                // at x 171 through 229.
                if (player.states.regular.grounded && player.body.pixelPosition.y == 24) {
                    if (player.body.pixelPosition.x < body.pixelPosition.x + 30 && player.body.pixelPosition.x > body.pixelPosition.x - 30) {

                        sit = true;

                        if (player.downButton) {
                            player.states.petting.cat = this;
                            // The location key is chapterIndex * 100 + levelIndex, so chapter 3
                            // level 7 is stored as 307, once only.
                            if (!State.Current.catPetLocations.Contains (levelManager.chapterIndex * 100 + levelManager.levelIndex))
                                State.Current.catPetLocations.Add (levelManager.chapterIndex * 100 + levelManager.levelIndex);
                            player.SetState (player.states.petting);
                        }
                    }
                }
            }

            // The prompt is shown or hidden on every frame, so it follows the player's distance.
            if (sit) {
                PetInstructions.Show (this);
            } else {
                PetInstructions.instance.Hide ();
            }

            // While the player is petting and standing still, the cat drops to sorting order 8;
            // otherwise it uses 11.
            if (player.state == player.states.petting && !player.states.petting.moving) {
                sprite.sortingOrder = 8;
            } else {
                sprite.sortingOrder = 11;
            }
        }

        if (states.regular.walking)
            animateWalk = true;

        // Animation priority is petted, then walk, sleep or idle on the ground, then jump or fall
        // by vertical velocity.
        if (isActiveAndEnabled) {
            if (player.state == player.states.petting && !player.states.petting.moving) {
                animator.Play ("CatPetted");
            } else {
                if (states.regular.grounded) {
                    if (animateWalk) {
                        animator.Play ("CatWalk");
                    } else {
                        if (anim == "Sleeping")
                            animator.Play ("CatSleep");
                        else
                            animator.Play ("CatIdle");
                    }
                } else {
                    if (states.regular.velocity.y > 0f)
                        animator.Play ("CatJump");
                    else
                        animator.Play ("CatFall");
                }
            }
        }

    }

    /// <summary>
    /// Target queued by MoveTo during the stairs sequence; it is applied when phase 2 finishes.
    /// </summary>
    Vector2 afterMovePos;
    bool setAfterMovePos;

    internal void MoveTo (Vector2 pos) {
        // Only Idle and Sleeping retarget immediately; in any other state the position waits in
        // afterMovePos.
        if (catState == CatStates.Idle || catState == CatStates.Sleeping) {
            targetPos = pos;
            setAfterMovePos = false;
        } else {
            afterMovePos = pos;
            setAfterMovePos = true;
        }
    }

    internal void SetAnim (string animation) {
        anim = animation;
        // After a Reset, this runs one DoUpdate and toggles the GameObject. The toggle re-runs
        // OnDisable and OnEnable, which switch the light and reapply the chapter's material.
        if (requireReset) {
            DoUpdate ();
            gameObject.SetActive (false);
            gameObject.SetActive (true);
            requireReset = false;
        }
    }

    public override void Reset () {
        base.Reset ();
        SetDirection (1);
        requireReset = true;
        transform.position = initPos;
        body.Register ();
        anim = "";
        // Clears the stairs sequence, held buttons and any queued target, so the cat restarts idle
        // at its initial position facing right.
        catState = CatStates.Idle;
        leftButton = rightButton = jumpButton = false;
        setAfterMovePos = false;
    }
}
