/*
 * The root of a project. Load reads the project JSON, then loads palettes with their tiles,
 * entities and sets from paths relative to the project folder, filling lookups by tile ID, entity
 * ID, entity name and set file name. Maps are not loaded here: LoadMap finds a set and asks it for
 * the named map. ReadFile is the shared loader for every file type; it prefers a file under the
 * persistent data directory and otherwise falls back to a Resources text asset.
 */
namespace Tangent;

using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class Project
{
    [SerializeField]
    private Vector2Int tileSize = new(16, 16);
    [SerializeField]
    private List<string> sets = new();
    [SerializeField]
    private List<string> palettes = new();
    [SerializeField]
    private List<string> entities = new();
    [SerializeField]
    private List<KeyValue> properties = new();

    private Dictionary<string, Set> setLookup = new();
    private List<Palette> paletteObjects = new();
    private List<Entity> entityObjects = new();
    private Dictionary<string, Tile> tileLookup = new();
    private Dictionary<string, Entity> entityLookupByID = new();
    private Dictionary<string, Entity> entityLookupByName = new();

    public static string ReadFile(string path)
    {
        // Create the full path from the persistent data directory
        string fullPath = Path.Combine(Application.persistentDataPath, path);
        if (File.Exists(fullPath)) {
            return File.ReadAllText(fullPath);
        }

        // Resources paths carry no extension and need ".." collapsed, so
        // "proj/sets/../maps/a.json" becomes "proj/maps/a".
        var resolvedPath = Utilities.ResolvePath(Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)));
        TextAsset textAsset = Resources.Load<TextAsset>(resolvedPath);
        if (textAsset != null)
        {
            return textAsset.text;
        }
        Debug.LogError("Not found :: " + resolvedPath);
        // Returns null after logging when neither source has the file.
        return null;
    }

    public static Project Load(string path)
    {
        string jsonData = ReadFile(path);
        Project project = JsonUtility.FromJson<Project>(jsonData);

        // project folder
        var folderPath = Path.GetDirectoryName(path);
        // Entries in the project JSON are relative to the project file's folder.
        project.LoadChildren(folderPath);
        return project;
    }

    private void LoadChildren(string path)
    {
        // Grab all palettes
        foreach (var it in palettes)
        {
            var p = Palette.Load(this, Path.Combine(path, it));
            paletteObjects.Add(p);
            // Add tiles to palette
            foreach (var tile in p.Tiles)
            {
                // Tile IDs must be unique across all palettes, since Add throws on a repeated key.
                tileLookup.Add(tile.ID, tile);
            }
        }

        // Load entities
        foreach (var it in entities)
        {
            var e = Entity.Load(Path.Combine(path, it));
            entityObjects.Add(e);
            // Both the ID and the file name must be unique among entities, or Add throws.
            entityLookupByID.Add(e.ID, e);
            entityLookupByName.Add(e.Name, e);
        }

        // Load sets (without loading maps yet)
        foreach (var it in sets)
        {
            var set = Set.Load(this, Path.Combine(path, it));
            // Sets are keyed by file name without extension, the same names GetSetNames returns.
            setLookup.Add(Path.GetFileNameWithoutExtension(Path.Combine(path, it)), set);
        }
    }

    public Tile GetTile(string tile)
    {
        if (tileLookup.ContainsKey(tile))
        {
            return tileLookup[tile];
        }
        return null;
    }

    public Entity GetEntityByID(string entity)
    {
        if (entityLookupByID.ContainsKey(entity))
        {
            return entityLookupByID[entity];
        }
        return null;
    }

    public Entity GetEntityByName(string entity)
    {
        if (entityLookupByName.ContainsKey(entity))
        {
            return entityLookupByName[entity];
        }
        return null;
    }

    public List<string> GetSetNames()
    {
        List<string> list = new();
        foreach (var it in sets)
        {
            list.Add(Path.GetFileNameWithoutExtension(it));
        }

        return list;
    }

    public Set GetSet(string name)
    {
        if (setLookup.ContainsKey(name))
        {
            return setLookup[name];
        }
        return null;
    }

    public Map LoadMap(string setName, string mapName)
    {
        Set set = GetSet(setName);
        if (set == null)
        {
            return null;
        }
        // Returns null for an unknown set name, and also for an unknown map name within the set.
        return set.LoadMap(mapName);
    }
}
