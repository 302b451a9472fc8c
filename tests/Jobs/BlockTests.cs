/*
 * Plays three chapter-three levels from the keys. Each test finds a block's Body through its
 * component, steers the player with held or tapped keys until a position or state holds, and
 * asserts positions in whole pixels. The levels are chained: later steps start from where earlier
 * ones left the player, so a change in one block's timing moves every check after it.
 */
using System;
using TELMEVIO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static PlayTests;

// J9 through chapter three from the keys: moving, conveyor and jump-through blocks; crumbling and falling blocks and
// the spring; the notice block, the deflector lift, the teleporter and the shoot box that fills its target.
public class BlockTests
{
    /// <summary>
    /// Finds one object of type T in the scene and returns the Body on its GameObject. This assumes
    /// the level holds a single block of that kind.
    /// </summary>
    internal static Body BodyOf<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>().GetComponent<Body>();

    // Holds a key frame by frame until the condition holds (or for max frames when nothing is waited for).
    internal static void Walk(KeyCode key, Func<bool> until, int max, string what = null)
    {
        // The condition is checked before each press, so Walk presses nothing if it already holds.
        // Each pass queues the key for the next frame only and runs that one frame, so the key is
        // held exactly as many frames as the loop runs.
        for (int i = 0; i < max && !until(); i++) { EngineLoop.PressKey(key, Time.frameCount + 1, 1); Play.Frames(1); }
        // With no message, running out of frames is not a failure, so Walk also works as a
        // fixed-length hold.
        if (what != null) Assert.True(until(), what);
    }

