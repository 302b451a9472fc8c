/*
 * Stores one achievement's per-platform IDs along with its achieved and submitted flags, which are
 * saved in PlayerPrefs and read lazily on first use. BeginSumitting opens a 60-second Submitting
 * window that blocks resubmission. FinalizeSubmit or an adaptor sets Submitted once the platform
 * confirms.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class PlatformID
{
    public GameServices.Platform platform;
    public string id;
}

[Serializable]
public class Achievement
{
    public string key;
    public List<PlatformID> platformIDs;

    private DateTime submitStartDate;

    public bool Submitting
    {
        get
        {
            // Before any submission the start date is tick 0, so the elapsed time is huge and this
            // is false.
            return (DateTime.Now - submitStartDate).TotalSeconds < 60;
        }
    }

    bool? _achieved;
    public bool Achieved
    {
        get
        {
            if (_achieved == null)
            {
                // The value is cached after the first read, so later direct PlayerPrefs edits are
                // not seen.
                _achieved = PlayerPrefs.GetInt("achievement_" + key + "_achieved", 0) == 1;
            }
            return _achieved.Value;
        }
        set
        {
            if (_achieved != value)
            {
                _achieved = value;
                PlayerPrefs.SetInt("achievement_" + key + "_achieved", value ? 1 : 0);
            }
        }
    }

    string achievementSubmittedKey
    {
        get
        {
            // The key is per achievement; for example, key "all_cubes" gives
            // "achievement_all_cubes_submitted_gog".
            return "achievement_" + key + "_submitted_gog";
        }
    }
    bool? _submitted;
    public bool Submitted
    {
        get
        {
            if (_submitted == null)
            {
                _submitted = PlayerPrefs.GetInt(achievementSubmittedKey, 0) == 1;
            }
            return _submitted.Value;
        }
        set
        {
            if (_submitted != value)
            {
                _submitted = value;
                PlayerPrefs.SetInt(achievementSubmittedKey, value ? 1 : 0);
            }
        }
    }

    internal void Reset()
    {
        Achieved = Submitted = false;
        // Tick 0 ends any Submitting window at once, so the next unlock can submit again.
        submitStartDate = new DateTime(0);
    }

    internal string GetID(GameServices.Platform platform)
    {
        // A platform-specific entry wins and Default is the fallback; null means there is no ID
        // for either.
        for (int i = 0; i < platformIDs.Count; i++)
        {
            PlatformID ID = platformIDs[i];
            if (ID.platform == platform)
            {
                return ID.id;
            }
        }
        for (int i = 0; i < platformIDs.Count; i++)
        {
            PlatformID ID = platformIDs[i];
            if (ID.platform == GameServices.Platform.Default)
            {
                return ID.id;
            }
        }
        return null;
    }

    internal void BeginSumitting()
    {
        submitStartDate = DateTime.Now;
    }

    internal void FinalizeSubmit()
    {
        Submitted = true;
    }
}
