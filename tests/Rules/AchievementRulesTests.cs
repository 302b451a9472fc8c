/*
 * Checks which achievements AchievementManager grants for edited saves, and that errors reach the
 * log file. Save boots, waits for the services adaptor and clears every achievement. It then edits
 * one slot, writes it and reloads all slots from disk, so the checks run on what was read back
 * rather than on the edited object. Earned lists the achieved keys in the asset's order, and the
 * expected arrays follow that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AchievementRulesTests
{
    // Boots with the GOG adaptor ready and every achievement cleared (the G key's work), then writes a save.
    static State Save(string name, int slot, Action<State> edit)
    {
        Play.Boot(name);
        Play.Until(() => GameServices.AdaptorReady, 300, "the GOG adaptor ready");
        // The reset waits for the adaptor so that achievements from earlier runs do not show up in
        // Earned.
        GameServices.Reset();
        edit(State.states[slot]);
        State.states[slot].SaveToDisk();
        State.states.Clear();
        // Clearing the slots first means the returned state is the one read from disk.
        State.LoadStates();
        return State.states[slot];
    }

    static string[] Earned() => GameServicesAsset.instance.achievements.Where(a => a.Achieved).Select(a => a.key).ToArray();

    [Fact]
    public void ASaveEarnsChapterFlawlessAndCubeAchievementsButAGemCheckOnlyCubes()
    {
        var s = Save("ach-chapter", 1, st =>
        {
            st.chapters[0].timesCompleted = 1;
            st.chapters[1].timesCompleted = 2;
            st.chapters[1].flawless = true;
            st.gems.AddRange(LevelData.chapters[1].gems);
        });
        AchievementManager.CheckAchievements(s, 1, true); // a gem collected in chapter 2
        Assert.Equal(new[] { "chapter2_all_cubes" }, Earned());
        AchievementManager.CheckAchievements(s);
        Assert.Equal(new[] { "chapter1", "chapter2", "chapter2_flawless", "chapter2_all_cubes" }, Earned());
        Play.Frames(10);
        // Submission is marked in PlayerPrefs a few frames later. Chapter three was never
        // completed, so its flag stays 0.
        Assert.Equal(1, PlayerPrefs.GetInt("achievement_chapter2_flawless_submitted_gog"));
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_chapter3_submitted_gog"));
    }

    [Fact]
    public void AFullSaveEarnsExactlyTheAchievementsTheAssetListsAndTheEasySlotNone()
    {
        Action<State> all = st =>
        {
            foreach (var c in st.chapters) { c.timesCompleted = 1; c.flawless = true; }
            st.gems.AddRange(LevelData.chapters.SelectMany(c => c.gems));
            st.lostLevelsSub10 = true;
        };
        AchievementManager.CheckAchievements(Save("ach-easy", 4, all));
        // Slot 4 earns nothing, even with every chapter complete and flawless.
        Assert.Empty(Earned());

        var unlocked = new HashSet<string>();
        // Substring(21) strips the 21-character "UnlockAchievement :: " prefix and keeps only the
        // key.
        Application.LogCallback seen = (c, s, t) => { if (c.StartsWith("UnlockAchievement :: ")) unlocked.Add(c.Substring(21)); };
        Application.logMessageReceived += seen;
        try { AchievementManager.CheckAchievements(Save("ach-full", 0, all)); }
        finally { Application.logMessageReceived -= seen; }
        var listed = GameServicesAsset.instance.achievements.Select(a => a.key).ToArray();
        Assert.Equal(listed.OrderBy(k => k), unlocked.OrderBy(k => k));
        // Earned must match the asset's full list in order, not just as a set.
        Assert.Equal(listed, Earned());
        Play.Frames(10);
        Assert.All(listed, k => Assert.Equal(1, PlayerPrefs.GetInt("achievement_" + k + "_submitted_gog")));
    }

    [Fact]
    public void ErrorsAndExceptionsGoToTheErrorLogPlainMessagesDoNot()
    {
        Play.Boot("errorlog");
        string id = Guid.NewGuid().ToString("N");
        Debug.Log("plain " + id);
        Debug.LogWarning("warning " + id);
        Debug.LogError("error " + id);
        Debug.LogException(new InvalidOperationException("thrown " + id));
        var log = File.ReadAllText(Path.Combine(Application.dataPath, "miremex-log.txt"));
        // Errors and exceptions are written as a type line followed by the message line. Plain
        // logs and warnings are left out.
        Assert.Contains("Error\nerror " + id + "\n", log);
        Assert.Contains("Exception\nInvalidOperationException: thrown " + id + "\n", log);
        Assert.DoesNotContain("plain " + id, log);
        Assert.DoesNotContain("warning " + id, log);
    }
}
