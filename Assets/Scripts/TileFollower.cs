/*
 * Keeps an object at a TileRenderer's position plus an offset that eases toward offsetTo, and
 * mirrors the tile's visibility on its own sprite. It moves an attached Box if there is one,
 * otherwise the transform. With nothing to follow, the sprite is simply enabled.
 */
using static Level;


using UnityEngine;

using Miremex;


public class TileFollower : MonoBehaviour
{
    public Miremex.TileRenderer follow;
    public Vector2 offset;
    public Vector2 offsetTo;

    public SpriteRenderer sprite;

    TELMEVIO.Box box;
    public virtual void Awake()
    {
        if (sprite == null)
            sprite = GetComponent<SpriteRenderer>();
        this.box = GetComponent<TELMEVIO.Box>();

    }

    public virtual void LateUpdate()
    {
        if (follow != null)
        {
            if (this.sprite != null)
            {
                var color = this.sprite.color;
                // Hidden while the tile's alpha is below 0.75, then faded back in at 15 times
                // deltaTime.
                color.a = follow.sprite.color.a < 0.75f ? 0.0f : Mathf.Lerp(color.a, 1.0f, Utilities.deltaTime * 15.0f);
                this.sprite.color = color;
                this.sprite.enabled = follow.sprite.enabled && follow.waitFor == null;
            }

            // The offset eases only while the sprite is visible, so it does not slide while
            // hidden.
            if (this.sprite == null || (this.sprite.enabled && this.sprite.color.a > 0.75f))
                offset = Vector2.Lerp(offset, offsetTo, Utilities.deltaTime * 15.0f);

            if (this.box != null)
                this.box.position = (Vector2)follow.transform.position + offset;
            else
                this.transform.position = (Vector2)follow.transform.position + offset;
        }
        else
        {
            if (this.sprite != null)
                this.sprite.enabled = true;
        }
    }
}
