/*
 * Loads a palette JSON that lists tile files, then loads each tile from a path relative to the
 * palette's own folder and keeps the tiles in list order. Project walks Tiles to index them by ID.
 */
namespace Tangent;

using UnityEngine;
using System.Collections.Generic;

using SysPath = System.IO.Path;

public class Palette
{
    [SerializeField]
    private int columns = 5;
    [SerializeField]
    private List<string> tiles;
    private List<Tile> tileObjects = new();

    public Project project { get; private set; }

    internal static Palette Load(Project project, string path)
    {
        string jsonData = Project.ReadFile(path);
        Palette palette = JsonUtility.FromJson<Palette>(jsonData);

        palette.project = project;
        palette.LoadChildren(SysPath.GetDirectoryName(path));

        return palette;
    }

    private void LoadChildren(string path)
    {
        // Grab all tiles
        foreach (var it in tiles)
        {
            // For palette "pal/p.json" and entry "grass.json", this loads "pal/grass.json".
            var tile = Tile.Load(SysPath.Combine(path, it));
            tileObjects.Add(tile);
        }
    }

    public IEnumerable<Tile> Tiles
    {
        get
        {
            foreach (var it in tileObjects)
            {
                yield return it;
            }
        }
    }
}
