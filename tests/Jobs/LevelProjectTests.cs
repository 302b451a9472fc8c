/*
 * Loads the shipped level project from a fresh temporary data folder and checks its set count, the
 * first map's 40 by 23 size and layers, and that the Entrance and Exit entities are defined.
 */
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LevelProjectTests
{
    [Fact]
    public void ShippedProjectLoadsSetsMapsLayersAndEntities()
    {
        EngineLoop.PersistentDataPath = Directory.CreateTempSubdirectory("levelproject").FullName;
        LevelData.LoadProject();   // the one project the game loads: maps are cached by set and path for the process
        var project = LevelData.project;

        var sets = project.GetSetNames();
        Assert.True(sets.Count >= 12);
        var set = project.GetSet(Path.GetFileNameWithoutExtension(sets[0]));
        var map = set.LoadMap(set.GetMapNames()[0]);
        Assert.Equal(40, map.Width);
        Assert.Equal(23, map.Height);
        Assert.NotNull(project.LoadMap(sets[0], set.GetMapNames()[0]));
        Assert.NotEmpty(map.Layers);
        Assert.NotNull(project.GetEntityByName("Entrance"));
        Assert.NotNull(project.GetEntityByName("Exit"));
    }
}
