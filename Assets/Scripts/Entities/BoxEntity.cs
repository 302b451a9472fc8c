/*
 * Makes a rectangular entity drawn by a BoxSpriteRenderer built from parts of type T, with a
 * collision body or box sized from its grid size. Optionally, it keeps four lighting surfaces
 * along the body's outline. Prepare hides the plain sprite and creates the surfaces, and Init
 * sizes and registers the collider and adds the surfaces to the lighting manager. UpdateEntity
 * keeps the surface endpoints on the body's bounding box, and OnDisable removes the surfaces and
 * lets a later Init add them again.
 */
using UnityEngine;
using TELMEVIO;
using Miremex;

public class BoxEntity<T> : EntityBase where T : BoxSpritePart
{
    public Vector2 bodyScale = Vector2.one;
    /// <summary>
    /// Collider size is the grid size times 0.16, scaled per axis by bodyScale and then offset by
    /// bodyScaleAdd.
    /// </summary>
    public Vector2 bodyScaleAdd = Vector2.zero;

    private LightsOut.LightingManager.Surface topSurface;
	private LightsOut.LightingManager.Surface bottomSurface;
	private LightsOut.LightingManager.Surface leftSurface;
	private LightsOut.LightingManager.Surface rightSurface;
	/// <summary>
	/// Prevents adding the same surfaces twice across repeated Init calls; OnDisable clears it.
	/// </summary>
	private bool surfacesAdded = false;

	public bool useLight;

	internal bool autoUpdateSurfaces = true;

	internal BoxSpriteRenderer boxSprite;

    public override void Prepare()
    {
        base.Prepare();
        boxSprite = GetComponent<BoxSpriteRenderer>();
        sprite.enabled = false;
        topSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
		bottomSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
		leftSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
		rightSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
	}

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        boxSprite.Init<T>(entityData.size);

        if (body != null)
        {
            // Example: size (3,2), bodyScale (1,0.5) and bodyScaleAdd (0,0.02) give (0.48,0.32),
            // then (0.48,0.16), then (0.48,0.18).
            body.size = (Vector2)entityData.size * 0.16f;
            body.size.x *= bodyScale.x;
            body.size.y *= bodyScale.y;
            body.size += bodyScaleAdd;
            body.Register();

            // Lighting surfaces are set up only for a body, never for a box.
            if(useLight)
            {
                UpdateSurfaces();
                if (!surfacesAdded)
                {
                    LevelManager.instance.lightingManager.AddSurface(topSurface);
                    LevelManager.instance.lightingManager.AddSurface(bottomSurface);
                    LevelManager.instance.lightingManager.AddSurface(leftSurface);
                    LevelManager.instance.lightingManager.AddSurface(rightSurface);
                    surfacesAdded = true;
                }
            }
        }

        else if (box != null)
        {
            box.size = (Vector2)entityData.size * 0.16f;
            box.size.x *= bodyScale.x;
            box.size.y *= bodyScale.y;
            box.size += bodyScaleAdd;
            box.Register();
        }
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        if (autoUpdateSurfaces)
		{
			UpdateSurfaces();
		}
    }

    internal void UpdateSurfaces()
    {
        if(body == null)
		{
			return;
		}
		if(!useLight)
		{
			return;
		}
		Vector2 position = transform.position;
		// Bounding-box edges are converted from the pixel grid into world coordinates and joined
		// into a closed clockwise loop: top left to right, right side down, bottom right to left,
		// left side up.
		var horSmaller = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Horizontal, -1));
		var horBigger  = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Horizontal,  1));
		var verSmaller = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Vertical,   -1));
		var verBigger  = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Vertical,    1));
		topSurface.P1 = new Vector2(horSmaller, verBigger);
		topSurface.P2 = new Vector2(horBigger, verBigger);
		rightSurface.P1 = new Vector2(horBigger, verBigger);
		rightSurface.P2 = new Vector2(horBigger, verSmaller);
		bottomSurface.P1 = new Vector2(horBigger, verSmaller);
		bottomSurface.P2 = new Vector2(horSmaller, verSmaller);
		leftSurface.P1 = new Vector2(horSmaller, verSmaller);
		leftSurface.P2 = new Vector2(horSmaller, verBigger);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		// All four surfaces are removed whether or not Init added them, since they exist from
		// Prepare on.
		if (topSurface != null)
		{
			LevelManager.instance.lightingManager.RemoveSurface(topSurface);
		}
		if (bottomSurface != null)
		{
			LevelManager.instance.lightingManager.RemoveSurface(bottomSurface);
		}
		if (leftSurface != null)
		{
			LevelManager.instance.lightingManager.RemoveSurface(leftSurface);
		}
		if (rightSurface != null)
		{
			LevelManager.instance.lightingManager.RemoveSurface(rightSurface);
		}
		surfacesAdded = false;
	}

    internal override void Rumble(Vector2 rumbleOffset)
    {
        if(rumbleAlong)
        {
            foreach(var part in boxSprite.parts)
            {
                // Each part is placed at its grid key times 0.16, shifted back by half the box
                // minus half a cell so the grid is centred, plus the offset. For a width of 3,
                // keys 0 and 2 land at -0.16 and 0.16.
                part.Value.transform.localPosition = new Vector2(part.Key.x * 0.16f, part.Key.y * 0.16f) - ((Vector2)boxSprite.size - Vector2.one) * 0.08f + rumbleOffset;
            }
        }
    }
}
