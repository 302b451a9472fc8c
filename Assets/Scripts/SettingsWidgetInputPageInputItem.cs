/*
 * One binding chip inside an input row. It shows the icon for a key or gamepad element, and falls
 * back to the enum name as text when InputManager has no icon. Gamepad chips fetch their icon
 * again whenever InputManager reports that the last used device changed. Key chips set control to
 * -1, which makes them ignore that event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWidgetInputPageInputItem : MonoBehaviour {

public TextMeshProUGUI label;
public GameObject labelContainer;
public Image icon;
string text;
GamepadElements control;
void OnEnable() {
	InputManager.OnLastUsedDeviceChanged += LastUsedDeviceChanged;
}
void OnDisable() {
	InputManager.OnLastUsedDeviceChanged -= LastUsedDeviceChanged;
}
void LastUsedDeviceChanged() {
	if (control == (GamepadElements)(-1)) {
		return;
	}

	var icon = InputManager.instance.GetIcon(control);
	SetIcon(icon);
}
internal void Init(SettingsWidgetInputPageItem settingsWidgetInputPageItem, KeyCode key) {
	control = (GamepadElements)(-1);
	var icon = InputManager.instance.GetIcon(key);
	this.text = key.ToString();
	SetIcon(icon);
}
internal void Init(SettingsWidgetInputPageItem settingsWidgetInputPageItem, GamepadElements control) {
	this.control = control;
	var icon = InputManager.instance.GetIcon(control);
	this.text = control.ToString();
	SetIcon(icon);
}
void SetIcon(Sprite icon) {
	if (icon != null) {
		this.icon.sprite = icon;
		// Fixes the height at 20 and keeps the sprite's aspect ratio; a 64×32 sprite becomes
		// 40×20.
		this.icon.rectTransform.sizeDelta = new Vector2(20 * (icon.rect.width / icon.rect.height), 20);
		this.icon.gameObject.SetActive(true);
		labelContainer.gameObject.SetActive(false);
	} else {
		label.text = text;
		this.icon.gameObject.SetActive(false);
		labelContainer.gameObject.SetActive(true);
		// The text label changes the chip's size, so the layout is rebuilt right away.
		var rects = GetComponentsInChildren<RectTransform>();
		foreach (var rect in rects) {
			LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
		}
	}
}
}
