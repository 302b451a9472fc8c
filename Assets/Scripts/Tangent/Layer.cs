/*
 * A named map layer that holds its tile and entity instances as loaded from JSON. Map calls
 * Initialize with the layer's position in its list, and Initialize links every tile and entity
 * back to this layer.
 */
namespace Tangent;

using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Layer
{
    [SerializeField]
    private string name;
    [SerializeField]
    private bool visible = true;
    [SerializeField]
    private bool locked;
    [SerializeField]
    private List<TileInstance> tiles = new();
    [SerializeField]
    private List<EntityInstance> entities = new();

    public string Name => name;
    public int Index => index;
    public Map Map { get; private set; }
    private int index;

    internal void Initialize(Map map, int index)
    {
        this.Map = map;

        foreach (var it in tiles)
        {
            it.Initialize(this);
        }
        foreach (var it in entities)
        {
            it.Initialize(this);
        }

        // Children initialized above still see the earlier Index value while their own Initialize
        // runs.
        this.index = index;
    }

    public List<TileInstance> Tiles => tiles;
    public List<EntityInstance> Entities => entities;
}
