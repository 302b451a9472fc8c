/*
 * Breakable flying enemy that follows a path with a sine bob and turns toward the player through a
 * four-frame sprite strip. It sits in the level's enemies list while enabled. Prepare hooks the
 * trigger's OnEnter and the path follower's position modifier, and Init sets a per-drone bob phase
 * and the starting facing. Enter resolves contact: a fireball, dash or landing from above breaks
 * the drone and bounces the player, invincibility breaks it, and otherwise the player is hit.
 * UpdateEntity also breaks it when a solid entity overlaps it or the falling player's feet enter
 * the extra box.
 */
using System;
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;
using Environment = TELMEVIO.Environment;

public class SimpleDrone : EntityBase {
  [Serializable]
  public class Frame {
    public Sprite sprite;
    public bool flipX = false;
  }

  public Vector2 size = Vector2.one;
  public List<Frame> frames;
  public Vector2 offset;
  public float framer = 0f;
  public ParticleSystem particles;
  private float timerOffset;

  public Vector2Int ToPixelGrid(Vector2 v) {
    return Environment.defaultInstance.ToPixelGrid(v);
  }

  public Vector2 FromPixelGrid(Vector2Int v) {
    return Environment.defaultInstance.FromPixelGrid(v);
  }

  public Vector2Int pixelPosition {
    get { return ToPixelGrid(transform.position); }
    set { transform.position = FromPixelGrid(value); }
  }

  /// <summary>
  /// The box sits at pixelPosition plus offset, and half of size is passed as the second argument.
  /// </summary>
  public BoundingBox extraBoundingBox =>
    new BoundingBox(pixelPosition + ToPixelGrid(offset), ToPixelGrid(size / 2));

  private FMOD.Studio.EventInstance destroySound;

  void Start() {
    // Loaded here and released in OnDestroy, which also unhooks the Enter handler that Prepare
    // added.
    destroySound = FmodSoundPlayer.LoadSound("event:/SFX/Entities/DroneDestroy");
  }

  private void OnDestroy() {
    if (destroySound.hasHandle()) {
      destroySound.release();
      destroySound.clearHandle();
    }
    if (trigger != null) {
      trigger.OnEnter -= Enter;
    }
  }

  public override void Prepare() {
    base.Prepare();
    trigger.OnEnter += Enter;
    particles.gameObject.SetActive(false);
    pathFollower.Modify = ModifyPosition;
  }

