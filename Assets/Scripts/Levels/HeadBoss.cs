/*
 * Boss fight in which HeadBoss drives its powercells, orb volleys, shader fades and a
 * physics-based kill check. It loses one of four hp each time a powercell breaks. Every hit turns
 * shooting on and sets the next volley 2 s away. Orbs come from the level's shared OrbPool and are
 * tracked in HeadBossOrb.orbs, so death and Return can recall them all.
 */
using DG.Tweening;
using Miremex;
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

/// <summary>
/// A concrete non-generic subclass, so the pool can appear as a serialized field.
/// </summary>
[Serializable]
public class OrbPool : Pool<HeadBossOrb> { }

public class HeadBoss : EntityBase
{
    public static HeadBoss instance;

    public Animator animator;

    public GameObject frame;

    public List<Collider2D> deadlyColliders;

    public BoxCollider2D playerCollider;

    public Material material;

    public Transform leftEyePosition;

    public Transform rightEyePosition;

    public bool shootingEnabled;

    public LineRenderer beam;

    public float electricityAlpha;

    public SpriteRenderer electricity;

    public ParticleSystem flashLeft;

    public ParticleSystem flashRight;

    private float fade;

    public List<HeadBossPowercell> powercells;

    public AnimationCurve hitCurve;

    private float _hit;

    public float shootIn = 4f;

    private int hp = 4;

    private int prevCycle;

    public override void Prepare()
    {
        base.Prepare();
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        if (frame != null)
        {
            frame.SetActive(false);
        }
        HeadBoss.instance = this;
        shootingEnabled = false;
        fade = 1f;
        material.SetFloat("_FadeAmount", fade * 0.6f);
        electricityAlpha = 0f;
        electricity.color = new Color(1f, 1f, 1f, electricityAlpha);
        flashLeft.gameObject.SetActive(false);
        flashRight.gameObject.SetActive(false);
        FmodSoundPlayer.headAppear.start();
    }

    public override void InitCompleted()
    {
        base.InitCompleted();
        CircleBeam.ShowAll(0f);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        if (hp > 0 && !State.Current.EasyMode)
        {
            // With cycleLength 4, the cycle index rises at cycleTimer 0.5, 2.5, 4.5 and so on. The
            // orb-up sound therefore plays a quarter of the way into each half-cycle.
            int cycle = Mathf.FloorToInt(LevelManager.instance.cycleTimer / (LevelManager.instance.cycleLength / 2f) + 0.75f);
            if (cycle > prevCycle)
            {
                FmodSoundPlayer.headBlueOrbUp.start();
                prevCycle = cycle;
            }
        }
        for (int i = 0; i < powercells.Count; i++)
        {
            powercells[i].DoUpdate();
        }
        // Each update, hit decays from 1 to 0 in 10 steps and fade in 40 steps. fade * 0.6 drives
        // the shader.
        hit = Utilities.Approach(hit, 0f, 0.1f);
        fade = Utilities.Approach(fade, 0f, 0.025f);
        material.SetFloat("_FadeAmount", fade * 0.6f);
        // Electricity fades in by 0.025 per update while alive and fades out by 0.1 after death.
        electricityAlpha = Utilities.Approach(electricityAlpha, hp == 0 ? 0 : 1, hp == 0 ? 0.1f : 0.025f);
        electricity.color = new Color(1f, 1f, 1f, electricityAlpha);
        if (shootingEnabled && shootIn > 0f && hp > 0)
        {
            shootIn -= Utilities.deltaTime;
            if (shootIn <= 0f)
            {
                // The next volley comes 4 s later (6 s in easy mode). Each volley is one orb per
                // eye.
                shootIn = State.Current.EasyMode ? 6 : 4;
                LevelManager.instance.orbPool.Get(true).Init(leftEyePosition, LevelManager.instance.orbPool);
                LevelManager.instance.orbPool.Get(true).Init(rightEyePosition, LevelManager.instance.orbPool);
                // Toggling off and then on re-enables the flash objects even when they are still
                // active from the previous volley.
                flashLeft.gameObject.SetActive(false);
                flashRight.gameObject.SetActive(false);
                flashLeft.gameObject.SetActive(true);
                flashRight.gameObject.SetActive(true);
            }
        }
        if (hp == 0)
        {
            Color color = beam.startColor;
            color.a = Utilities.Approach(color.a, 0f, 0.1f);
            beam.startColor = beam.endColor = color;
        }
    }

