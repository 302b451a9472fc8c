using System.Linq;
using System.Reflection;
using TELMEVIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static PlayTests;

// The kill rules of the hazards (J8) in the levels of chapter two. Each case loads its level afresh and sets the
// player down beside the hazard (pixel positions: a tile is 16, the floor's top is at 24).
public class HazardRulesTests
{
    static void Load(int level, int x = 0, int y = 24)
    {
        // Keys held in the previous case would otherwise carry into the reloaded level.
        EngineLoop.ClearKeys();
        // Chapter index 1 is chapter two.
        State.Current.ChapterIndex = 1;
        State.Current.chapter.LevelIndex = level;
        SceneManager.LoadScene("Game");
        Play.Frames(3);
        // An x of 0 leaves the player where the level starts them.
        if (x > 0) Place(x, y);
    }

    static void Place(int x, int y)
    {
        Player.body.pixelPosition = new Vector2Int(x, y);
        // Cleared so movement from before the move does not carry on.
        Player.body.delta = default;
        Play.Frames(1);
    }

    // The frame count until the player dies, or -1 if still alive after max frames.
    static int Death(int max)
    {
        for (int i = 0; i < max; i++)
        {
            // Checked before advancing, so a player already dead counts as 0 frames.
            if (Player.state == Player.states.death) return i;
            Play.Frames(1);
        }
        return -1;
    }

    /// <summary>
    /// Inactive entities are included, so ones the level has switched off still turn up.
    /// </summary>
    static T[] InLevel<T>() where T : Component => GameObject.Find("Entities").GetComponentsInChildren<T>(true);

