/*
 * Describes an entity type read from a JSON file. Load parses it through Project.ReadFile and sets
 * Name from the file name, because Name has no serialized field and so never comes from the JSON.
 */
namespace Tangent;

using UnityEngine;
using System.IO;

public class Entity
{
    public enum Mode
    {
        Sprite, Box
    }

    [SerializeField]
    private string id;
    [SerializeField]
    private Mode mode;
    [SerializeField]
    private bool hasPath;
    [SerializeField]
    private string texture;

    internal static Entity Load(string path)
    {
        Entity entity = JsonUtility.FromJson<Entity>(Project.ReadFile(path));
        entity.Name = Path.GetFileNameWithoutExtension(path);
        return entity;
    }

    public string Name { get; private set; }
    public string ID => id;
}
