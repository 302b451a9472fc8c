/*
 * Loads map JSON through Project.ReadFile, links the map to its Set and initializes every layer.
 * The map is then kept in a static cache keyed by set ID and path, so later loads return the same
 * instance. Properties become a lookup whose values are converted on demand with Utilities.Cast.
 */
namespace Tangent;

using System.Collections.Generic;
using UnityEngine;

public class Map
{
    static private Dictionary<string, Map> cache = new();

    [SerializeField]
    private Vector2Int size = new(50,40);
    [SerializeField]
    private List<Layer> layers = new();
    [SerializeField]
    private List<KeyValue> properties = new();

    private Dictionary<string, string> propertyLookup = new();

    public Set Set { get; private set; }
    public string Path { get; private set; }

    internal static Map LoadMap(Set set, string path)
    {
        // Set ID "world" and path "maps/a.json" give the key "world/maps/a.json". No code here
        // removes entries, so a cached map outlives reloads of its project.
        var cacheKey = $"{set.ID}/{path}";
        // Check for cached version
        if (cache.ContainsKey(cacheKey))
        {
            return cache[cacheKey];
        }

        string jsonData = Project.ReadFile(path);
        Map map = JsonUtility.FromJson<Map>(jsonData);
        map.Initialize(set, path);
        
        // Add to cache
        cache.Add(cacheKey, map);
        return map;
    }

    public Vector2Int Size => size;
    public int Width => size.x;
    public int Height => size.y;

    public List<Layer> Layers => layers;

    private void Initialize(Set set, string path)
    {
        this.Set = set;
        this.Path = path;

        for (int i = 0; i < layers.Count; i++)
        {
            layers[i].Initialize(this, i);
        }
        
        // Parse properties
        foreach (var it in properties) {
            // Add throws on a repeated key, so a map whose JSON repeats a property key fails to
            // initialize.
            propertyLookup.Add(it.Key, it.Value);
        }
    }

    public T GetProperty<T>(string key, T defaultValue=default(T)) {
        if (propertyLookup.ContainsKey(key)) {
            return Utilities.Cast<T>(propertyLookup[key]);
        }
        return defaultValue;
    }
}
