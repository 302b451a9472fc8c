using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LightsOut;
using Miremex;
using UnityEngine;
using Xunit;

// J23, the effects of a running level: lights and shadows, fog, hair, dust, impacts, trails, flashes, theme colours.
public class EffectsTests
{
    static LevelManager Lm => PlayTests.Level;
    /// <summary>
    /// The map of the current level in chapter 0's mode. This only holds while chapter 0 is being
    /// played.
    /// </summary>
    static Level Map => LevelData.chapters[0].mode.levels[Lm.levelIndex];
    /// <summary>
    /// FindObjectsOfTypeAll includes inactive impacts, so only the active ones are counted.
    /// </summary>
    static IEnumerable<Impact> Impacts() => Resources.FindObjectsOfTypeAll<Impact>().Where(i => i.gameObject.activeSelf);
    internal static List<LightSource> Lights(LightingManager m) => (List<LightSource>)typeof(LightingManager).GetField("lightSources", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);

    // The shadow quads a light's mesh holds: each runs along a lit edge (from a corner, light on its left) and out
    // along the light's rays, as far as 100 times its radius. Returns the edges' corners.
    internal static List<Vector2> Shadows(LightSource light)
    {
        // Each shadow takes four vertices: the edge corners at 0 and 3, their far ends at 1 and 2.
        // The list ends at the first zero vertex or at the end of the buffer.
        var v = light.mesh.vertices;
        var corners = new List<Vector2>();
        Vector2 at = light.transform.position;
        for (int i = 0; i + 3 < v.Length && v[i] != Vector3.zero; i += 4)
        {
            Vector2 a = v[i], b = v[i + 3];
            // The cross product of edge and light is positive only when the light lies to the left
            // of a→b.
            Assert.True((b.x - a.x) * (at.y - a.y) - (b.y - a.y) * (at.x - a.x) > 0, "lit side of " + a + b);
            // The far end is the corner pushed out from the light to 100 radii.
            Assert.True(Vector2.Distance(at + (a - at).normalized * light.radius * 100, v[i + 1]) < 0.01f);
            Assert.True(Vector2.Distance(at + (b - at).normalized * light.radius * 100, v[i + 2]) < 0.01f);
            corners.Add(a);
            corners.Add(b);
        }
        return corners;
    }

