/*
 * Tints the two pairs of arrow sprites on a ShootBox each frame from the block's state and
 * direction. While the block rumbles or moves, both arrows fade toward colorMoving. While it is
 * idle, only the arrow for its direction shows: the left one for Left or Up, the right one for
 * Right or Down. The Alt sprites copy their arrow's colour with a pulsing alpha.
 */
using Miremex;
using UnityEngine;

public class ShootBoxArrow : MonoBehaviour
{
    private void LateUpdate()
    {
        bool moving = shootBox.state == ShootBox.BlockState.Rumble || shootBox.state == ShootBox.BlockState.Moving;
        // The pulse is sin(cycleTimer*10)*0.5+0.5, which stays between 0 and 1.
        altAlpha = Mathf.Sin(LevelManager.instance.cycleTimer * 10f) * 0.5f + 0.5f;
        bool pointsLeft = shootBox.direction == ShootBox.Direction.Left || shootBox.direction == ShootBox.Direction.Up;
        if (moving)
        {
            arrowLeft.color = Color.Lerp(arrowLeft.color, colorMoving, Utilities.deltaTime * 15f);
            arrowLeftAlt.color = Color.Lerp(arrowLeftAlt.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
            arrowRight.color = Color.Lerp(arrowRight.color, colorMoving, Utilities.deltaTime * 15f);
            arrowRightAlt.color = Color.Lerp(arrowRightAlt.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
            Color color = arrowLeft.color;
            color.a = altAlpha;
            arrowLeftAlt.color = color;
            color = arrowRight.color;
            color.a = altAlpha;
            arrowRightAlt.color = color;
            return;
        }
        // The unused arrow and its Alt sprite fade to transparent at deltaTime*15 per frame, about
        // 0.25 at 60 fps.
        if (pointsLeft)
        {
            arrowLeft.color = Color.Lerp(arrowLeft.color, color, Utilities.deltaTime * 15f);
            arrowRight.color = Color.Lerp(arrowRight.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
            arrowRightAlt.color = Color.Lerp(arrowRightAlt.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
            Color leftAltColor = arrowLeft.color;
            leftAltColor.a = altAlpha;
            arrowLeftAlt.color = leftAltColor;
            return;
        }
        arrowRight.color = Color.Lerp(arrowRight.color, color, Utilities.deltaTime * 15f);
        arrowLeft.color = Color.Lerp(arrowLeft.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
        arrowLeftAlt.color = Color.Lerp(arrowLeftAlt.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
        Color rightAltColor = arrowRight.color;
        rightAltColor.a = altAlpha;
        arrowRightAlt.color = rightAltColor;
    }

    /// <summary>
    /// This sets all four sprites straight to the idle colour, with no fade, when the block is
    /// initialised.
    /// </summary>
    internal void Init()
    {
        arrowLeft.color = this.color;
        arrowRight.color = this.color;
        arrowLeftAlt.color = this.color;
        arrowRightAlt.color = this.color;
    }

    public SpriteRenderer arrowLeft;

    public SpriteRenderer arrowLeftAlt;

    public SpriteRenderer arrowRight;

    public SpriteRenderer arrowRightAlt;

    public Color color;

    public Color colorMoving;

    public float altAlpha;

    public ShootBox shootBox;
}
