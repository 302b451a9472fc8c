/*
 * Shows the climb instructions on every update in which the player is inside this trigger area and
 * in the hanging state; enter and exit events switch the inside flag.
 */
using FMOD;
using FMODUnity;
using Miremex;
using Triggered;
using UnityEngine;

public class ClimbTutorialTrigger : EntityBase
{
    private bool inside;

    public override void Prepare()
    {
        base.Prepare();

        trigger.OnEnter += Trigger_OnEnter;
        trigger.OnExit += Trigger_OnExit;
    }

    private void Trigger_OnEnter(Trigger arg1, Activator arg2)
    {
        inside = true;
    }

    private void Trigger_OnExit(Trigger arg1, Activator arg2, int arg3)
    {
        inside = false;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        if (inside)
        {
            var player = LevelManager.instance.player;
            if (player.state == player.states.hanging)
            {
                ClimbInstructions.Show();
            }
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        // The trigger size is the entity size times 0.16, so 10 by 5 becomes 1.6 by 0.8.
        this.trigger.size = new Vector2(entityData.size.x, entityData.size.y) * 0.16f;
    }

    private void OnDestroy()
    {
        // Handlers are removed only while the trigger still exists.
        if (trigger != null)
        {
            trigger.OnEnter -= Trigger_OnEnter;
            trigger.OnExit -= Trigger_OnExit;
        }
    }
}
