/*
 * Plays the boss levels frame by frame through the Play harness and checks the fight rules against
 * live objects: the head boss's hit points and orbs, the spider's phases and attack states, the
 * bomber's state and missiles, and the easy-mode spider. Each test loads a level, either presses
 * keys or sets the player's pixel position directly, then waits on a condition with Play.Until
 * before asserting. Private fields are read through F from BossTests. Every test ends by requiring
 * Play.Errors to be empty, so a rule can hold and the test still fail.
 */
using Miremex;
using UnityEngine;
using Xunit;
using static BossTests;

// The rules the boss fights rest on: what breaks a power cell, what a hit sets going, how a phase repeats, what the spider's blades and lasers kill, the bomber's missiles and squish, easy mode.
public class BossRulesTests
{
    [Fact]
    public void AHeadCellBreaksOnlyToADashAndAHitHeadShootsOrbsThatKillAfterWhichTheFightStartsOver()
    {
        Play.ToGame("rules-head", 5, 3);
        var head = Find<HeadBoss>();
        var p = PlayTests.Player;
        PlayTests.Hold(KeyCode.RightArrow, 60);
        Play.Until(() => p.states.regular.pushing, 120, "walking into the first cell");
        Play.Frames(20);
        // Four cells stand before any hit. The dash must take exactly one, leaving 3, within the
        // 10-frame limit that follows.
        Assert.Equal(4, F<int>(head, "hp"));
        PlayTests.Tap(KeyCode.X);
        Play.Until(() => F<int>(head, "hp") == 3, 10, "the cell dashed into");
        // No orb exists at the moment of the hit. The next wait then requires exactly two, one
        // from each eye.
        Assert.Empty(HeadBossOrb.orbs);
        Play.Until(() => HeadBossOrb.orbs.Count == 2, 130, "an orb from each eye two seconds after the hit");
        Play.Until(() => p.state == p.states.death, 200, "an orb reaching the player");
        // The respawn rebuilds the level, so a fresh HeadBoss is looked up. Comparing it with the
        // old head reference tells the reload apart from the same object.
        Play.Until(() => p.state == p.states.regular && Find<HeadBoss>() != head, 200, "the respawn");
        // The rebuilt boss has all four cells again and the orb list is empty, so the fight
        // restarts instead of resuming at 3.
        Assert.Equal(4, F<int>(Find<HeadBoss>(), "hp"));
        Assert.Empty(HeadBossOrb.orbs);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ASpiderPhaseWithoutAHitStartsOverAndItsHiddenCellHarmsNobody()
    {
        Play.ToGame("rules-spider", 5, 2);
        var spider = SpiderBoss.instance;
        var p = PlayTests.Player;
        WalkTo(252);
        // phaseIndex 2 is the first main phase, as the label says. WalkTo(252) brings the player
        // to where that phase begins.
        Play.Until(() => spider.phaseIndex == 2, 200, "the first main phase");
        Dash();                                                           // across where the cell comes up
        Play.Frames(20);
        // An x beyond 330 with the player still in the regular state shows the dash crossed the
        // cell's spot unharmed.
        Assert.True(PlayTests.At.x > 330 && p.state == p.states.regular, "dashed across at " + PlayTests.At);
        Play.Until(() => spider.phase.state is SpiderBoss.StateDown, 900, "the spider down");
        // stateIndex returning to 0 marks the phase looping. phaseIndex staying 2 and HP staying 3
        // show that an unhit phase repeats instead of advancing.
        Play.Until(() => spider.phase.stateIndex == 0, 300, "the phase over");
        Assert.Equal(2, spider.phaseIndex);
        Assert.Equal(3, spider.HP);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ASpiderBladeKillsAPlayerUnderItsSideButNotOnTheOtherAndALaserOneUnderItsBeam()
    {
        Play.ToGame("rules-blades", 5, 2);
        var p = PlayTests.Player;
        foreach (var (x, laser) in new[] { (472, false), (152, false), (272, true) })   // under the right blade, left of it, under the left laser
        {
            // This is re-read on each pass because a death respawns the level with a new
            // SpiderBoss.
            var spider = SpiderBoss.instance;
            WalkTo(252);
            Play.Until(() => laser ? spider.phase.state is SpiderBoss.StateLaserAttack : spider.phase.state is SpiderBoss.StateAttack, 900, "the attack");
            // The attack state is captured so the next wait ends when the spider leaves this
            // attack, not at some later one.
            var attack = spider.phase.state;
            p.body.pixelPosition = new Vector2Int(x, 24);
            Play.Until(() => spider.phase.state != attack || p.state == p.states.death, 80, "its end");
            // Traced over the three cases: 472 and 272 must die and 152 must survive.
            Assert.Equal(x != 152, p.state == p.states.death);
            // Only the first case needs its respawn waited out. 152 survives, and the 272 laser
            // death is the last pass, so no later pass depends on a respawn.
            if (x == 472) Play.Until(() => p.state == p.states.regular && SpiderBoss.instance != spider, 200, "the respawn");
        }
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheBombersMissilesBlowUpBesideItsPitButRidingItDisarmsThem()
    {
        Play.ToGame("rules-bomber", 4, 2);
        var bomber = Bomber.instance;
        var p = PlayTests.Player;
        Play.Until(() => bomber.state == Bomber.BomberState.Idle && bomber.transform.position.x < 2f, 1500, "the bomber over the left pit");
        p.body.pixelPosition = new Vector2Int(136, 64);                   // on the pit's edge
        // A missile LED alpha above 0.5 is taken as the telegraph that precedes the missile.
        Play.Until(() => bomber.missileLed.color.a > 0.5f, 400, "the missile telegraphed");
        Play.Until(() => p.state == p.states.death, 60, "the missile's blast in the pit");

        Play.Until(() => p.state == p.states.regular, 200, "the respawn");
        // The respawn built a new bomber, so the reference is refreshed.
        bomber = Bomber.instance;
        Play.Until(() => Bullet.bullets.Exists(b => b.explosive) && bomber.transform.position.x < 2f, 900, "a missile on its way down into the pit");
        // This snapshots the blast count. Once the missile lands while the player rides the
        // bomber, no new Explosion may appear.
        int blasts = Explosion.explosions.Count;
        p.body.pixelPosition = new Vector2Int(160, 130);                  // onto the bomber
        Play.Until(() => bomber.state == Bomber.BomberState.Falling, 10, "riding it");
        Play.Until(() => !Bullet.bullets.Exists(b => b.explosive), 60, "the missile landed");
        Play.Frames(6);                                                   // a blast goes off five frames after
        Assert.Equal(blasts, Explosion.explosions.Count);
        Assert.NotEqual(p.states.death, p.state);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheBomberSquishesAPlayerInItsPitUnlessInvincibleWhenItBlowsUpInstead()
    {
        Play.ToGame("rules-squish", 4, 2);
        var p = PlayTests.Player;
        foreach (bool invincible in new[] { false, true })
        {
            // Pass one, not invincible, must kill the player. Pass two, invincible, must instead
            // leave the player alive and deactivate the bomber.
            State.Current.invincibility = invincible;
            var bomber = Bomber.instance;
            Play.Until(() => bomber.state == Bomber.BomberState.Idle && bomber.transform.position.x < 2f, 1500, "the bomber over the left pit");
            p.body.pixelPosition = new Vector2Int(168, 32);                // down in the pit
            // Forcing Falling starts the drop at once instead of waiting for the bomber's own
            // timing.
            bomber.state = Bomber.BomberState.Falling;
            Play.Until(() => p.state == p.states.death || !bomber.gameObject.activeSelf, 60, "the bomber down on the player");
            Assert.Equal(invincible, !bomber.gameObject.activeSelf);
            Assert.Equal(invincible, p.state != p.states.death);
            if (!invincible) Play.Until(() => p.state == p.states.regular && Bomber.instance != bomber, 200, "the respawn");
        }
        // The three frames let the bomber's end-of-fight script reach the sandworm before its
        // state is read.
        Play.Frames(3);
        Assert.Equal(Sandworm.State.Withdrawing, Sandworm.instance.state);   // the bomber's script, as after the fight
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void InEasyModeOneDashAtTheSpiderEndsItsFight()
    {
        Play.ToMenus("rules-easy");
        // Slot 4 is selected before chapter and level are set, so both writes land in that slot's
        // state before the scene loads.
        State.SelectState(4);
        State.Current.ChapterIndex = 5;
        State.Current.chapter.LevelIndex = 2;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        Play.Until(() => SpiderBoss.instance != null && SpiderBoss.instance.isActiveAndEnabled, 20, "the easy spider level");
        var spider = SpiderBoss.instance;
        // The easy spider starts with a single hit point.
        Assert.Equal(1, spider.HP);
        Assert.False(PlayTests.Level.boomer.gameObject.activeSelf);      // Boomer is gone in chapter six
        WalkTo(252);
        // The cell counts as out only when its object is active and its collider is taller than
        // 0.4, so the dash meets a fully raised cell.
        Play.Until(() => spider.powercell.gameObject.activeSelf && spider.powercell.body.size.y > 0.4f, 1500, "the spider down, its cell out");
        Dash();
        Play.Until(() => spider.HP == 0, 30, "the one hit");
        // With HP at 0, the fight's end is confirmed by the level index advancing to 3.
        Play.Until(() => PlayTests.Level.levelIndex == 3, 300, "the next level");
        Assert.Empty(Play.Errors);
    }
}
