/*
 * Turns saved progress into achievement unlocks. CheckAchievements goes through the chapters for
 * one State, or for every entry in State.states when no state is given, and then checks the
 * whole-game gem and lost-levels achievements. Nothing runs until GameServices reports the adaptor
 * ready, and easy-mode states unlock nothing. Each unlock goes through
 * GameServices.UnlockAchievement, which skips achievements that are already submitted or being
 * submitted, so repeated checks do not resubmit them.
 */
using UnityEngine;

public static class AchievementManager
{
    /// <summary>
    /// A chapterIndex of -1 means all chapters. gemsOnly skips the completion and flawless
    /// achievements and checks only chapter gem sets.
    /// </summary>
    public static void CheckAchievements(State state = null, int chapterIndex = -1, bool gemsOnly = false)
    {
        // If the adaptor is not ready, the call returns without queuing anything.
        if (!GameServices.AdaptorReady)
        {
            return;
        }

        try
        {
            if (chapterIndex == -1)
            {
                for (int a = 0; a < LevelData.chapters.Count; a++)
                {
                    if (state != null)
                    {
                        CheckChapter(state, LevelData.chapters[a], gemsOnly);
                    }
                    else
                    {
                        for (int b = 0; b < State.states.Count; b++)
                        {
                            CheckChapter(State.states[b], LevelData.chapters[a], gemsOnly);
                        }
                    }
                }
            }
            else
            {
                if (state != null)
                {
                    // A chapterIndex outside LevelData.chapters throws here and is caught below.
                    CheckChapter(state, LevelData.chapters[chapterIndex], gemsOnly);
                }
                else
                {
                    for (int b = 0; b < State.states.Count; b++)
                    {
                        CheckChapter(State.states[b], LevelData.chapters[chapterIndex], gemsOnly);
                    }
                }
            }

            if (state != null)
            {
                CheckAllCubes(state);
                CheckLostLevels(state);
            }
            else
            {
                for (int i = 0; i < State.states.Count; ++i)
                {
                    State s = State.states[i];
                    CheckAllCubes(s);
                    CheckLostLevels(s);
                }
            }
        }
        catch (System.Exception e)
        {
            // The error is logged and, in the editor, play is paused. The remaining checks in this
            // call are skipped.
            Debug.LogError(e);
            if (Application.isEditor)
            {
                Debug.Break();
            }
        }
    }

    private static void CheckLostLevels(State state)
    {
        try
        {
            if (state.EasyMode)
            {
                return;
            }

            if (state.lostLevelsSub10)
            {
                GameServices.UnlockAchievement("lostlevels_sub10");
            }
        }
        catch
        {
            Debug.LogError("lost levels achievement not found");
            return;
        }
    }

    private static void CheckAllCubes(State state)
    {
        if (state.EasyMode)
        {
            return;
        }


        // Requires exact equality between the collected gem count and LevelData.gemCount.
        if (state.gems.Count == LevelData.gemCount)
        {
            GameServices.UnlockAchievement("all_cubes");
        }
    }

    private static void CheckChapter(State state, LevelData.Chapter chapterData, bool gemsOnly)
    {
        if (state.EasyMode)
        {
            return;
        }

        try
        {
            // Chapters that the state has no entry for are skipped.
            if (chapterData.index < 0 || chapterData.index >= state.chapters.Count)
            {
                return;
            }

            State.Chapter chapterState = state.chapters[chapterData.index];
            if (!gemsOnly)
            {
                if (chapterState.timesCompleted > 0)
                {
                    GameServices.UnlockAchievement(chapterData.unlockAchievementID);
                }
                if (chapterState.flawless)
                {
                    GameServices.UnlockAchievement(chapterData.flawlessAchievementID);
                }
            }
            // The non-empty test stops gemless chapters from unlocking through 0 == 0. For
            // example, a chapter with 5 gems unlocks once gemsPersistent holds 5 entries.
            if (chapterData.gems.Count > 0 && chapterState.gemsPersistent.Count == chapterData.gems.Count)
            {
                GameServices.UnlockAchievement(chapterData.allCubesAchievementID);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            if (Application.isEditor)
            {
                Debug.Break();
            }
        }
    }
}
