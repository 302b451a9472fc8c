/*
 * A page of toggles that mirrors UserSettings. OnEnable copies the settings into the togglers; the
 * record-input and debug-mode toggles and the reset-achievements button are visible only in debug
 * mode. Toggle writes every toggler back to UserSettings and then calls OnEnable again, so turning
 * debug mode off hides those controls at once. Pause returns to the Main page.
 */
using UnityEngine;

public class SettingsWidgetOtherPage : SettingsWidgetPage {

public Toggler togglerChapterClock;
public Toggler togglerGameClock;
public Toggler togglerQuickSkip;
public Toggler togglerRunInBackground;
public Toggler togglerDeaths;
public GameObject runInBackgroundExplanation;
public Toggler togglerRecordInput;
public Toggler togglerDebugMode;
bool initialized;

public GameObject resetAchievements;

public void OnEnable() {
	// Any Toggle calls made while isChecked is being assigned here are ignored until this flag is
	// set at the end.
	initialized = false;
	togglerChapterClock.isChecked = UserSettings.chapterClock;
	togglerGameClock.isChecked = UserSettings.gameClock;
	togglerQuickSkip.isChecked = UserSettings.quickSkip;
	togglerRunInBackground.isChecked = UserSettings.runInBackground;

	togglerRecordInput.gameObject.SetActive(UserSettings.debugMode);
	togglerDebugMode.gameObject.SetActive(UserSettings.debugMode);
	togglerRecordInput.isChecked = UserSettings.recordInput;
	togglerDebugMode.isChecked = UserSettings.debugMode;
	togglerDeaths.isChecked = UserSettings.deathCounter;
	resetAchievements.SetActive(UserSettings.debugMode);
	initialized = true;
}

void Update() {
	if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame) {
		FmodSoundPlayer.PlayBackSound();
		settingsWidget.ShowPage("Main");
	}
}

public void Toggle() {
	if (!initialized) {
		return;
	}
	UserSettings.chapterClock = togglerChapterClock.isChecked;
	UserSettings.gameClock = togglerGameClock.isChecked;
	UserSettings.quickSkip = togglerQuickSkip.isChecked;
	UserSettings.recordInput = togglerRecordInput.isChecked;
	UserSettings.debugMode = togglerDebugMode.isChecked;
	UserSettings.runInBackground = togglerRunInBackground.isChecked;
	UserSettings.deathCounter = togglerDeaths.isChecked;
	// Re-syncs the togglers and the debug-only visibility with the values just written.
	OnEnable();
}

public void ResetAchievements() {
	GameServices.Reset();
}
}
