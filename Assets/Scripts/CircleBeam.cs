/*
 * Beams that stay hidden after Init until ShowAll shows them. Each one fades in, rotates its line
 * with the level's cycle timer and starts its path follower after an optional delay. Any stay in
 * the trigger kills the player with the blue electric death. The static list holds beams from Init
 * until Return or destruction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;
using Triggered;
using static Level;
using Miremex;

public class CircleBeam : EntityBase
{
    public static List<CircleBeam> circleBeams = new List<CircleBeam>();
    public int pointCount;
    public float radius;
    public List<Transform> points;
    public Transform container;
    public LineRenderer lineRenderer;
    float delay;

    public static void ShowAll(float delay=1.5f)
    {
        for(int i = 0; i < circleBeams.Count; i++)
        {
            circleBeams[i].Show(delay);
        }
    }

    internal static void HideAll()
    {
        for(int i = 0; i < circleBeams.Count; i++)
        {
            circleBeams[i].gameObject.SetActive(false);
        }
    }

    private void Show(float delay)
    {
        // The path is measured from the moment the beam is shown. When there is a delay, it is
        // measured again once the delay ends.
        pathFollower.cycleOffset = LevelManager.instance.cycleTimer;
        alpha = 0;
        this.delay = delay;
        pathFollower.enabled = delay == 0;
        gameObject.SetActive(true);
    }

    public float alpha
    {
        get
        {
            // Alpha is read from the start colour and written to both ends.
            return lineRenderer.startColor.a;
        }
        set
        {
            var color = lineRenderer.startColor;
            color.a = value;
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
        }
    }

    public override void Prepare()
    {
        base.Prepare();
        trigger.OnStay += Trigger_OnStay;
    }

    private void Trigger_OnStay(Trigger trigger, Triggered.Activator activator, int frames)
    {
        LevelManager.instance.player.Die(PlatformActor.DeathMode.ElectricBlue);
    }

    public override void Init(Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        circleBeams.Add(this);
        gameObject.SetActive(false);
    }

    internal override void Return()
    {
        base.Return();
        circleBeams.Remove(this);
    }

    void OnDestroy()
    {
        circleBeams.Remove(this);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        // Alpha rises by 0.05 per update, so a beam shown at 0 is fully opaque after 20 updates.
        alpha = Utilities.Approach(alpha, 1, 0.05f);
        // The rotation in degrees equals the shared cycle timer, so all beams turn in step.
        lineRenderer.transform.localEulerAngles = new Vector3(0, 0, LevelManager.instance.cycleTimer);

        if (delay > 0)
        {
            delay -= Utilities.deltaTime;
            if (delay <= 0)
            {
                pathFollower.cycleOffset = LevelManager.instance.cycleTimer;
                pathFollower.enabled = true;
            }
        }
    }
}