    [Fact]
    public void TheMovingBlockCarriesThePlayerOverThePitTheBeltPushesItAndTheBridgeHoldsItFromAbove()
    {
        Play.ToGame("j9-ride", 2, 0);
        var p = PlayTests.Player;
        var block = BodyOf<MovingBlock>();
        Walk(KeyCode.RightArrow, () => At.x >= 190, 60, "on the moving block");
        Play.Frames(10);
        // The offset is taken after ten frames of settling. It matches again at the far side only
        // if the player moved with the block on every frame.
        int offset = At.x - block.pixelPosition.x;
        Play.Until(() => block.pixelPosition.x == 408, 200, "the block at the far side");
        Assert.Equal(offset, At.x - block.pixelPosition.x);                   // carried along, standing on it
        Assert.Equal(24, At.y);

        Walk(KeyCode.RightArrow, () => At.x >= 460, 30, "on the belt");
        // Ten idle frames first, so the 20-frame window measures only the belt: 20 frames give x +
        // 20.
        Play.Frames(10);
        int x = At.x;
        Play.Frames(20);
        Assert.Equal(x + 20, At.x);                                           // the belt moves it a pixel a frame

        Tap(KeyCode.Z);                                                       // up through the bridge from below
        Play.Frames(2);
        // The second tap comes only after the first jump has started to fall.
        Play.Until(() => p.states.regular.velocity.y < 0, 60, "the top of the jump");
        Tap(KeyCode.Z);
        Play.Frames(2);
        Play.Until(() => p.states.regular.grounded, 90, "landing");
        Assert.Equal(88, At.y);                                               // on top of the bridge
        Hold(KeyCode.RightArrow, 300);
        // Level index 1 means the exit was taken. The gem check then proves the route passed its
        // collectible.
        Play.Until(() => PlayTests.Level.levelIndex == 1, 300, "the exit");
        Assert.Contains("Chapter3_1.gem", State.Current.gems);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ACrumblingBlockFallsOnceLeftAFallingBlockOnceStoodOnAndTheSpringLaunchesUpToThePlateau()
    {
        Play.ToGame("j9-crumble", 2, 1);
        var p = PlayTests.Player;
        var crumbling = BodyOf<CrumblingBlock>();
        var falling = BodyOf<FallingBlock>();
        Walk(KeyCode.LeftArrow, () => At.x <= 440, 60, "on the crumbling block");
        Play.Frames(60);
        // While the player stands on it, the crumbling block stays at y 16 for 60 frames.
        Assert.Equal(16, crumbling.pixelPosition.y);                          // holds while stood on

        Tap(KeyCode.Z);
        Walk(KeyCode.LeftArrow, () => At.x <= 330, 40, "over the falling block");
        Play.Until(() => p.states.regular.grounded, 40, "landing on the falling block");
        Assert.Equal(24, At.y);
        // Just after landing the falling block is still at 16. It has dropped below 0 only by the
        // spring check further on.
        Assert.Equal(16, falling.pixelPosition.y);
        Play.Until(() => crumbling.pixelPosition.y < 0, 30, "the crumbling block falling");
        Tap(KeyCode.Z);                                                       // off before it drops, onto the spring
        // The spring is recognised by the bounceUp modifier, not by position.
        Walk(KeyCode.LeftArrow, () => p.states.regular.modifier == p.states.regular.modifiers.bounceUp, 60, "the spring");
        Assert.True(falling.pixelPosition.y < 0, "the falling block falls");
        Play.Until(() => At.y > 104, 30, "above the plateau");
        Hold(KeyCode.LeftArrow, 100);
        Play.Until(() => PlayTests.Level.levelIndex == 2, 100, "the exit on the plateau");
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheNoticeBlockSlamsBehindTheLiftCarriesTheTeleporterMovesAndTheShootBoxFillsItsTarget()
    {
        Play.ToGame("j9-notice", 2, 2);
        var p = PlayTests.Player;
        var thwomp = BodyOf<NoticeBlock>();
        var lift = BodyOf<Deflector>();
        Hold(KeyCode.RightArrow, 85);
        Play.Until(() => thwomp.pixelPosition.y == 48, 90, "the notice block down");
        // The player must be past x 248 and still in the regular state when the block comes down,
        // which means the block slammed behind the player rather than on them.
        Assert.True(At.x > 248 && p.state == p.states.regular, "passed beneath at " + At);
        // No message is given here, so a timeout lets the test carry on rather than fail.
        Play.Until(() => At.x >= 306, 30);
        Tap(KeyCode.Z);
        Play.Until(() => At.y == 40 && p.states.regular.grounded, 60, "on the lift");
        Play.Until(() => lift.pixelPosition.y == 112, 90, "the lift up");
        // The player stands 8 above a block's position: lift at 112 gives 120, and blocks at 16
        // gave 24 earlier.
        Assert.Equal(120, At.y);                                              // carried up
        Play.Until(() => thwomp.pixelPosition.y == 240, 120, "the notice block back up");
        Tap(KeyCode.Z);
        // Walk ends as soon as level index 3 loads, even while the key is still held.
        Walk(KeyCode.RightArrow, () => PlayTests.Level.levelIndex == 3, 300, "the exit on the ledge");

        Hold(KeyCode.LeftArrow, 60);
        Play.Until(() => p.state == p.states.teleporting, 90, "the teleporter");
        Play.Until(() => p.state == p.states.reappearing, 30, "the other side");
        // Coming out of the teleporter, the player reappears at exactly x 320.
        Assert.Equal(320, At.x);
        var box = BodyOf<ShootBox>();
        // The shot waits until the player is back in the regular state, grounded and left of 280,
        // so it starts from a settled stance.
        Walk(KeyCode.LeftArrow, () => p.state == p.states.regular && p.states.regular.grounded && At.x < 280, 60, "before the shoot box");
        Tap(KeyCode.X);
        Play.Until(() => box.pixelPosition.x == 88, 120, "the shoot box on its target");
        Play.Until(() => UnityEngine.Object.FindObjectOfType<ChapterComplete>() != null, 300, "the chapter complete screen");
        // Chapter index 2 counts one completion once the complete screen shows.
        Assert.Equal(1, State.Current.chapters[2].timesCompleted);
        Assert.Empty(Play.Errors);
    }
}
