/*
 * A pooled hit effect that plays its frames at 20 per second and returns itself to the impact pool
 * after the last frame. The overload that takes hit bodies snaps the effect onto the first surface
 * met along the bullet's direction and rotates it to face that way. The other overload places it
 * unrotated at the bullet's pixel position. The static impacts list tracks the enabled ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miremex;

public class BulletImpact : MonoBehaviour
{
    public List<Sprite> frames;
    float animTimer;
    SpriteRenderer sprite;
    public static List<BulletImpact> impacts = new List<BulletImpact>();

    private void Awake()
    {
        sprite = GetComponent<SpriteRenderer>();
    }

    private void OnEnable()
    {
        impacts.Add(this);
    }

    private void OnDisable()
    {
        impacts.Remove(this);
    }

    void OnDestroy()
    {
        impacts.Remove(this);
    }

    internal void Init(Bullet bullet, List<Body> results)
    {
        Vector2Int pos = bullet.pixelPosition;
        var dir = bullet.bulletShooter.shootDirection;
        // Starts at an extreme, so the first body always sets farthest. Left and Down keep the
        // largest right or top edge, and Right and Up keep the smallest left or bottom edge. For
        // example, a rightward bullet overlapping bodies with left edges 40 and 32 ends with 32.
        int farthest = (dir == BulletShooter.ShootDirection.Left || dir == BulletShooter.ShootDirection.Down) ? int.MinValue : int.MaxValue;
        for (int i = 0; i < results.Count; i++)
        {
            var hitBody = results[i];
            if (dir == BulletShooter.ShootDirection.Left)
            {
                if (hitBody.boundingBox.right <= farthest) continue;
                farthest = hitBody.boundingBox.right;
            }
            else if (dir == BulletShooter.ShootDirection.Right)
            {
                if (hitBody.boundingBox.left >= farthest) continue;
                farthest = hitBody.boundingBox.left;
            }
            else if (dir == BulletShooter.ShootDirection.Down)
            {
                if (hitBody.boundingBox.top <= farthest) continue;
                farthest = hitBody.boundingBox.top;
            }
            else if (dir == BulletShooter.ShootDirection.Up)
            {
                if (hitBody.boundingBox.bottom >= farthest) continue;
                farthest = hitBody.boundingBox.bottom;
            }
        }

        // Only the coordinate along the travel axis is snapped to the edge. The other axis keeps
        // the bullet's value.
        if (dir == BulletShooter.ShootDirection.Left)
        {
            pos.x = farthest;
            transform.eulerAngles = new Vector3(0, 0, -90);
        }
        else if (dir == BulletShooter.ShootDirection.Right)
        {
            pos.x = farthest;
            transform.eulerAngles = new Vector3(0, 0, 90);
        }
        else if (dir == BulletShooter.ShootDirection.Down)
        {
            pos.y = farthest;
            transform.eulerAngles = new Vector3(0, 0, 0);
        }
        else if (dir == BulletShooter.ShootDirection.Up)
        {
            pos.y = farthest;
            transform.eulerAngles = new Vector3(0, 0, 180);
        }
        // Converts the pixel-grid position to world space through the bullet's environment.
        transform.position = bullet.environment.FromPixelGrid(pos);

        animTimer = 0f;
    }

    internal void Init(Bullet bullet)
    {
        Vector2Int pos = bullet.pixelPosition;

        transform.eulerAngles = new Vector3(0, 0, 0);
        transform.position = bullet.environment.FromPixelGrid(pos);

        animTimer = 0f;
    }

    void Update()
    {
        Animate();
    }

    void Animate()
    {
        int frameIndex = Mathf.FloorToInt(animTimer * 20f);
        // Once the index passes the last frame, the effect returns to its pool. For example, 5
        // frames at 20 per second last 0.25 seconds.
        if(frameIndex >= frames.Count)
        {
            LevelManager.instance.bulletImpactPool.Return(this);
            return;
        }
        else
        {
            sprite.sprite = frames[frameIndex];
        }

        animTimer += Utilities.deltaTime;
    }
}