    public float hit
    {
        get
        {
            return _hit;
        }
        set
        {
            if (_hit != value)
            {
                _hit = value;
                // The shader blend reads hitCurve at 1 - hit, so a fresh hit samples the curve at
                // 0. It is written only when the value changes.
                material.SetFloat("_HitEffectBlend", hitCurve.Evaluate(1f - value));
            }
        }
    }

    public void Hit()
    {
        hp--;
        hit = 1f;
        FmodSoundPlayer.headEyesHit.start();
        if (hp == 0)
        {
            animator.SetTrigger("Dead");
            CircleBeam.HideAll();
            // Orbs go back through the pool directly rather than through their own Return. That
            // would remove them from orbs during this enumeration. The list is cleared afterwards.
            foreach (HeadBossOrb orb in HeadBossOrb.orbs)
            {
                LevelManager.instance.orbPool.Return(orb, true);
            }
            HeadBossOrb.orbs.Clear();
            FModMusicPlayer.Stop();
        }
        CameraManager.instance.Rumble(0f, 0.1f);
        shootingEnabled = true;
        shootIn = 2f;
    }

    public void FallenDown()
    {
        CameraManager.instance.Rumble(0f, 0.1f);
        ImpactManager.instance.Impact(new Vector2Int(312, 24), ImpactManager.Side.Bottom, 96, false);
        FmodSoundPlayer.headFall.start();
        for (int i = 0; i < LevelManager.instance.entities.Count; i++)
        {
            EntityBase entityBase = LevelManager.instance.entities[i];
            if (entityBase is IndicatorArrows)
            {
                entityBase.gameObject.SetActive(true);
            }
        }
    }

    public void DeathAnimationEnded()
    {
        for (int i = 0; i < LevelManager.instance.entities.Count; i++)
        {
            EntityBase entityBase = LevelManager.instance.entities[i];
            // Only the first entity named TriggerRevive is activated.
            if (entityBase.entityData.name == "TriggerRevive")
            {
                entityBase.gameObject.SetActive(true);
                return;
            }
        }
    }

    public void ReviveAnimationEnded()
    {
        LevelManager.instance.Next(true, false);
    }

    internal void Revive()
    {
        FModMusicPlayer.PlaySong(9, 1);
        animator.SetTrigger("Revived");
        FmodSoundPlayer.headRevive.start();
    }

    private void LateUpdate()
    {
        if (hp == 0)
        {
            return;
        }
        // Physics is stepped, the proxy collider is moved and sized to the player's hitbox, then
        // physics is stepped again. This lets IsTouching see contacts at the player's current
        // position.
        Physics2D.Simulate(Utilities.deltaTime);
        playerCollider.transform.position = LevelManager.instance.player.transform.position + (Vector3)LevelManager.instance.player.hitbox.offset;
        playerCollider.size = LevelManager.instance.player.hitbox.size;
        Physics2D.Simulate(Utilities.deltaTime);
        for (int i = 0; i < deadlyColliders.Count; i++)
        {
            Collider2D collider2D = deadlyColliders[i];
            if (collider2D.enabled && collider2D.gameObject.activeSelf && collider2D.IsTouching(playerCollider))
            {
                LevelManager.instance.player.Die(PlatformActor.DeathMode.ElectricBlue, false);
            }
        }
    }

    internal override void Return()
    {
        foreach (HeadBossOrb orb in HeadBossOrb.orbs)
        {
            LevelManager.instance.orbPool.Return(orb, true);
        }
        HeadBossOrb.orbs.Clear();
        base.Return();
    }
}
