/*
 * Plays chapter one's story levels from the keyboard and checks level scripts, dialogue, skipping,
 * and the cat's petting and its record in the save. Index turns a map file name into that level's
 * index in chapter 0, so the tests name levels instead of numbering them. Lm, Showing and Playing
 * read the live level manager, a widget's active flag and an animator's state on layer 0. Skip and
 * Pet are shared steps. Skip expects a script to be running. Pet expects the player to start left
 * of the cat, since it walks right until x reaches 86.
 */
using System.IO;
using Miremex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static PlayTests;

// Chapter one's story levels from the keys: J12 level scripts (dialogue, waiting, skipping), J13 the cat.
public class StoryTests
{
    /// <summary>
    /// The leading slash keeps a map whose name only ends the same way from matching. FindIndex
    /// gives -1 when no level matches.
    /// </summary>
    static int Index(string map) => LevelData.chapters[0].levels.FindIndex(l => l.map.Path.EndsWith("/" + map + ".json"));
    static LevelManager Lm => PlayTests.Level;
    static bool Showing(Component c) => c.gameObject.activeSelf;
    /// <summary>
    /// Compares short name hashes on layer 0 only, so states are named without a layer prefix.
    /// </summary>
    static bool Playing(Animator a, string state) => a.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash(state);

    // Holds the Skip key until the running script skips.
    static void Skip()
    {
        Hold(KeyCode.S, 200);
        Play.Until(() => Lm.skippingScript, 120, "the skip");
        // S may still be held when the skip starts. Clearing the keys keeps it from carrying into
        // the next step.
        EngineLoop.ClearKeys();
    }

    // Walks right to the cat and pets it with the down key.
    static void Pet(int times)
    {
        var p = PlayTests.Player;
        Hold(KeyCode.RightArrow, 100);
        Play.Until(() => At.x >= 86, 60, "by the cat");
        // Releasing right at x 86 stops the player by the cat, and the pet bubble must then show
        // within 10 frames.
        EngineLoop.ClearKeys();
        Play.Until(() => Showing(PetInstructions.instance), 10, "the pet bubble");
        for (int i = 0; i < times; i++)
        {
            Play.Frames(20);
            Hold(KeyCode.DownArrow, 5);
            Play.Until(() => p.state == p.states.petting, 30, "petting");
            // Each pet waits for petting to end before the next one starts, so every pet counts
            // separately.
            Play.Until(() => p.state == p.states.regular, 200, "the end of the pet");
        }
    }

