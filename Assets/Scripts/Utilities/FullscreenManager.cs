/*
 * Static screen helpers. The class loads a snapshot of the supported resolutions and keeps a hover
 * cool-down that restarts whenever the screen mode or size changes. It also looks up the saved
 * fullscreen resolution.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FullscreenManager
{
    public static List<Resolution> resolutions = new List<Resolution>(Screen.resolutions);

    private static FullScreenMode mode = Screen.fullScreenMode;
    private static Vector2Int screenSize = new Vector2Int(Screen.width, Screen.height);
    private static int countDownEnd;

    // frames left in which mouse hover is ignored after the screen mode or size changed
    public static int disableMouseOverCountDown
    {
        get
        {
            Vector2Int size = new Vector2Int(Screen.width, Screen.height);
            if (Screen.fullScreenMode != mode || size != screenSize)
            {
                mode = Screen.fullScreenMode;
                screenSize = size;
                // The check runs lazily on each read. A change seen on frame 500 makes the getter
                // return 30 there, then 29, reaching 0 at frame 530 and going negative after.
                countDownEnd = Time.frameCount + 30;
            }
            return countDownEnd - Time.frameCount;
        }
    }

    public static Resolution GetFullScreenResolution()
    {
        Resolution resolution = Screen.currentResolution;
        int width = PlayerPrefs.GetInt("fullscreen_width", resolution.width);
        int height = PlayerPrefs.GetInt("fullscreen_height", resolution.height);
        // The last matching resolution wins. With no match, the current resolution is returned
        // unchanged.
        foreach (Resolution r in resolutions)
        {
            if (r.width == width && r.height == height)
            {
                resolution = r;
            }
        }
        return resolution;
    }
}
