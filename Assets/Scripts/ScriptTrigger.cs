/*
 * While the player stays inside the trigger and meets the entity's state requirement, runs the
 * entity's script through LevelManager and deactivates its own GameObject. Prepare wires the stay
 * handler, Init sizes the trigger, and LateUpdate disables the trigger while any script is
 * executing. With autoSkip, ScriptEnd stores the trigger's ID in chapter state; on later
 * activations the script is flagged as skipped and the player is not stopped.
 */
using System;
using UnityEngine;

public class ScriptTrigger : Miremex.EntityBase
{
    public bool resizeTrigger = true;

    public override void Prepare()
    {
        base.Prepare();

        trigger.OnStay += (trigger, activator, frames) =>
        {
            // No script starts while another runs or before a LevelManager exists.
            if (Miremex.LevelManager.instance == null || Miremex.LevelManager.instance.executingScript)
            {
                return;
            }

            Miremex.Player player = Miremex.LevelManager.instance.player;

            // Check the requirements for the Player's state
            switch (entityData.requirements)
            {
                case Level.Entity.Requirements.Grounded:
                    if (player.state != player.states.regular || !player.states.regular.grounded)
                    {
                        return;
                    }
                    break;
                case Level.Entity.Requirements.Hanging:
                    if(player.state != player.states.hanging && player.state != player.states.climbing)
                    {
                        return;
                    }
                    break;
                case Level.Entity.Requirements.GroundedOrHanging:
                    if (player.state != player.states.regular || !player.states.regular.grounded)
                    {
                        if(player.state != player.states.hanging && player.state != player.states.climbing)
                        {
                            return;
                        }
                    }
                    break;
            }

            // Only the player or one of its children starts the script; any other activator that
            // passes the checks still deactivates the trigger below.
            if (entityData.script != null && activator.transform.IsChildOf(player.transform))
            {
                // A trigger whose ID was already stored by ScriptEnd runs its script in skipping
                // mode.
                if(entityData.autoSkip && State.Current.chapter.triggers.Contains(entityData.original.ID))
                {
                    Miremex.LevelManager.instance.skippingScript = true;
                }
                else
                {
                    // Forces the regular state and clears horizontal motion and any modifier, so
                    // the player stands still during the script.
                    player.SetState(player.states.regular);
                    player.states.regular.velocity.x = 0;
                    player.states.regular.extraVelocity.x = 0;
                    player.states.regular.modifier = null;
                }

                Miremex.LevelManager.instance.ExecuteScript(entityData.script, ScriptEnd);
            }

            // Runs on the first stay that passes the requirement checks, even if no script was
            // started.
            gameObject.SetActive(false);
        };
    }

    void ScriptEnd()
    {
        // The Contains check keeps each ID in the list at most once.
        if (entityData.autoSkip && !State.Current.chapter.triggers.Contains(entityData.original.ID))
        {
            State.Current.chapter.triggers.Add(entityData.original.ID);
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        // When resizeTrigger is false, the trigger keeps its prefab size.
        if (resizeTrigger)
        {
            trigger.size = new Vector2(entityData.size.x, entityData.size.y) * TELMEVIO.PixelGrid.UnitsInAPixel;
        }
    }

    /// <summary>
    /// Re-enabled every frame that no script is executing.
    /// </summary>
    void LateUpdate()
    {
        if(!Miremex.LevelManager.instance.executingScript)
        {
            trigger.enabled = true;
            return;
        }
        trigger.enabled = false;
    }
}
