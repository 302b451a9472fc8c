/*
 * The root settings page. Start builds the version label from Application.version, adding a demo
 * tag and a store suffix, and hides the language entry when Translator.UseLanguages is off.
 * OnEnable shows the current language name, and Pause closes the whole settings widget. DebugClick
 * turns on debug mode on the fifth click in a click sequence, only in dev builds.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class SettingsWidgetMainPage : SettingsWidgetPage {

public GameObject btnKeyboard;
public TextMeshProUGUI lblVersion;
public TextMeshProUGUI lblLanguage;
public SelectionGroup selectionGroup;

public GameObject language;

void Start() {
	lblVersion.text = "v" + Application.version;

	if (BuildManager.instance.activePreset.demoVersion) {
		lblVersion.text = lblVersion.text + " (Demo)";
	}
	// A store not listed here adds no suffix. A demo Steam build reads "v" + version + " (Demo)
	// (Steam)".
	switch (BuildManager.instance.activePreset.store) {
		case BuildManager.Store.Steam:
			lblVersion.text = lblVersion.text + " (Steam)";
			break;
		case BuildManager.Store.GOG:
			lblVersion.text = lblVersion.text + " (GOG)";
			break;
		case BuildManager.Store.Itch:
			lblVersion.text = lblVersion.text + " (Itch)";
			break;
		case BuildManager.Store.Humble:
			lblVersion.text = lblVersion.text + " (Humble)";
			break;
		case BuildManager.Store.GameJolt:
			lblVersion.text = lblVersion.text + " (GameJolt)";
			break;
		case BuildManager.Store.VoxPop:
			lblVersion.text = lblVersion.text + " (VoxPop)";
			break;
		case BuildManager.Store.MacAppStore:
			lblVersion.text = lblVersion.text + " (App Store)";
			break;
		case BuildManager.Store.Eshop:
			lblVersion.text = lblVersion.text + " (Switch)";
			break;
		case BuildManager.Store.GRound:
			lblVersion.text = lblVersion.text + " (G.Round)";
			break;
	}

	if (!Translator.UseLanguages) {
		language.SetActive(false);
		// The initial selection moves to index 1 when the language entry is hidden.
		selectionGroup.selectedIndex = 1;
	}
}

void Update() {
	if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame) {
		settingsWidget.Close();
	}
}

void OnEnable() {
	lblLanguage.text = Translator.Lang.LanguageString;
}

public void DebugClick(BaseEventData eventData) {
	// Only a click whose clickCount is exactly 5 counts, and only once; debug mode already on is
	// left as it is.
	if ((eventData as PointerEventData).clickCount == 5) {
		if (!UserSettings.debugMode && BuildManager.instance.devBuild) {
			UserSettings.debugMode = true;
			Toast.Show("Debug Mode Enabled");
		}
	}
}
}
