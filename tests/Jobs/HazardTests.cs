using System.IO;
using UnityEngine;
using Xunit;
using static PlayTests;

// J8: the first level of chapter two, played from the keys: a spike plate lets a passing player by and kills one who stays.
public class HazardTests
{
    [Fact]
    public void TheSpikePlateKillsThePlayerWhoStopsOnItAfterItsDelay()
    {
        var dir = Play.ToGame("j8-plate", 1, 0);
        var p = Player;
        var entrance = At;
        Hold(KeyCode.RightArrow, 22);                                    // stop on the plate
        Play.Until(() => At.x > 100, 30, "on the plate");
        // 30 frames on the plate is still inside its delay.
        Play.Frames(30);
        Assert.Equal(p.states.regular, p.state);                        // the spikes are still coming up
        Play.Until(() => p.state == p.states.death, 30, "the spikes");
        Assert.Equal(1, State.Current.chapter.deaths);
        // The respawn puts the player back exactly at the entrance.
        Play.Until(() => p.state == p.states.regular && At == entrance, 200, "back at the entrance");
        // The death is written to the slot file straight away.
        Assert.Contains("\"deaths\":1", File.ReadAllText(Path.Combine(dir, "slot_0.miremex")));

        Hold(KeyCode.RightArrow, 45);                                    // walking over it without stopping
        // Past the plate, at x 208.
        Play.Until(() => At.x >= 208, 60, "at the pillar past the plate");
        Play.Frames(40);
        Assert.Equal(p.states.regular, p.state);
        Assert.Empty(Play.Errors);
    }
}
