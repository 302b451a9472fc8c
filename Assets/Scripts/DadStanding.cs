/*
 * Standing figure that shows or hides its blood object from the blood setting on each update.
 * While anim is DadStandingHug, it switches to the DadSpooked animation once the player dies, and
 * clearing anim keeps that from replaying.
 */
using Miremex;
using UnityEngine;

public class DadStanding : EntityBase
{
    internal string anim;
    public Animator animator;

    public GameObject blood;

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        anim = "";
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);

        blood.SetActive(UserSettings.blood);

        if (anim == "DadStandingHug")
        {
            var player = LevelManager.instance.player;

            if (player.state == player.states.death)
            {
                anim = "";
                animator.Play("DadSpooked");
            }
        }
    }
}
