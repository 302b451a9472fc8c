/*
 * Leaves fading copies of registered sprites behind them as they move. Update counts each
 * TrailData down once per frame. When the count reaches zero and the sprite has moved since the
 * last copy, it spawns a copy from a pool of hidden MultiSpriteTrailSprite objects. Each copy
 * fades, optionally shrinks, and returns itself to the pool when nearly transparent. Start
 * pre-creates 20 copies, and the pool grows on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0618 // obsolete

/// <summary>Trail sprites behind objects as they move</summary>
public class MultiSpriteTrail : MonoBehaviour, ISerializationCallbackReceiver
{
    public static MultiSpriteTrail instance;

    /// <summary>
    /// Each copy sits in exactly one of these lists: pool while hidden, activeSprites while shown.
    /// </summary>
    private List<MultiSpriteTrailSprite> pool = new List<MultiSpriteTrailSprite>();
    private List<MultiSpriteTrailSprite> activeSprites = new List<MultiSpriteTrailSprite>();

    public List<TrailData> trailData;

    public Material material;

    private void Start()
    {
        for (int i = 0; i < 20; i++)
        {
            AddSprite();
        }
        
    }

    private MultiSpriteTrailSprite AddSprite()
    {
        MultiSpriteTrailSprite tsp = new GameObject("TrailSprite").AddComponent<MultiSpriteTrailSprite>();
        if (material != null)
        {
            tsp.SetMaterial(material);
        }
        tsp.transform.parent = transform;
        tsp.trail = this;
        tsp.gameObject.SetActive(false);
        pool.Add(tsp);
        return tsp;
    }

    private MultiSpriteTrailSprite GetSprite()
    {
        if (pool.Count == 0)
        {
            AddSprite();
        }
        MultiSpriteTrailSprite tsp = pool[0];
        pool.RemoveAt(0);
        activeSprites.Add(tsp);
        return tsp;
    }

    /// <summary>
    /// delay counts Update calls, not seconds: the first copy comes after delay frames, then at
    /// most one every delay frames while the sprite moves.
    /// </summary>
    public void Trail(SpriteRenderer sprite, int delay, bool scaleDown)
    {
        TrailData td = new TrailData()
        {
            spriteRenderer = sprite, countDown = delay, delay = delay,
            prevPosition = sprite.transform.position, scaleDown = scaleDown
        };
        trailData.Add(td);
    }

    internal void StopTrailing(SpriteRenderer sprite)
    {
        // i-- rechecks the index the next entry shifted into, so every match is removed.
        for (int i = 0; i < trailData.Count; i++)
        {
            if (trailData[i].spriteRenderer == sprite)
            {
                trailData.RemoveAt(i);
                i--;
            }
        }
    }

    void Update()
    {
        for (int i = 0; i < trailData.Count; i++)
        {
            TrailData td = trailData[i];
            td.countDown--;
            if (td.countDown <= 0)
            {
                // An unmoved sprite lets countDown keep falling, so a copy spawns on the first
                // frame after it moves.
                if (td.prevPosition != (Vector2)td.spriteRenderer.transform.position)
                {
                    SpawnSprite(td);
                    td.countDown = td.delay;
                    td.prevPosition = td.spriteRenderer.transform.position;
                }

            }
            // TrailData is a struct, so without this write-back the countdown never advances.
            trailData[i] = td;
        }
    }

    private void SpawnSprite(TrailData td)
    {
        MultiSpriteTrailSprite tsp = GetSprite();
        tsp.trailData = td;
        tsp.transform.position = td.spriteRenderer.transform.position;
        tsp.transform.localScale = td.spriteRenderer.transform.lossyScale;
        tsp.transform.eulerAngles = td.spriteRenderer.transform.eulerAngles;
        
        tsp.sprite.sprite = td.spriteRenderer.sprite;
        tsp.sprite.drawMode = td.spriteRenderer.drawMode;
        tsp.sprite.size = td.spriteRenderer.size;
        tsp.sprite.tileMode = td.spriteRenderer.tileMode;
        tsp.sprite.flipX = td.spriteRenderer.flipX;
        tsp.sprite.flipY = td.spriteRenderer.flipY;
        // One sorting step behind, so the copy draws under its source.
        tsp.sprite.sortingOrder = td.spriteRenderer.sortingOrder - 1;
        tsp.gameObject.SetActive(true);

        Color col = td.spriteRenderer.color;
        // Starts at 70% of the source's alpha, e.g. alpha 1 becomes 0.7.
        col.a *= 0.7f;
        tsp.sprite.color = col;
    }

    /// <summary>
    /// Hides all copies and forgets every registered trail, so sprites must be registered again
    /// afterwards.
    /// </summary>
    internal void Reset()
    {
        foreach (var sprite in activeSprites)
        {
            pool.Add(sprite);
            sprite.gameObject.SetActive(false);
        }
        activeSprites.Clear();
        trailData.Clear();
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        instance = this;
    }

    /// <summary>
    /// Update reads both trail and trailData, so they must be set before activation; AddSprite and
    /// SpawnSprite set them.
    /// </summary>
    public class MultiSpriteTrailSprite : MonoBehaviour
    {
        public SpriteRenderer sprite;
        public MultiSpriteTrail trail;

        internal TrailData trailData;

        void Awake()
        {
            // Awake runs inside AddComponent, so the renderer exists for SetMaterial right after
            // creation.
            sprite = gameObject.AddComponent<SpriteRenderer>();
        }

        public void SetMaterial(Material mat)
        {
            sprite.material = mat;
        }

        void Update()
        {
            Color col = sprite.color;
            col.a = 0;
            // Alpha closes 12 × deltaTime of the gap to 0 each frame; at 0.016 s that is about 19%
            // per frame, which takes 0.7 below 0.01 in roughly 20 frames.
            sprite.color = Color.Lerp(sprite.color, col, Utilities.deltaTime * 12f);

            if (trailData.scaleDown)
            {
                transform.localScale = Vector3.Lerp(
                    transform.localScale, Vector3.zero, Utilities.deltaTime * 10f);
            }

            if (sprite.color.a < 0.01f)
            {
                trail.pool.Add(this);
                trail.activeSprites.Remove(this);
                gameObject.SetActive(false);
            }
        }
    }

    [Serializable]
    public struct TrailData
    {
        public SpriteRenderer spriteRenderer;
        public int countDown;
        public int delay;
        public Vector2 prevPosition;

        /// <summary>
        /// internal, so unlike the other fields it is not serialized.
        /// </summary>
        internal bool scaleDown;
    }
}
