/*
 * Draws a box sprite as a grid of SpriteRenderer cells under a container transform. Setting Size
 * or BoxSprite rebuilds the layout through Refresh. Color and Material are pushed to the existing
 * cells and are also kept for later cells. Init must create the container before the first
 * Refresh, because new cells are parented to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoxSpriteRenderer2 : MonoBehaviour
{
    public Transform container;
    [SerializeField]
    private BoxSprite boxSprite;

    private List<SpriteRenderer> cells = new List<SpriteRenderer>();
    private Vector2Int size;
    private Color color = Color.white;
    private Material material;

    public Vector2Int Size
    {
        get { return size; }
        set
        {
            size = value;
            Refresh();
        }
    }

    public Color Color
    {
        get { return color; }
        set
        {
            color = value;
            foreach (SpriteRenderer cell in cells)
            {
                cell.color = value;
            }
        }
    }

    public BoxSprite BoxSprite
    {
        set
        {
            boxSprite = value;
            Refresh();
        }
    }

    public Material Material
    {
        set
        {
            material = value;
            foreach (SpriteRenderer cell in cells)
            {
                cell.sharedMaterial = value;
            }
        }
    }

    public float Scale
    {
        set { container.localScale = new Vector3(value, value, 1f); }
    }

    public void Init()
    {
        if (container == null)
        {
            container = new GameObject("Container").transform;
            container.SetParent(transform, false);
        }
    }

    private void Refresh()
    {
        // Cells are only added here, never destroyed, and a smaller size just deactivates the
        // extra ones. A zero width or height gives a count of 0, so every cell is hidden and the
        // modulo below is never reached.
        int count = size.x * size.y;
        while (cells.Count < count)
        {
            SpriteRenderer cell = new GameObject("Cell").AddComponent<SpriteRenderer>();
            cell.transform.SetParent(container, false);
            if (material != null)
            {
                cell.sharedMaterial = material;
            }
            cells.Add(cell);
        }
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].gameObject.SetActive(i < count);
            if (i < count)
            {
                // Cells are indexed row by row. With size.x = 4, index 6 gives column 2 and row 1,
                // and the grid is centred on the container as in BoxSpriteRenderer.
                Vector2Int position = new Vector2Int(i % size.x, i / size.x);
                cells[i].transform.localPosition = (Vector2)position * 0.16f - ((Vector2)size - Vector2.one) * 0.08f;
                cells[i].sprite = boxSprite ? boxSprite.GetSprite(position, size) : null;
                cells[i].color = color;
            }
        }
    }
}
