/*
 * A page that lists one item for each unlocked language in Translator.supportedLanguages, cloned
 * from the template in Awake. On the first Update after each enable, it selects the item for the
 * current language, at a selection index one above the item's list index. Each frame, check marks
 * follow Translator.Lang. Pressing Pause returns to the Main page unless a popup is open.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SettingsWidgetLanguagesPage : SettingsWidgetPage {
	List<SettingsWidgetLanguagesPageItem> items = new List<SettingsWidgetLanguagesPageItem>();
	public SettingsWidgetLanguagesPageItem template;
	public SelectionGroup selectionGroup;
	public Translator title;
	bool checkNextFrame;

	public override void Awake() {
		base.Awake();
		for (int i = 0; i < Translator.supportedLanguages.Count; i++) {
			Translator.Language lang = Translator.supportedLanguages[i];
			if (!lang.Unlocked) {
				continue;
			}
			SettingsWidgetLanguagesPageItem item = Instantiate(template, template.transform.parent, false);
			items.Add(item);
			item.Init(this, lang);
		}
		template.gameObject.SetActive(false);
	}

	void OnEnable() {
		checkNextFrame = true;
	}

	internal void Refresh() {
		title.SetText();
	}
	void Update() {
		// Deferred from OnEnable to the next Update; only the first item that matches is selected.
		if (checkNextFrame) {
			for (int i = 0; i < items.Count; i++) {
				if (items[i].language == Translator.Lang) {
					selectionGroup.selectedIndex = i + 1;
					break;
				}
			}
			checkNextFrame = false;
		}
		if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame) {
			if (ModalPopup.activePopup == null) {
				settingsWidget.ShowPage("Main");
				FmodSoundPlayer.PlayBackSound();
			}
		}
		for (int i = 0; i < items.Count; i++) {
			items[i].Selected = items[i].language == Translator.Lang;
		}
	}
}
