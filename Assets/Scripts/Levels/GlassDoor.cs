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
        if (entityData.size.y > entityData.size.x)
        {
            boxSprite.parts[new Vector2Int(0, entityData.size.y - 2)].sprite.sprite = shineVertical;
        }
        else
        {
            boxSprite.parts[new Vector2Int(1, 0)].sprite.sprite = shineHorizontal;
        }
        particles.gameObject.SetActive(false);
        ParticleSystem.ShapeModule particleSystem = particles.shape;
        Vector2 vector = entityData.size;
        particleSystem.scale = (Vector3)(vector * 0.16f);
        particleSystem = particlesB.shape;
        vector = entityData.size;
        particleSystem.scale = (Vector3)(vector * 0.16f);
        particleSystem = particlesC.shape;
        vector = entityData.size;
        particleSystem.scale = (Vector3)(vector * 0.16f);
    }

    public override void UpdateEntity(Vector2Int movement)
    {
        base.UpdateEntity(movement);
        if (State.Current.breakGlassByTouching && LevelManager.instance.player.body.boundingBox.Touches(body.boundingBox))
        {
            Impact(0);
        }
    }

    public override void Impact(int strength)
    {
        if (body.enabled)
        {
            body.enabled = false;
            FmodSoundPlayer.shatter.start();
            using (Dictionary<Vector2Int, BoxSpritePart>.Enumerator enumerator = boxSprite.parts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<Vector2Int, BoxSpritePart> current = enumerator.Current;
                    current.Value.gameObject.SetActive(false);
                }
            }
            using (List<EntityBase>.Enumerator enumerator2 = children.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    EntityBase current2 = enumerator2.Current;
                    current2.gameObject.SetActive(false);
                }
            }
            particles.transform.position = base.transform.position;
            particles.transform.parent = null;
            particles.gameObject.SetActive(true);
        }
    }
}
