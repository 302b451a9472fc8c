/*
 * Plays a one-shot frame animation at 20 frames per second, restarting whenever the object is
 * enabled, and deactivates after the last frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Triggered;
using UnityEngine.SceneManagement;

public class GoalCollected : MonoBehaviour {
    public SpriteRenderer sprite;
    public List<Sprite> frames;
    float animTimer;

    void OnEnable () {
        animTimer = 0;
    }

    void Update () {
        Animate ();
    }

    void Animate () {
        int frame = Mathf.FloorToInt (animTimer * 20);
        // Deactivation takes effect while this call continues, so the index is clamped to draw the
        // last frame instead of reading past the list.
        if (frame >= frames.Count)
            gameObject.SetActive (false);
        frame = Mathf.Min (frame, frames.Count-1);
        sprite.sprite = frames[frame];
        animTimer += Utilities.deltaTime;
    }
}
