/*
 * Glass hazard that hits whatever enters its trigger. It shatters when an overlapping wrecking
 * body is found, and takes its glass-ball children with it. Init picks a sprite and rotation
 * deterministically from the entity position. Wreck disables the component, so UpdateEntity does
 * nothing until Init runs again.
 */
using Miremex;
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class GlassBall : EntityBase, IThreat
{
    public SpriteRenderer blood;

    public List<Sprite> sprites;

    public List<Sprite> bloodSprites;

    public GameObject particles;

    [NonSerialized]
    private List<WreckingBody> results = new List<WreckingBody>();

    public override void Prepare()
    {
        base.Prepare();
        blood.gameObject.SetActive(false);
        trigger.OnEnter += Trigger_OnEnter;
    }

    private void Trigger_OnEnter(Triggered.Trigger trigger, Triggered.Activator activator)
    {
        // Blood shows only when invincibility is off and the blood setting is on.
        blood.gameObject.SetActive(!State.Current.invincibility && UserSettings.blood);
        activator.Hit(this, PlatformActor.DeathMode.Normal);
    }

    private void OnDestroy()
    {
        if (trigger != null)
        {
            trigger.OnEnter -= Trigger_OnEnter;
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, UnityEngine.Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        // The global random state is saved and restored around the seeded picks, so other users of
        // UnityEngine.Random are unaffected. A position of (3, 4) seeds 14, so the same layout
        // always gives the same sprite and rotation.
        UnityEngine.Random.State state = UnityEngine.Random.state;
        UnityEngine.Random.InitState(Mathf.FloorToInt((entityData.position.x + entityData.position.y) * 2f));
        // A ball 12 units from the reference position gets a delay of 1. Any ball within 9 units
        // gets zero or less.
        scaleUpDelay = UnityEngine.Vector2.Distance(base.transform.position, referencePosition) / 3f - 3f;
        int index = UnityEngine.Random.Range(0, sprites.Count);
        sprite.sprite = sprites[index];
        // One index selects both sprites, so bloodSprites needs at least as many entries as
        // sprites.
        blood.sprite = bloodSprites[index];
        base.transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, UnityEngine.Random.Range(0, 4) * 90);
        UnityEngine.Random.state = state;
        blood.gameObject.SetActive(false);
        particles.SetActive(false);
        sprite.enabled = true;
        box.enabled = true;
        enabled = true;
    }

    public override void UpdateEntity(UnityEngine.Vector2Int movement)
    {
        if (!enabled)
        {
            return;
        }
        base.UpdateEntity(movement);
        if (box.Overlaps(results))
        {
            for (int i = 0; i < results.Count; i++)
            {
                // The first wrecking body found ends the search. Only direct children that carry a
                // GlassBall are wrecked with it.
                if (results[i].wrecking)
                {
                    LevelManager.instance.glassSoundTimer = 10;
                    Wreck();
                    for (int j = 0; j < children.Count; j++)
                    {
                        GlassBall childBall = children[j].GetComponent<GlassBall>();
                        if (childBall != null)
                        {
                            childBall.Wreck();
                        }
                    }
                    return;
                }
            }
        }
    }

    private void Wreck()
    {
        particles.SetActive(true);
        blood.gameObject.SetActive(false);
        sprite.enabled = false;
        box.enabled = false;
        enabled = false;
    }

    public bool IsThreatTo(PlatformActor actor)
    {
        return true;
    }

    public bool PlaySpikeJumpSound()
    {
        return false;
    }
}
