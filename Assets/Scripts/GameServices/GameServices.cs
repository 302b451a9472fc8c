/*
 * Acts as the static front door for achievements. It holds the single platform adaptor, flips
 * AdaptorReady and raises OnAdaptorReady when told the adaptor is ready, and turns each unlock
 * into a local Achieved flag plus a platform submission.
 */
using UnityEngine;
using Galaxy.Api;

public static class GameServices
{
    public enum Platform
    {
        Default,
        Steam,
        PS4,
        GOG
    }

    internal static GameServicesAdaptor adaptor;

    /// <summary>
    /// While this is false, SetAdaptor never triggers a reset.
    /// </summary>
    static readonly bool resetOnLoad = false;

    public static event System.Action OnAdaptorReady;
    public static bool AdaptorReady { get; private set; }

    public static void SetAdaptor(GameServicesAdaptor adaptor)
    {
        GameServices.adaptor = adaptor;

        if (BuildManager.instance.devBuild && resetOnLoad)
        {
            GameServices.Reset();
        }
    }

    public static void Reset()
    {
        for (int i = 0; i < GameServicesAsset.instance.achievements.Count; ++i)
        {
            GameServicesAsset.instance.achievements[i].Reset();
        }
        if (adaptor != null)
        {
            adaptor.Reset();
        }
    }

    public static void UnlockAchievement(string key)
    {
        if (BuildManager.instance.devBuild)
        {
            Debug.Log("UnlockAchievement :: " + key);
        }

        Achievement achievement;
        // Unknown keys are ignored at runtime and are logged only in the editor.
        if (!GameServicesAsset.instance.achievementsByKey.TryGetValue(key, out achievement))
        {
            if (Application.isEditor)
            {
                Debug.LogError("Achievement not found : " + key);
            }
            return;
        }

        if (!achievement.Achieved)
        {
            achievement.Achieved = true;
        }

        // Submits only if the achievement is not yet submitted and no attempt started within the
        // last 60 seconds. Without an adaptor, only the local flag changes.
        if (!achievement.Submitted && !achievement.Submitting)
        {
            if (adaptor != null)
            {
                adaptor.SubmitAchievement(achievement);
            }
        }
    }

    public static void TriggerAdaptorReady()
    {
        // The flag is set before the event fires, so handlers already see AdaptorReady as true.
        AdaptorReady = true;
        if (OnAdaptorReady != null)
        {
            OnAdaptorReady();
        }
    }
}
