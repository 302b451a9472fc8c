/*
 * A single sandworm, reachable through the static instance, patrols underground between two path
 * points and rises to strike. Init turns the entity's position and first two path entries into
 * world points and leaves it Hidden, which the state switch ignores, until Show makes it
 * Underground. Underground patrols and watches for the player or resting falling blocks, and
 * Attack switches it to Attacking. Attacking grows length and stretches the trigger over the body,
 * Retreating shrinks it back, and Withdrawing retracts it and sinks the dust. Every update ends by
 * sizing the sprites from length.
 */
using System;
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class Sandworm : EntityBase {
  public static Sandworm instance;

  public float length;
  public SpriteRenderer headSprite;
  public SpriteRenderer bodySprite;
  public GameObject dust;

  private float playerX;
  public List<Vector2> positions;
  private int posIndex;
  private float delay;
  private float attackDelay;
  private float attackSpeed;

  public enum State {
    Hidden,
    Underground,
    Attacking,
    Retreating,
    Withdrawing
  }
  public State state = State.Underground;

  private List<Body> results = new List<Body>();
  private float retreatSpeed = 0.04f;

  public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition) {
    base.Init(entityData, immediate, referencePosition);
    instance = this;

    // Grid coordinates are scaled by 0.16 and shifted by 0.08 on each axis. For example, position
    // (10, 5) becomes (1.52, 0.72).
    var pos = entityData.position * 0.16f -
              new Vector2(0.08f, 0.08f);

    positions.Clear();
    positions.Add(pos + entityData.path[0] * 0.16f);
    positions.Add(pos + entityData.path[1] * 0.16f);

    state = State.Underground;
    length = 0f;
    posIndex = 1;
    delay = attackDelay = 0f;
    dust.SetActive(false);
    UpdateVisuals();

    // Hidden has no case in UpdateEntity, so the worm stays still until Show is called.
    state = State.Hidden;
  }

  public override void UpdateEntity(Vector2Int movement) {
    base.UpdateEntity(movement);

    switch (state) {
    case State.Underground:
      UpdateUnderground();
      break;
    case State.Attacking:
      UpdateAttacking();
      break;
    case State.Retreating:
      UpdateRetreating();
      break;
    case State.Withdrawing:
      UpdateWithdrawing();
      break;
    }

    UpdateVisuals();
  }

  private void UpdateUnderground() {
    if (delay > 0f) {
      // Hold
      delay -= Utilities.deltaTime;
    } else {
      var dest = positions[posIndex];
      // Moves 0.03 units per update. Arriving within 0.001 units flips the target point and holds
      // for 0.3 seconds.
      trigger.position = Utilities.Approach(trigger.position, dest, 0.03f);
      if (Vector2.Distance(trigger.position, dest) < 1f / 1000f) {
        posIndex = posIndex == 1 ? 0 : 1;
        delay = 0.3f;
      }
    }

    // Player detection.
    if (attackDelay > 0f) {
      attackDelay -= Utilities.deltaTime;
    } else {
      var playerBody = LevelManager.instance.player.body;

      // Detect the player body relative to the trigger directly above the sandworm.
      var playerBox = playerBody.boundingBox;
      var triggerBox = trigger.boundingBox;
      // The player is detected when their box overlaps a column as wide as the trigger that
      // reaches from its bottom to 128 pixels above it.
      if (playerBox.left <= triggerBox.right &&
          playerBox.right >= triggerBox.left &&
          playerBox.top >= triggerBox.bottom &&
          playerBox.bottom <= triggerBox.bottom + 64 * 2) {
        Attack(playerBody.position.x);
        // Returning early skips the dust easing for this update.
        return;
      }

      // Detect falling blocks.
      var blockCheckBox = trigger.boundingBox;
      // The box is grown 2 pixels upward so blocks resting on top of the trigger are found.
      blockCheckBox.top += 2;
      if (trigger.OverlapsAt(blockCheckBox, results)) {
        foreach (var item in results) {
          var block = item.GetComponent<FallingBlock>();
          if (block != null) {
            if (block.state == FallingBlock.States.Idle ||
                block.state == FallingBlock.States.Return) {
              Attack(block.body.position.x);
              return;
            }
          }
        }
      }
    }

    // Dust eases back toward a depth of 0.32 at a rate of 5 times deltaTime.
    dust.transform.localPosition = Vector3.Lerp(dust.transform.localPosition, new Vector3(0, -0.32f, 0), Utilities.deltaTime * 5);
  }

  private void Attack(float posX) {
    FmodSoundPlayer.sandwormSmall.start();

    state = State.Attacking;
    // The strike point is clamped into the x span between the two patrol points.
    playerX = Mathf.Clamp(posX, positions[0].x, positions[1].x);
    // Delay is reused here as the 0.5-second length of the strike.
    delay = 0.5f;
    attackSpeed = 0f;
    CameraManager.instance.Rumble(0f, 0.1f);
  }

  internal void Withdraw() {
    state = State.Withdrawing;
  }

  private void UpdateAttacking() {
    // Speed ramps up by 0.01 per update to a cap of 0.08, so length grows faster as it heads
    // toward 0.88.
    attackSpeed = Utilities.Approach(attackSpeed, 0.08f, 0.01f);

    // Movement.
    trigger.position = Utilities.Approach(trigger.position, new Vector2(playerX, trigger.position.y), 0.04f);
    length = Utilities.Approach(length, 0.88f, attackSpeed);

    delay -= Utilities.deltaTime;
    if (delay <= 0) {
      // Done attacking, retreat.
      state = State.Retreating;
      retreatSpeed = 0.04f;
      return;
    }

    // Hit falling blocks.
    var bb = CalculateBoundingBox();
    if (trigger.OverlapsAt(bb, results)) {
      for (int i = 0; i < results.Count; i++) {
        var block = results[i].GetComponent<FallingBlock>();
        if (block != null) {
          if (block.state == FallingBlock.States.Idle ||
              block.state == FallingBlock.States.Return) {
            // Idle or returning blocks are forced into Return. A block that is already falling
            // instead makes the worm retreat at 0.12, three times the normal 0.04.
            block.state = FallingBlock.States.Return;
          } else if (block.state == FallingBlock.States.Falling) {
            state = State.Retreating;
            retreatSpeed = 0.12f;
          }
        }
      }
    }

    // The trigger is stretched to the computed column before the player test, so the collider
    // matches the drawn body.
    SetBoundingBox(bb);
    CheckPlayerCollision(bb);
  }

  private void SetBoundingBox(BoundingBox bb) {
    trigger.size = trigger.FromPixelGrid(bb.size);
    trigger.offset = trigger.FromPixelGrid(bb.position - trigger.pixelPosition);
  }

  private BoundingBox CalculateBoundingBox() {
    // For example, length 0.5 gives a sectionHeight of 25, and the box starts from the trigger's y
    // minus 32 plus 25, with an 18-pixel width argument.
    var sectionHeight = Mathf.CeilToInt(length * 100 / 2);
    var point = trigger.pixelPosition.y - 32 + sectionHeight;
    return new BoundingBox(new Vector2Int(trigger.pixelPosition.x, point),
                           new Vector2Int(18, sectionHeight));
  }

  private void UpdateRetreating() {
    length = Utilities.Approach(length, 0f, retreatSpeed);
    if (length <= 0f) {
      state = State.Underground;
      // Detection waits 0.5 seconds after a retreat before it can trigger another attack.
      attackDelay = 0.5f;
    }

    var bb = CalculateBoundingBox();
    SetBoundingBox(bb);
    CheckPlayerCollision(bb);
  }

  private void UpdateWithdrawing() {
    length = Utilities.Approach(length, 0f, 0.04f);
    // Dust sinks only once the body is fully retracted, and it is hidden on reaching a depth of
    // 0.64.
    if (length == 0f) {
      dust.transform.localPosition = Utilities.Approach(dust.transform.localPosition, new Vector3(0, -0.64f, 0), 0.01f);
      if (dust.transform.localPosition.y == -0.64f) {
        dust.SetActive(false);
      }
    }
  }

  private static void CheckPlayerCollision(BoundingBox bb) {
    if (bb.Overlaps(LevelManager.instance.player.body.boundingBox)) {
      LevelManager.instance.player.Die(PlatformActor.DeathMode.Normal);
    }
  }

  #region Visuals

  private void UpdateVisuals() {
    // The body sprite's height is length minus 0.32, and the head sits a further 0.32 below that
    // value.
    float resize = length - 0.32f;
    bodySprite.size = new Vector2(0.48f, resize);
    headSprite.transform.localPosition = new Vector2(0f, resize - 0.32f);
  }

  #endregion

  #region State Management

  internal void Show() {
    // Dust starts at the depth where Withdrawing leaves it, and Underground then eases it up to
    // 0.32.
    dust.transform.localPosition = new Vector3(0, -0.64f, 0);
    dust.gameObject.SetActive(true);
    state = State.Underground;
  }

  #endregion
}
