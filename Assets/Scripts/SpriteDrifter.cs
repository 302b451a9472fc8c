/*
 * Moves the sprite in a small figure-eight of amplitude 0.03, driven by the level's shared
 * cycleTimer: x completes one sine cycle each time cycleTimer advances by 2, and y each time it
 * advances by 4.
 */
using static Level;


using UnityEngine;

using Miremex;


public class SpriteDrifter : MonoBehaviour, IEnityAttachment
{
    public SpriteRenderer sprite;

    public void Init(Entity entityData, bool immediate)
    {
        this.sprite.transform.localPosition = Vector3.zero;
    }

    public void UpdateAttachment()
    {
        float timer = LevelManager.instance.cycleTimer / 2.0f;


        Vector2 drift = new Vector2(Mathf.Sin(timer * 360.0f * Mathf.Deg2Rad) * 0.03f, Mathf.Sin(timer * 180.0f * Mathf.Deg2Rad) * 0.03f);
        this.sprite.transform.localPosition = drift;
    }
}
