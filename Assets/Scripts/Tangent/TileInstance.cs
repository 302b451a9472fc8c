/*
 * Records one tile placed at integer grid coordinates in a layer. Layer calls Initialize, which
 * resolves the tile ID string to a Tile through the project. The Tile is null for an unknown ID,
 * and TileName then throws.
 */
namespace Tangent;
using UnityEngine;

[System.Serializable]
public class TileInstance
{
    [SerializeField]
    private string tile;
    [SerializeField]
    private bool alt;
    [SerializeField]
    private int x;
    [SerializeField]
    private int y;
    [SerializeField]
    private int index = -1;

    [System.NonSerialized]
    private Layer layer;        // Set from internal init

    public Tile Tile { get; private set; }
    public Layer Layer { get => layer; private set => layer = value; }

    public int X => x;
    public int Y => y;
    public Vector2Int Position => new(x, y);
    public string TileName => Tile.Name;
    public int Index => index;

    internal void Initialize(Layer layer)
    {
        this.Layer = layer;
        this.Tile = layer.Map.Set.Project.GetTile(tile);
    }
}
