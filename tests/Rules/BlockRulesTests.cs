/*
 * Checks the timing and movement rules of moving, crumbling, falling, notice, shoot, fragile-rail,
 * deflector and outline-less blocks, and of belts. Each check plays a set level of chapter index 2
 * or 9 and reads body pixel positions frame by frame. FramesUntil counts how long a condition took
 * to become true. BodyOf, Walk, Hold and Tap come from the statically imported BlockTests and
 * PlayTests. Each test starts its level with Play.ToGame, and some load a second level partway
 * through, so each step depends only on the layout of the level loaded last.
 */
using System;
using TELMEVIO;
using UnityEngine;
using Xunit;
using static BlockTests;
using static PlayTests;

// The rules the J9 blocks rest on, in the levels of chapter three and its hard mode (chapter index 9), from the keys.
public class BlockRulesTests
{
    static int FramesUntil(Func<bool> done, int max, string what)
    {
        int n = 0;
        // n counts the predicate's evaluations. One is subtracted so the evaluation that finally
        // returns true is not counted.
        Play.Until(() => { n++; return done(); }, max, what);
        return n - 1;
    }

    [Fact]
    public void AMovingBlockEasesInAndOutOfEachLegOfItsCycleAndBeltsMoveOnlyAStandingPlayer()
    {
        Play.ToGame("rules-path", 2, 0);
        var lm = PlayTests.Level;
        var block = BodyOf<MovingBlock>();
        Assert.Equal(6f, lm.cycleLength);                                      // the map's CycleLength: 3 s a leg
        Play.Until(() => lm.cycleTimer >= 0.75f, 60);
        // The leg runs from x 184 to 408, 224 pixels. At 0.75 s the block is 12 to 18 of those
        // pixels along.
        Assert.InRange(block.pixelPosition.x, 196, 202);                       // a quarter of the way in time, 7% in distance
        Play.Until(() => lm.cycleTimer >= 2.25f, 120);
        // At 2.25 s it is 12 to 18 pixels short of 408, which mirrors the start of the leg.
        Assert.InRange(block.pixelPosition.x, 390, 396);
        Play.Until(() => lm.cycleTimer >= 3f, 60);
        Assert.Equal(408, block.pixelPosition.x);
        Play.Until(() => lm.cycleTimer >= 6f, 200);                            // a new cycle: back where it started
        Assert.Equal(184, block.pixelPosition.x);

        Play.ToGame("rules-belt", 9, 0);                                       // a belt running left under a walk to the right
        var p = PlayTests.Player;
        Walk(KeyCode.RightArrow, () => At.x >= 100, 30, "on the belt");
        int x = At.x;
        // The always-false condition makes Walk run its full 10 frames.
        Walk(KeyCode.RightArrow, () => false, 10);
        Assert.Equal(x + 30, At.x);                                             // 4 a frame walking, 1 back
        Play.Frames(10);
        x = At.x;
        Play.Frames(10);
        Assert.Equal(x - 10, At.x);                                             // standing: carried left
        Tap(KeyCode.Z);
        Play.Frames(4);
        x = At.x;
        Play.Frames(10);
        // Four frames after the jump the player is airborne, so the next 10 frames show no carry
        // from the belt.
        Assert.False(p.states.regular.grounded);
        Assert.Equal(x, At.x);                                                  // not in the air
    }

    [Fact]
    public void ACrumblingBlockHoldsUntilLeftThenDropsAfterItsRumbleAFallingBlockGoesOnceHungFromAndStopsOnTheGround()
    {
        Play.ToGame("rules-crumble", 2, 1);
        var crumbling = BodyOf<CrumblingBlock>();
        Walk(KeyCode.LeftArrow, () => At.x <= 440, 60, "on the crumbling block");
        Play.Frames(120);
        // After 120 frames with the player standing on it, the block has not moved from y 16.
        Assert.Equal(16, crumbling.pixelPosition.y);
        Walk(KeyCode.RightArrow, () => At.x >= 480, 30, "back on the floor");
        // The count starts once the player is back on the floor, so the rumble is timed from
        // leaving the block.
        Assert.InRange(FramesUntil(() => crumbling.pixelPosition.y < 16, 60, "the drop"), 36, 42);   // 0.6 s of rumble
        Play.Until(() => !crumbling.gameObject.activeSelf, 200, "the block gone below the level");

        Play.ToGame("rules-falling", 9, 1);
        var p = PlayTests.Player;
        var falling = BodyOf<FallingBlock>();
        Walk(KeyCode.LeftArrow, () => p.state == p.states.hanging, 150, "hanging from the falling block");
        // The hang frame is kept because the rumble is timed from it, not from the climb that
        // follows.
        int hung = Time.frameCount;
        Walk(KeyCode.LeftArrow, () => At.y == 56 && p.states.regular.grounded, 40, "climbed onto it");
        Play.Until(() => falling.pixelPosition.y < 48, 40, "the fall");
        Assert.InRange(Time.frameCount - hung, 25, 30);                          // 0.42 s of rumble from the hang
        Play.Until(() => falling.pixelPosition.y == 32, 30, "on the ground");
        Play.Frames(60);
        Assert.Equal(32, falling.pixelPosition.y);                               // it stays where it landed
        // The block rests at y 32 and the player stands on it at 40.
        Assert.Equal(40, At.y);                                                  // with the player on it
    }

