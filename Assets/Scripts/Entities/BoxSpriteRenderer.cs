/*
 * Draws a box as a grid of 0.16-unit cells. Each cell is a BoxSpritePart child whose sprite is
 * picked from the BoxSprite's 3 x 3 slices by its place in the grid. Init lays out size.x by
 * size.y parts and reuses spare parts before it creates new ones. The color setter repaints every
 * active part. PreWarm builds hidden parts ahead of time so a later Init of that size creates
 * none.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoxSpriteRenderer : MonoBehaviour
{
    public BoxSprite boxSprite;
    public Dictionary<Vector2Int, BoxSpritePart> parts = new Dictionary<Vector2Int, BoxSpritePart>();
    public Vector2Int size;

    private List<BoxSpritePart> spare = new List<BoxSpritePart>();
    private Color _color = Color.white;

    public Color color
    {
        get { return _color; }
        set
        {
            _color = value;
            foreach (BoxSpritePart part in parts.Values)
            {
                part.sprite.color = value;
            }
        }
    }

    public void PreWarm(int width, int height)
    {
        PreWarm<BoxSpritePart>(width, height);
    }

    public void PreWarm<T>(int width, int height) where T : BoxSpritePart
    {
        // Active and spare parts are counted together, so PreWarm(4, 2) stops once eight parts
        // exist in total.
        while (spare.Count + parts.Count < width * height)
        {
            BoxSpritePart part = CreatePart<T>();
            part.gameObject.SetActive(false);
            spare.Add(part);
        }
    }

    public void Init<T>(Vector2Int size) where T : BoxSpritePart
    {
        this.size = size;
        // All current parts become spare before the layout, so a resize reuses them. Spares left
        // over at the end are hidden by the loop below.
        spare.AddRange(parts.Values);
        parts.Clear();
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                BoxSpritePart part;
                if (spare.Count > 0)
                {
                    part = spare[spare.Count - 1];
                    spare.RemoveAt(spare.Count - 1);
                }
                else
                {
                    part = CreatePart<T>();
                }
                Vector2Int position = new Vector2Int(x, y);
                part.gameObject.SetActive(true);
                // Centres the grid on this transform. For size.x = 3 the offset is (3 - 1) × 0.08
                // = 0.16, so the x positions are -0.16, 0 and 0.16.
                part.transform.localPosition = new Vector2(x * 0.16f, y * 0.16f) - ((Vector2)size - Vector2.one) * 0.08f;
                part.sprite.sprite = boxSprite ? boxSprite.GetSprite(position, size) : null;
                part.sprite.color = _color;
                parts.Add(position, part);
            }
        }
        foreach (BoxSpritePart part in spare)
        {
            part.gameObject.SetActive(false);
        }
    }

    private T CreatePart<T>() where T : BoxSpritePart
    {
        // New parts are parented without keeping world position, so Init's localPosition places
        // them directly.
        T part = new GameObject("Part").AddComponent<T>();
        part.sprite = part.gameObject.AddComponent<SpriteRenderer>();
        part.transform.SetParent(transform, false);
        return part;
    }
}
