/*
 * Times frames against the wall clock while UserSettings.vSync is on, and sets
 * UserSettings.vSyncFailed when most timed windows run well above 60 frames per second. Start,
 * regaining focus, and Update's detection of a change in full-screen mode, resolution, refresh
 * rate or the vSync setting all go through RunCoroutine. RunCoroutine snapshots those values and
 * restarts CoCheckVSync, which waits a settling delay before timing. Losing focus stops the
 * timing.
 */
using System;
using UnityEngine;

public class VSyncChecker : MonoBehaviour
{
    public static VSyncChecker instance;
    private bool running;
    private FullScreenMode prevFullScreenMode;
    private bool prevVSync;
    private int prevResWidth;
    private int prevResHeight;
    private int prevResRate;

    private void Start()
    {
        RunCoroutine(10, false);
    }

    /// <summary>
    /// Regaining focus restarts timing after 30 frames but keeps an earlier failure, since reset is
    /// false; losing focus stops every coroutine on this component.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            UserSettings.tempDisableVSync = true;
            RunCoroutine(30, false);
        }
        else
        {
            if (BuildManager.instance.devBuild)
                Debug.Log("lost focus, stopping coroutines");
            StopAllCoroutines();
            running = false;
        }
    }

    /// <summary>
    /// Only the first matching change is handled in a frame. Display changes get a 120-frame delay
    /// and a vSync toggle only 5, and both pass reset true so an earlier failure is cleared.
    /// RunCoroutine refreshes the stored values, so a given change fires once.
    /// </summary>
    private void Update()
    {
        if (Screen.fullScreenMode != prevFullScreenMode)
        {
            UserSettings.tempDisableVSync = true;
            RunCoroutine(120, true);
        }

        else if (
            Screen.currentResolution.width != prevResWidth ||
            Screen.currentResolution.height != prevResHeight ||
            Screen.currentResolution.refreshRate != prevResRate)
        {
            UserSettings.tempDisableVSync = true;
            RunCoroutine(120, true);
        }
        else if (UserSettings.vSync != prevVSync)
        {
            UserSettings.tempDisableVSync = true;
            RunCoroutine(5, true);
        }
    }

    private void RunCoroutine(int frameDelay, bool reset)
    {
        // The snapshot is taken before anything else, so Update stops seeing the change even when
        // vSync is off and no coroutine starts.
        prevFullScreenMode = Screen.fullScreenMode;
        prevVSync = UserSettings.vSync;
        prevResWidth = Screen.currentResolution.width;
        prevResHeight = Screen.currentResolution.height;
        prevResRate = Screen.currentResolution.refreshRate;
        
        if (running)
        {
            if (BuildManager.instance.devBuild)
                Debug.Log("stopping coroutines");
            // StopAllCoroutines ends every coroutine on this component, which keeps only one
            // CoCheckVSync running at a time.
            StopAllCoroutines();
        }

        if (BuildManager.instance.devBuild)
            Debug.Log("vsync setting :: " + UserSettings.vSync);
        
        if (UserSettings.vSync)
        {
            if (BuildManager.instance.devBuild)
                Debug.Log("Starting coroutine");

            if (reset)
            {
                if (BuildManager.instance.devBuild)
                    Debug.Log("resetting");
                UserSettings.vSyncFailed = false;
            }
            
            StartCoroutine(CoCheckVSync(frameDelay));
            running = true;
        }
        
    }

    private System.Collections.IEnumerator CoCheckVSync(int frameDelay)
    {
        while (frameDelay > 0)
        {
            frameDelay--;
            yield return null;
        }
        
        // When the temporary flag is set, the coroutine clears it and waits 15 more frames before
        // timing begins.
        if (UserSettings.tempDisableVSync)
        {
            UserSettings.tempDisableVSync = false;
            for (int i = 0; i < 15; i++)
            {
                yield return null;
            }
        }
        while (true)
        {
            // Turning vSync off mid-check idles the loop each frame rather than ending it, so
            // timing resumes once vSync is back on.
            if (!UserSettings.vSync)
            {
                yield return null;
                continue;
            }
            int numFail = 0;
            // Four windows of 10 frames each are timed with DateTime.UtcNow, so Time.timeScale has
            // no effect. 10 frames in 0.1 s is 100 fps and counts as a failure; at 60 Hz they take
            // about 0.167 s, which gives 60 and passes the 64 limit.
            for (int i = 0; i < 4; i++)
            {
                DateTime start = DateTime.UtcNow;
                for (int j = 0; j < 10; j++)
                {
                    yield return null;
                }
                TimeSpan delta = DateTime.UtcNow - start;
                if (10 / delta.TotalSeconds >= 64)
                {
                    numFail++;
                }
            }

            // In dev builds, holding F11 when a round ends sets the failure count to 3.
            if (BuildManager.instance.devBuild && Input.GetKey(KeyCode.F11))
            {
                numFail = 3;
            }

            // A failure needs a nonzero vSyncCount, no failure already recorded, and at least 3 of
            // the 4 windows fast. The coroutine then ends and does not time again until
            // RunCoroutine starts it.
            if (QualitySettings.vSyncCount != 0 && !UserSettings.vSyncFailed && numFail >= 3)
            {
                if (BuildManager.instance.devBuild && !UserSettings.vSyncFailed)
                    Debug.Log("vsync failed");
                
                UserSettings.vSyncFailed = true;
                yield break;
            }

            // After a passing round, waits 120 frames before the next round of four windows.
            for (int i = 0; i < 120; i++)
            {
                yield return null;
            }
        }
    }
    
}
