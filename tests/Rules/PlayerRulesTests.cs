/*
 * Plays levels 2 and 3 of chapter one from simulated keys and checks the jump, double jump,
 * crouch, coyote time, jump buffer, dash and wall jump. The checks go against the regular state's
 * velocity, grounded and modifier fields and the pixel position At. Each test starts its own game
 * through Play.ToGame and steps through frames with Play.Frames, or with Play.Until, which is
 * bounded by the frame count it is given.
 */
using UnityEngine;
using Xunit;
using static PlayTests;

// The player's movement rules (PlatformActor) in the levels of chapter one, from the keys.
public class PlayerRulesTests
{
    [Fact]
    public void OneDoubleJumpUntilLandingAndCrouchingLowersAndSlows()
    {
        Play.ToGame("rules-jump", 0, 3);
        var p = Player;
        Tap(KeyCode.Z);
        Play.Frames(1);
        Assert.True(p.jumpedThisFrame);
        // The jump sets jumpStrength, and the same frame already adds one step of gravity, so the
        // first velocity is their sum.
        Assert.Equal(p.jumpStrength + p.gravity, p.states.regular.velocity.y, 4);
        Play.Until(() => p.states.regular.velocity.y < 0, 60, "the top of the jump");
        Tap(KeyCode.Z);
        Play.Frames(1);
        Assert.True(p.doubleJumpedThisFrame);
        Assert.True(p.states.regular.velocity.y > 0.05f);
        Play.Until(() => p.states.regular.velocity.y < 0, 60, "the top of the double jump");
        Tap(KeyCode.Z);
        Play.Frames(1);
        Assert.False(p.doubleJumpedThisFrame || p.jumpedThisFrame);      // no third jump in the air
        Assert.True(p.states.regular.velocity.y < 0);
        Play.Until(() => p.states.regular.grounded, 120, "landing");
        Assert.False(p.states.regular.doubleJumped);                     // landing gives it back

        Hold(KeyCode.DownArrow, 30);
        Hold(KeyCode.LeftArrow, 30);
        // Both keys are held for 30 frames; by frame 15 the body has taken crouchingHeight.
        Play.Frames(15);
        Assert.Equal(p.crouchingHeight, p.body.size.y);
        int x = At.x;
        Play.Frames(5);
        // That is two pixels a frame over five frames while crouched.
        Assert.Equal(x - 10, At.x);                                       // crouch-walking at half speed
        Play.Frames(20);
        // By frame 40 both keys have been released and the body stands at full height again.
        Assert.Equal(p.normalHeight, p.body.size.y);
    }

    [Fact]
    public void AJumpJustAfterLeavingTheEdgeIsAGroundJumpALaterOneADoubleJump()
    {
        foreach (int late in new[] { 3, 9 })
        {
            Play.ToGame("rules-coyote", 0, 2);
            var p = Player;
            Hold(KeyCode.RightArrow, 200);
            Play.Until(() => !p.states.regular.grounded, 100, "walking off the edge");
            // Play.Until stops on the first airborne frame, so the jump lands on frame 3 or frame
            // 9 after leaving the edge. The asserts split at 5, but with only these two values the
            // grace window is known only to end after frame 3 and no later than frame 9.
            Play.Frames(late - 1);
            Tap(KeyCode.Z);
            Play.Frames(1);
            Assert.Equal(late < 5, p.jumpedThisFrame);
            Assert.Equal(late >= 5, p.doubleJumpedThisFrame);
        }
    }

    [Fact]
    public void AJumpPressedJustBeforeLandingIsKeptUntilTheLanding()
    {
        foreach (int height in new[] { 36, 70 })
        {
            Play.ToGame("rules-buffer", 0, 3);
            var p = Player;
            Tap(KeyCode.Z);
            Play.Frames(1);
            Play.Until(() => p.states.regular.velocity.y < 0, 60, "the top of the jump");
            // The double jump is spent here, so the later press while falling cannot act as an air
            // jump and can only be kept for the landing.
            Tap(KeyCode.Z);
            Play.Frames(1);
            Play.Until(() => p.states.regular.velocity.y < 0 && At.y <= height, 120, "falling after the double jump");
            Tap(KeyCode.Z);
            Play.Until(() => p.states.regular.grounded, 30, "landing");
            Play.Frames(2);
            // Standing height is 24: a press at 36 is held until touchdown and jumps, while one at
            // 70 is dropped.
            Assert.Equal(height < 50, At.y > 24);                            // jumped again on landing, or stayed
        }
    }

    [Fact]
    public void ADashKeepsItsHeightAndComesOncePerJump()
    {
        Play.ToGame("rules-dash", 0, 3);
        var p = Player;
        var dash = p.states.regular.modifiers.dash;
        Tap(KeyCode.Z);
        Play.Until(() => !p.states.regular.grounded && p.states.regular.velocity.y < 0.03f, 60, "rising");
        Tap(KeyCode.X);
        Play.Until(() => p.states.regular.modifier == dash, 5, "the dash");
        var start = At;
        Play.Frames(9);
        Assert.Equal(start.y, At.y);                                      // no gravity while dashing
        Assert.True(At.x <= start.x - 60, "dashed left from " + start + " to " + At);
        Play.Until(() => p.states.regular.modifier == null, 30, "the end of the dash");
        Tap(KeyCode.X);
        Play.Frames(3);
        Assert.Null(p.states.regular.modifier);                           // no second dash in the air
        Play.Until(() => p.states.regular.grounded, 120, "landing");
        Play.Frames(6);
        Tap(KeyCode.X);
        Play.Frames(2);
        Assert.Equal(dash, p.states.regular.modifier);                    // landing gives it back
    }

    [Fact]
    public void DashJumpingIntoAWallThenJumpingBouncesOffItAndHoldingIntoItGlides()
    {
        Play.ToGame("rules-wall", 0, 2);
        var p = Player;
        Tap(KeyCode.Z);
        Play.Until(() => !p.states.regular.grounded && p.states.regular.velocity.y < 0.02f, 60, "near the top of the jump");
        Tap(KeyCode.X);
        // Holding Z for three frames right after X turns the dash into a dash jump, which shows as
        // extraVelocity.x above 0.08.
        Tap(KeyCode.Z, 3);
        Play.Until(() => p.states.regular.extraVelocity.x > 0.08f, 10, "the dash jump");
        Play.Until(() => At.x >= 112, 30, "the wall");
        Tap(KeyCode.Z);
        Play.Frames(2);
        Assert.Equal(p.states.regular.modifiers.walljump, p.states.regular.modifier);
        int x = At.x;
        Play.Frames(6);
        Assert.True(At.x < x, "bounced off the wall");
        Assert.True(p.states.regular.velocity.y > 0);

        Hold(KeyCode.RightArrow, 120);
        Play.Until(() => p.states.regular.wallgliding, 90, "gliding down the wall");
        Play.Frames(5);
        // While wallgliding, the fall is held to no faster than -5/300.
        Assert.True(p.states.regular.velocity.y >= -5f / 300);
    }
}
