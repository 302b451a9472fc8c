/*
 * Boss projectile that sits on its eye for one second while charging. It then locks its direction
 * toward the player's position at that moment and accelerates along it. It returns itself to the
 * pool when it leaves the arena bounds or hits the player. The static orbs list holds every live
 * orb so the boss can recall them all.
 */
using DG.Tweening;
using Miremex;
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class HeadBossOrb : MonoBehaviour
{
    public static List<HeadBossOrb> orbs = new List<HeadBossOrb>();

    private float maxSpeed = 0.04f;
    
    public Vector2 delta;

    private float speed;

    private float delay;

    private OrbPool pool;

    private Transform eye;

    public Box box;

    public void Init(Transform eye, OrbPool pool)
    {
        transform.position = eye.position;
        this.pool = pool;
        this.eye = eye;
        speed = 0f;
        delay = 1f;
        FmodSoundPlayer.headEyesCharge.start();
        orbs.Add(this);
    }

    private void LateUpdate()
    {
        if (delay > 0f)
        {
            transform.position = eye.position;
            delay -= Utilities.deltaTime;
            if (delay <= 0f)
            {
                FmodSoundPlayer.headEyesShoot.start();
                Vector2 playerPosition = LevelManager.instance.player.transform.position;
                delta = playerPosition - (Vector2)transform.position;
            }
            return;
        }
        // Speed rises by 0.005 per update up to 0.04, so it reaches full speed after 8 updates.
        speed = Utilities.Approach(speed, maxSpeed, 0.005f);
        Vector2 step = delta.normalized * speed;
        transform.position += (Vector3)step;
        // Bounds are x from -0.86 to 7.06 and y from -0.86 to 4.3, in world units.
        if (transform.position.x < -0.86f)
        {
            Return();
        }
        else if (transform.position.x > 7.06f)
        {
            Return();
        }
        else if (transform.position.y > 4.3f)
        {
            Return();
        }
        else if (transform.position.y < -0.86f)
        {
            Return();
        }
        else if (box.boundingBox.Overlaps(LevelManager.instance.player.body.boundingBox))
        {
            LevelManager.instance.player.Die(PlatformActor.DeathMode.ElectricBlue, false);
            Return();
        }
    }

    private void Return()
    {
        orbs.Remove(this);
        pool.Return(this, true);
    }

    private void OnDestroy()
    {
        // Keeps destroyed orbs out of the static list.
        orbs.Remove(this);
    }
}
