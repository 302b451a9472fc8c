/*
 * Represents a set of maps read from JSON, each listed by a path relative to the set file plus a
 * grid position. Maps are matched by file name without extension and loaded only when asked for,
 * through Map.LoadMap, which caches them. Unity's deserialization callback fills the property
 * lookup, instead of a separate Initialize step.
 */
namespace Tangent;

using System.Collections.Generic;
using UnityEngine;
using SysPath = System.IO.Path;
using System;

public class Set : ISerializationCallbackReceiver
{
    [SerializeField]
    private string id;
    [SerializeField]
    private List<MapPosition> maps = new();
    [SerializeField]
    private List<KeyValue> properties = new();

    private Dictionary<string, string> propertyLookup = new();

    /// <summary>
    /// Path of the set file, used to resolve map entries relative to its folder.
    /// </summary>
    string path;

    public Project Project { get; private set; }

    public string ID => id;

    internal static Set Load(Project project, string path)
    {
        var data = Tangent.Project.ReadFile(path);
        var set = JsonUtility.FromJson<Set>(data);
        set.Project = project;
        set.path = path;
        return set;
    }

    public string[] GetMapNames()
    {
        var names = new string[maps.Count];
        for (int i = 0; i < maps.Count; i++)
        {
            names[i] = SysPath.GetFileNameWithoutExtension(maps[i].path);
        }
        return names;
    }
    public Vector2Int GetMapPosition(string name)
    {
        for (int i = 0; i < maps.Count; i++)
        {
            if (SysPath.GetFileNameWithoutExtension(maps[i].path) == name)
            {
                return maps[i].position;
            }
        }
        // An unknown name returns zero, the same value as a map placed at the origin.
        return Vector2Int.zero;
    }
    public Map LoadMap(string name)
    {
        for (int i = 0; i < maps.Count; i++)
        {
            if (SysPath.GetFileNameWithoutExtension(maps[i].path) == name)
            {
                // If file names repeat, the first matching entry wins.
                return Map.LoadMap(this, SysPath.Combine(SysPath.GetDirectoryName(path), maps[i].path));
            }
        }
        return null;
    }


    [Serializable]
    public class MapPosition
    {
        [SerializeField]
        public string path;
        [SerializeField]
        public Vector2Int position;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Parse properties
        foreach (var it in properties) {
            // Add throws on a repeated key, which aborts deserialization of the set.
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
