/*
 * Moves one link of a hair chain. Each part chases a virtual point vPos that trails either the
 * part it follows, at its captured offset mirrored when the player's direction is -1, or the hair
 * manager itself. The visible position then eases toward vPos pulled onto a circle around the
 * manager. Init must run first, since it captures the offset, detaches the object, builds four
 * outline copies and stores the base colors that the color setter multiplies.
 */
using Miremex;
using UnityEngine;

public class HairPart : MonoBehaviour
{
    public HairPart follow;
    public float followSpeed = 10f;
    public Vector2 offset;
    public HairManager hairManager;
    public SpriteRenderer sprite;
    public SpriteRenderer highlight1;
    public SpriteRenderer highlight2;
    public int index;

    private Color regularColor;
    private Color highlight1Color;
    private Color highlight2Color;
    public Color outlineColor;

    private Vector2 vPos;
    public float easeSpeed;

    private SpriteRenderer outlineLeft;
    private SpriteRenderer outlineUp;
    private SpriteRenderer outlineDown;
    private SpriteRenderer outlineRight;

    internal void Init(HairManager hairManager, int index)
    {
        this.hairManager = hairManager;
        this.index = index;
        if (follow != null)
        {
            // Captured before the detach below, so the authored layout sets the rest spacing.
            offset = transform.position - follow.transform.position;
        }
        else
        {
            offset = transform.position - hairManager.transform.position;
        }

        transform.parent = null;

        outlineLeft = AddOutline(Vector2.left);
        outlineUp = AddOutline(Vector2.up);
        outlineDown = AddOutline(Vector2.down);
        outlineRight = AddOutline(Vector2.right);

        // Seeding vPos keeps the first DoUpdate from lerping in from the origin.
        vPos = transform.position;

        regularColor = sprite.color;
        if (highlight1 != null)
        {
            highlight1Color = highlight1.color;
        }
        if (highlight2 != null)
        {
            highlight2Color = highlight2.color;
        }
    }

    /// <summary>
    /// Copies the sprite one sorting step behind, tints it outlineColor and nudges it 0.01 units
    /// toward dir; the four copies together form the outline.
    /// </summary>
    private SpriteRenderer AddOutline(Vector2 dir)
    {
        SpriteRenderer sr = new GameObject().AddComponent<SpriteRenderer>();
        sr.sortingOrder = sprite.sortingOrder - 1;
        sr.sprite = sprite.sprite;
        sr.color = outlineColor;
        sr.transform.parent = transform;
        sr.transform.localPosition = dir * 0.01f;
        return sr;
    }

    /// <summary>
    /// Multiplies value with the stored base colors, so repeated sets never compound; e.g. value
    /// (1,1,1,0.5) halves every alpha and keeps the hues.
    /// </summary>
    public Color color
    {
        set
        {
            outlineLeft.color = value * outlineColor;
            outlineRight.color = value * outlineColor;
            outlineUp.color = value * outlineColor;
            outlineDown.color = value * outlineColor;

            sprite.color = value * regularColor;
            if (highlight1 != null)
            {
                highlight1.color = value * highlight1Color;
            }
            if (highlight2 != null)
            {
                highlight2.color = value * highlight2Color;
            }
        }
    }

    float radius
    {
        // At speed 0 this is 0.024 × index, and from speed 0.2 up (Lerp clamps) it is 0.03 ×
        // index; index 0 gives 0.
        get { return Mathf.Lerp(0.012f, 0.015f, hairManager.speed * 5f) * index * 2f; }
    }

    internal void DoUpdate(bool hidden)
    {
        Vector2 targetPos;
        Vector2 targetOffset = offset;
        if (LevelManager.instance.player.direction == -1)
        {
            targetOffset.x *= -1;
        }
        if (follow != null)
        {
            targetPos = follow.vPos + targetOffset;
        }
        else
        {
            targetPos = hairManager.transform.position;
        }
        // Adds a wobble of at most 0.001 units per axis, scaled by index over part count so later
        // parts sway more.
        targetPos += Vector2.Lerp(Vector2.zero, Vector2.one * Mathf.Sin(Time.time * 4) / 1000f, (float) index / (float) hairManager.parts.Count);

        vPos = Vector3.Lerp(vPos, targetPos, Utilities.deltaTime * followSpeed);

        // Aims 85% of the way to the circle projection, then eases there faster as
        // hairManager.speed rises, up to 1.5 times as fast at speed 0.1.
        Vector3 targetAngle = Vector3.Lerp(vPos, ProjectCircle(vPos, radius), 0.85f);
        targetAngle = Vector3.Lerp(
            transform.position, targetAngle, Utilities.deltaTime * easeSpeed * Mathf.Lerp(1f, 1.5f, hairManager.speed * 10f));
        transform.position = targetAngle;

        gameObject.SetActive(!hidden);
    }

    /// <summary>
    /// Keeps pos.y, clamped to ±radius around the manager, and takes the circle's x on the same
    /// side as pos; e.g. radius 0.05 with offset (-0.1, 0.03) gives x = -0.04.
    /// </summary>
    public Vector2 ProjectCircle(Vector2 pos, float radius)
    {
        if (radius == 0f)
        {
            return hairManager.transform.position;
        }

        pos -= (Vector2)hairManager.transform.position;
        pos.y = Mathf.Clamp(pos.y, -radius, radius);
        float x = Mathf.Sqrt(Mathf.Pow(radius, 2) - Mathf.Pow(pos.y, 2)) * Mathf.Sign(pos.x);
        // Rounding can leave the square root's argument just below zero.
        if (float.IsNaN(x))
        {
            x = 0f;
        }
        Vector3 p = new Vector3(x, pos.y) + hairManager.transform.position;
        return p;
    }

    /// <summary>
    /// Snaps straight to the DoUpdate target, with no wobble or easing, projected fully onto the
    /// circle.
    /// </summary>
    internal void Reset()
    {
        Vector2 targetPos;
        Vector2 targetOffset = offset;
        if (LevelManager.instance.player.direction == -1)
        {
            targetOffset.x *= -1;
        }
        if (follow != null)
        {
            targetPos = follow.vPos + targetOffset;
        }
        else
        {
            targetPos = hairManager.transform.position;
        }
        vPos = targetPos;

        transform.position = ProjectCircle(vPos, radius);
    }
}
