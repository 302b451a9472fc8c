/*
 * Holds one placed entity in a layer as read from map JSON: position, size, optional path points
 * and string properties. After deserialization the owning Layer calls Initialize. Initialize
 * copies the properties into a lookup and resolves the entity ID string to an Entity, reaching the
 * project through Layer, Map and Set. GetProperty converts stored strings with Utilities.Cast, so
 * properties can only be read after Initialize.
 */
namespace Tangent;
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class EntityInstance
{
    [SerializeField]
    private string name;
    [SerializeField]
    private string id;
    [SerializeField]
    private string entity;
    [SerializeField]
    private string parent;
    [SerializeField]
    private List<Vector2> path;
    [SerializeField]
    private float x;
    [SerializeField]
    private float y;
    [SerializeField]
    private int width = 1;
    [SerializeField]
    private int height = 1;
    [SerializeField]
    private List<KeyValue> properties = new();

    private Dictionary<string, string> propertyLookup = new();

    [System.NonSerialized]
    private Layer layer;

    public Layer Layer { get => layer; private set => layer = value; }
    public Entity Entity { get; private set; }

    public string Name => name;
    public string ID => id;
    public string Parent => parent;
    public float X => x;
    public float Y => y;
    public Vector2 Position => new(x, y);
    public int Width => width;
    public int Height => height;
    public Vector2Int Size => new(width, height);
    public IEnumerable<Vector2> Path
    {
        get
        {
            for (int i = 0; i < path.Count; i++)
            {
                yield return path[i];
            }
        }
    }
    public Vector2 GetPathPosition(int index)
    {
        return path[index];
    }
    public int PathCount => path.Count;
    
    public string EntityName => Entity.Name;

    public void Initialize(Layer layer)
    {
        this.Layer = layer;
        // Parse properties
        foreach (var it in properties) {
            // Add throws on a repeated key, so two properties with the same key in the JSON make
            // Initialize fail before Entity is resolved.
            propertyLookup.Add(it.Key, it.Value);
        }
        // Entity is null when the project has no entity with this ID, and EntityName then throws.
        this.Entity = layer.Map.Set.Project.GetEntityByID(entity);
    }

    public T GetProperty<T>(string key) {
        if (propertyLookup.ContainsKey(key)) {
            return Utilities.Cast<T>(propertyLookup[key]);
        }
        return default(T);
    }
    public T GetProperty<T>(string key, T defaultValue) {
        if (propertyLookup.ContainsKey(key)) {
            return Utilities.Cast<T>(propertyLookup[key]);
        }
        return defaultValue;
    }
}
