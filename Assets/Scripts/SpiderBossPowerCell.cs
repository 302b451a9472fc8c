/*
 * Animates a power cell that rises out of the spider boss and can be struck by a dashing player.
 * DoUpdate is called from outside; once the spider's HP is 0 it only disables the body. The cell's
 * height, extruded, rises toward 0.96 in steps of 0.02 per update and drops in steps of 0.06 while
 * hiding, and the object is deactivated when it reaches 0. A touch while dashing either bounces
 * the player and calls spider.Hit, or kills the player when spider.CanHit refuses. The sprite
 * frames follow HP 3, 2 and 1.
 */
using static Level;

using System.Collections.Generic;

using UnityEngine;

using TELMEVIO;

using Miremex;


public class SpiderBossPowerCell : MonoBehaviour
{
    float extruded = 0.0f;
    public SpriteRenderer sprite;
    public Body body;
    internal bool hiding;
    bool dashing;
    bool prevDashing;
    public SpiderBoss spider;
    public List<Sprite> framesNormal;
    public List<Sprite> framesDamaged;
    public List<Sprite> framesVeryDamaged;
    float animTimer;

    public void OnEnable()
    {
        this.extruded = 0.0f;
        this.hiding = false;
        body.enabled = true;
        this.SetSize();

    }

    /// <summary>
    /// Keeps the collider's bottom edge fixed while the cell grows: the height equals extruded and
    /// the offset is half of it, so at 0.96 the body spans 0 to 0.96 and the sprite sits at local y
    /// 0.
    /// </summary>
    void SetSize()
    {
        this.sprite.transform.localPosition = new Vector2(0.0f, -0.96f + extruded);
        Vector2 size = this.body.size;
        size.y = this.extruded;
        this.body.size = size;
        Vector2 offset = this.body.offset;
        offset.y = this.extruded / 2.0f;
        this.body.offset = offset;
    }

    public void DoUpdate()
    {
        if (spider.HP == 0)
        {
            body.enabled = false;
            return;
        }
        this.extruded = Utilities.Approach(this.extruded, this.hiding ? 0.0f : 0.96f, this.hiding ? 0.06f : 0.02f);
        this.SetSize();

        if (this.extruded <= 0.0f)
        {
            this.gameObject.SetActive(false);
        }
        Player player = LevelManager.instance.player;

        // Counts as dashing while the dash modifier is active, or while horizontal extra velocity
        // above 0.05 remains.
        dashing = player.state == player.states.regular && (player.states.regular.modifier == player.states.regular.modifiers.dash || Mathf.Abs(player.states.regular.extraVelocity.x) > 0.05f);

        if (!this.hiding)
        {
            if (IsPlayerTouching(1))
            {
                if (spider.CanHit())
                {
                    LevelManager.instance.player.SetState(LevelManager.instance.player.states.regular);
                    LevelManager.instance.player.states.regular.ActivateModifier(LevelManager.instance.player.states.regular.modifiers.barrelBounce);
                    this.hiding = true;
                    spider.Hit();
                }
                else
                {
                    player.Die(TELMEVIO.PlatformActor.DeathMode.Normal);
                }
            }
        }

        // Stored after the touch test, so a touch still counts for one update after a dash ends.
        prevDashing = dashing;
        switch (spider.HP)
        {
            case 3: Animate(framesNormal); break;
            case 2: Animate(framesDamaged); break;
            case 1: Animate(framesVeryDamaged); break;
        }
    }

    bool IsPlayerTouching(int enlarge)
    {
        if (!dashing && !prevDashing)
            return false;
            
        if (!body.enabled)
            return false;

        var player = LevelManager.instance.player;
        if (player.state == player.states.death)
            return false;
        var playerBox = player.body.boundingBox;
        var boundingBox = this.body.boundingBox;
        boundingBox.left -= enlarge;
        boundingBox.right += enlarge;
        boundingBox.bottom -= enlarge;
        boundingBox.top += enlarge;
        return playerBox.Touches(boundingBox);
    }

    void Animate(List<Sprite> frames)
    {
        // At 15 frames a second, 0.5 s of animTimer gives index 7, which is then wrapped by the
        // frame count.
        int index = Mathf.FloorToInt(animTimer * 15.0f);
        index %= frames.Count;
        this.sprite.sprite = frames[index];
        animTimer += Utilities.deltaTime;
    }
}
