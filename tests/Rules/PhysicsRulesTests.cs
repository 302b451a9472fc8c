/*
 * Moves TELMEVIO Body objects directly, with no keys, and reads the results back as pixel pairs
 * through At. Make shifts every body 20 units right, and At takes 2000 pixels back off, so each
 * asserted number is relative to that origin at 100 pixels a unit, measured to the body's centre.
 * The remaining tests check BoundingBox edges, a Slope and PathFollower.CreateCorners.
 */
using System.Collections.Generic;
using TELMEVIO;
using UnityEngine;
using Xunit;

// The pixel-grid physics (TELMEVIO Body) in the Demo scene's environment, beside the demo pieces. Positions in pixels.
public class PhysicsRulesTests
{
    /// <summary>
    /// Each move that is given this list refills it: after the floor was recorded, a later MoveX
    /// leaves it empty.
    /// </summary>
    readonly List<Body> hits = new List<Body>();

    public PhysicsRulesTests() => Play.Boot("physics", "Demo");

    static Body Make(float x, float y, float w, float h, Body.Types type = Body.Types.Actor)
    {
        // The object is made inactive so that size and type are in place before it is switched on.
        var g = Host.Scenes.Go(type.ToString(), null, false);
        g.transform.position = new Vector3(20 + x, y, 0);
        var b = g.AddComponent<Body>();
        b.size = new Vector2(w, h);
        b.type = type;
        g.SetActive(true);
        return b;
    }

    static (int, int) At(Body b) => (b.pixelPosition.x - 2000, b.pixelPosition.y);

    [Fact]
    public void AnActorStopsFlushAtASolidPassesThroughActorsAndThroughATopEdgeFromBelow()
    {
        var floor = Make(0, 0, 2.56f, 0.16f, Body.Types.Solid);
        var crate = Make(0, 1, 0.32f, 0.32f);
        // The centre falls from 100 to 24, which is the floor's top of 8 plus the crate's half
        // height of 16, so the move returns -0.76 of the -2 asked.
        Assert.Equal(-0.76f, crate.MoveY(-2, hits), 4);
        Assert.Equal(new[] { floor }, hits);
        Make(1, 0.24f, 0.16f, 0.16f, Body.Types.Solid);
        Make(-1, 0.24f, 0.16f, 0.16f, Body.Types.Solid);
        crate.MoveX(1);
        // The walls at ±100, with a half width of 8, have inner edges at ±92; less the crate's
        // half width of 16, that gives ±76.
        Assert.Equal((76, 24), At(crate));
        crate.MoveX(-3);
        Assert.Equal((-76, 24), At(crate));
        Make(0, 0.24f, 0.32f, 0.32f);
        // From -76 this ends at 44, right under the ledge, passing through the other actor without
        // a hit.
        crate.MoveX(1.2f, hits);
        Assert.Empty(hits);
        var ledge = Make(0.44f, 1, 0.32f, 0.16f, Body.Types.Solid);
        ledge.edgeMode = Body.EdgeModes.Top;
        crate.MoveY(2);
        Assert.Equal((44, 224), At(crate));
        crate.MoveY(-2, hits);
        Assert.Equal(new[] { ledge }, hits);
        // Rising from 24 went through the top-edge ledge; falling stops on its top, at 100 + 8 +
        // 16 = 124.
        Assert.Equal((44, 124), At(crate));
    }

    [Fact]
    public void AMovingSolidCarriesTheActorOnItPushesTheOneInItsWayAndSquishesOneAgainstAWall()
    {
        var platform = Make(0, 0, 1.28f, 0.16f, Body.Types.Solid);
        var rider = Make(0, 0.24f, 0.32f, 0.32f);
        var beside = Make(1, 0, 0.32f, 0.32f);
        int pushed = 0;
        beside.AfterPushCallback = (by, axis, amount) => pushed += amount;
        platform.MoveX(0.5f);
        Assert.Equal((50, 24), At(rider));
        Assert.Equal((130, 0), At(beside));
        // The platform's right edge goes from 64 to 114 and beside's left edge starts at 84, so 30
        // of the 50 pixels become a push, which leaves beside centred at 130.
        Assert.Equal(30, pushed);
        platform.MoveY(0.4f);
        Assert.Equal((50, 64), At(rider));
        platform.MoveY(-0.3f);
        Assert.Equal((50, 34), At(rider));
        Assert.Equal((130, 0), At(beside));

        var pusher = Make(0, 3, 0.32f, 0.32f, Body.Types.Solid);
        var crate = Make(0.5f, 3, 0.32f, 0.32f);
        Make(0.86f, 3, 0.16f, 1, Body.Types.Solid);
        int squished = 0;
        crate.OnSquish += (by, axis, amount, bb) => squished = by == pusher ? amount : -1;
        pusher.MoveX(0.4f);
        Assert.Equal((62, 300), At(crate));
        // The pusher's right edge reaches 56, so the crate would need a centre of 72, but the
        // wall's left edge at 78 allows only 62; the 10 pixels it falls short arrive as the squish
        // amount.
        Assert.Equal(10, squished);
    }

    [Fact]
    public void AnActorPushesASolidActorByTheRestOfItsMoveEitherWay()
    {
        foreach (int dir in new[] { 1, -1 })
        {
            var actor = Make(0, 2 * dir, 0.32f, 0.32f);
            var box = Make(0.5f * dir, 2 * dir, 0.32f, 0.32f, Body.Types.SolidActor);
            actor.MoveX(0.3f * dir);
            // The 18-pixel gap closes first, and the remaining 12 pixels push the box from 50 to
            // 62; the rows at ±200 keep the two runs apart.
            Assert.Equal((30 * dir, 200 * dir), At(actor));
            Assert.Equal((62 * dir, 200 * dir), At(box));
        }
    }

    [Fact]
    public void MovesOfAFractionOfAPixelAddUpOnEachAxis()
    {
        var body = Make(0, 0, 0.32f, 0.32f);
        for (int i = 0; i < 10; i++) body.Move(new Vector2(0.003f, 0.007f));
        // Each call moves 0.3 and 0.7 of a pixel; the remainders carry over until ten calls add up
        // to whole pixels 3 and 7.
        Assert.Equal((3, 7), At(body));
    }

    [Fact]
    public void EdgesOfAnOddBoxAndTheHeightOfASlopeUnderANarrowerBody()
    {
        var box = new BoundingBox(-3, 4, -5, 0);
        // The arguments read left, right, bottom, top, and GetEdge with no sign given takes the
        // positive side.
        Assert.Equal((-3, 4, -5, 0), (box.GetEdge(Axes.Horizontal, -1), box.GetEdge(Axes.Horizontal), box.GetEdge(Axes.Vertical, -1), box.GetEdge(Axes.Vertical)));
        var slope = Host.Scenes.Go("Slope", null, false).AddComponent<Slope>();
        slope.size = new Vector2(0.64f, 0.32f);
        Assert.Equal(0, slope.GetEdge(Axes.Vertical, 1, new BoundingBox(-16, 0, 16, 48)));
    }

    [Fact]
    public void APathsStraightStretchBetweenCornersIsSampledAtItsMiddle()
    {
        var path = PathFollower.CreateCorners(new List<Vector2> { new(0, 0), new(1, 0), new(1, 1), new(0, 1) }, 4, 0.1f);
        Assert.Equal(24, path.Count);
        Assert.Equal(0.1f, path[4].x, 4);
        // Four corners with 4 and 0.1 give 24 points; index 4 sits 0.1 along the first edge and
        // index 5 halfway along it.
        Assert.Equal(0.5f, path[5].x, 4);
    }
}
