/*
 * Moves the tile and entity layout from the loaded level to a target level, reusing existing
 * renderers where possible. A renderer at the same cell is taken first, then one up to nine cells
 * above or below in the same column. New tiles are spawned moving out of neighbouring placed
 * tiles, and target tiles still unplaced appear on their own. Unused old renderers are returned,
 * and the result is copied into LevelManager.instance.grid. Init must run first, since it
 * allocates the shared static grids. For entities, persistent ones are carried over and the rest
 * replaced by the target level's entities.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Miremex
{
    public static class TransitionUtility
    {
        /// <summary>
        /// Grids are sized from LevelManager.mapWidth and mapHeight at this call; the list capacity
        /// of 1024 is only a starting size.
        /// </summary>
        public static void Init()
        {
            int w = LevelManager.mapWidth;
            int h = LevelManager.mapHeight;

            currentGrid = new TileRenderer[w, h];
            targetGrid = new Level.Tile[w, h];
            calculatedGrid = new TileRenderer[w, h];
            calculatedList = new List<TileRenderer>(1024);
        }

        /// <summary>
        /// currentGrid holds old renderers not yet claimed, targetGrid holds target tiles not yet
        /// placed, and calculatedGrid holds the renderer chosen for each cell of the new layout. A
        /// cell is cleared from currentGrid or targetGrid as soon as it is claimed, so no renderer
        /// or tile is used twice.
        /// </summary>
        public static void CalculateTileTransitions(Level current, Level target, List<TileRenderer> tiles, Vector2 referencePosition)
        {
            int width = LevelManager.mapWidth;
            int height = LevelManager.mapHeight;

            // All three grids persist between calls, so they are cleared first.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    currentGrid[x, y] = null;

            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    targetGrid[x, y] = null;

            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    calculatedGrid[x, y] = null;

            calculatedList.Clear();

            for (int i = 0; i < tiles.Count; i++)
            {
                var tile = tiles[i];
                // used marks renderers that get claimed; any still false at the end are returned.
                tile.used = false;
                currentGrid[tile.gridPosition.x, tile.gridPosition.y] = tile;
            }

            for (int l = 0; l < target.layers.Count; l++)
            {
                var layer = target.layers[l];

                for (int t = 0; t < layer.tiles.Count; t++)
                {
                    var tile = layer.tiles[t];
                    // A target tile on a cell that already has a renderer takes it directly. If
                    // two layers put tiles on one cell, the first claims the renderer and the
                    // second waits in targetGrid, where a later tile on that cell replaces an
                    // earlier one.
                    if (currentGrid[tile.position.x, tile.position.y] != null)
                    {
                        Reuse(tile, tile.position, referencePosition);
                        continue;
                    }

                    targetGrid[tile.position.x, tile.position.y] = tile;
                }
            }

            // Placed tiles spread into neighbouring target cells before the column search, so
            // tiles next to reused ones move out of them rather than searching the column.
            SpawnAdjacent(referencePosition);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var pos = new Vector2Int(x, y);
                    if (targetGrid[pos.x, pos.y] != null)
                    {
                        var tile = targetGrid[pos.x, pos.y];
                        // The upward search covers at most nine cells: for y = 5 it checks rows 6
                        // to 14, clipped at the map height. It stops early at a cell already
                        // placed in the new layout. The upward pass runs first, so a renderer
                        // above is preferred over one below.
                        for (int i = pos.y + 1; i < Mathf.Min(height, pos.y + 10); i++)
                        {
                            var currentPosition = new Vector2Int(pos.x, i);
                            if (calculatedGrid[currentPosition.x, currentPosition.y] != null)
                                break;

                            if (currentGrid[currentPosition.x, currentPosition.y] != null)
                            {
                                Reuse(tile, currentPosition, referencePosition);
                                targetGrid[pos.x, pos.y] = null;
                                break;
                            }
                        }
                    }
                }

                for (int y = height - 1; y >= 0; y--)
                {
                    var pos = new Vector2Int(x, y);
                    if (targetGrid[pos.x, pos.y] != null)
                    {
                        var tile = targetGrid[pos.x, pos.y];
                        // The downward search mirrors it: for y = 15 it checks rows 14 down to 6,
                        // and for y = 5 rows 4 down to 0.
                        for (int i = pos.y - 1; i > Mathf.Max(-1, pos.y - 10); i--)
                        {
                            var currentPosition = new Vector2Int(pos.x, i);
                            if (calculatedGrid[currentPosition.x, currentPosition.y] != null)
                                break;

                            if (currentGrid[currentPosition.x, currentPosition.y] != null)
                            {
                                Reuse(tile, currentPosition, referencePosition);
                                targetGrid[pos.x, pos.y] = null;
                                break;
                            }
                        }
                    }
                }
            }

            // A second spread starts from the renderers the column search placed.
            SpawnAdjacent(referencePosition);

            // Anything left in targetGrid gets a fresh renderer in Appear mode with no source
            // tile.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    Level.Tile tileData = targetGrid[x, y];
                    if (tileData != null)
                    {
                        var tile = LevelManager.instance.SpawnTile(tileData, TileRenderer.TransitionMode.Appear, null, referencePosition);
                        calculatedGrid[x, y] = tile;
                    }
                }

            // Unclaimed old renderers are returned and removed; i-- keeps the loop from skipping
            // the element that shifts into slot i.
            for (int i = 0; i < tiles.Count; i++)
            {
                var tile = tiles[i];
                if (!tile.used)
                {
                    tile.Return(referencePosition);
                    tiles.RemoveAt(i); i--;
                }
            }

            // Cells with no target tile end up null in the LevelManager grid.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    LevelManager.instance.grid[x, y] = calculatedGrid[x, y];
        }

        /// <summary>
        /// Runs two rounds, each checking the vertical and then the horizontal neighbours of every
        /// placed tile. The loops read calculatedList.Count at each step while CheckAdjacent
        /// appends to the list, so tiles spawned during a pass are checked later in the same pass
        /// and can spread along a whole run of target cells.
        /// </summary>
        static void SpawnAdjacent(Vector2 referencePosition)
        {
            int width = LevelManager.mapWidth;
            int height = LevelManager.mapHeight;


            calculatedList.Clear();

            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    if (calculatedGrid[x, y] != null)
                        calculatedList.Add(calculatedGrid[x, y]);

            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < calculatedList.Count; j++)
                {
                    var tile = calculatedList[j];
                    if (tile == null) continue;
                    CheckAdjacent(tile, 0, 1, referencePosition);
                    CheckAdjacent(tile, 0, -1, referencePosition); 
                }
                for (int j = 0; j < calculatedList.Count; j++)
                {
                    var tile = calculatedList[j];
                    if (tile == null) continue;
                    CheckAdjacent(tile, -1, 0, referencePosition);
                    CheckAdjacent(tile, 1, 0, referencePosition);
                }
            }
        }

        /// <summary>
        /// Reused across calls; 200 is only a starting capacity.
        /// </summary>
        static List<EntityBase> currentEntities = new List<EntityBase>(200);
        static List<Level.Entity> targetEntities = new List<Level.Entity>(200);

        /// <summary>
        /// Copies the current entities and empties the manager's list so it can be rebuilt from
        /// target entities and carried-over persistent ones.
        /// </summary>
        internal static void CalculateEntityTransitions(Level level, Vector2 referencePosition)
        {
            currentEntities.Clear();
            targetEntities.Clear();

            for (int i = 0; i < LevelManager.instance.entities.Count; i++)
            {
                var entity = LevelManager.instance.entities[i];
                currentEntities.Add(entity);
            }

            LevelManager.instance.entities.Clear();

            for (int l = 0; l < level.layers.Count; l++)
            {
                var layer = level.layers[l];

                for (int t = 0; t < layer.entities.Count; t++)
                {
                    var entity = layer.entities[t];

                    #region Goal
                    // Exit repositions the shared goal object instead of spawning an entity,
                    // Entrance is ignored, and Cat moves the existing cat with the same (0.08,
                    // 0.08) offset and sets its animation.
                    if (entity.entityName == "Exit")
                    {
                        LevelManager.instance.goal.entityData = entity;
                        LevelManager.instance.goal.sprite.enabled = true;
                        LevelManager.instance.goal.trigger.enabled = true;
                        LevelManager.instance.goal.trigger.position = entity.position * TELMEVIO.PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f);
                        LevelManager.instance.goal.trigger.Reset();
                        LevelManager.instance.goal.gameObject.SetActive(true);
                    }
                    else if (entity.entityName == "Entrance")
                    {

                    }
                    else if (entity.entityName == "Cat")
                    {
                        LevelManager.instance.cat.MoveTo(entity.position * TELMEVIO.PixelGrid.UnitsInAPixel - new Vector2(0.08f, 0.08f));
                        LevelManager.instance.cat.SetAnim(entity.animation);
                    }
                    #endregion
                    else
                        targetEntities.Add(entity);
                }
            }

            // Entities marked onlyOnRespawn are skipped during a transition.
            for (int i = 0; i < targetEntities.Count; i++)
                if (!targetEntities[i].onlyOnRespawn)
                    LevelManager.instance.SpawnEntity(targetEntities[i], referencePosition);

            for (int i = 0; i < currentEntities.Count; i++)
            {
                // persistence counts the remaining transitions: an entity at 2 is kept at 1, then
                // kept at 0, and returned on the third transition.
                if (currentEntities[i].persistence > 0)
                {
                    currentEntities[i].persistence--;
                    LevelManager.instance.entities.Add(currentEntities[i]);
                }
                else
                    currentEntities[i].Return();
            }

            // Relations are set only after the entity list is complete.
            LevelManager.instance.SetEntityRelations();
        }

        /// <summary>
        /// Spawns the target tile in the neighbouring cell in Move mode from this tile and claims
        /// that cell in all three structures, so it is not spawned again and can spread further
        /// itself.
        /// </summary>
        static void CheckAdjacent(TileRenderer tile, int dirX, int dirY, Vector2 referencePosition)
        {
            var pos = tile.gridPosition;

            int x = pos.x + dirX, y = pos.y + dirY;
            var tDat = GetTileDataFromGrid(targetGrid, x, y);

            if (tDat != null)
            {
                var renderer = LevelManager.instance.SpawnTile(tDat, TileRenderer.TransitionMode.Move, tile, referencePosition);
                targetGrid[x, y] = null;
                calculatedGrid[x, y] = renderer;
                calculatedList.Add(renderer);
            }
        }

        /// <summary>
        /// Coordinates outside the map give null, so tiles on the edge simply have no neighbour
        /// there.
        /// </summary>
        public static Level.Tile GetTileDataFromGrid(Level.Tile[,] data, int x, int y)
        {
            if (x < 0 || y < 0) return null;
            if (x >= LevelManager.mapWidth || y >= LevelManager.mapHeight) return null;

            return data[x, y];
        }

        /// <summary>
        /// Moves the renderer at currentPos to the tile's own cell in the new layout, reinitialises
        /// it with the theme of LevelManager.instance.level, and clears currentPos so the renderer
        /// cannot be claimed again. currentPos equals the tile's position for a direct reuse and
        /// differs for a column-search reuse.
        /// </summary>
        private static void Reuse(Level.Tile tileData, Vector2Int currentPos, Vector2 referencePosition)
        {
            var tile = currentGrid[currentPos.x, currentPos.y];
            calculatedGrid[tileData.position.x, tileData.position.y] = tile;
            tile.used = true;

            var theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
            tile.Init(tileData, TileRenderer.TransitionMode.Reuse, null, referencePosition, theme.tileShadows, theme.tileDecoration);

            currentGrid[currentPos.x, currentPos.y] = null;
        }

        static TileRenderer[,] currentGrid;
        static Level.Tile[,] targetGrid;
        static TileRenderer[,] calculatedGrid;
        static List<TileRenderer> calculatedList;
    }
}
