/*
 * A pooled projectile that moves 4 pixels per frame in its shooter's direction. Touching the
 * living player hits them and ends the bullet. Solid bodies ahead end it with an impact effect, or
 * with a blast radius if it is explosive and armed. Return sends it to one of three pools, chosen
 * the same way BulletShooter chose it. The level index is captured on enable, so bullets left over
 * from an earlier level return themselves. The static bullets list tracks the enabled ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Miremex;
using Triggered;
using LightsOut;

public class Bullet : Trigger
{
    public BulletShooter bulletShooter;
    public List<Sprite> frames;
    SpriteRenderer sprite;
    public bool explosive;
    public ParticleSystem particles;
    public ParticleSystem particles2;
    /// <summary>
    /// Level index recorded at enable time. It is compared every Update.
    /// </summary>
    int level;
    float animTimer;
    /// <summary>
    /// While set, an explosive bullet makes a plain impact instead of a blast. It is cleared on
    /// disable and in Return.
    /// </summary>
    internal bool disarmed;
    [System.NonSerialized]
    List<Body> results = new List<Body>();
    public static List<Bullet> bullets = new List<Bullet>();
    public LightSource lightSource;

    void Awake()
    {
        OnEnter += Enter;
        sprite = GetComponent<SpriteRenderer>();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if(LevelManager.instance != null)
        {
            level = LevelManager.instance.levelIndex;
        }
        Reset();
        bullets.Add(this);
        if(particles != null)
        {
            particles.Clear();
        }
        if(particles2 != null)
        {
            particles2.Clear();
        }
        if (lightSource != null)
        {
            lightSource.gameObject.SetActive(true);
        }

        if (!explosive)
        {
            // Only non-explosive bullets get a trail. OnDisable stops it under the same condition.
            MultiSpriteTrail.instance.Trail(sprite, 2, true);
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        bullets.Remove(this);
        disarmed = false;
        if (particles != null)
        {
            particles.Clear();
        }
        if (particles2 != null)
        {
            particles2.Clear();
        }

        if (!explosive)
        {
            MultiSpriteTrail.instance.StopTrailing(sprite);
        }
    }

    void OnDestroy()
    {
        bullets.Remove(this);
        OnEnter -= Enter;
    }

    private void Enter(Trigger trigger, Triggered.Activator activator)
    {
        // Only the player's hitbox counts, and only while the player is not already in the death
        // state.
        if (activator == LevelManager.instance.player.hitbox && LevelManager.instance.player.state != LevelManager.instance.player.states.death)
        {
            activator.Hit(null, TELMEVIO.PlatformActor.DeathMode.Normal);
            if (explosive && !disarmed)
            {
                var blastRadius = LevelManager.instance.blastRadiusPool.Get();
                blastRadius.transform.position = transform.position;
                blastRadius.explodeAfter = true;
            }
            else
            {
                LevelManager.instance.bulletImpactPool.Get().Init(this);
            }

            Return();
        }
    }

    public void Return()
    {
        if (lightSource != null)
        {
            lightSource.gameObject.SetActive(false);
            // The light is switched off and put back under the bullet before the bullet goes back
            // to its pool.
            lightSource.transform.parent = transform;
        }

        // The pool must match the one BulletShooter took this bullet from. Explosive bullets go to
        // the explosive pool first, then horizontal or vertical pools by the shooter's direction.
        if (explosive)
        {
            disarmed = false;
            LevelManager.instance.explosiveBulletPool.Return(this);
        }
        else if (bulletShooter.shootDirection == BulletShooter.ShootDirection.Left || bulletShooter.shootDirection == BulletShooter.ShootDirection.Right)
        {
            LevelManager.instance.bulletPoolH.Return(this);
        }
        else
        {
            LevelManager.instance.bulletPoolV.Return(this);
        }
    }

    void Update()
    {
        var dir = bulletShooter.shootDirection;

        // Bullets freeze while time is stopped.
        if(Time.timeScale == 0)
        {
            return;
        }

        Vector2Int moveAmount = Vector2Int.zero;
        if(dir == BulletShooter.ShootDirection.Left)
        {
            moveAmount = Vector2Int.left;
        }
        else if(dir == BulletShooter.ShootDirection.Right)
        {
            moveAmount = Vector2Int.right;
        }
        else if(dir == BulletShooter.ShootDirection.Up)
        {
            moveAmount = Vector2Int.up;
        }
        else if(dir == BulletShooter.ShootDirection.Down)
        {
            moveAmount = Vector2Int.down;
        }

        // Checks for solid bodies at the spot the bullet will move to this frame, 4 pixels ahead.
        if (this.OverlapsAt<Body>(this.pixelPosition + moveAmount * 4, results, new Box.Filter { isSolid = true }))
        {
            // Bodies that are all BomberBody produce no impact or blast, but the bullet is still
            // returned below.
            bool onlySolidIsBomb = true;
            for (int i = 0; i < results.Count; i++)
            {
                if (!(results[i] is BomberBody))
                {
                    onlySolidIsBomb = false;
                    break;
                }
            }

            if (!onlySolidIsBomb)
            {
                if (explosive && !disarmed)
                {
                    var blastRadius = LevelManager.instance.blastRadiusPool.Get();
                    blastRadius.transform.position = transform.position;
                    blastRadius.explodeAfter = true;
                }
                else
                {
                    var impact = LevelManager.instance.bulletImpactPool.Get();
                    FmodSoundPlayer.bulletImpact.start();
                    impact.Init(this, results);
                }
            }

            Return();
        }

        // The position still advances after Return. Later steps check gameObject.activeSelf before
        // returning again.
        pixelPosition += moveAmount * 4;

        if (gameObject.activeSelf)
        {
            // The bullet returns once it leaves the world range x from -1 to 7 or y from -1 to 5.
            if(this.position.y < -1)
            {
                Return();
            }
            else if(this.position.y > 5)
            {
                Return();
            }
            else if(this.position.x < -1)
            {
                Return();
            }
            else if(this.position.x > 7)
            {
                Return();
            }
        }
        if (gameObject.activeSelf && LevelManager.instance.levelIndex != level)
        {
            Return();
        }
        Animate();
    }

    void Animate()
    {
        // Looping animation at 15 frames per second.
        int frameIndex = Mathf.FloorToInt(animTimer * 15f);
        frameIndex = frameIndex % frames.Count;
        sprite.sprite = frames[frameIndex];

        animTimer += Utilities.deltaTime;
    }

    /// <summary>
    /// Called by BulletShooter before the bullet is activated. It restarts the animation from its
    /// first frame.
    /// </summary>
    internal void Shot()
    {
        Reset();
        animTimer = 0;
    }
}
