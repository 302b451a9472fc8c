/*
 * The base for settings pages. Awake finds the parent SettingsWidget used to switch pages, so any
 * override must call base.Awake.
 */
using UnityEngine;

public class SettingsWidgetPage : MonoBehaviour {

internal SettingsWidget settingsWidget;

public virtual void Awake() {
	settingsWidget = GetComponentInParent<SettingsWidget>();
}

}
