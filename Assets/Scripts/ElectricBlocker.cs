/*
 * A barrier that kills the level's player on contact while visible. Each barrier registers in a
 * static list so other code can find it by an index taken from its entity name and hide or show
 * it. Init assigns the index and registers the barrier, and OnDisable removes it. Each update
 * moves the line renderer's alpha toward 0 when hidden or toward 1 when shown.
 */
using Miremex;
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class ElectricBlocker : EntityBase
{
    /// <summary>
    /// Shared by all instances. GetBlocker searches it linearly and returns the first match, or
    /// null if no blocker has that index.
    /// </summary>
    private static List<ElectricBlocker> blockers = new List<ElectricBlocker>();

    private int index;
    private bool hidden;

    public LineRenderer lr;

    public override void Prepare()
    {
        base.Prepare();

        trigger.OnStay += Trigger_OnStay;
    }

    private void Trigger_OnStay(Triggered.Trigger arg1, Triggered.Activator arg2, int arg3)
    {
        // Kills LevelManager's player whichever activator is in the trigger, so the contact itself
        // is not checked.
        if (!hidden) LevelManager.instance.player.Die(PlatformActor.DeathMode.ElectricBlue, false);
    }

    public static ElectricBlocker GetBlocker(int index)
    {
        for (int i = 0; i < blockers.Count; i++)
        {
            ElectricBlocker e = blockers[i];

            if (e.index == index) return e;
        }

        return null;
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        // A name outside the four listed leaves index as it was.
        switch (entityData.name)
        {
            case "ElectricBlocker1":
                index = 0;
                break;
            case "ElectricBlocker2":
                index = 1;
                break;
            case "ElectricBlocker3":
                index = 2;
                break;
            case "ElectricBlocker4":
                index = 3;
                break;
        }

        blockers.Add(this);

        // Blockers 1 and 2 are mirrored horizontally.
        if(index < 2) transform.localScale = new Vector3(-1, 1, 1);
        else transform.localScale = new Vector3(1, 1, 1);

        hidden = false;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        Color color = lr.startColor;
        // Alpha is read back from the line's start colour, so the fade continues from whatever
        // value the line currently shows.
        color.a = Utilities.Approach(color.a, hidden ? 0 : 1, 0.05f);
        lr.startColor = lr.endColor = color;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        blockers.Remove(this);
    }

    public void Hide()
    {
        hidden = true;
    }

    internal void Show()
    {
        hidden = false;
    }
}
