/*
 * Makes a rectangular entity drawn by a BoxSpriteRenderer2, with a collider sized from its grid
 * size, optional lighting surfaces on the body's outline, an optional fade-in and an optional
 * tiled outline sprite. NegateSquish turns the body into an Actor and shows the outline. With
 * assistCrushThing set, UpdateEntity later makes it Solid again: at once when the state has no
 * invincibility, otherwise once the player is clear of a slightly enlarged bounding box for the
 * reenable delay. Prepare builds the sprite and outline once, Init resets them for each use, and
 * OnDisable removes the surfaces.
 */
using UnityEngine;
using TELMEVIO;
using Miremex;

public class BoxEntity2 : EntityBase, ISquishNegator
{
    /// <summary>
    /// When true, Init forces the body Solid and UpdateEntity restores Solid after NegateSquish.
    /// </summary>
    public bool assistCrushThing = true;
    public Vector2 bodyScale = Vector2.one;
    public Vector2 bodyScaleAdd = Vector2.zero;

    private LightsOut.LightingManager.Surface topSurface;
    private LightsOut.LightingManager.Surface bottomSurface;
    private LightsOut.LightingManager.Surface leftSurface;
    private LightsOut.LightingManager.Surface rightSurface;
    private bool surfacesAdded = false;

    public bool useLight;

    internal bool autoUpdateSurfaces = true;

    internal BoxSpriteRenderer2 boxSprite;

    public Sprite outlineSprite;
    public SpriteRenderer outline;

    /// <summary>
    /// Seconds left before the body may turn Solid again; set back to 0.02 whenever the player
    /// still overlaps the enlarged box.
    /// </summary>
    private float reenableTimer;

    public override void Prepare()
    {
        base.Prepare();
        boxSprite = GetComponent<BoxSpriteRenderer2>();
        boxSprite.Init();
        if(sprite)
        {
            sprite.enabled = false;
        }
        topSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
        bottomSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
        leftSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
        rightSurface = new LightsOut.LightingManager.Surface(Vector2.zero, Vector2.zero, true);
        if (outlineSprite != null)
        {
            // The outline exists only when a sprite is assigned. It is parented to the box
            // sprite's container so it moves with rumble, and tiled so Init can size it to the
            // box.
            outline = new GameObject("Outline").AddComponent<SpriteRenderer>();
            outline.transform.parent = boxSprite.container;
            outline.transform.localPosition = new Vector3();
            outline.sprite = outlineSprite;
            outline.drawMode = SpriteDrawMode.Tiled;
            outline.sortingOrder = 8;
        }
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        // Clears any rumble offset left in the container from a previous use.
        boxSprite.container.localPosition = new Vector3();
        boxSprite.Size = entityData.size;
        if (outline != null)
        {
            outline.size = new Vector2(entityData.size.x * 0.16f, entityData.size.y * 0.16f);
            // The outline starts hidden and is shown only by NegateSquish.
            outline.gameObject.SetActive(false);
        }

        if (body != null)
        {
            if (assistCrushThing)
            {
                // Forcing Solid here means a body left as an Actor by NegateSquish starts each use
                // solid.
                if (body != null && body.type != TELMEVIO.Body.Types.Solid)
                {
                    body.type = TELMEVIO.Body.Types.Solid;
                }
            }

            body.size = (Vector2)entityData.size * 0.16f;
            body.size.x *= bodyScale.x;
            body.size.y *= bodyScale.y;
            body.size += bodyScaleAdd;
            body.Register();

            if (useLight)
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

        if(fadeIn && !immediate)
        {
            // Only a non-immediate Init with fadeIn starts transparent; UpdateEntity then raises
            // alpha back toward 1.
            var targetColor = boxSprite.Color;
            targetColor.a = 0;
            boxSprite.Color = targetColor;
        }
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        if (autoUpdateSurfaces)
        {
            UpdateSurfaces();
        }
        if(fadeIn)
        {
            if (boxSprite.Color.a < 1f)
            {
                var targetColor = boxSprite.Color;
                targetColor.a = Utilities.Approach(targetColor.a, 1, Utilities.deltaTime * 10);
                boxSprite.Color = targetColor;
            }
        }

        if (assistCrushThing)
        {
            // A body that is not Solid, as after NegateSquish, is turned back according to the
            // invincibility state.
            if (body != null && body.type != TELMEVIO.Body.Types.Solid)
            {
                if(State.Current.invincibility)
                {
                    // The body's box is grown by 2 on every side before testing against the
                    // player's box, so the body stays an Actor until the player is clear by that
                    // margin.
                    var expandedBox = body.boundingBox;
                    expandedBox.top += 2;
                    expandedBox.bottom -= 2;
                    expandedBox.left -= 2;
                    expandedBox.right += 2;

                    if (!expandedBox.Overlaps(LevelManager.instance.player.body.boundingBox))
                    {
                        if(reenableTimer <= 0)
                        {
                            body.type = TELMEVIO.Body.Types.Solid;
                            if(outline)
                            {
                                outline.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            // The timer counts down only while the player is clear; one
                            // overlapping update sets it back to 0.02.
                            reenableTimer -= Utilities.deltaTime;
                        }
                    }
                    else
                    {
                        reenableTimer = 0.02f;
                    }
                }
                else
                {
                    // Without invincibility, the body turns Solid at once and the outline is
                    // hidden.
                    if(outline)
                    {
                        outline.gameObject.SetActive(false);
                    }
                    body.type = TELMEVIO.Body.Types.Solid;
                }
            }
        }
    }

    internal void UpdateSurfaces()
    {
        if (body == null)
        {
            return;
        }
        if (!useLight)
        {
            return;
        }
        Vector2 position = transform.position;
        var horSmaller = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Horizontal, -1));
        var horBigger = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Horizontal, 1));
        var verSmaller = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Vertical, -1));
        var verBigger = body.FromPixelGrid(body.boundingBox.GetEdge(Axes.Vertical, 1));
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
        if (rumbleAlong)
        {
            // Shifts the whole container, outline included, instead of moving each part.
            boxSprite.container.localPosition = rumbleOffset;
        }
    }

    /// <summary>
    /// Makes the body an Actor, shows the outline and starts the 0.02-second delay; with
    /// assistCrushThing, UpdateEntity later restores Solid.
    /// </summary>
    public void NegateSquish()
    {
        body.type = TELMEVIO.Body.Types.Actor;
        if(outline)
        {
            outline.gameObject.SetActive(true);
        }
        reenableTimer = 0.02f;
    }
}
