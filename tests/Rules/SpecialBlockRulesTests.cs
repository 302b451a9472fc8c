using System.Linq;
using UnityEngine;
using Xunit;
using static PlayTests;
using static SpecialBlockTests;

// The rules the special blocks of chapter four rest on, from the keys: bubbles, glass, slime, breaker boxes, and the
// lanterns, decorations and fake ceiling that hang in the levels.
public class SpecialBlockRulesTests
{
    [Fact]
    public void AJumpTurnsTheFireballOnlyAnImpactBreaksGlassAndGlassBallsKillUntilAWreckingBlockShattersThem()
    {
        Play.ToGame("rules-glass", 3, 0);
        var p = PlayTests.Player;
        var glass = One<GlassDoor>();
        var balls = Entities.OfType<GlassBall>().ToList();

        // A jump in the fireball turns it down onto the floor, short of the glass
        Hold(KeyCode.RightArrow, 30);
        Play.Until(() => p.state == p.states.fireball, 60, "the bubble");
        Play.Frames(8);
        Tap(KeyCode.Z);
        Play.Until(() => p.state == p.states.fromFireball, 60, "landing");
        // Right and down: the jump bent the fireball toward the floor, and the still solid glass
        // below shows it never struck it.
        Assert.Equal(new Vector2Int(1, -1), p.states.fireball.direction);
        Assert.True(At.y == 24 && Solid(glass), "on the floor at " + At);

        // Back through the bubble, up into the glass; a short jump from there drops onto a glass ball
        Hold(KeyCode.LeftArrow, 40);
        Play.Until(() => p.state == p.states.fireball, 60, "the bubble again");
        Play.Until(() => !Solid(glass), 120, "the glass");
        Tap(KeyCode.Z);
        Hold(KeyCode.RightArrow, 10);
        Play.Until(() => p.state == p.states.death, 120, "falling onto a glass ball");
        // Single throws unless exactly one ball shows blood, and that ball must still be enabled,
        // so it was not shattered.
        Assert.True(balls.Single(b => b.blood.gameObject.activeSelf).enabled);
        Assert.Equal(1, State.Current.chapter.deaths);

        // Again, landing on the falling block: it rides the player down onto two balls; they shatter, and with the
        // parent ball all its children; shards kill no more
        Play.Until(() => p.state == p.states.regular, 200, "the respawn");
        Hold(KeyCode.RightArrow, 30);
        // The door is looked up again after the respawn instead of reusing glass.
        Play.Until(() => !Solid(One<GlassDoor>()), 200, "the glass again");
        Tap(KeyCode.Z);
        Hold(KeyCode.RightArrow, 25);
        Play.Until(() => balls.All(b => !b.enabled), 150, "the falling block on the balls");
        Hold(KeyCode.LeftArrow, 60);
        Play.Frames(60);
        Assert.True(At.x < 360 && At.y == 24, "walked over the shards to " + At);
        // Still one death after walking over the shards proves they no longer kill.
        Assert.Equal(1, State.Current.chapter.deaths);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheSlimeKillsAfterItsHoldALeapOutLeavesItSpentAndADashSwingsTheLanterns()
    {
        Play.ToGame("rules-slime", 3, 1);
        var p = PlayTests.Player;
        Play.Until(() => p.state == p.states.slimed, 120, "the slime");
        // The 47 and 2 frames bracket the end of the hold, so a change to the hold time fails one
        // of the two asserts.
        Play.Frames(47);
        Assert.Equal(p.states.slimed, p.state);                          // held for 0.8 s, then it kills
        Play.Frames(2);
        Assert.Equal(p.states.death, p.state);

        // Respawned, the level's script is skipped: the hatch is open at once. A leap out of the slime falls back
        // through the spent blob onto the spikes.
        Play.Until(() => p.state == p.states.slimed, 200, "the slime again");
        Assert.Equal(1, State.Current.chapter.deaths);
        Play.Frames(8);
        Tap(KeyCode.Z);
        Play.Until(() => p.state == p.states.death, 90, "the spikes below");
        Assert.False(One<SlimeBlob>().sprite.enabled);
        Assert.Equal(2, State.Current.chapter.deaths);

        // A dash out to the left swings the lantern near it, not the far one; the blob forms again after 1.5 s
        Play.Until(() => p.state == p.states.slimed, 200, "the slime a third time");
        // Largest x first; the asserts below rely on lanterns[0] being the one near the leftward
        // dash and lanterns[1] the far one.
        var lanterns = Entities.OfType<Lantern>().OrderByDescending(l => l.transform.position.x).ToList();
        var blob = One<SlimeBlob>();
        Play.Frames(8);
        // 270 is the angle every check here takes as a lantern at rest.
        Assert.True(lanterns.All(l => l.pendulum.pivot.eulerAngles.z == 270f));
        Hold(KeyCode.LeftArrow, 40);
        Tap(KeyCode.X);
        Play.Frames(12);
        Assert.True(Mathf.Abs(lanterns[0].pendulum.pivot.eulerAngles.z - 270f) > 1f);
        Assert.Equal(270f, lanterns[1].pendulum.pivot.eulerAngles.z);
        // Frames since the dash total 90, with the blob still gone; 15 more make 105, by which it
        // must be back, bracketing the 1.5 s regrowth.
        Play.Frames(70);
        Assert.False(blob.sprite.enabled);
        Play.Frames(15);
        Assert.True(blob.sprite.enabled);
        Assert.Equal(2, State.Current.chapter.deaths);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void AJumpStraightUpIntoALanternSwingsIt()
    {
        Play.ToGame("rules-lantern", 3, 1);
        var p = PlayTests.Player;
        Play.Until(() => !PlayTests.Level.executingScript, 200, "the level's script");
        var lantern = Entities.OfType<Lantern>().OrderByDescending(l => l.transform.position.x).First();
        // The player is moved only once the level's script has finished.
        p.body.pixelPosition = new Vector2Int(448, 24);                   // on the floor under the lantern
        Play.Frames(20);
        Assert.Equal(270f, lantern.pendulum.pivot.eulerAngles.z);
        Tap(KeyCode.Z);
        Play.Frames(20);
        Assert.True(Mathf.Abs(lantern.pendulum.pivot.eulerAngles.z - 270f) > 1f);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheBrokenFakeCeilingDropsItsPartsAndWhatHangsFromItAndIsWholeAgainOnRetry()
    {
        Play.ToGame("rules-ceiling", 3, 3);
        var ceiling = FakeCeiling.instance;
        var parts = ceiling.GetComponentsInChildren<FakeCeilingPart>(true);
        var lantern = One<Lantern>();
        var hanging = Entities.Where(e => e.parent == ceiling).ToList();
        Assert.Equal(2, hanging.Count);
        ceiling.Break(false);                                             // as the mine boss breaks through
        Play.Frames(40);
        Assert.NotEqual(270f, lantern.pendulum.pivot.eulerAngles.z);      // shaken after half a second
        Assert.True(hanging.All(e => e.transform.position.y < 2.56f));  // sinking
        Play.Frames(40);
        Assert.True(hanging.All(e => !e.gameObject.activeSelf));         // gone a second after they started
        Play.Frames(40);
        Assert.True(parts.All(q => !q.gameObject.activeSelf));           // fallen through the floor
        Tap(KeyCode.R);
        // Until, not a fixed count, because the retry's length is not pinned; 150 frames is the
        // limit.
        Play.Until(() => parts.All(q => q.gameObject.activeSelf), 150, "the retry");
        Assert.True(hanging.All(e => e.gameObject.activeSelf && e.sprite.color == Color.white));
        Assert.Empty(Play.Errors);
    }
}
