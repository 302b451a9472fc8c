using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Miremex;
using TELMEVIO;
using UnityEngine;
using Xunit;
using static PlayTests;

// J9, special blocks, playing chapter four from the keys: a bubble flings the player through glass, a hatch drops
// it into slime, a monster door opens once its drone is gone, breaker boxes end a level under a flash.
public class SpecialBlockTests
{
    /// <summary>
    /// Reads the level manager's private "entities" field by reflection; if the field is renamed,
    /// GetField returns null and every helper here throws.
    /// </summary>
    internal static List<EntityBase> Entities => (List<EntityBase>)typeof(LevelManager).GetField("entities", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Lm);
    internal static LevelManager Lm => PlayTests.Level;
    /// <summary>
    /// Single throws on none or on more than one, so each level used here must hold exactly one
    /// entity of the asked type.
    /// </summary>
    internal static T One<T>() where T : EntityBase => Entities.OfType<T>().Single();
    /// <summary>
    /// A block counts as solid while its Body component is enabled.
    /// </summary>
    internal static bool Solid(Component c) => c.GetComponent<Body>().enabled;

    [Fact]
    public void TheBubbleFlingsThePlayerThroughTheGlassAndTheHatchDropsItIntoTheSlime()
    {
        Play.ToGame("j9-bubble", 3, 0);
        var p = PlayTests.Player;
        var glass = One<GlassDoor>();
        Hold(KeyCode.RightArrow, 30);
        Play.Until(() => p.state == p.states.fireball, 60, "the bubble");
        Play.Frames(10);
        // Sampled after ten frames of flight so the launch has settled; 30 pixels on each axis
        // over ten frames is 3 a frame.
        var from = At;
        Play.Frames(10);
        Assert.Equal(new Vector2Int(30, 30), At - from);                 // up and to the right, diagonally
        Play.Until(() => p.state == p.states.fromFireball, 120, "hitting the glass");
        Assert.False(Solid(glass));                                       // the impact broke it
        // The player stops with its right edge at 312, the glass's left edge.
        Assert.Equal(312, p.body.boundingBox.right);                      // where the glass began
        Tap(KeyCode.Z);
        Hold(KeyCode.RightArrow, 100);
        Play.Until(() => Lm.levelIndex == 1, 100, "the exit beyond the glass");

        // Level 2 morphs in: what hangs from the ceiling waits for its tile, the spikes rise from theirs; the hatch
        // under the player opens, the slime catches it above the spikes and holds it
        var deco = Entities.Single(e => e.name.StartsWith("Decoration"));
        var drifter = Entities.Single(e => e.GetComponent<SpriteDrifter>());
        var spikes = Resources.FindObjectsOfTypeAll<Spike>().Where(s => s.gameObject.activeInHierarchy).ToList();
        Assert.Equal(0f, deco.sprite.color.a);
        // All five active spikes must be following a tile before they rise.
        Assert.True(spikes.Count == 5 && spikes.All(s => s.follow != null));
        var hatch = One<Hatch>();
        Assert.True(Solid(hatch));
        Play.Until(() => !Solid(hatch), 90, "the hatch opening");
        Play.Until(() => p.state == p.states.slimed, 60, "the slime");
        Play.Frames(10);
        var blob = One<SlimeBlob>();
        // The player is held 18 pixels below the blob's centre.
        Assert.Equal(new Vector2Int(584, 64 - 18), At);                  // held at the blob's centre (584, 64)
        Hold(KeyCode.LeftArrow, 200);
        Tap(KeyCode.X);
        Play.Until(() => p.state == p.states.regular, 5, "dashing out");
        Assert.False(blob.sprite.enabled);
        // Each spike ends 0.16 units above the tile it follows, within 0.005.
        Assert.True(spikes.All(s => Mathf.Abs(s.transform.position.y - s.follow.transform.position.y - 0.16f) < 0.005f));
        Play.Until(() => Lm.levelIndex == 2, 200, "the exit");
        // The decoration has faded fully in, to two decimal places.
        Assert.Equal(1f, deco.sprite.color.a, 2);
        Assert.NotEqual(Vector3.zero, drifter.sprite.transform.localPosition);
        // No deaths: the slime caught the player before the spikes.
        Assert.Equal(0, State.Current.chapter.deaths);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheDoorOpensWithItsDroneGoneAndTheLastBreakerBoxFlashesAndEndsTheLevel()
    {
        Play.ToGame("j9-breaker", 3, 2);
        var p = PlayTests.Player;
        var door = One<MonsterDoor>();
        var bridge = One<TemporaryPlatform>();
        var plug = One<Placeholder>();
        var boxes = Entities.OfType<BreakerBox>().ToList();
        var drone = One<SimpleDrone>();
        Assert.False(plug.gameObject.activeSelf);                         // hidden by the level's script, as is the exit
        Assert.False(Lm.goal.gameObject.activeSelf);

        // Over the temporary bridge, a dash through the drone; then its door opens
        Hold(KeyCode.RightArrow, 600);
        Play.Until(() => At.x >= 150, 60, "the drone");
        Assert.Equal(24, door.GetComponent<Body>().boundingBox.bottom);  // still shut while the drone lives
        Assert.True(bridge.gameObject.activeSelf);
        Tap(KeyCode.X);
        Play.Until(() => !drone.gameObject.activeSelf, 20, "breaking the drone");
        Play.Until(() => !door.gameObject.activeSelf, 60, "the monster door opening");
        Play.Until(() => At.x >= 330, 60, "before the first box");
        Tap(KeyCode.X);
        Play.Until(() => boxes[0].broken, 20, "breaking the first box");
        Assert.Equal(p.states.regular.modifiers.breakerBounce, p.states.regular.modifier);
        Assert.Equal(0f, ForegroundFlash.instance.sprite.color.a);
        Assert.True(bridge.gameObject.activeSelf);
        Play.Until(() => At.x >= 460 && p.states.regular.grounded, 200, "before the second box");
        Tap(KeyCode.X);
        Play.Until(() => boxes[1].broken, 20, "breaking the second box");
        Assert.True(ForegroundFlash.instance.sprite.color.a > 0.4f);
        Assert.True(plug.gameObject.activeSelf);
        Play.Until(() => Lm.levelIndex == 3, 3, "the next level");
        Assert.False(bridge.gameObject.activeSelf);

        // Level 4: over the boxes to the exit, which ends the chapter
        Play.Until(() => State.Current.chapters[3].timesCompleted == 1, 200, "the chapter's end");
        Assert.Empty(Play.Errors);
    }
}
