/*
 * Switches the bed between its normal and lowered look each update, based on where the player is.
 * The bed shows the lowered sprite and its board only while the player is grounded, touching the
 * bed, and its bottom edge is at or past the bed's top edge by the comparison used. Separately,
 * the trigger's enter and exit events set and clear the player's aboveBed flag.
 */
using System;
using UnityEngine;
using TELMEVIO;
using Triggered;
using Miremex;

public class Bed : EntityBase
{
    public GameObject board;
    public Sprite normal;
    public Sprite lower;
    public Trigger bedTrigger;

    public override void Prepare()
    {
        base.Prepare();
        // The handlers are added once here and removed in OnDestroy.
        bedTrigger.OnEnter += Trigger_OnEnter;
        bedTrigger.OnExit += Trigger_OnExit;
    }

    private void OnDestroy()
    {
        if(bedTrigger != null)
        {
            bedTrigger.OnEnter -= Trigger_OnEnter;
        }
        if(bedTrigger != null)
        {
            bedTrigger.OnExit -= Trigger_OnExit;
        }
    }

    private void Trigger_OnExit(Trigger arg1, Triggered.Activator arg2, int arg3)
    {
        LevelManager.instance.player.aboveBed = false;
    }

    private void Trigger_OnEnter(Trigger arg1, Triggered.Activator arg2)
    {
        LevelManager.instance.player.aboveBed = true;
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        var player = LevelManager.instance.player;
        // Compares the player's bottom edge with the bed's top edge, using the body's pixel
        // bounding boxes.
        var playerOk = player.body.boundingBox.bottom >= body.boundingBox.top;

        if (playerOk && player.body.boundingBox.Touches(body.boundingBox) && player.states.regular.grounded)
        {
            sprite.sprite = lower;
            board.gameObject.SetActive(true);
        }
        else
        {
            sprite.sprite = normal;
            board.gameObject.SetActive(false);
        }
    }
}
