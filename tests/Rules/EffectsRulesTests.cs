/*
 * Builds lighting scenes by hand, and also loads a level, to check LightsOut's geometry: which box
 * edges a LightSource turns into shadow points, and how a level's tiles register edge surfaces
 * with the LightingManager. Light creates a sprite-backed source tied to a manager. Project runs
 * LightProjector over the manager's lights and reads that one light's points through
 * EffectsTests.Shadows. Blood visibility under theme and setting is checked on a loaded level.
 * BloodManager's ShowSplatters and Curver's GetLengths are reached by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LightsOut;
using Miremex;
using UnityEngine;
using Xunit;
using static BossTests;

// LightsOut's rules: the shadow a light projects from a box's edges, and the surfaces a level's tiles set up.
public class EffectsRulesTests
{
    // A light of radius 0.64 at the given place, listed with the manager as the scene holds it.
    static LightSource Light(LightingManager manager, float x, float y)
    {
        // The object is switched on only after sprite, mask, position and manager are set.
        // Deactivating it later takes it off the manager's list, as the first test checks.
        var light = Host.Scenes.Add<LightSource>("Light", null, false);
        light.sprite = Host.Scenes.Add<SpriteRenderer>("Sprite", light.transform);
        // A 128-pixel square at 100 pixels per unit spans 1.28 units, so half of it, 0.64, is the
        // reach named above.
        light.sprite.sprite = Sprite.Create(null, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
        light.mask = Host.Scenes.Add<SpriteRenderer>("Mask", light.transform);
        light.transform.position = new Vector3(x, y, 0);
        light.Manager = manager;
        light.gameObject.SetActive(true);
        return light;
    }

    static List<Vector2> Project(LightingManager manager, LightSource light)
    {
        // ProjectLights recomputes every light the manager holds, so each call reflects the
        // light's current position and downward flag.
        LightProjector.ProjectLights(manager);
        return EffectsTests.Shadows(light);
    }

    [Fact]
    public void ALightCastsOneQuadFromEachBoxEdgeFacingItWithinItsReachAndADownwardLightNoneAboveIt()
    {
        Play.Boot("fx-box", "Demo");
        var manager = Host.Scenes.Add<LightingManager>("Lighting");
        var setup = Host.Scenes.Add<SetupSurfaces>("Box");                // a box 0.32 wide at (1, 0), edges clockwise
        setup.manager = manager;
        var corners = new[] { new Vector2(1, 0), new Vector2(1, 0.32f), new Vector2(1.32f, 0.32f), new Vector2(1.32f, 0) };
        for (int i = 0; i < 4; i++)
            setup.surfaces.Add(new SetupSurfaces.Surface { t1 = Host.Scenes.Go("P").transform, t2 = Host.Scenes.Go("P").transform });
        for (int i = 0; i < 4; i++)
            setup.surfaces[i].t1.localPosition = setup.surfaces[(i + 3) % 4].t2.localPosition = corners[i];
        // One frame lets SetupSurfaces hand the edges to the manager's areas.
        Play.Frames(1);
        Assert.Contains(manager.GetAreaAt(0, 0, false).Surfaces, s => s.P1 == corners[0]);   // on the areas' border: in both
        // The area at (1,0) holds all four edges.
        Assert.Equal(4, manager.GetAreaAt(1, 0, false).Surfaces.Count);

        var light = Light(manager, 0.7f, 0.6f);                           // above left: the left and top edges
        Assert.Single(EffectsTests.Lights(manager));
        // (0.7,0.6) lies left of x=1 and above y=0.32, so only the left and top edges face it.
        // Each edge adds its two endpoints, giving four points.
        Assert.Equal(new[] { corners[0], corners[1], corners[1], corners[2] }, Project(manager, light));
        light.transform.position = new Vector3(1.16f, -0.3f, 0);         // below: the bottom edge
        // Beneath the box only the bottom edge faces the light, and it is listed in its own
        // direction, from (1.32,0) to (1,0).
        Assert.Equal(new[] { corners[3], corners[0] }, Project(manager, light));
        light.downward = true;
        Assert.Empty(Project(manager, light));
        light.downward = false;
        light.transform.position = new Vector3(0.2f, -0.5f, 0);         // both ends out of reach
        // The nearest corner, (1,0), is about 0.94 from (0.2,-0.5), beyond the 0.64 reach.
        Assert.Empty(Project(manager, light));
        // With nothing cast, every mesh vertex stays at zero.
        Assert.All(light.mesh.vertices, v => Assert.Equal(Vector3.zero, v));
        light.gameObject.SetActive(false);
        Assert.Empty(EffectsTests.Lights(manager));
    }

    [Fact]
    public void EveryTileOfALevelSetsUpItsFourEdgesFacingOutAndTheTilesLeavingTakeThemAlong()
    {
        Play.ToGame("fx-tiles", 0, 0);
        var lm = PlayTests.Level;
        // The same list object is kept for both checks, so Check(1) sees it after the old level's
        // tiles have gone.
        var surfaces = F<List<LightingManager.Surface>>(lm.lightingManager, "dynamicSurfaces");
        void Check(int level)
        {
            var tiles = F<List<TileRenderer>>(lm, "tiles");
            // The tile count equals the sum over every layer of the level's data, so each tile is
            // built exactly once.
            Assert.Equal(LevelData.chapters[0].mode.levels[level].layers.Sum(l => l.tiles.Count), tiles.Count);
            // Exactly four surfaces per tile. Any leftovers from the previous level would break
            // this equality.
            Assert.Equal(4 * tiles.Count, surfaces.Count);
            foreach (var tile in tiles)
            {
                var edges = F<LightingManager.Surface[]>(tile, "surfaces");
                // Grid position times the 0.16 tile size gives a point inside the tile; grid (3,2)
                // gives (0.48,0.32).
                Vector2 c = (Vector2)F<Vector2Int>(tile, "gridPosition") * 0.16f;
                for (int i = 0; i < 4; i++)
                {
                    var e = edges[i];
                    Assert.Contains(e, surfaces);
                    Assert.Equal(edges[(i + 3) % 4].P2, e.P1);            // a closed square, 0.16 a side
                    Assert.Equal(0.16f, Vector2.Distance(e.P1, e.P2), 4);
                    Vector2 mid = (e.P1 + e.P2) / 2;
                    // Both sides are tested. The inner point is on the wrong side, and a point
                    // pushed 10% further out from the edge's midpoint is on the right side, so
                    // every edge faces out.
                    Assert.False(ProjectionHelpers.IsCorrectSideOfSurface(c, e));              // lit from outside only
                    Assert.True(ProjectionHelpers.IsCorrectSideOfSurface(mid + (mid - c) * 0.1f, e));
                }
            }
        }
        Check(0);
        PlayTests.Hold(KeyCode.RightArrow, 300);
        Play.Until(() => lm.levelIndex == 1, 300, "the next level");
        // Check waits until no tile is still returning, so the surface count holds only the new
        // level's tiles.
        Play.Until(() => F<List<TileRenderer>>(lm, "returningTiles").Count == 0, 300, "the old tiles gone");
        Play.Frames(60);
        Check(1);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void BloodSplattersShowOnlyWhileTheSettingAndTheLevelsThemeAllowIt()
    {
        Play.ToGame("rules-blood", 0, 0);
        var blood = BloodManager.instance;
        var theme = ThemeManager.instance.GetTheme(ThemeManager.instance.GetThemeIndex());
        theme.showBlood = false;                                          // a theme that hides blood
        Play.Frames(1);
        // The new splatter is created hidden because the theme forbids blood. Re-enabling the
        // theme shows it after one frame.
        blood.AddSplatter(new State.BloodSplatter { position = new Vector2(1f, 1f) }, 1);
        Assert.False(blood.splatters.Last().enabled);
        theme.showBlood = true;
        Play.Frames(1);
        Assert.True(blood.splatters.Last().enabled);

        // Shown with the setting off, then the setting back on before the next frame: the splatters come back
        State.Current.AddBloodSplatter(new Vector2(1f, 1f));
        UserSettings.blood = false;
        // ShowSplatters is private and is invoked while the setting is off. The next frame must
        // then notice the setting back on and re-enable every splatter.
        typeof(BloodManager).GetMethod("ShowSplatters", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(blood, null);
        UserSettings.blood = true;
        Play.Frames(1);
        Assert.All(blood.splatters, s => Assert.True(s.enabled));
    }

    [Fact]
    public void CurveLengthsRunFromTheFirstPointToTheLast()
    {
        var getLengths = typeof(Curver).GetMethod("GetLengths", BindingFlags.NonPublic | BindingFlags.Static);
        var lengths = (List<float>)getLengths.Invoke(null, new object[] { new List<Vector2> { new Vector2(0f, 0f), new Vector2(3f, 4f), new Vector2(3f, 5f) } });
        // The lengths are cumulative: 0 at the first point, 5 to (3,4) by the 3-4-5 triangle, then
        // 1 more to (3,5), giving 6.
        Assert.Equal(new[] { 0f, 5f, 6f }, lengths);
    }
}
