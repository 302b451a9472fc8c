/*
 * Pooled blast that handles all of its effects when Init places and enables it. It kills the
 * player if a corner of the player's box lies within 56 pixels of the centre and no
 * explosion-stopping body sits on a stepped line to the player. It also arms nearby unexploded TNT
 * and mine blocks and makes every lantern react. Enabled instances stay in the static explosions
 * list until disabled or destroyed, and Update returns the object to the level's pool five seconds
 * after Init.
 */
using System.Collections.Generic;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class Explosion : MonoBehaviour {
  public static List<Explosion> explosions = new List<Explosion>();
  private float returnTimer;

  public void Init(Vector2 pos, bool deadly = true) {
    transform.position = pos;
    gameObject.SetActive(true);
    if (deadly && CheckCollision(LevelManager.instance.player.body.boundingBox) && !BlocksInTheWay()) {
      LevelManager.instance.player.Die(PlatformActor.DeathMode.Normal);
    }
    for (int i = 0; i < TNT.tnts.Count; i++) {
      var tnt = TNT.tnts[i];
      if (tnt.state != TNT.TNTState.Exploded &&
          CheckCollision(tnt.body.boundingBox)) {
        tnt.state = TNT.TNTState.Activated;
        tnt.hit.color = Color.white;
        // Mathf.Min keeps a fuse that is already shorter, so chained TNT goes off within 0.2
        // seconds but never later than planned.
        tnt.activateDelay = Mathf.Min(tnt.activateDelay, 0.2f);
      }
    }
    for (int i = 0; i < MineBlock.blocks.Count; i++) {
      var block = MineBlock.blocks[i];
      if (CheckCollision(block.body.boundingBox)) {
        block.Activate();
      }
    }
    returnTimer = 5f;

    for (int i = 0; i < Lantern.lanterns.Count; i++) {
      Lantern.lanterns[i].React(pos, 0.75f, 1.5f, 0);
    }
  }

  // Performs a sequential forward ray-cast to detect early terminating geometry.
  private bool BlocksInTheWay() {
    var player = LevelManager.instance.player;

    var here = (Vector2)transform.position;
    var goal = player.body.position + new Vector2(0, 0.18f); // Dead center of the player.
    var diff = goal - here;
    var march = diff.normalized * 0.16f; // Iterate on forward movement in fixed increments.
    // March is zero only when the blast sits exactly on the player's centre, and that case counts
    // as unblocked.
    if (march.x == 0 && march.y == 0) {
      return false;
    }

    // Calculate number of iterations based on the X or Y axis iteration.
    int iterations;
    // The step count comes from the axis that moves most per step. For example, diff (0.8, 0.1)
    // gives march.x ≈ 0.1588, so iterations = ceil(5.04) = 6.
    if (Mathf.Abs(march.x) > Mathf.Abs(march.y)) {
      iterations = Mathf.Abs(Mathf.CeilToInt(diff.x / march.x));
    } else {
      iterations = Mathf.Abs(Mathf.CeilToInt(diff.y / march.y));
    }

    var iter = here;
    for (int i = 0; i < iterations; i++) {
      iter = iter + march;
      // Fixed steps rarely land on the goal exactly, so the last sample is snapped onto it.
      if (i == iterations - 1) { // Always end at the goal.
        iter = goal;
      }

      var pixelPoint = player.body.environment.ToPixelGrid(iter);
      // Only bodies registered in the sector that holds the sample point are tested.
      var sector = Environment.defaultInstance.GetSectorForCoordinates(pixelPoint);
      foreach (var body in sector.bodies) {
        if (body.boundingBox.ContainsPoint(pixelPoint) && body.stopsExplosions) {
          return true;
        }
      }
    }

    return false;
  }

  private void OnEnable() {
    explosions.Add(this);
  }

  private void OnDisable() {
    explosions.Remove(this);
  }

  private void OnDestroy() {
    explosions.Remove(this);
  }

  /// <summary>
  /// Only the four corners are tested, so a box that touches the radius with an edge alone does not
  /// count.
  /// </summary>
  private bool CheckCollision(BoundingBox bb) {
    if (CheckCollision(new Vector2Int(bb.left, bb.top))) {
      return true;
    }
    if (CheckCollision(new Vector2Int(bb.left, bb.bottom))) {
      return true;
    }
    if (CheckCollision(new Vector2Int(bb.right, bb.top))) {
      return true;
    }
    if (CheckCollision(new Vector2Int(bb.right, bb.bottom))) {
      return true;
    }
    return false;
  }

  private bool CheckCollision(Vector2Int coord) {
    if (Vector2Int.Distance(coord, Environment.defaultInstance.ToPixelGrid(transform.position)) <= 56f) {
      return true;
    }
    return false;
  }

  private void Update() {
    // Counts down from the 5 seconds set in Init.
    returnTimer -= Utilities.deltaTime;
    if (returnTimer <= 0) {
      LevelManager.instance.explosionPool.Return(this, true);
    }
  }

  private void OnDrawGizmos() {
    Gizmos.DrawWireSphere(transform.position, 0.56f);
  }
}
