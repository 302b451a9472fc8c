/*
 * Boots the Demo scene and follows a crate frame by frame. Each frame's drop is recorded, rounded
 * to hundredths, until the crate's bottom meets the moving platform's top. The test then checks
 * that the crate stays resting for 240 frames while the platform carries it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELMEVIO;
using UnityEngine;
using Xunit;

public class DemoTests
{
    [Fact]
    public void CrateFallsAtMostAtTerminalVelocityOntoTheMovingPlatformRestsAndIsCarried()
    {
        Play.Boot("demo", "Demo");
        var crate = GameObject.Find("DemoCrate").GetComponent<Body>();
        var platform = GameObject.Find("MovingPlatform").GetComponent<Body>();
        bool resting() => crate.boundingBox.bottom == platform.boundingBox.top;
        var drops = new List<float>();
        // The loop stops after at most 60 frames. y is re-read after each frame, so each entry is
        // that frame's fall.
        for (float y = crate.position.y; !resting() && drops.Count < 60; y = crate.position.y)
        {
            Play.Frames(1);
            drops.Add((float)Math.Round(y - crate.position.y, 2));
        }
        Assert.True(resting(), "the crate landed on the platform");
        // The fall grows by 0.01 a frame (0.01, 0.02, 0.03), and the largest drop is capped at
        // 0.1.
        Assert.Equal(new[] { 0.01f, 0.02f, 0.03f }, drops.Take(3));
        Assert.Equal(0.1f, drops.Max());
        float high = float.MinValue, low = float.MaxValue;
        for (int i = 0; i < 240; i++)
        {
            Play.Frames(1);
            // The edges must match exactly on every frame, not just within a tolerance.
            Assert.True(resting(), "frame " + Time.frameCount + ": crate " + crate.boundingBox + " platform " + platform.boundingBox);
            high = Math.Max(high, crate.position.y);
            low = Math.Min(low, crate.position.y);
        }
        // x stays 0 while y ranges from below -2 to above 2.5.
        Assert.Equal(0f, crate.position.x);
        Assert.True(high > 2.5f && low < -2f, "carried from " + low + " to " + high);
        Assert.Empty(Play.Errors);
    }
}
