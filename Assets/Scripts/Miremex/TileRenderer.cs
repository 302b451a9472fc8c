/*
 * Shows one level tile: its sprite, a shadow copy, a grass decoration, its physics Body and four
 * lighting edges. Init sets the tile up with a transition mode that decides where it starts and
 * whether it fades in. Update first waits out a delay based on distance, then waits for any
 * neighbour named in waitFor. After that it slides the tile to its grid target and fades it in.
 * Return runs the reverse: after its delay the tile fades out and hands itself back to
 * LevelManager.
 */
using LightsOut;
using TELMEVIO;
using UnityEngine;

namespace Miremex
{
    public class TileRenderer : MonoBehaviour
    {
        public enum TransitionMode
        {
            Immediate,
            Appear,
            Move,
            Reuse
        }

        public Body body;
        public SpriteRenderer sprite;

        internal TileAsset tileAsset;
        internal Vector2Int gridPosition;
        internal TileRenderer waitFor;
        internal bool moving;
        internal bool used;

        private SpriteRenderer shadow;
        private SpriteRenderer decoration;
        private LightingManager.Surface[] surfaces;
        private bool surfacesAdded;
        private Vector2 target;
        private float delay;
        private bool returning;

        public void Init(Level.Tile tile, TransitionMode mode, TileRenderer waitFor, Vector2 referencePosition, bool tileShadows, Sprite tileDecoration)
        {
            used = true;
            returning = false;
            this.waitFor = waitFor;
            gridPosition = tile.position;
            // The target is the grid position scaled by PixelGrid.UnitsInAPixel, so cell (2, 3)
            // targets world position (0.32, 0.48).
            target = (Vector2)gridPosition * PixelGrid.UnitsInAPixel;
            tileAsset = LevelManager.instance.tileAssetLookup[tile.tileName];
            sprite.sprite = tile.index >= 0 ? tileAsset.sprites[tile.index] : null;

            if (shadow == null)
            {
                // The shadow sits 0.01 units down and right, two sorting steps below the tile. The
                // decoration sits one cell (0.16) above, one step below the tile. Both are created
                // once and kept when the tile is reused.
                shadow = AddChild("Shadow", new Vector2(0.01f, -0.01f), -2);
                decoration = AddChild("Decoration", new Vector2(0f, PixelGrid.UnitsInAPixel), -1);
            }
            shadow.sprite = sprite.sprite;
            shadow.enabled = tileShadows;
            decoration.sprite = tileDecoration;
            decoration.enabled = tileAsset.hasGrass;

            // Move: grows out of the neighbour it waits for; Reuse: slides from where it is
            moving = mode == TransitionMode.Move || mode == TransitionMode.Reuse;
            // Farther tiles wait longer, at 0.05 per unit of distance. A tile 1.6 units from the
            // reference position gets a delay of 0.08, counted down by Utilities.deltaTime.
            delay = mode == TransitionMode.Immediate ? 0f : Vector2.Distance(target, referencePosition) * 0.05f;
            if (mode == TransitionMode.Move)
            {
                // Move starts at the awaited tile's target, so waitFor must not be null in this
                // mode.
                transform.position = waitFor.target;
            }
            else if (mode != TransitionMode.Reuse)
            {
                transform.position = target;
            }
            // Reuse keeps its current position and alpha. The other modes start transparent,
            // except Immediate, which starts fully opaque.
            if (mode != TransitionMode.Reuse)
            {
                SetAlpha(mode == TransitionMode.Immediate ? 1f : 0f);
            }
            body.enabled = tileAsset.bodyEnabled;
            body.Register();

            if (surfaces == null)
            {
                CreateSurfaces();
            }
            // Corners run clockwise from top-left, half a cell (0.08) out from the target. Surface
            // i joins corner i to corner i+1, and the last one wraps back to the first.
            Vector2[] corners = { target + new Vector2(-0.08f, 0.08f), target + new Vector2(0.08f, 0.08f), target + new Vector2(0.08f, -0.08f), target + new Vector2(-0.08f, -0.08f) };
            for (int i = 0; i < 4; i++)
            {
                surfaces[i].P1 = corners[i];
                surfaces[i].P2 = corners[(i + 1) % 4];
            }
            // surfacesAdded keeps the same four surfaces from being added to the lighting manager
            // twice.
            if (!tileAsset.lightsEnabled)
            {
                RemoveSurfaces();
            }
            else if (!surfacesAdded)
            {
                for (int i = 0; i < 4; i++)
                {
                    LevelManager.instance.lightingManager.AddSurface(surfaces[i]);
                }
                surfacesAdded = true;
            }
        }

        public void Return(Vector2 referencePosition)
        {
            // Clearing moving and waitFor makes any tile waiting on this one stop waiting.
            // Collision is switched off at once while the fade-out runs.
            returning = true;
            used = false;
            moving = false;
            waitFor = null;
            body.enabled = false;
            delay = Vector2.Distance(transform.position, referencePosition) * 0.05f;
            LevelManager.instance.returningTiles.Add(this);
        }

        public void CreateSurfaces()
        {
            surfaces = new LightingManager.Surface[4];
            for (int i = 0; i < 4; i++)
            {
                surfaces[i] = new LightingManager.Surface(Vector2.zero, Vector2.zero, true);
            }
        }

        public void RemoveSurfaces()
        {
            for (int i = 0; i < 4; i++)
            {
                LevelManager.instance.lightingManager.RemoveSurface(surfaces[i]);
            }
            surfacesAdded = false;
        }

        private void Update()
        {
            if (delay > 0f)
            {
                delay -= Utilities.deltaTime;
                return;
            }
            if (waitFor != null)
            {
                // Waits until the awaited tile has arrived and is no longer waiting itself, so a
                // chain of Move tiles unrolls one after another.
                if (waitFor.moving || waitFor.waitFor != null)
                {
                    return;
                }
                waitFor = null;
            }
            if (returning)
            {
                SetAlpha(Utilities.Approach(sprite.color.a, 0f, Utilities.deltaTime * 6f));
                if (sprite.color.a <= 0f)
                {
                    LevelManager.instance.Return(this);
                }
                return;
            }
            if (moving)
            {
                // Each frame covers 12 × deltaTime of the remaining gap, then snaps to the target
                // once within 0.005 units. The position is written through body.position, not the
                // transform.
                Vector2 position = Vector2.Lerp(transform.position, target, Utilities.deltaTime * 12f);
                moving = Vector2.Distance(position, target) > 0.005f;
                body.position = moving ? position : target;
            }
            SetAlpha(Utilities.Approach(sprite.color.a, 1f, Utilities.deltaTime * 6f));
        }

        private void SetAlpha(float alpha)
        {
            // The tint is reset to white and the decoration copies it. The shadow is black at half
            // the alpha, so a fully shown tile has a shadow alpha of 0.5.
            sprite.color = new Color(1f, 1f, 1f, alpha);
            decoration.color = sprite.color;
            shadow.color = new Color(0f, 0f, 0f, alpha / 2f);
        }

        private SpriteRenderer AddChild(string name, Vector2 offset, int order)
        {
            SpriteRenderer child = new GameObject(name).AddComponent<SpriteRenderer>();
            child.transform.parent = transform;
            child.transform.localPosition = offset;
            child.sortingOrder = sprite.sortingOrder + order;
            return child;
        }
    }
}
