using Miremex;
using UnityEngine;

public class ShootBoxArrow : MonoBehaviour
{
    private void LateUpdate()
    {
        bool flag = shootBox.state == ShootBox.BlockState.Rumble || shootBox.state == ShootBox.BlockState.Moving;
        altAlpha = Mathf.Sin(LevelManager.instance.cycleTimer * 10f) * 0.5f + 0.5f;
        bool flag2 = shootBox.direction == ShootBox.Direction.Left || shootBox.direction == ShootBox.Direction.Up;
        if (flag)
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
        if (flag2)
        {
            arrowLeft.color = Color.Lerp(arrowLeft.color, color, Utilities.deltaTime * 15f);
            arrowRight.color = Color.Lerp(arrowRight.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
            arrowRightAlt.color = Color.Lerp(arrowRightAlt.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
            Color color2 = arrowLeft.color;
            color2.a = altAlpha;
            arrowLeftAlt.color = color2;
            return;
        }
        arrowRight.color = Color.Lerp(arrowRight.color, color, Utilities.deltaTime * 15f);
        arrowLeft.color = Color.Lerp(arrowLeft.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
        arrowLeftAlt.color = Color.Lerp(arrowLeftAlt.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 15f);
        Color color3 = arrowRight.color;
        color3.a = altAlpha;
        arrowRightAlt.color = color3;
    }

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
