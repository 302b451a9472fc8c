/*
 * Plays boss fights in chapter indices 4 and 5 from the keys. Hit points, lists and the current
 * track are read from private fields through reflection. Each test loops once per hit point: it
 * waits for the boss to become hittable, attacks, and waits for hp to equal the loop value, so a
 * hit that takes too much or too little times out. It then checks what the boss's death runs: a
 * trigger, a script, the music or the next level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Miremex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// J10: each boss fight of chapters five and six played from the keys, from its start to the script after its end.
public class BossTests
{
    /// <summary>
    /// Reads a non-public instance field by name. GetField returns null for a missing name, so a
    /// wrong name throws rather than returning a default.
    /// </summary>
    internal static T F<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    /// <summary>
    /// The worm test reads -1 as "nothing playing".
    /// </summary>
    internal static int Song => (int)typeof(FModMusicPlayer).GetField("currentlyPlaying", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    internal static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    internal static void WalkTo(int x)
    {
        // Holds the arrow toward x one frame at a time until within 2 pixels, or for at most 200
        // frames, without failing. Going from 200 to 252, it stops anywhere from 250 to 254.
        for (int i = 0; i < 200 && Math.Abs(PlayTests.At.x - x) > 2; i++)
        {
            PlayTests.Hold(PlayTests.At.x < x ? KeyCode.RightArrow : KeyCode.LeftArrow, 1);
            Play.Frames(1);
        }
    }

    /// <summary>
    /// A right tap followed by X, used as the attack on each boss's cell.
    /// </summary>
    internal static void Dash() { PlayTests.Tap(KeyCode.RightArrow); PlayTests.Tap(KeyCode.X, 1); }

    [Fact]
    public void TheHeadDiesOfFourDashedCellsAndItsReviveEndsTheChapter()
    {
        Play.ToGame("j10-head", 5, 3);
        var head = Find<HeadBoss>();
        // Single throws unless the level's private entity list holds exactly one ScriptTrigger.
        var revive = F<List<EntityBase>>(PlayTests.Level, "entities").OfType<ScriptTrigger>().Single();
        Play.Until(() => !revive.gameObject.activeSelf, 10, "the level's script hiding the revive trigger");
        // There are four cells: the first break must leave hp at 3 and the last at 0.
        for (int hp = 3; hp >= 0; hp--)
        {
            PlayTests.Hold(KeyCode.RightArrow, 60);
            Play.Until(() => PlayTests.Player.states.regular.pushing, 120, "at the next cell");
            PlayTests.Tap(KeyCode.X);
            Play.Until(() => F<int>(head, "hp") == hp, 10, "the cell broken");
        }
        // Held keys are cleared so no leftover input moves the player during the death clip.
        EngineLoop.ClearKeys();
        Play.Until(() => revive.gameObject.activeSelf, 200, "the death clip's end showing the revive trigger");
        WalkTo(330);                                                      // into the dead head, where the trigger is
        Play.Until(() => Find<ChapterComplete>() != null, 300, "the revive clip's end");
        // The trigger lies near x 330, so ending left of 400 shows the chapter ended through the
        // revive and not through the exit.
        Assert.True(PlayTests.At.x < 400, "ended by the revive, not the exit");
        Assert.Equal(1, State.Current.chapters[5].timesCompleted);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheSpiderTakesThreeDashesWhenDownAndItsDeathFlashesToTheNextLevel()
    {
        Play.ToGame("j10-spider", 5, 2);
        var spider = SpiderBoss.instance;
        Play.Frames(150);
        Assert.Equal(1, spider.phaseIndex);                               // waiting for the player to step in
        for (int hp = 2; hp >= 0; hp--)
        {
            WalkTo(252);
            // The test waits up to 1200 frames for the cell to be active and its body taller than
            // 0.4.
            Play.Until(() => spider.powercell.gameObject.activeSelf && spider.powercell.body.size.y > 0.4f, 1200, "the spider down, its cell out");
            Dash();
            Play.Until(() => spider.HP == hp, 30, "the cell hit");
            // For hp 2, 1 and 0 the phase index must be 2, 3 and 4.
            Assert.Equal(4 - hp, spider.phaseIndex);                      // one hit in each main phase
        }
        Play.Until(() => PlayTests.Level.levelIndex == 3, 300, "the flash to the next level");
        Assert.Contains("Chapter6_3.end", State.Current.chapter.triggers); // the trigger its death showed ran
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheBomberRiddenDropsOpensToADashAndAfterThreeExplodesAndWithdrawsTheWorm()
    {
        Play.ToGame("j10-bomber", 4, 2);
        var bomber = Bomber.instance;
        for (int hp = 2; hp >= 0; hp--)
        {
            // Each round starts only once the bomber is idle with x below 2.
            Play.Until(() => bomber.state == Bomber.BomberState.Idle && bomber.transform.position.x < 2f, 1500, "the bomber parked over the left pit");
            WalkTo(112);
            PlayTests.Tap(KeyCode.Z);
            Play.Frames(15);
            PlayTests.Tap(KeyCode.Z);                                     // double jump onto its lid
            PlayTests.Hold(KeyCode.RightArrow, 8);
            Play.Until(() => bomber.state == Bomber.BomberState.Falling, 120, "riding the bomber down");
            WalkTo(124);                                                  // off the lid beside the pit as it drops
            Play.Until(() => bomber.state == Bomber.BomberState.LidOpened, 120, "the lid open");
            // A lid top of 56 means the bomber sits in the pit, level with the floor.
            Assert.Equal(56, bomber.GetComponent<TELMEVIO.Body>().boundingBox.top);   // in the pit, level with the floor
            Dash();
            Play.Until(() => F<int>(bomber, "hp") == hp, 30, "the power cell hit");
        }
        Play.Until(() => !bomber.gameObject.activeSelf, 120, "the explosion");
        Play.Frames(3);
        Assert.Equal(Sandworm.State.Withdrawing, Sandworm.instance.state);   // its script
        Assert.NotNull(Find<IndicatorArrows>());
        WalkTo(0);
        // Walking left to x 0 leaves through the exit and loads level index 3.
        Assert.Equal(3, PlayTests.Level.levelIndex);                      // out by the exit behind the player
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheLargeSandwormDiesOfFiveBulletsAndItsScriptStopsTheMusic()
    {
        Play.ToGame("j10-worm", 4, 3);
        var worm = LargeSandworm.instance;
        Assert.NotEqual(-1, Song);
        // No keys are pressed until the worm is gone; the test only waits on the worm's states.
        Play.Until(() => worm.state == LargeSandworm.State.MovingDown, 900, "the worm coming down at the shooter's side");
        Play.Until(() => worm.state == LargeSandworm.State.AlmostDead, 120, "the first bullet");
        // After the first bullet hp is 4, so five bullets take it from 5 to 0.
        Assert.Equal(4, F<int>(worm, "hp"));
        Play.Until(() => !worm.gameObject.activeSelf, 600, "the worm shot dead and blown up");
        Assert.Equal(-1, Song);
        WalkTo(600);
        Play.Until(() => Find<ChapterComplete>() != null, 100, "the exit ending the chapter");
        Assert.Empty(Play.Errors);
    }
}
