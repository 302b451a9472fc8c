/*
 * Entity that lays out a rectangle of Spike objects taken from the LevelManager's spike pool, one
 * per cell of its size, all pointing in one direction. Init places each spike and tries to attach
 * it to the neighbouring tile so that it follows that tile; Return gives every spike back to the
 * pool. While the entity moves, UpdateEntity shifts it and re-registers each spike's trigger, and
 * Rumble moves every spike sprite by the same offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

namespace Miremex
{
    public class Spikes : EntityBase
    {
        public enum Directions
        {
            Up,
            Down,
            Left,
            Right,
            EdgeLeft,
            EdgeRight
        }

        public Directions direction;

        public Sprite bloodSprite;

        /// <summary>
        /// Filled by Init and cleared by Return. Without the clear, the next Init would add onto
        /// stale entries.
        /// </summary>
        List<global::Miremex.Spike> spikes = new List<global::Miremex.Spike>();

        public override void Prepare()
        {
            base.Prepare();
            // The entity's own sprite is hidden; only the individual spike sprites are drawn.
            GetComponent<SpriteRenderer>().enabled = false;
        }

        public override void Init(Level.Entity entityData, bool immediate, Vector2 referencePosition)
        {
            base.Init(entityData, immediate, referencePosition);

            // One spike per cell, with rows in the outer loop and columns in the inner loop.
            for (int j = 0; j < entityData.size.y; j++)
            {
                for (int i = 0; i < entityData.size.x; i++)
                {
                    var spike = LevelManager.instance.spikePool.Get();

                    spike.name = $"Spike {i}_{j}";
                    spike.entityBase = this;

                    spike.Init(direction, ThemeManager.instance.GetTheme(LevelManager.instance.level.theme));
                    spikes.Add(spike);
                    spike.trigger.Register();
                    spike.transform.parent = transform;
                    // Cells are spaced one grid unit apart and centred on the entity. For size
                    // (3,1), x is i*UnitsInAPixel minus 0.16, and y is not shifted.
                    spike.transform.localPosition = new Vector2(i * PixelGrid.UnitsInAPixel, j * PixelGrid.UnitsInAPixel) - (entityData.size - Vector2.one) * 0.08f;
                    spike.sprite.transform.localPosition = Vector3.zero;

                    // Rounding the world position divided by the unit size gives the spike's grid
                    // cell.
                    Vector3 pos = spike.transform.position / PixelGrid.UnitsInAPixel;

                    Vector2Int gridPosition = new Vector2Int(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));

                    try
                    {
                        Vector2Int newPos = gridPosition;

                        // Cells with a negative y skip tile lookup, and follow keeps whatever it
                        // held before.
                        if(newPos.y >= 0)
                        {
                            // Picks the neighbouring cell behind the point: below for Up, left for
                            // Right, right for Left, and diagonally below for the edge pieces.
                            // Down uses the spike's own cell.
                            if(direction == Directions.Up)
                            {
                                newPos.y--;
                            }
                            else if(direction == Directions.Right)
                            {
                                newPos.x--;
                            }
                            else if(direction == Directions.Left)
                            {
                                newPos.x++;
                            }
                            else if(direction == Directions.EdgeLeft)
                            {
                                newPos.x++;
                                newPos.y--;
                            }
                            else if(direction == Directions.EdgeRight)
                            {
                                newPos.x--;
                                newPos.y--;
                            }

                            var tr = LevelManager.instance.grid[newPos.x, newPos.y];
                            // Skipped on the first level since loading, in which case the spike
                            // follows no tile.
                            if (tr != null && !LevelManager.instance.firstLevelSinceLoad)
                            {
                                spike.transform.position = tr.transform.position;
                                spike.follow = tr;

                                // A spike on a tile whose alpha is below 0.8 is made fully
                                // transparent.
                                if(tr.sprite.color.a < 0.8f)
                                {
                                    spike.sprite.color = new Color(spike.sprite.color.r, spike.sprite.color.g, spike.sprite.color.b, 0);
                                }

                                spike.offset = Vector2.zero;
                                // offsetTo points one unit away from the tile, toward the spike's
                                // point; the edge pieces use a diagonal offset.
                                if(direction == Directions.Up)
                                {
                                    spike.offsetTo = Vector2.up * PixelGrid.UnitsInAPixel;
                                }
                                else if(direction == Directions.Right)
                                {
                                    spike.offsetTo = Vector2.right * PixelGrid.UnitsInAPixel;
                                }
                                else if(direction == Directions.Left)
                                {
                                    spike.offsetTo = Vector2.left * PixelGrid.UnitsInAPixel;
                                }
                                else if(direction == Directions.EdgeRight)
                                {
                                    spike.offsetTo = new Vector2() {x = PixelGrid.UnitsInAPixel, y = PixelGrid.UnitsInAPixel};
                                }
                                else if(direction == Directions.EdgeLeft)
                                {
                                    spike.offsetTo = new Vector2() {x = -PixelGrid.UnitsInAPixel, y = PixelGrid.UnitsInAPixel};
                                }
                            }
                            else
                            {
                                spike.follow = null;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // Any exception from the lookup is logged together with the grid cell, and
                        // the spike keeps its current placement.
                        Debug.LogError(e);
                        Debug.LogError(gridPosition);
                    }

                    // Runs the spike's LateUpdate once right away, so trigger enabling and the
                    // stored position are set before the next frame.
                    spike.LateUpdate();
                }
            }
        }

        /// <summary>
        /// base.Return hands this entity back first; each spike then goes back to the spike pool.
        /// </summary>
        internal override void Return()
        {
            base.Return();

            for (int i = 0; i < spikes.Count; i++)
            {
                Spike spike = spikes[i];
                LevelManager.instance.spikePool.Return(spike);
            }

            spikes.Clear();
        }

        public override void UpdateEntity(Vector2Int movement)
        {
            base.UpdateEntity(movement);
            if(movement != Vector2Int.zero)
            {
                // After the base update, the transform is shifted by the carrier movement, and
                // each spike trigger is registered again at its new position.
                transform.position += Vector3.zero + (Vector3)TELMEVIO.Environment.defaultInstance.FromPixelGrid(movement);

                for (int j = 0; j < spikes.Count; j++)
                {
                    spikes[j].trigger.Register();
                }
            }
        }

        /// <summary>
        /// Applies the same offset to every spike sprite, in addition to the base handling of this
        /// entity's sprite.
        /// </summary>
        internal override void Rumble(Vector2 rumbleOffset)
        {
            base.Rumble(rumbleOffset);

            foreach(var spike in spikes)
            {
                spike.sprite.transform.localPosition = rumbleOffset;
            }
        }
    }
}
