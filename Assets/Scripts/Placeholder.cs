/*
 * Entity that only sizes its body from the level data's pixel size, converted to world units.
 */
using UnityEngine;

public class Placeholder : Miremex.EntityBase
{
    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);

        body.size = new Vector2(entityData.size.x, entityData.size.y) * TELMEVIO.PixelGrid.UnitsInAPixel;
    }
}
