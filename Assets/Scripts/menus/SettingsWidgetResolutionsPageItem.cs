/*
 * One row of the resolution list: Init labels it width x height and checks it when width, height
 * and refresh rate match the current fullscreen resolution. Activate applies its resolution at
 * once, remembers the old one and asks for confirmation; accepting saves width and height to
 * PlayerPrefs and moves the check here, declining restores the previous resolution.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class SettingsWidgetResolutionsPageItem : MonoBehaviour {
    public TextMeshProUGUI label;

    SettingsWidgetResolutionsPage page;
    Resolution resolution;
    public GameObject check;

    internal void Init(SettingsWidgetResolutionsPage page, Resolution res, Resolution current) {
        this.page = page;
        this.resolution = res;

        label.text = res.width + "<color=#ffffff99>x</color>" + res.height;
        check.SetActive(res.width == current.width && res.height == current.height && res.refreshRate == current.refreshRate);
    }

    public void Activate() {
        // Choosing the already applied row does nothing.
        if (check.activeSelf)
            return;
        
        // Captured before switching so a declined change can be rolled back; the fullscreen mode
        // is kept either way.
        int width = Screen.currentResolution.width;
        int height = Screen.currentResolution.height;
        int refreshRate = Screen.currentResolution.refreshRate;
        FullScreenMode mode = Screen.fullScreenMode;
        Screen.SetResolution(resolution.width, resolution.height, mode, resolution.refreshRate);
        ButtonModal.Confirm(Translator.TranslateUI("confirm_resolution", "Confirm Resolution"), Translator.TranslateUI("confirm_resolution_text", "Do you want to keep this resolution?"), 1, (result) => {
            if (result) {
                PlayerPrefs.SetInt("fullscreen_width", resolution.width);
                PlayerPrefs.SetInt("fullscreen_height", resolution.height);
                page.SetChecked(this);

            } else {
                Screen.SetResolution(width, height, mode, refreshRate);
            }
            // Runs after either answer.
            page.selectionGroup.active = true;
        }, 5);
    }
}