    [Fact]
    public void LightsShadowsFogHairAndThemeColoursFollowThePlayerAndTheLevel()
    {
        Play.ToGame("j23-level", 0, 0);
        var p = PlayTests.Player;
        var lighting = Lm.lightingManager;
        var buffer = lighting.GetComponentInChildren<Buffer>();
        Play.Frames(10);
        Assert.Equal((640, 360), (buffer.Camera.targetTexture.width, buffer.Camera.targetTexture.height));
        Assert.Equal(new Vector2(640, 360), buffer.lightbufferSprite.sprite.rect.size);
        // Worked: 1.84 * 200 / 360 = 368 / 360 ≈ 1.0222, checked to 4 places.
        Assert.Equal(1.84f * 200 / 360, buffer.lightbufferSprite.transform.localScale.x, 4);
        Assert.Equal(1, Lights(lighting).Count(l => l == p.lightSource)); // listed once
        var corners = Shadows(p.lightSource);                             // the tiles' edges within its reach
        Assert.True(corners.Count >= 6);
        // Every corner lies within 0.8 (0.64 + 0.16) of the player.
        Assert.All(corners, c => Assert.InRange(Vector2.Distance(c, p.transform.position), 0f, 0.64f + 0.16f));

        // Home: no colour grading, warm light, the fog over the floor
        var home = ThemeManager.instance.GetTheme(Level.Theme.Home);
        var one = ThemeManager.instance.GetTheme(Level.Theme.Chapter1);
        var fog = FogManager.instance.particles;
        Assert.False(CameraManager.instance.lutEffect.enabled);
        Assert.Equal(home.lightColor.b, p.lightSource.sprite.color.b);
        Assert.True(fog.gameObject.activeSelf);
        Assert.Same(Map.fogMesh, fog.shape.mesh);
        // Emission is the map's fog amount times 0.65, so an amount of 10 gives 6.5 a second.
        Assert.Equal(Map.fogAmount * 0.65f, fog.emission.rateOverTime.constant);

        // The hair hangs behind the head, turning with the player
        PlayTests.Hold(KeyCode.LeftArrow, 20);
        Play.Frames(40);
        // After turning left, every hair part sits 0.1 to 0.2 to the right of the player.
        Assert.All(Resources.FindObjectsOfTypeAll<HairPart>(), h => Assert.InRange(h.transform.position.x - p.transform.position.x, 0.1f, 0.2f));
        Assert.InRange(p.hair.mesh.vertices.Average(v => v.x) - p.transform.position.x, 0.01f, 0.15f);

        // A jump to the right raises dust where the player takes off and again where it lands
        var dust = p.dust.dustParticles;
        Assert.False(dust.isPlaying);
        PlayTests.Hold(KeyCode.RightArrow, 30);
        PlayTests.Tap(KeyCode.Z);
        Play.Until(() => !p.states.regular.grounded, 5, "the jump");
        var takeoff = dust.transform.position;
        Assert.True(dust.isPlaying && takeoff.x <= p.transform.position.x && takeoff.y < p.transform.position.y);
        Play.Until(() => p.states.regular.grounded, 60, "landing");
        // On landing the dust moves to the player, right of where it took off.
        Assert.Equal(p.transform.position, dust.transform.position);
        Assert.True(dust.transform.position.x > takeoff.x + 0.1f);

        // Chapter one: its LUT grades the picture; light, fog and overlay take its colours
        PlayTests.Hold(KeyCode.RightArrow, 400);
        Play.Until(() => Lm.levelIndex == 1, 400, "the next level");
        Play.Frames(60);
        // Chapter one's LUT is enabled and blended in fully.
        Assert.Equal((true, one.lut, 1f), (CameraManager.instance.lutEffect.enabled, CameraManager.instance.lutEffect.LutTexture, CameraManager.instance.lutEffect.Blend));
        Assert.Equal(one.lightColor.b, p.lightSource.sprite.color.b);
        Assert.Equal(one.fogColor, fog.main.startColor.color);
        Assert.Equal(one.overlayGradient.colorBottom.a, OverlayGraient.instance.gradientComponent.colorBottom.a, 3);
        Assert.All(ThemeManager.instance.letterboxes, l => Assert.Equal(Color.black, l.color));
        Assert.Same(Map.fogMesh, fog.shape.mesh);
        Assert.NotEmpty(Shadows(p.lightSource));
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ADashLeavesAShockwaveAndATrailImpactsSpawnAtTheHitSideAndAFlashLeadsToTheNextLevel()
    {
        Play.ToGame("j23-dash", 0, 2);
        var p = PlayTests.Player;
        var trail = MultiSpriteTrail.instance;
        trail.Trail(p.GetComponent<SpriteRenderer>(), 2, true);           // as a bullet is trailed
        PlayTests.Hold(KeyCode.RightArrow, 30);
        PlayTests.Tap(KeyCode.X, 10);
        Play.Until(() => p.states.regular.modifier == p.states.regular.modifiers.dash, 20, "dashing");
        var shock = ShockwaveManager.instance.shockwaves[0];
        Assert.Equal((true, p.transform.position.y), (shock.isPlaying, shock.transform.position.y));
        Assert.True(p.dashParticles.gameObject.activeSelf && p.dashParticles.isPlaying);
        var swapper = p.GetComponent<ColorSwapper>();                     // the hair flashes as the dash comes back
        // The flash material lasts a single frame before the normal hair comes back.
        Play.Until(() => swapper.hairRenderer.sharedMaterial == swapper.materialHairFlash, 90, "the dash back");
        Play.Frames(1);
        Assert.Same(swapper.materialHair, swapper.hairRenderer.sharedMaterial);
        Play.Frames(4);
        var sprites = trail.GetComponentsInChildren<MultiSpriteTrail.MultiSpriteTrailSprite>();
        Assert.True(sprites.Length >= 3);
        Assert.All(sprites, s => Assert.True(s.transform.position.x <= p.transform.position.x && s.sprite.color.a <= 0.7f));
        var fading = sprites.OrderBy(s => s.transform.position.x).Select(s => s.sprite.color.a).ToArray();
        // Ordered by x, the alphas must already rise: the nearer the player, the stronger.
        Assert.Equal(fading.OrderBy(a => a), fading);                     // the older, the fainter
        // Clearing the trail data stops new sprites, and the old ones are gone within 60 frames.
        trail.trailData.Clear();
        Play.Frames(60);
        Assert.Empty(trail.GetComponentsInChildren<MultiSpriteTrail.MultiSpriteTrailSprite>());

        // An impact under the player: along its bottom edge, its width of dust, debris; gone after 8 s
        ImpactManager.instance.Impact(p.body, ImpactManager.Side.Bottom, true);
        var impact = Impacts().Single();
        Assert.Equal(p.body.position, (Vector2)impact.transform.position);
        // A bottom impact takes the body's size: dust 0.16 wide, radius 0.08, with debris.
        Assert.Equal((0.16f, 0.08f, true), (impact.particles1.shape.scale.x, impact.particles2.shape.radius, impact.debris.activeSelf));
        ImpactManager.instance.Impact(p.body, ImpactManager.Side.Left);
        // A left-side impact is turned to 270 degrees.
        Assert.Equal(270f, Impacts().Single(i => i != impact).transform.eulerAngles.z, 3);
        // 8 seconds at 60 frames, plus one, is 481 frames.
        Play.Frames(8 * 60 + 1);
        Assert.Empty(Impacts());

        // The flash fades in, moves on to the next level and fades out
        FlashTransition.Show(false, Color.white);
        Play.Until(() => Lm.levelIndex == 3, 120, "the next level");
        // The flash is full white when the level switches.
        Assert.Equal(1f, FlashTransition.instance.alpha);
        Play.Until(() => !FlashTransition.instance.gameObject.activeSelf, 120, "the flash gone");
        Assert.Empty(Play.Errors);
    }
}
