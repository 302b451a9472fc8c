/*
 * Exercises the Miniscript-based Script class. The static constructor registers two test commands
 * once, probe and probeWait, which log into the shared calls list; Run clears that list before
 * compiling and starting a source. The tests cover statement forms, error reporting, waiting
 * commands, re-registration, delays and skipping through a level's ExecuteScript, and the scripts
 * in the shipped map files compared against the registered commands.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Miniscript;
using Miremex;
using UnityEngine;
using Xunit;

// Level scripts: the statement forms the game's scripts are written in, commands that wait, the Skip key, a command
// registered again, and the shipped scripts themselves.
public class ScriptRulesTests
{
    /// <summary>
    /// The list is static, like the registrations, so every test shares it; each test clears it
    /// before relying on it.
    /// </summary>
    static readonly List<string> calls = new List<string>();
    /// <summary>
    /// Holds the callback that probeWait received; calling it lets the waiting script go on.
    /// </summary>
    static Script.IntrinsicCallback pending;

    static ScriptRulesTests()
    {
        // The parameter a has no default and b defaults to 7; each call logs the two values joined
        // by a bar.
        Script.Register("probe", new Script.Params { { "a", null }, { "b", new ValNumber(7) } },
            (TAC.Context c) => calls.Add(c.GetVar("a") + "|" + c.GetVar("b")));
        Script.Register("probeWait", (TAC.Context c, Script.IntrinsicCallback callback) => pending = callback);
    }

    /// <summary>
    /// A script with no waiting command has already finished when Run returns, since running is
    /// false straight after.
    /// </summary>
    static Script Run(string source)
    {
        calls.Clear();
        var script = new Script(source);
        script.Run();
        return script;
    }

    [Fact]
    public void StatementsRunInOrderWithLiteralArgumentsCommentsAndNamedDefaults()
    {
        Play.Boot("script-forms");
        var s = Run("// the death scripts' form: tab-indented lines\n\t\t\t\tprobe \"x\", 1\n\n  probe \"a, b\", -2.5 // a comment\nprobe \"y\"\nprobe \"t\", true\n\t\t\t");
        Assert.False(s.running);
        // The value true logs as 1, and leading tabs, blank lines and a trailing comment change
        // nothing.
        Assert.Equal(new[] { "x|1", "a, b|-2.5", "y|7", "t|1" }, calls);

        // A broken script and an unknown command are reported; the script stops at the unknown one.
        s = Run("probe \"before\"\nnoSuchCommand 1\nprobe \"after\"");
        Assert.False(s.running);
        Assert.Equal(new[] { "before|7" }, calls);
        Run("probe \"unclosed");
        Assert.Empty(calls);
        // The errors are logged in the order the two runs met them: the unknown command first,
        // then the unclosed string at compile time.
        Assert.Contains("noSuchCommand", Play.Errors[0]);
        Assert.StartsWith("Compiler Error", Play.Errors[1]);
    }

    [Fact]
    public void AWaitingCommandHoldsTheScriptUntilItsCallbackAndAFinishedScriptRunsAgainFromTheTop()
    {
        Play.Boot("script-wait");
        var s = Run("probe \"before\"\nprobeWait\nprobe \"after\"");
        Play.Frames(5);
        Assert.True(s.running);
        Assert.Equal(new[] { "before|7" }, calls);
        pending(null);
        Play.Frames(1);
        Assert.False(s.running);
        Assert.Equal(new[] { "before|7", "after|7" }, calls);

        s.Run();
        // Running the script again starts at the top, logs "before" and waits once more in
        // probeWait.
        Assert.Equal("before|7", calls[2]);
        Assert.True(s.running);

        // A command registered again replaces the old one, also for scripts compiled before.
        var again = new Script("probeAgain");
        Script.Register("probeAgain", (TAC.Context c) => calls.Add("old"));
        Script.Register("probeAgain", (TAC.Context c) => calls.Add("new"));
        // The command is looked up by name when it runs, so a script compiled before both
        // registrations calls the newer one.
        again.Run();
        Assert.Equal("new", calls.Last());
    }

    [Fact]
    public void DelaysCountGameTimeHoldWhilePausedAndTheSkipKeyEndsDialogueAndWaitsAtOnce()
    {
        Play.ToGame("script-skip", 0, 0);
        var level = PlayTests.Level;
        calls.Clear();
        level.ExecuteScript(new Script("delay 0.5\nprobe \"late\""));
        Play.Frames(25);
        level.Setpaused(true, false);
        Play.Frames(30);
        // The 30 paused frames add no game time, so the delay is still unfinished.
        Assert.Empty(calls);
        level.Setpaused(false, false);
        Play.Until(() => calls.Count == 1, 15, "the end of the delay");

        // Actor names are matched in any case, as every other command does.
        level.ExecuteScript(new Script("say \"MIREMEX\", \"dream_where_am_i\"\ndelay 100\nwaitFrame\nprobe \"skipped\""));
        Play.Frames(60);
        Assert.Equal("Where am I?", Dialog.instance.label.text);
        // Holding S skips the dialogue line, the delay of 100 and waitFrame, which lets the last
        // probe through.
        PlayTests.Hold(KeyCode.S, 120);
        Play.Until(() => calls.Count == 2, 150, "the skipped script's end");
        Play.Frames(2);
        Assert.False(Dialog.instance.gameObject.activeSelf);
        Assert.False(level.executingScript || level.skippingScript);

        // An actor a script disables is still known by name, so a later line shows it again
        level.ExecuteScript(new Script("disable \"cat\"\nshow \"cat\""));
        Play.Frames(2);
        Assert.True(ScriptActor.actors["cat"].gameObject.activeSelf);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TheShippedScriptsCompileAndTogetherCallEveryCommandTheLevelManagerRegisters()
    {
        Play.Boot("script-shipped");
        var sources = new List<string>();
        foreach (var map in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Assets", "Resources", "Levels", "Maps"), "*.json", SearchOption.AllDirectories))
        {
            var json = JsonDocument.Parse(File.ReadAllText(map)).RootElement;
            // Script properties sit both on the map itself and on each entity of each layer.
            var props = json.GetProperty("properties").EnumerateArray()
                .Concat(json.GetProperty("layers").EnumerateArray().SelectMany(l => l.GetProperty("entities").EnumerateArray())
                    .SelectMany(e => e.GetProperty("properties").EnumerateArray()));
            foreach (var p in props)
                if (p.GetProperty("key").GetString() is "OnEnter" or "OnTrigger" or "OnKill" && p.GetProperty("value").GetString() is { Length: > 0 } s)
                    sources.Add(new Script(s).source);                    // compiled; an @name is read from Scripts/
        }
        Assert.Empty(Play.Errors);

        // The first identifier of each line, or of each semicolon-separated statement, is taken as
        // the command it calls.
        var called = sources.SelectMany(s => s.Split('\n', ';')).Select(l => Regex.Match(l, @"^\s*([A-Za-z_]\w*)").Groups[1].Value).ToHashSet();
        // Intrinsic keeps every registered command in a private static dictionary named all; print
        // and this class's probe commands are left out.
        var registered = ((System.Collections.IDictionary)typeof(Intrinsic).GetField("all", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Keys
            .Cast<string>().Where(n => n != "print" && !n.StartsWith("probe"));
        // Pins the count, so any command added or removed shows up here.
        Assert.Equal(61, registered.Count());
        Assert.Equal(new[] { "waitForLevelEnd" }, registered.Where(n => !called.Contains(n))); // each level's script ends in its level
    }
}
