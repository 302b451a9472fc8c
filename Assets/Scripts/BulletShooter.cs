/*
 * Fires a bullet each time the level's shared cycle timer wraps around this shooter's scaled
 * period. Each wrap plays the shoot animation and starts a frame countdown. When the countdown
 * ends, the shooter plays a throttled sound, takes a bullet from the pool that matches its
 * direction or explosive setting, and launches it. A Bomber parent is told when to start and stop
 * telegraphing. The static lastSoundFrame is shared by all shooters.
 */
using UnityEngine;
using TELMEVIO;
using static Level;
using Miremex;

public class BulletShooter : EntityBase
{
    float prevCycle;

    public ShootDirection shootDirection;
    internal float cycleScale;
    float cycleOffset;
    private bool _paused;
    Animator animator;
    /// <summary>
    /// Frames left until the bullet is actually spawned. Zero means none is pending.
    /// </summary>
    int actuallyShootIn;

    public SpriteRenderer topSprite;

    internal bool paused
    {
        get
        {
            return _paused;
        }
        set
        {
            if(value == _paused)
            {
                return;
            }
            if(!value)
            {
                // Unpausing shifts the cycle so it restarts from zero now. For example, cycleTimer
                // 7.2 gives offset -7.2, so the next cycle value is about 0.
                cycleOffset = -LevelManager.instance.cycleTimer;
            }
            _paused = value;
        }
    }

    public enum ShootDirection
    {
        Left, Right, Up, Down
    }

    public override void Prepare()
    {
        base.Prepare();
        animator = GetComponent<Animator>();
    }

    public override void Init(Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        prevCycle = LevelManager.instance.cycleTimer;
        cycleScale = entityData.cycleScale;
        cycleOffset = 0;
        paused = false;
        // Explosive shooters hide their own sprites.
        sprite.enabled = !entityData.explosives;
        if(this.topSprite != null)
        {
            this.topSprite.enabled = !entityData.explosives;
        }
        actuallyShootIn = 0;
    }

    static int lastSoundFrame;

    void Update()
    {
        // The cycle period is cycleLength * cycleScale. A drop below the previous value marks a
        // wrap. For example, with length 2 and scale 1.5 the period is 3, and the timer going from
        // 2.9 to 3.05 gives cycle values 2.9 then 0.05, which fires.
        float cycle = (LevelManager.instance.cycleTimer + cycleOffset) % (LevelManager.instance.cycleLength * cycleScale);
        if (cycle < prevCycle && !paused)
        {
            animator.Play("BulletShooterShoot", -1, 0);
            // The delay is counted in frames, not seconds: 30 for explosives and 18 otherwise.
            actuallyShootIn = entityData.explosives ? 30 : 18;

            //Starts the broadcast indicators
            if (parent != null && parent is Bomber)
            {
                (parent as Bomber).TelegraphMissile();
            }
        }

        if (actuallyShootIn > 0)
        {
            actuallyShootIn--;
            if (actuallyShootIn == 0)
            {
                // Protection against a bug that causes too many sounds to play at once when N bullet shooters fire on the same frame
                if (Time.frameCount - lastSoundFrame > 5)
                {
                    if(entityData.explosives)
                    {
                        FmodSoundPlayer.mineBossMissile.start();
                    }
                    else
                    {
                        FmodSoundPlayer.shooter.start();
                    }
                    lastSoundFrame = Time.frameCount;
                }

                if (parent != null && parent is Bomber)
                {
                    (parent as Bomber).StopTelegraphingMissile();
                }

                // Must use the same pool choice as Bullet.Return so bullets go back to the pool
                // they came from.
                Pool<Bullet> whichPool;
                if (entityData.explosives)
                {
                    whichPool = LevelManager.instance.explosiveBulletPool;
                }
                else if (shootDirection == ShootDirection.Left || shootDirection == ShootDirection.Right)
                {
                    whichPool = LevelManager.instance.bulletPoolH;
                }
                else
                {
                    whichPool = LevelManager.instance.bulletPoolV;
                }

                var bullet = whichPool.Get();
                bullet.transform.position = this.transform.position;
                bullet.Shot();
                // Set before activation, because Bullet's Update and Return read the shooter's
                // direction.
                bullet.bulletShooter = this;
                bullet.gameObject.SetActive(true);
            }
        }

        prevCycle = cycle;
    }
}
