/*
 * Describes a tile type loaded from JSON, with a texture path, a game data string, a list of rules
 * and a list of other entries; Load takes Name from the file name. Palettes load tiles and Project
 * indexes them by ID for TileInstance lookup.
 */
namespace Tangent;

using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class Tile
{
    public class Rule
    {
        public enum State
        {
            DontCare = -1,
            Off = 0,
            This = 1,
            Any = 2,
            Edge = 3,
            Other1 = 4,
            Other2 = 5,
            Other3 = 6,
            Other4 = 7,
            Other5 = 8
        }

        public Tile tile;

        [SerializeField]
        private List<int> indexes = new();
        [SerializeField]
        private List<int> indexesAlt = new();
    }

    [SerializeField]
    private string id;
    [SerializeField]
    private string texture = "";
    [SerializeField]
    private string gameData;
    [SerializeField]
    private List<Rule> rules = new();
    [SerializeField]
    private List<string> others = new();

    internal static Tile Load(string path)
    {
        Tile tile = JsonUtility.FromJson<Tile>(Project.ReadFile(path));
        // Name is the file name without extension, for example "grass" from "tiles/grass.json",
        // while ID comes from the JSON.
        tile.Name = Path.GetFileNameWithoutExtension(path);
        return tile;
    }

    public string Name { get; private set; }
    public string ID => id;
    public string TexturePath => texture;
    public string GameData => gameData;
}