    [Fact]
    public void ANoticeBlockSlamsOnlyAtAPlayerInSightAndCrushesOneInItsWay()
    {
        Play.ToGame("rules-notice", 9, 0);
        var p = PlayTests.Player;
        // Picks the left-facing notice block among those in the level.
        var thwomp = Array.Find(PlayTests.Level.entityContainer.GetComponentsInChildren<NoticeBlock>(), n => n.direction == NoticeBlock.Direction.Left).GetComponent<Body>();
        Walk(KeyCode.RightArrow, () => p.states.regular.pushing && At.x > 300, 160, "at the pillar");
        Play.Frames(60);
        Assert.Equal(552, thwomp.pixelPosition.x);                               // the pillar hides the player
        // The jump lifts the player above the pillar and into the block's sight.
        Tap(KeyCode.Z);
        Hold(KeyCode.RightArrow, 30);
        Play.Until(() => thwomp.pixelPosition.x < 552, 60, "the notice block coming");
        Play.Until(() => p.state == p.states.death, 60, "crushed against the pillar");
        Play.Until(() => thwomp.pixelPosition.x == 408, 30, "the notice block at the pillar");
        // The block stops at 408, against the pillar, and one death is counted.
        Assert.Equal(1, State.Current.chapter.deaths);
    }

    [Fact]
    public void AShootBoxMovesOnlyWhenDashedIntoAndTurnsBackAtTheWall()
    {
        Play.ToGame("rules-shoot", 2, 3);
        var p = PlayTests.Player;
        var shoot = UnityEngine.Object.FindObjectOfType<ShootBox>();
        var box = shoot.GetComponent<Body>();
        Hold(KeyCode.LeftArrow, 60);
        Play.Until(() => p.state == p.states.reappearing, 120, "through the teleporter");
        Walk(KeyCode.LeftArrow, () => p.states.regular.pushing, 60, "against the shoot box");
        Hold(KeyCode.LeftArrow, 30);
        Play.Frames(40);
        Assert.Equal(232, box.pixelPosition.x);                                  // walking into it does nothing
        Walk(KeyCode.RightArrow, () => At.x >= 280, 30, "back off");
        // Left is tapped before the dash, so the dash heads toward the box.
        Tap(KeyCode.LeftArrow);
        Play.Frames(10);
        Tap(KeyCode.X);
        // The wait ends on either sign of the hit: the box moving, or the far arrow starting to
        // show.
        Play.Until(() => box.pixelPosition.x < 232 || shoot.arrow.arrowRight.color.a > 0.01f, 20, "the shoot box hit");
        Assert.InRange(shoot.arrow.arrowRight.color.a, 0.2f, 0.3f);              // the far arrow fades in from clear
        Play.Until(() => box.pixelPosition.x == 88, 120, "the shoot box at the wall");
        Assert.Equal(ShootBox.Direction.Right, shoot.direction);                 // turned back for the next hit
    }

    [Fact]
    public void AFragileRailBreaksAfterItsHoldADeflectorWaitsItsDelayAtItsPathsEndAndComesBack()
    {
        Play.ToGame("rules-fragile", 9, 0);
        var p = PlayTests.Player;
        Tap(KeyCode.Z);
        Play.Until(() => p.state == p.states.railHanging, 60, "hanging from the rail");
        Assert.InRange(FramesUntil(() => p.state != p.states.railHanging, 60, "the rail breaking"), 43, 46);   // 0.75 s
        Play.Until(() => p.states.regular.grounded, 60, "down on the floor");
        Tap(KeyCode.Z);
        // For 50 frames after another jump, the player never hangs from the broken rail.
        for (int i = 0; i < 50; i++, Play.Frames(1))
            Assert.False(p.state == p.states.railHanging, "a broken rail holds no more");

        // Each tuple holds the chapter index, the level, the top y of the deflector's path and its
        // expected wait in frames. The two maps are walked in opposite directions.
        foreach (var (chapter, level, top, wait) in new[] { (2, 2, 112, 96), (9, 1, 80, 60) })
        {
            Play.ToGame("rules-deflector", chapter, level);
            var lift = BodyOf<Deflector>();
            int start = lift.pixelPosition.y;
            var key = chapter == 2 ? KeyCode.RightArrow : KeyCode.LeftArrow;
            Walk(key, () => lift.pixelPosition.y > start, 200, "the deflector moving");
            Play.Until(() => lift.pixelPosition.y == top, 60, "at its path's end");
            // The measured wait may be off by 2 frames either way.
            Assert.InRange(FramesUntil(() => lift.pixelPosition.y < top, 120, "going back"), wait - 2, wait + 2);   // 1.6 s, or DelayOverride
            Play.Until(() => lift.pixelPosition.y == start, 60, "back");
        }
    }

    [Fact]
    public void ABlockMadeWithoutAnOutlineTurnsSolidAgainAfterGivingWay()
    {
        Play.ToGame("rules-outline", 2, 0);
        var block = UnityEngine.Object.FindObjectOfType<MovingBlock>();
        block.outline = null;                                                    // as Prepare leaves it without an outline sprite
        block.NegateSquish();                                                    // as it gives way to a player it would crush
        Assert.Equal(Body.Types.Actor, block.GetComponent<Body>().type);
        Play.Frames(2);
        // While it gives way the body is an Actor, and two frames later it is Solid again, even
        // with no outline to restore.
        Assert.Equal(Body.Types.Solid, block.GetComponent<Body>().type);
        Assert.Empty(Play.Errors);
    }
}