    static PlatformActor.DeathMode Mode => (PlatformActor.DeathMode)Player.states.death.GetType().GetField("mode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Player.states.death);

    static void Fireball(int x, int y, int dx, int dy)
    {
        var p = Player;
        // Pixels to units at 100 a unit: (272, 60) becomes (2.72, 0.6).
        p.states.fireball.center = new Vector2(x, y) * 0.01f;
        p.states.fireball.direction = new Vector2Int(dx, dy);
        p.body.position = p.states.fireball.center + new Vector2(0f, -0.18f);   // where the state holds it at first
        p.SetState(p.states.fireball);
    }

    [Fact]
    public void SideSpikesKillAPlayerComingAtThemButNotOneMovingAway()
    {
        Play.ToGame("rules-spikes", 1, 0);
        // A y of 56 is two tiles above the floor's top at 24.
        Place(424, 56);                                                   // on the spiked pillar, walking off to the right
        Hold(KeyCode.RightArrow, 30);
        Assert.Equal(-1, Death(40));
        Assert.True(At.x > 456);
        Load(0, 480);                                                     // walking left into its right side
        Hold(KeyCode.LeftArrow, 40);
        Assert.InRange(Death(40), 0, 40);
        Load(0, 470);                                                     // jumping onto it from the right: the edge spike
        Tap(KeyCode.Z);
        Hold(KeyCode.LeftArrow, 40);
        Assert.InRange(Death(60), 0, 60);
        // Above the floor: the death came from the edge spike during the jump, not on the ground.
        Assert.True(At.y > 24);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TrapsStrikeOnlyAfterTheirDelay()
    {
        Play.ToGame("rules-traps", 1, 0);
        Hold(KeyCode.RightArrow, 47);                                    // hanging on the trapped ledge
        Play.Frames(44);
        Tap(KeyCode.Z);
        Play.Until(() => Player.state == Player.states.hanging, 40, "hanging");
        // At 60 frames a second, 0.5 s is the 30-frame lower bound.
        Assert.InRange(Death(60), 30, 60);                                // 0.5 s after the hold
        Load(0);                                                          // letting go before it strikes
        Hold(KeyCode.RightArrow, 47);
        Play.Frames(44);
        Tap(KeyCode.Z);
        Play.Until(() => Player.state == Player.states.hanging, 40, "hanging");
        Play.Frames(20);
        Tap(KeyCode.DownArrow);
        Assert.Equal(-1, Death(60));
        // Dropped back to the floor alive.
        Assert.Equal(24, At.y);
        Load(0);                                                          // the spike plate under a player who stays
        Hold(KeyCode.RightArrow, 22);
        // At 60 frames a second, 0.6 s is 36 frames.
        Assert.InRange(Death(100), 36, 60);                               // 0.6 s after stepping on it
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void LasersAreStoppedByWhatStandsInTheirWay()
    {
        Play.ToGame("rules-lasers", 1, 1);
        Place(100, 24);                                                   // jumping into the beam
        Tap(KeyCode.Z);
        Assert.InRange(Death(40), 0, 40);
        Assert.Equal(PlatformActor.DeathMode.Electric, Mode);
        Load(1, 240);                                                     // the same jump past the block that stops it
        Tap(KeyCode.Z);
        Assert.Equal(-1, Death(40));
        Load(1, 470);                                                     // under the shelf a beam falls on
        Tap(KeyCode.Z);
        Assert.Equal(-1, Death(40));
        Load(1, 450, 136);                                                // on the shelf
        Hold(KeyCode.RightArrow, 20);
        Assert.InRange(Death(40), 0, 40);

        foreach (int stop in new[] { 75, 130 })                         // the boss sweeps the room: safe only under the roof
        {
            Load(4);
            var boss = InLevel<LaserBoss>()[0];
            Hold(KeyCode.RightArrow, stop);
            // Judged only once the boss is rumbling at the far side facing down.
            Play.Until(() => boss.state == LaserBoss.State.Rumbling && boss.direction == LaserBoss.Direction.Down, 300, "the boss at the far side");
            // Stopping after 75 frames leaves the player under the roof; stopping after 130 leaves
            // them past it.
            Assert.Equal(stop < 100, Player.state != Player.states.death);
        }
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void FlamesSpareAFireballAndWaterPutsItOut()
    {
        Play.ToGame("rules-fire", 1, 1);
        // Scaled back to pixels to match Place.
        var flame = InLevel<Flame>()[0].transform.position * 100;
        // 20 pixels below the flame, within reach of its bob.
        Place(Mathf.RoundToInt(flame.x), Mathf.RoundToInt(flame.y) - 20);   // touching the bobbing flame
        Assert.InRange(Death(3), 0, 3);
        Assert.Equal(PlatformActor.DeathMode.Burn, Mode);
        Load(1);                                                          // a fireball in it
        flame = InLevel<Flame>()[0].transform.position * 100;
        Fireball(Mathf.RoundToInt(flame.x), Mathf.RoundToInt(flame.y), 1, 1);
        // A fireball centred in the flame lives through 8 frames.
        Assert.Equal(-1, Death(8));

        Load(3, 180);                                                     // through the waterfall on foot
        Hold(KeyCode.RightArrow, 26);
        Assert.Equal(-1, Death(30));
        Assert.InRange(At.x, 280, 300);                                   // under the falling water
        Load(3);                                                          // and as a fireball
        Fireball(272, 60, 1, 1);
        Assert.InRange(Death(15), 5, 15);
        Assert.Equal(PlatformActor.DeathMode.Extinguish, Mode);

        Load(3, 500);                                                     // heat seekers stay put for a player on foot
        var seeker = InLevel<HeatSeaker>()[0];
        var home = seeker.transform.position;
        Assert.Equal(-1, Death(30));
        Assert.Equal(home, seeker.transform.position);
        Fireball(500, 60, -1, 1);                                         // and chase a fireball
        Play.Frames(30);
        // More than 0.1 units, that is 10 pixels, toward the fireball heading left.
        Assert.True(seeker.transform.position.x < home.x - 0.1f);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ExplosivesAndChargedBlocksKillWhenTheirTimeComes()
    {
        Play.ToGame("rules-fuses", 1, 2);
        Place(120, 24);                                                   // touching the crate and staying
        Hold(KeyCode.RightArrow, 10);
        // A one-second fuse is 60 frames; the window allows 55 to 75.
        Assert.InRange(Death(90), 55, 75);                                // a one-second fuse
        Load(2, 120);                                                     // touching it and running: the blast frees the way
        Hold(KeyCode.RightArrow, 10);
        Play.Frames(10);
        Hold(KeyCode.LeftArrow, 30);
        Assert.Equal(-1, Death(90));
        // The blast takes the mine block away and frees the way.
        Assert.False(InLevel<MineBlock>()[0].gameObject.activeSelf);

        Load(2, 328);                                                     // standing on a glow block
        Assert.InRange(Death(90), 51, 60);
        Load(2);                                                          // inside an electric block while it is off, then on
        // After 40 frames the block is off as the player is set inside it.
        Play.Frames(40);
        Place(432, 24);
        Assert.InRange(Death(100), 70, 85);
        Assert.Equal(PlatformActor.DeathMode.Electric, Mode);
        Load(2, 520);                                                     // in the line of a bullet shooter
        // Two to three seconds pass before a bullet arrives.
        Assert.InRange(Death(180), 120, 180);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void DronesAndBlobsKillOnTouchButADroneBreaksUnderAStomp()
    {
        Play.ToGame("rules-creatures", 1, 3);
        Place(380, 24);                                                   // walking into the drone
        Hold(KeyCode.RightArrow, 60);
        Assert.InRange(Death(80), 0, 80);
        Load(3);                                                          // falling onto it
        var drone = InLevel<SimpleDrone>()[0];
        // At 70 pixels the player is above the drone and falls onto it.
        Place(Mathf.RoundToInt(drone.transform.position.x * 100), 70);
        Assert.Equal(-1, Death(30));
        Assert.False(drone.gameObject.activeSelf);
        Load(3, 180);                                                     // jumping into the blobs overhead
        var blobs = InLevel<Trypoplasma>();
        Assert.Equal(5, blobs.Select(b => b.sprite.color).Distinct().Count());   // each blob its own shade
        Tap(KeyCode.Z);
        Assert.InRange(Death(40), 0, 40);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheBossRoomsHazardsWaitForTheirBoss()
    {
        Play.ToGame("rules-asleep", 1, 3);
        Place(384, 24);                                                   // over the sandworm, hidden until the bomber calls it
        Assert.Equal(-1, Death(30));
        // Show is private, so it is reached through reflection.
        typeof(Sandworm).GetMethod("Show", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Sandworm.instance, null);
        Assert.InRange(Death(90), 0, 90);
        Load(3, 384, 210);                                                // in the hidden ring beam, then shown
        Assert.Equal(-1, Death(3));
        CircleBeam.ShowAll(0f);
        Assert.InRange(Death(5), 0, 5);
        Assert.Equal(PlatformActor.DeathMode.ElectricBlue, Mode);
        Load(3);                                                          // an electric barrier, until switched off
        ElectricBlocker.GetBlocker(0).Hide();
        Place(96, 280);
        Assert.Equal(-1, Death(3));
        // After a reload the barrier is up again, so the same spot kills.
        Load(3, 96, 280);
        Assert.InRange(Death(3), 0, 3);
        Assert.Empty(Play.Errors);
    }
}
