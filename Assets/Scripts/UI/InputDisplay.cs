/*
 * Shows the prompt for one input type as custom keyboard text, as the icon InputManager supplies,
 * or as InputManager's fallback text. Each enabled instance joins the static displays list and
 * subscribes to OnLastUsedDeviceChanged, so the prompt redraws when the player switches devices;
 * OnDisable undoes both.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InputDisplay : MonoBehaviour {
    public TextMeshProUGUI label;
    public GameObject labelContainer;
    public Image icon;

    public string keyboardText;

    public InputAsset.Input.Type inputType;

    public static List<InputDisplay> displays = new List<InputDisplay>();
    
    void OnEnable() {
        InputManager.OnLastUsedDeviceChanged += LastUsedDeviceChanged;
        displays.Add(this);

        SetIcon();
    }

    void OnDisable() {
        InputManager.OnLastUsedDeviceChanged -= LastUsedDeviceChanged;
        displays.Remove(this);
    }

    void LastUsedDeviceChanged() {
        SetIcon();
    }

    public void SetIcon() {
        // keyboardText wins only on keyboard and only when non-empty; otherwise InputManager's
        // icon, or its text when there is no icon, is used.
        if (InputManager.instance.lastUsedDevice == InputManager.DeviceType.Keyboard && !string.IsNullOrEmpty(keyboardText)) {
            label.text = keyboardText;
            icon.gameObject.SetActive(false);
            labelContainer.gameObject.SetActive(true);
        } else {
            Sprite sprite = InputManager.instance.GetIcon(inputType);
            if (sprite != null) {
                icon.sprite = sprite;
                // Keeps the icon's height and derives width from the sprite's aspect: a 64x32
                // sprite at height 20 becomes 40 wide.
                float size = icon.rectTransform.sizeDelta.y;
                icon.rectTransform.sizeDelta = new Vector2(size * (sprite.rect.width / sprite.rect.height), size);
                icon.gameObject.SetActive(true);
                labelContainer.gameObject.SetActive(false);
            } else {
                label.text = InputManager.instance.GetText(inputType);
                icon.gameObject.SetActive(false);
                labelContainer.gameObject.SetActive(true);
            }
        }

        // Rebuilds each child RectTransform so layout sizes follow the new icon or label at once.
        RectTransform[] rts = GetComponentsInChildren<RectTransform>();
        foreach (RectTransform rt in rts) {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }
}
