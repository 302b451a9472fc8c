/*
 * Display settings page: Awake copies UserSettings into the togglers while initializing is true,
 * so every Toggle handler called during that setup returns without writing settings back. OnEnable
 * shows the current fullscreen resolution and state; Update keeps the fullscreen toggle and
 * resolutions button in step with the real screen, returns to Main on back, and warns when vsync
 * is enabled but QualitySettings still reports it off after a three-second grace period.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class SettingsWidgetVideoPage : SettingsWidgetPage {
    bool initializing = true;
    [FormerlySerializedAs("toggler")] public Toggler togglerFullscreen;
    public TextMeshProUGUI resolutionLabel;
    public GameObject btnResolutions;
    public Toggler togglerVsync;
    public Toggler togglerBlood;
    public Toggler togglerFullScreenMode;
    public Toggler cameraShake;
    public Toggler togglerScaleMode;

    [FormerlySerializedAs("togglerFlashes")]
    public Toggler togglerFlickering;

    public SelectionGroup selectionGroup;
    public GameObject vsyncFailed1;
    public GameObject vsyncFailed2;
    private bool prevFullscreen = false;

    /// <summary>
    /// Grace seconds before the vsync warning shows; reset to 3 whenever vsync is off in settings
    /// or QualitySettings reports it on.
    /// </summary>
    private float failedDelay = 3;

    public override void Awake() {
        base.Awake();
        vsyncFailed1.gameObject.SetActive(false);
        vsyncFailed2.gameObject.SetActive(false);
        togglerVsync.isChecked = UserSettings.vSync;
        togglerBlood.isChecked = UserSettings.blood;
        cameraShake.isChecked = UserSettings.cameraShake;
        togglerFlickering.isChecked = UserSettings.flickering;
        togglerFullScreenMode.isChecked = UserSettings.fullscreenExclusive;
        togglerScaleMode.isChecked = UserSettings.scaleMode == UserSettings.ScaleMode.Stretched;
        initializing = false;
    }

    void OnEnable() {
        Resolution current = FullscreenManager.GetFullScreenResolution();
        resolutionLabel.text = current.width + "x" + current.height;
        // Resolution picking needs fullscreen and more than one available resolution.
        btnResolutions.SetActive(FullscreenManager.resolutions.Count > 1 && Screen.fullScreen);
        selectionGroup.selectedIndex = 0;
        togglerFullscreen.isChecked = Screen.fullScreen;
        prevFullscreen = Screen.fullScreen;
        failedDelay = 3;
    }

    void Update() {
        if (InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame) {
            settingsWidget.ShowPage("Main");
            FmodSoundPlayer.PlayBackSound();
        }

        // Syncs the toggle whenever the real fullscreen state changes, by any route, and hides the
        // cursor.
        if (prevFullscreen != Screen.fullScreen) {
            togglerFullscreen.isChecked = Screen.fullScreen;
            prevFullscreen = Screen.fullScreen;
            Cursor.visible = false;
        }
        
        if (FullscreenManager.resolutions.Count > 1 && togglerFullscreen.isChecked) {
            // Selection resets to the first item whenever the button appears or disappears, since
            // the item list changes under it.
            if (!btnResolutions.activeInHierarchy) {
                btnResolutions.SetActive(true);
                selectionGroup.selectedIndex = 0;
            }
        } else {
            if (btnResolutions.activeInHierarchy) {
                selectionGroup.selectedIndex = 0;
                btnResolutions.SetActive(false);
            }
        }

        if (UserSettings.vSync) {
            if (QualitySettings.vSyncCount == 0) {
                if (failedDelay > 0) {
                    // Until the countdown, on Utilities.deltaTime, reaches 0, both warnings stay
                    // hidden.
                    failedDelay -= Utilities.deltaTime;
                    vsyncFailed1.gameObject.SetActive(false);
                    vsyncFailed2.gameObject.SetActive(false);
                } else {
                    // vsyncFailed1 shows for exclusive fullscreen, vsyncFailed2 otherwise.
                    vsyncFailed1.gameObject.SetActive(UserSettings.fullscreenExclusive);
                    vsyncFailed2.gameObject.SetActive(!UserSettings.fullscreenExclusive);
                }
            } else {
                failedDelay = 3;
                vsyncFailed1.gameObject.SetActive(false);
                vsyncFailed2.gameObject.SetActive(false);
            }
        } else {
            failedDelay = 3;
            vsyncFailed1.gameObject.SetActive(false);
            vsyncFailed2.gameObject.SetActive(false);
        }
    }

    public void ToggleFullscreen(bool fullscreen) {
        if (initializing) return;
        // The saved preference picks exclusive or borderless fullscreen; turning fullscreen off
        // gives Windowed.
        if (UserSettings.fullscreenExclusive)
            Screen.fullScreenMode = fullscreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed;
        else
            Screen.fullScreenMode = fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
    }

    public void ToggleFullscreenExclusive(bool exclusive) {
        if (initializing) return;
        UserSettings.fullscreenExclusive = exclusive;
        // While windowed only the preference is saved; ToggleFullscreen applies it the next time
        // fullscreen is turned on.
        if (Screen.fullScreen) {
            if (exclusive)
                Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
            else
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public void ToggleVSync(bool vsync) {
        if (initializing) return;
        UserSettings.vSync = vsync;
    }
    
    public void ToggleBlood(bool blood) {
        if (initializing) return;
        UserSettings.blood = blood;
    }
    
    public void ToggleCameraShake(bool cameraShake) {
        if (initializing) return;
        UserSettings.cameraShake = cameraShake;
    }

    public void ToggleFlickering(bool flickering) {
        if (initializing) return;
        UserSettings.flickering = flickering;
    }
    
    public void ToggleScaleMode(bool stretched) {
        if (initializing) return;
        // Checked means Stretched and unchecked means Cropped, matching how Awake sets the toggle.
        UserSettings.scaleMode = stretched ? UserSettings.ScaleMode.Stretched : UserSettings.ScaleMode.Cropped;
    }
}