    [Fact]
    public void TheDreamScriptTalksWaitsForTheConfirmKeyAndTheSkipKeySkipsTheRest()
    {
        Play.ToGame("j12-dream", 0, Index("Chapter1_Dream"));
        Play.Until(() => Showing(Dialog.instance), 120, "Miremex's first line");
        Assert.Equal("Where am I?", Dialog.instance.label.text);
        Play.Frames(120);
        // After 120 idle frames the line still shows and the script is still running, so the
        // script does not move on by itself.
        Assert.True(Showing(Dialog.instance) && Lm.executingScript);  // waiting for the confirm key
        Tap(KeyCode.Return);
        Play.Until(() => Showing(BotDialog.instance), 30, "the giant head's line");
        Assert.Equal("Hello, little one.", BotDialog.instance.label.text);

        // Skipped: the head goes at once, the floor opens and Miremex falls into the next level, whose script plays.
        var head = ScriptActor.actors["gianthead"];
        Skip();
        Play.Until(() => !head.gameObject.activeSelf, 10, "the head gone");
        Play.Until(() => Lm.levelIndex == Index("Chapter1_Glitch"), 100, "the fall into the next level");
        // The level manager and the save state must both agree on the new level.
        Assert.Equal(Index("Chapter1_Glitch"), State.Current.LevelIndex);
        Play.Until(() => Showing(Dialog.instance), 200, "the next level's first line");
        Assert.Equal("And where am I now?", Dialog.instance.label.text);
        Assert.False(ScriptActor.actors["unicorn"].gameObject.activeSelf); // hidden from the level's start until its line
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheTutorialsShowTheirBubblesAndTheTriggersOpenTheWayOut()
    {
        Play.ToGame("j12-tutorials", 0, Index("Chapter1_Glitch"));
        var p = PlayTests.Player;
        Skip();
        // The opening script is skipped and must end within 60 frames before any movement starts.
        Play.Until(() => !Lm.executingScript, 60, "the skipped script's end");
        // Right stays held through the bubbles below. The Z taps are the only other input.
        Hold(KeyCode.RightArrow, 1000);
        Play.Until(() => Showing(ZigZagInstructions.instance), 60, "the zig-zag bubble, the fireball halted");
        Play.Frames(10);
        Tap(KeyCode.Z);                                                   // turns down: the fireball ends on the floor
        Play.Until(() => p.state == p.states.regular && !Showing(ZigZagInstructions.instance), 30, "the fireball's end");
        Play.Until(() => p.states.regular.pushing, 60, "at the ledge");
        Tap(KeyCode.Z);
        Play.Until(() => Showing(ClimbInstructions.instance), 60, "the climb bubble while hanging");
        Play.Until(() => p.state == p.states.climbing && !Showing(ClimbInstructions.instance), 30, "climbing");

        // On the step the trigger waits for the player to land, opens the hatch and teaches the dash
        Play.Until(() => Showing(Dialog.instance), 100, "the trigger's line");
        // Dash stays off until the trigger's line is confirmed.
        Assert.False(State.Current.buffer.dashEnabled);
        Play.Frames(50);
        Tap(KeyCode.Return);
        Play.Until(() => Showing(DashInstructions.instance), 60, "the dash bubble");
        Assert.True(State.Current.buffer.dashEnabled);
        Play.Until(() => !Lm.executingScript, 10, "the trigger's end");
        Tap(KeyCode.X);
        // The first dash hides the dash bubble.
        Play.Until(() => !Showing(DashInstructions.instance), 10, "the dash");
        Play.Until(() => Showing(Dialog.instance), 120, "the line at the bottom of the pit under the hatch");
        Play.Frames(50);
        Tap(KeyCode.Return);
        Play.Until(() => Lm.levelIndex == Index("Chapter1_Bedroom"), 60, "the next level");
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheHomeCatIsPettedFromTheKeysAndTheCountAndThePlaceAreKeptInTheSave()
    {
        // ToGame returns the data folder, which is used below to read the slot file.
        var dir = Play.ToGame("j13-pet", 0, 0);
        var p = PlayTests.Player;
        Pet(1);
        Assert.Equal(1, State.Current.catPettedCounter);
        // A location is stored as the level index, 0 here.
        Assert.Equal(new[] { 0 }, State.Current.catPetLocations);
        Tap(KeyCode.R);                                                   // the retry reloads the level and saves
        Play.Until(() => p.state == p.states.death, 10, "the retry");
        Play.Until(() => p.state == p.states.regular, 200, "back at the entrance");
        // Read only after the retry, once the save has been written to disk.
        var save = File.ReadAllText(Path.Combine(dir, "slot_0.miremex"));
        Assert.Contains("\"catPettedCounter\":1", save);
        Assert.Contains("\"catPetLocations\":[0]", save);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void ThePlayableCatHuntsTheSpiderFromTheKeysThenSleepsAndTheLastLevelEndsTheChapter()
    {
        Play.ToGame("j13-cat", 0, Index("Chapter1_Cat"));
        Play.Until(() => Showing(Dialog.instance), 200, "the cat's line");
        // Checks both conditions at once: the test fails if either the player or the skip widget
        // is showing.
        Assert.False(Lm.player.gameObject.activeSelf || Showing(SkipWidget.instance));   // the player hidden, no skipping
        Play.Frames(50);
        Tap(KeyCode.Return);
        Play.Until(() => !Lm.executingScript, 60, "the end of the script");

        var cat = PlayableCatController.instance;
        var spider = SmallSpider.instance;
        Hold(KeyCode.RightArrow, 1000);
        // The cat must land at y 24 first. The spider then has only 5 frames to startle.
        Play.Until(() => cat.body.pixelPosition.y == 24, 200, "the cat down on the floor");
        Play.Until(() => Playing(spider.animator, "SmallSpiderStartle"), 5, "the startled spider");
        Play.Until(() => cat.body.pixelPosition.x >= 366, 100, "the cat at the spider");
        // Clearing the keys stops the cat before it pounces with X.
        EngineLoop.ClearKeys();
        Tap(KeyCode.X);
        Play.Until(() => Playing(spider.animator, "SmallSpiderDeath"), 30, "the spider caught");
        Play.Until(() => Playing(cat.animator, "CatSleep"), 200, "the cat asleep");
        Play.Until(() => Object.FindObjectOfType<ChapterComplete>() != null, 200, "the chapter complete screen");
        Assert.Equal(1, State.Current.chapters[0].timesCompleted);
        // Completing the chapter counts the completion, moves the save to chapter index 1 and
        // unlocks that chapter.
        Assert.Equal(1, State.Current.ChapterIndex);                      // on to chapter two
        Assert.True(State.Current.chapters[1].unlocked);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void EveryPetIsCountedAndItsPlaceKeptOnceByChapterAndLevel()
    {
        Play.ToGame("j13-pet-place", 0, Index("Chapter1_Hallway"));
        Skip();                                                           // the cat comes along into the hallway
        Play.Until(() => !Lm.executingScript, 60, "the skipped script's end");
        Pet(2);
        Assert.Equal(2, State.Current.catPettedCounter);
        // Two pets in one level count twice but add the level index only once.
        Assert.Equal(new[] { Index("Chapter1_Hallway") }, State.Current.catPetLocations);
    }
}
