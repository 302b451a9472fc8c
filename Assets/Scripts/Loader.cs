/*
 * Boot scene controller that keeps the UI camera matched to the main camera and fades in a loading
 * canvas. It loads project data, starts loading the Menus scene without activating it, and waits
 * for the FMOD banks and the splash. Only then does it initialise settings and sound and let the
 * scene activate.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using Debug = System.Diagnostics.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine.Serialization;

public class Loader : MonoBehaviour
{
    public GameObject expired;
    public Camera uiCam;
    public Camera mainCam;
    public PixelPerfectCamera ppc;
    public Splash1 splash1;
    
    void Update ()
    {
        uiCam.orthographicSize = mainCam.orthographicSize;
        var rect = mainCam.rect;
        rect.width += .0001f; // gross hack to deal with camera glitch
        uiCam.rect = rect;
        ppc.stretchFill = UserSettings.scaleMode == UserSettings.ScaleMode.Stretched;
        if (splash1.showLoading) {
            // Unscaled time keeps the fade running whatever Time.timeScale is.
            loadinCanvasGroup.alpha = Utilities.Approach(loadinCanvasGroup.alpha, 1, Time.unscaledDeltaTime * 8);
        }
        UserSettings.CheckVSync();
    }

    public CanvasGroup loadinCanvasGroup;
    
    void Awake()
    {
        loadinCanvasGroup.alpha = 0f;
        // vSyncFailed stays true for the whole load and is cleared just before the menu scene is
        // activated.
        UserSettings.vSyncFailed = true;
        Application.runInBackground = UserSettings.runInBackground;
        
    }

    IEnumerator Start ()
    {
        expired.SetActive(false);

        SwitchUtils.Init();

        // One frame passes before the project data load.
        yield return null;

        var stopwatch = new Stopwatch();
        stopwatch.Start();

        LevelData.LoadProject();

        stopwatch.Stop();

        // Load timing is displayed only in dev builds, and only if the label is assigned.
        if (BuildManager.instance.devBuild) {
            if (lblTime != null)
                lblTime.text = stopwatch.Elapsed.ToString();
        }

        yield return null;

        var DEVBUILD = MenuManager.DEVBUILD;

        Application.backgroundLoadingPriority = ThreadPriority.Normal;
        var async = SceneManager.LoadSceneAsync ("Menus");
        // With activation held off, the async load cannot finish until allowSceneActivation is set
        // back to true below.
        async.allowSceneActivation = false;

        FMODUnity.RuntimeManager.LoadBank("Music", true);
        FMODUnity.RuntimeManager.LoadBank("SFX", true);

        // Both banks must be loaded before waiting on the splash and calling FmodSoundPlayer.Init.
        while (FMODUnity.RuntimeManager.AnyBankLoading ()) {
            yield return null;
        }

        yield return new WaitForSeconds(.2f);
        while (!splash1.done) {
            yield return null;
        }

        UserSettings.Init();
        FmodSoundPlayer.Init();

        UserSettings.vSyncFailed = false;
        // Lets the preloaded Menus scene activate; the loop below waits until it has.
        async.allowSceneActivation = true;

        while (!async.isDone) {
            yield return null;
        }
    }

    public TextMeshProUGUI lblTime;
}
