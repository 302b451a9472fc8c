/*
 * Plays its frame list once at 20 frames per second, 0.24 units above the player, detached from
 * any parent, then deactivates itself.
 */
using System.Collections.Generic;
using UnityEngine;
using Miremex;

public class DoubleJumpEffect : MonoBehaviour {

    public SpriteRenderer sprite;
    public List<Sprite> frames;
    float animTimer;
    public Player player;

    void Start () {
        gameObject.SetActive (false);
    }

    void Update () {
        Animate ();
    }

    void Animate () {
        // At a timer of 0.12 the frame is floor(2.4) = 2; once the frame reaches frames.Count, the
        // object hides before indexing.
        int frame = Mathf.FloorToInt (animTimer * 20);
        if (frame>=frames.Count) {
            gameObject.SetActive (false);
            return;
        }
        sprite.sprite = frames[frame];
        animTimer += Utilities.deltaTime;
    }

    internal void Show () {
        gameObject.SetActive (true);
        // Unparenting leaves the effect where the jump happened instead of following the player.
        transform.parent = null;
        animTimer = 0;
        transform.position = player.transform.position + new Vector3(0, .24f, 0);
    }
}
