using System.Linq;
using Miremex;
using UnityEngine;
using Xunit;

// Every shipped level, with its entities, runs with the player in it and logs no error.
public class EntitiesTests
{
    [Fact]
    public void EveryShippedLevelLoadsAndRunsItsEntitiesWithoutErrors()
    {
        Play.ToGame("entities-all");
        // The easy chapters only link to the levels of their real chapters, played here.
        foreach (var chapter in LevelData.chapters.Where(c => c.easyModeFor == null))
            for (int i = 0; i < chapter.levels.Count; i++)
            {
                // Sets the save's place before loading, so the Game scene opens on this level.
                State.Current.ChapterIndex = chapter.index;
                State.Current.chapter.LevelIndex = i;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
                // Two frames for the scene to load and the level manager to start.
                Play.Frames(2);
                var lm = Object.FindObjectOfType<LevelManager>();
                Assert.Equal((chapter.index, i), (lm.chapterIndex, lm.levelIndex));
                // Entrance, Exit and Cat are placed without a pool. Every other entity needs one.
                foreach (var e in chapter.levels[i].layers.SelectMany(l => l.entities))   // each placed entity has its template
                    Assert.True(lm.entityPools.ContainsKey(e.entity) || e.entityName is "Entrance" or "Exit" or "Cat", e.entityName + " in " + chapter.chapterName);
                Play.Frames(90);
                // Only the first three errors go into the message.
                Assert.True(Play.Errors.Count == 0, chapter.chapterName + " level " + i + ": " + string.Join(" | ", Play.Errors.Take(3)));
            }
    }
}
