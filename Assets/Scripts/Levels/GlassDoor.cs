/*
 * Breakable glass box. Init places a shine sprite on one box part and sizes three particle
 * emitters to the door. Impact shatters it once: it disables the body, hides all parts and
 * children, and releases the particle effect into the world. Breaking by touch is an optional mode
 * checked on each update.
 */
using Miremex;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class GlassDoor : BoxEntityDefault
{
    public Sprite shineHorizontal;

    public Sprite shineVertical;

    public ParticleSystem particles;

    public ParticleSystem particlesB;

    public ParticleSystem particlesC;

    public override void Prepare()
    {
        base.Prepare();
        boxSprite.PreWarm(6, 6);
    }

    public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
    {
        base.Init(entityData, immediate, referencePosition);
        body.enabled = true;
        // Doors taller than wide get the vertical shine on part (0, size.y - 2), and the others
        // get the horizontal shine on part (1, 0). The chosen key must exist in boxSprite.parts.
        if (entityData.size.y > entityData.size.x)
        {
            boxSprite.parts[new Vector2Int(0, entityData.size.y - 2)].sprite.sprite = shineVertical;
        }
        else
        {
            boxSprite.parts[new Vector2Int(1, 0)].sprite.sprite = shineHorizontal;
        }
        particles.gameObject.SetActive(false);
        ParticleSystem.ShapeModule shape = particles.shape;
        Vector2 size = entityData.size;
        // Each emitter shape takes the door size converted from pixels to world units.
        shape.scale = (Vector3)(size * PixelGrid.UnitsInAPixel);
        shape = particlesB.shape;
        shape.scale = (Vector3)(size * PixelGrid.UnitsInAPixel);
        shape = particlesC.shape;
        shape.scale = (Vector3)(size * PixelGrid.UnitsInAPixel);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        if (State.Current.breakGlassByTouching && LevelManager.instance.player.body.boundingBox.Touches(body.boundingBox))
        {
            Impact(0);
        }
    }

    /// <summary>
    /// Strength is ignored. The body.enabled check makes the shatter run only once per Init.
    /// </summary>
    public override void Impact(int strength)
    {
        if (body.enabled)
        {
            body.enabled = false;
            FmodSoundPlayer.shatter.start();
            using (Dictionary<Vector2Int, BoxSpritePart>.Enumerator partEnumerator = boxSprite.parts.GetEnumerator())
            {
                while (partEnumerator.MoveNext())
                {
                    KeyValuePair<Vector2Int, BoxSpritePart> part = partEnumerator.Current;
                    part.Value.gameObject.SetActive(false);
                }
            }
            using (List<EntityBase>.Enumerator childEnumerator = children.GetEnumerator())
            {
                while (childEnumerator.MoveNext())
                {
                    EntityBase child = childEnumerator.Current;
                    child.gameObject.SetActive(false);
                }
            }
            particles.transform.position = base.transform.position;
            // The effect is moved to the door position first, then unparented so it no longer
            // follows the door's transform.
            particles.transform.parent = null;
            particles.gameObject.SetActive(true);
        }
    }
}
