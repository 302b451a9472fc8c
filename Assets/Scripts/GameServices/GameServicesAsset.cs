/*
 * Loads the achievement list from the Resources asset "GameServices" on first access and indexes
 * it by key whenever the asset is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class GameServicesAsset : ScriptableObject
{
    public List<Achievement> achievements = new List<Achievement>();
    public Dictionary<string, Achievement> achievementsByKey = new Dictionary<string, Achievement>();

    private static GameServicesAsset _instance;
    public static GameServicesAsset instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<GameServicesAsset>("GameServices");
            }
            return _instance;
        }
    }

    void OnEnable()
    {
        for (int i = 0; i < achievements.Count; i++)
        {
            Achievement ach = achievements[i];
            // Dictionary.Add throws on a duplicate or null key, so every achievement key must be
            // set and unique.
            achievementsByKey.Add(ach.key, ach);
        }
    }

    /// <summary>
    /// Returns the first achievement whose ID for the platform, with the Default fallback, equals
    /// id. A null id matches any achievement that has no ID.
    /// </summary>
    internal Achievement GetAchievementByPlatformID(GameServices.Platform platform, string id)
    {
        for (int i = 0; i < achievements.Count; i++)
        {
            Achievement achievement = achievements[i];
            if (achievement.GetID(platform) == id)
            {
                return achievement;
            }
        }
        return null;
    }
}