  public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition) {
    base.Init(entityData, immediate, referencePosition);
    // Only the y term is divided by 40. For example, position (10, 80) gives a phase of 12, so
    // neighbouring drones bob out of step.
    timerOffset = entityData.position.x + entityData.position.y / 40f;

    if (LevelManager.instance.player.body.pixelPosition.x > trigger.pixelPosition.x) {
      // 3.999 floors to index 3 and so stays inside a four-frame list.
      framer = 3.999f;
    } else {
      framer = 0f;
    }

    SetFrame(framer);
  }

  public void OnEnable() {
    if (LevelManager.instance != null) {
      LevelManager.instance.enemies.Add(this);
    }
  }

  public override void OnDisable() {
    base.OnDisable();
    if (LevelManager.instance != null) {
      LevelManager.instance.enemies.Remove(this);
    }
  }

  private List<Body> results = new List<Body>();

  public Vector2 ModifyPosition(Vector2 pathPosition) {
    // Add bobbing offset.
    var cycleProgress = (timerOffset + LevelManager.instance.cycleTimer) / LevelManager.instance.cycleLength;
    var offset = new Vector2(Mathf.Sin(cycleProgress * 360f * Mathf.Deg2Rad) * 0.03f, 
                             Mathf.Sin(cycleProgress * 180f * Mathf.Deg2Rad) * 0.03f);
    pathPosition = pathPosition + offset;
    return pathPosition;
  }

  private void Enter(Triggered.Trigger trigger, Triggered.Activator activator) {
    var player = LevelManager.instance.player;

    if (player.state == player.states.death) {
      return;
    }

    // Only activators inside the player's transform hierarchy are handled.
    if (activator.transform.IsChildOf(player.transform)) {

      // A fireball always breaks the drone, and a downward fireball also turns into a bounce.
      if (player.state == player.states.fireball) {
        Break();
        player.states.regular.dashDelay = 0;
        player.states.regular.doubleJumped = false;

        if (player.states.fireball.direction.y < 0) {
          player.SetState(player.states.regular);
          player.dust.Play();
          player.states.regular.velocity.y = player.doubleJumpStrength + 0.01f;
        }
        return;
      }

      var isDashing = player.state == player.states.regular &&
                      (player.states.regular.modifier == player.states.regular.modifiers.dash ||
                       Mathf.Abs(player.states.regular.extraVelocity.x) > 0.05f);

      var isMidAir = false;
      var isLockingInAir = false;
      // Dashing means the dash modifier or horizontal extra velocity above 0.05. Since this allows
      // up to 0.07, a value between 0.05 and 0.07 is both dashing and locking, so the stomp test
      // below still runs.
      if (player.state == player.states.regular &&
          player.states.regular.modifier != player.states.regular.modifiers.dash &&
          Mathf.Abs(player.states.regular.extraVelocity.x) <= 0.07f) {
        isLockingInAir = true;
      }
      // The stomp test runs only while the player is not moving up.
      if ((!isDashing || isLockingInAir) && activator.delta.y <= 0) {

        // Subpixel detection for the player and the collider.
        // This is only for playing correct audio.
        int subpixelFudge = 11;
        // The activator's -1 vertical edge is compared with the trigger's +1 edge, first in the
        // previous frame and then the current one, with an 11-pixel tolerance.
        if (activator.prevBox.GetEdge(Axes.Vertical, -1) >=
            trigger.prevBox.GetEdge(Axes.Vertical, 1) - subpixelFudge) {
          isMidAir = true;
        } else if (activator.boundingBox.GetEdge(Axes.Vertical, -1) >= 
            trigger.boundingBox.GetEdge(Axes.Vertical, 1) - subpixelFudge) {
          isMidAir = true;
        }
      }

      if (isDashing || isMidAir) {
        Break();
        player.states.regular.dashDelay = 0;
        player.states.regular.doubleJumped = false;

        if (isMidAir) {
          player.SetState(player.states.regular);
          player.dust.Play();
          player.states.regular.velocity.y = player.doubleJumpStrength + 0.01f;
        }
      } else {
        // While invincible, contact breaks the drone without hurting the player.
        if (State.Current.invincibility || player.CrouchInvincibility) {
          if (player.state != player.states.fireball) {
            if (player.CrouchInvincibility) {
              BackgroundFlash.instance.Show(0.35f);
            }

            // Prevent rapid-fire jumping if the player is continuously dealing damage.
            if (!(player.state == player.states.regular && player.states.regular.grounded)) {
              player.SetState(player.states.regular);
              player.dust.Play();
              player.states.regular.velocity.y = player.doubleJumpStrength + 0.01f;
            }
          }
          Break();
        } else {
          activator.Hit(this);
        }
      }
    }
  }

  public void Break() {
    destroySound.start();
    // Deactivating runs OnDisable, which removes the drone from the enemies list.
    gameObject.SetActive(false);

    // Let the light delays reset.
    if (lightSource != null) {
      lightSource.transform.parent = transform;
    }

    // Keep it alive in particle form for delayed playback.
    particles.transform.position = transform.position;
    // Detaching the particles lets them outlive the disabled drone, and toggling them off and on
    // restarts their playback.
    particles.transform.parent = null;
    particles.gameObject.SetActive(false);
    particles.gameObject.SetActive(true);
  }

  public override void UpdateEntity(Vector2Int movement) {
    base.UpdateEntity(movement);

    // Breaks only when the first overlapping solid non-actor body carries an EntityBase.
    if (trigger.Overlaps(results,
        new Box.Filter { isActor = false, isSolid = true }) &&
        results.Count > 0 &&
        results[0].GetComponent<EntityBase>() != null) {
      Break();
    }

    var player = LevelManager.instance.player;
    if (player.body.pixelPosition.x > trigger.pixelPosition.x) {
      // Framer moves at 24 per second toward 3.999 while the player is to the right and toward 0
      // while to the left. The clamp keeps the index within 0 to 3.
      framer += Utilities.deltaTime * 24;
    } else {
      framer -= Utilities.deltaTime * 24;
    }
    framer = Mathf.Clamp(framer, 0f, 3.999f);
    SetFrame(framer);

    if (player.state == player.states.death) {
      return;
    }

    // While the player falls, either bottom corner entering the extra box counts as a stomp, even
    // without a trigger event.
    if (player.body.delta.y < 0) {
      var point1 = new Vector2Int(LevelManager.instance.player.body.boundingBox.left, LevelManager.instance.player.body.boundingBox.bottom);
      var point2 = new Vector2Int(LevelManager.instance.player.body.boundingBox.right, LevelManager.instance.player.body.boundingBox.bottom);
      if (extraBoundingBox.ContainsPoint(point1) ||
          extraBoundingBox.ContainsPoint(point2)) {
        Break();
        player.states.regular.dashDelay = 0f;
        player.states.regular.doubleJumped = false;

        // Breaks fireball state.
        if (player.state == player.states.fireball) {
          // The body is reset before the switch out of the fireball state.
          player.ResetBody();
        }
        player.SetState(player.states.regular);
        player.dust.Play();
        player.states.regular.velocity.y = player.doubleJumpStrength + 0.01f;
      }
    }
  }

  private void SetFrame(float framer) {
    var frameIndex = Mathf.FloorToInt(framer);
    var frame = frames[frameIndex];
    SetFrame(frame);
  }

  private void SetFrame(Frame frame) {
    sprite.sprite = frame.sprite;
    sprite.flipX = frame.flipX;
  }

  #region Visualization
  public void OnDrawGizmos() {
  }
  #endregion
}
