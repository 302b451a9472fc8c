/*
 * Runs explosive crates and barrels through the Idle, Activated and Exploded states. An Idle crate
 * is armed by player contact in UpdateIdle or by JumpedAbove; a barrel is armed by contact only
 * when the player is dashing, and it bounces the player. While Activated, a one-second fuse runs
 * down: it flashes the hit overlay, shows a blast radius marker near the end and shakes harder.
 * Explode then calls LevelManager.Boom, spawns a pooled explosion and hides the crate. The static
 * tnts list holds enabled instances and drops one when it explodes.
 */
using System.Collections.Generic;

using Miremex;

using UnityEngine;

using TELMEVIO;

public class TNT : EntityBase, IActivateWhenJumpedAbove
{
    public bool barrel;
    public static List<TNT> tnts = new List<TNT>();
    public enum TNTState
    {
        Idle,
        Activated,
        Exploded
    }

    public TNTState state;
    internal float activateDelay;
    bool dashing;
    bool prevDashing;

    public SpriteRenderer hit;

    public void OnEnable()
    {
        TNT.tnts.Add(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        TNT.tnts.Remove(this);

    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        activateDelay = 1.0f;
        state = TNTState.Idle;

        this.sprite.gameObject.SetActive(true);
        this.body.enabled = true;
        this.sprite.transform.localPosition = Vector2.zero;
        this.hit.transform.localPosition = Vector2.zero;

        hit.color = new Color(1, 1, 1, 0);

        // Staggers the scale-up by distance from referencePosition: 10 units away gives 10 / 5 -
        // 0.5 = 1.5.
        this.scaleUpDelay = Vector2.Distance(transform.position, referencePosition) / 5.0f - 0.5f;

    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);



        hit.color = Color.Lerp(hit.color, new Color(1, 1, 1, 0), Utilities.deltaTime * 15.0f);

        Player player = LevelManager.instance.player;

        dashing = player.state == player.states.regular && (player.states.regular.modifier == player.states.regular.modifiers.dash || Mathf.Abs(player.states.regular.extraVelocity.x) > 0.05f);

        if (state == TNTState.Idle)
            UpdateIdle();
        else if (state == TNTState.Activated)
            UpdateActivated();

        // Stored after the state update, so a barrel still counts a touch for one update after a
        // dash ends.
        prevDashing = dashing;
    }

    void UpdateIdle()
    {
        if (IsPlayerTouching(1))
            Activate();
    }

    void Activate()
    {
        hit.color = Color.white;

        this.state = TNTState.Activated;
        this.activateDelay = 1.0f;

        if (barrel)
        {
            FmodSoundPlayer.barrel.start();
            // The bounce modifier belongs to the regular state, so a hanging or climbing player is
            // switched to it first.
            if (LevelManager.instance.player.state == LevelManager.instance.player.states.hanging || LevelManager.instance.player.state == LevelManager.instance.player.states.climbing)
                LevelManager.instance.player.SetState(LevelManager.instance.player.states.regular);

            LevelManager.instance.player.states.regular.ActivateModifier(LevelManager.instance.player.states.regular.modifiers.barrelBounce);
            // dir is 1 when the player is left of the barrel and -1 otherwise.
            LevelManager.instance.player.states.regular.modifiers.barrelBounce.dir = LevelManager.instance.player.body.position.x < this.body.position.x? 1 : -1;
           
        }
    }

    void UpdateActivated()
    {
        float oldActivateDelay = activateDelay;
        // In easy mode the fuse runs at 0.75 speed, which stretches it to about 1.33 s.
        this.activateDelay -= Utilities.deltaTime * (State.Current.EasyMode ? 0.75f : 1.0f);

        // Each mark fires only on the update the fuse crosses it, by comparing with the previous
        // value, so each flash happens once.
        if (activateDelay <= 0.66f && oldActivateDelay > 0.66f)
            this.hit.color = new Color(1, 1, 1, 0.65f);

        if (activateDelay <= 0.33f && oldActivateDelay > 0.33f)
            this.hit.color = new Color(1, 1, 1, 0.75f);

        if (activateDelay <= 0.084 && oldActivateDelay > 0.084)
            this.ShowBlastRadius();

        if (this.activateDelay > 0.0f)
        {
            // The shake grows as the fuse burns: with 0.5 s left it is 0.02.
            Vector2 offset = UnityEngine.Random.insideUnitCircle * Mathf.Lerp(0.01f, 0.03f, 1.0f - activateDelay / 1.0f);
            this.sprite.transform.localPosition = offset;
            this.hit.transform.localPosition = offset;
            return;
        }

        Explode();
        this.state = TNTState.Exploded;
    }

    void ShowBlastRadius()
    {
        var blastRadius = Miremex.LevelManager.instance.blastRadiusPool.Get(true);
        blastRadius.transform.position = this.transform.position;
    }

    void Explode()
    {
        this.sprite.transform.localPosition = Vector2.zero;
        this.hit.transform.localPosition = Vector2.zero;
        LevelManager.instance.Boom(this.body, 48, 1);
        this.sprite.gameObject.SetActive(false);

        this.body.enabled = false;
        var explosion = Miremex.LevelManager.instance.explosionPool.Get();
        explosion.Init(this.transform.position, true);

        TNT.tnts.Remove(this);
        FmodSoundPlayer.explosion.start();
    }

    bool IsPlayerTouching(int enlarge)
    {
        if (barrel && (!dashing && !prevDashing))
            return false;

        var player = Miremex.LevelManager.instance.player;

        // A dash that changed direction also counts if its predicted bounding box overlaps the
        // barrel.
        if (barrel && player.state == player.states.regular && player.states.regular.modifier == player.states.regular.modifiers.dash)
        {
            var modifier = player.states.regular.modifiers.dash;
            if (modifier.changedDir && modifier.boundingBoxWouldBeAt.Overlaps(this.body.boundingBox))
                return true;
        }

        var playerBox = player.body.boundingBox;
        var boundingBox = this.body.boundingBox;
        boundingBox.left -= enlarge;
        boundingBox.right += enlarge;
        // Barrels are enlarged sideways only and shrink by 1 at top and bottom, so a touch must
        // come from the side. Crates grow by enlarge on every side.
        if (barrel)
        {
            boundingBox.bottom += 1;
            boundingBox.top -= 1;
        }
        else
        {
            boundingBox.bottom -= enlarge;
            boundingBox.top += enlarge;
        }
        return playerBox.Touches(boundingBox);
    }

    void OnDrawGizmos()
    {
    }

    public void JumpedAbove()
    {
        // Jumping above arms only an Idle crate, and for barrels it does not need a dash.
        if (state == TNTState.Idle)
            Activate();
    }
}
