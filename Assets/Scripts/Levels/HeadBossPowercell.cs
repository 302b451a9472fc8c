/*
 * Breakable powercell that HeadBoss updates through DoUpdate. A dashing player touching it breaks
 * it: the player bounces, wire and cap swap to broken versions, the explosion shows, an optional
 * blocker fades and the boss is hit. The cell then deactivates itself, so DoUpdate does nothing
 * afterwards.
 */
using DG.Tweening;
using Miremex;
using UnityEngine;
using TELMEVIO;

public class HeadBossPowercell : MonoBehaviour
{
    private bool dashing;

    private bool prevDashing;

    private Body body;

    public GameObject wireRegular;

    public GameObject wireBroken;

    public GameObject capRegular;

    public GameObject capBroken;

    public GameObject explosion;

    public HeadBossBlocker disableBlocker;

    public HeadBoss headBoss;

    private void Awake()
    {
        body = GetComponent<Body>();
    }

    public void DoUpdate()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        Player player = LevelManager.instance.player;
        // Dashing means the regular state with either the dash modifier or horizontal extra
        // velocity above 0.05.
        dashing = (player.state == player.states.regular && (player.states.regular.modifier == player.states.regular.modifiers.dash || Mathf.Abs(player.states.regular.extraVelocity.x) > 0.05f));
        if (IsPlayerTouching(1))
        {
            LevelManager.instance.player.SetState(LevelManager.instance.player.states.regular);
            LevelManager.instance.player.states.regular.ActivateModifier(LevelManager.instance.player.states.regular.modifiers.barrelBounce);
            wireRegular.SetActive(false);
            wireBroken.SetActive(true);
            capRegular.SetActive(false);
            capBroken.SetActive(true);
            gameObject.SetActive(false);
            explosion.SetActive(true);
            if (disableBlocker != null)
            {
                disableBlocker.Disable();
            }
            headBoss.Hit();
        }
        // Keeping the last update's value lets a dash that ended this update still break the cell.
        prevDashing = dashing;
    }

    private bool IsPlayerTouching(int enlarge)
    {
        if (!dashing && !prevDashing)
        {
            return false;
        }
        if (!body.enabled)
        {
            return false;
        }
        Player player = LevelManager.instance.player;
        if (player.state == player.states.death)
        {
            return false;
        }
        BoundingBox playerBox = LevelManager.instance.player.body.boundingBox;
        BoundingBox cellBox = this.body.boundingBox;
        // Grows the cell's box by enlarge pixels on every side.
        cellBox.left -= enlarge;
        cellBox.right += enlarge;
        cellBox.bottom -= enlarge;
        cellBox.top += enlarge;
        return playerBox.Touches(cellBox);
    }
}
