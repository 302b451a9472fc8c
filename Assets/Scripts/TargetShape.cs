/*
 * Marks a box-shaped target that counts as filled when a ShootBox of exactly the same size and
 * pixel position overlaps it. A filled target fades in a glow. When a target becomes filled,
 * CheckShapes tests every registered target; if all are filled, it lights each full glow and shows
 * a white flash transition. The static shapes list tracks instances from OnEnable until OnDisable
 * or OnDestroy.
 */
using static Level;

using System.Collections.Generic;

using UnityEngine;

using TELMEVIO;

using Miremex;


public class TargetShape : BoxEntity2
{
    private bool filled;

    public SpriteRenderer glow;
    public SpriteRenderer fullGlow;
    bool showFullGlow;

    static List<TargetShape> shapes = new List<TargetShape>();

    void OnEnable()
    {
        shapes.Add(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        shapes.Remove(this);
    }


    void OnDestroy()
    {
        shapes.Remove(this);
    }

    public override void Init(Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        glow.color = new Color(1, 1, 1, 0);
        fullGlow.color = new Color(1, 1, 1, 0);
        // The outer glow is 0.32 larger than the shape on each axis, a 0.16 border on each side.
        glow.size = (Vector2)entityData.size * PixelGrid.UnitsInAPixel + new Vector2(0.32f, 0.32f);
        fullGlow.size = (Vector2)entityData.size * PixelGrid.UnitsInAPixel;
        showFullGlow = false;
    }

    List<Body> results = new List<Body>();
    void Update()
    {
        bool oldFilled = filled;
        filled = false;
        // Only solid bodies are checked; a partial overlap or a different size leaves the target
        // unfilled.
        if (this.box.Overlaps(results, new Box.Filter() { isSolid = true }))
        {

            foreach (var item in results)
            {
                var other = item.GetComponent<ShootBox>();
                if (other != null && other.body.size == this.box.size && other.body.pixelPosition == this.box.pixelPosition)
                {
                    filled = true;
                    // Runs the check only on the update the target becomes filled, not on every
                    // frame it stays filled.
                    if (!oldFilled)
                        CheckShapes();
                }
            }
        }

        if (filled)
            glow.color = Color.Lerp(glow.color, new Color(1, 1, 1, 1), Utilities.deltaTime * 5);
        else
            glow.color = new Color(1, 1, 1, 0);

        // Once set, the full glow stays lit, because only Init clears showFullGlow.
        if (showFullGlow)
        {
            fullGlow.color = Color.Lerp(fullGlow.color, new Color(1, 1, 1, 1), Utilities.deltaTime * 10);
        }

    }

    static void CheckShapes()
    {
        // Skips the check while a flash transition is already showing.
        if (FlashTransition.instance.visible)
            return;

        bool allFilled = true;
        foreach (var item in shapes)
        {
            if (!item.filled)
            {
                allFilled = false;
            }
        }

        if (allFilled)
        {
            foreach (var item in shapes)
            {
                item.showFullGlow = true;
            }
        }

        if (allFilled)
            FlashTransition.Show(false, Color.white, false);
    }
}
