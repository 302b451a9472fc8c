/*
 * Barrier sprite that eases toward full opacity, or toward transparent once Disable turns off its
 * collider. Each Update closes the gap by a fraction deltaTime * 10.
 */
using UnityEngine;

public class HeadBossBlocker : MonoBehaviour
{
    public SpriteRenderer sprite;

    public Collider2D collider2d;

    private bool disabled;

    private void OnEnable()
    {
        disabled = false;
    }

    internal void Disable()
    {
        collider2d.enabled = false;
        disabled = true;
    }

    private void Update()
    {
        Color color = sprite.color;
        if (disabled)
        {
            color.a = Mathf.Lerp(color.a, 0f, Utilities.deltaTime * 10f);
        }
        else
        {
            color.a = Mathf.Lerp(color.a, 1f, Utilities.deltaTime * 10f);
        }
        sprite.color = color;
    }
}
