/*
 * Builds the fullscreen resolution list each time the page is enabled, cloning a template row per
 * entry of FullscreenManager.resolutions in reverse order and selecting the checked row; OnDisable
 * destroys the rows so each opening starts fresh. Update returns to the Video page on back or when
 * the game leaves fullscreen outside the editor, and scrolls in 28-unit rows to keep the selection
 * in view.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SettingsWidgetResolutionsPage : SettingsWidgetPage {
    public SettingsWidgetResolutionsPageItem template;
    
    public Transform btnBack;
    public SelectionGroup selectionGroup;
    public float scroll = 0;

    public RectTransform content;
    
    List<SettingsWidgetResolutionsPageItem> items = new List<SettingsWidgetResolutionsPageItem>();

    Transform container;

    void OnEnable() {
        // The template is active while cloned so copies start active, then hidden and detached;
        // the container is cached on first enable because the detached template no longer points
        // to it.
        template.gameObject.SetActive(true);
        if (container == null) {
            container = template.transform.parent;
        }
        Resolution current = FullscreenManager.GetFullScreenResolution();
        int selectedIndex = 0;
        // Walks backwards, so the last resolution is listed first.
        for (int i = FullscreenManager.resolutions.Count-1; i >= 0; i--) {
            Resolution res = FullscreenManager.resolutions[i];
            SettingsWidgetResolutionsPageItem item = GetItem();
            item.transform.SetParent(container, false);
            item.transform.SetAsLastSibling();

            item.Init(this, res, current);
            items.Add(item);
            if (item.check.activeSelf) {
                // Maps i to the row's place in the reversed list: with 5 resolutions, i = 4 is row
                // 0 and i = 0 is row 4.
                selectedIndex = FullscreenManager.resolutions.Count - i - 1;
            }
        }
        if (btnBack != null) {
            btnBack.SetAsLastSibling();
        }
        template.gameObject.SetActive(false);
        template.transform.SetParent(null);
        selectionGroup.ReInit();
        selectionGroup.selectedIndex = selectedIndex;
        scroll = 0;
        this.content.anchoredPosition = new Vector2(this.content.anchoredPosition.x, 0);
    }
    
    void OnDisable() {
        foreach (SettingsWidgetResolutionsPageItem item in items) {
            Destroy(item.gameObject);
        }
        items.Clear();
    }

    SettingsWidgetResolutionsPageItem GetItem() {
        SettingsWidgetResolutionsPageItem item = Instantiate(template);

        return item;
    }
    
    public void SetChecked(SettingsWidgetResolutionsPageItem item) {
        foreach (SettingsWidgetResolutionsPageItem i in items) {
            i.check.SetActive(i == item);
        }
    }

    void Update() {
        if (InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame) {
            if (ModalPopup.activePopup == null) {
                settingsWidget.ShowPage("Video");
                FmodSoundPlayer.PlayBackSound();
            }
        }

        // Resolution choices apply only in fullscreen, so outside the editor a windowed game
        // returns to the Video page.
        if (!Screen.fullScreen) {
            if (!Application.isEditor) {
                settingsWidget.ShowPage("Video");
            }
        }
        
        SelectionItem selectedItem = selectionGroup.selectedItem;
        if (selectedItem == null)
            return;

        RectTransform rt = selectedItem.rectTransform;
        float diffY = rt.anchoredPosition.y + scroll;
        if (Application.isEditor && Input.GetKeyDown(KeyCode.D)) {
            Debug.Log(diffY + " " + scroll);
            Debug.Log(items.Count);
        }

        // Shifts scroll by whole 28-unit rows until the selected row's offset lies between -56 and
        // -224, two to eight rows below the top.
        while (diffY > -56) {
            scroll -= 28;
            diffY = rt.anchoredPosition.y + scroll;
        }

        while (diffY < -224) {
            scroll += 28;
            diffY = rt.anchoredPosition.y + scroll;
        }

        // Caps scroll once the last 11 rows fit: with 20 items the cap is 9 × 28 = 252; with 11 or
        // fewer it is 0 or less, and the next check holds it at 0.
        if (scroll > (items.Count - 11) * 28) {
            scroll = (items.Count - 11) * 28;
        }

        if (scroll < 0) {
            scroll = 0;
        }

        Vector2 position = new Vector2(content.anchoredPosition.x, scroll);
        // Eases at 3 times unscaled delta so the list glides to the target.
        content.anchoredPosition = Vector2.Lerp(content.anchoredPosition, position, 3 * Time.unscaledDeltaTime);
    }
}
