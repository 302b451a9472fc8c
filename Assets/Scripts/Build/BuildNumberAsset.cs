/*
 * Stores a build number and build time in an asset that is loaded once from Resources and cached
 * in a static field.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class BuildNumberAsset : ScriptableObject
{
    private static BuildNumberAsset _instance;
    public int buildNumber;
    public long buildDateTicks;
    /// <summary>
    /// Turns the stored ticks back into a DateTime; the default of zero ticks gives
    /// DateTime.MinValue.
    /// </summary>
    public DateTime BuildDate => new DateTime(buildDateTicks);

    public static BuildNumberAsset instance
    {
        get
        {
            if (_instance == null) 
                _instance = Resources.Load<BuildNumberAsset>("BuildNumber");

            return _instance;
        }
    }
}
