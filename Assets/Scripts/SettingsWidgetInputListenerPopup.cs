/*
 * A modal popup that waits for one key or gamepad button and binds it to a single input. Show
 * stores the target input, the device mode and a callback, and starts a countdown of just under
 * four seconds. Update runs on unscaled time, ignores presses for the first 0.1 s, then polls
 * either every KeyCode or the fixed controls list. On a press, SetupKeyCode or SetupControl takes
 * the key or button away from other inputs whose scopes overlap and adds it to the target. If an
 * overlapping input holds it as reserved, an error alert takes the place of the popup. A
 * successful bind closes the popup one frame later with callback(true); a timeout closes it with
 * callback(false).
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SettingsWidgetInputListenerPopup : ModalPopup {

/// <summary>
/// In controller mode only these elements are polled, so no other gamepad element can be bound
/// through this popup.
/// </summary>
GamepadElements[] controls = new GamepadElements[]{
	GamepadElements.elementId_actionBottomRow1,
	GamepadElements.elementId_actionBottomRow2,
	GamepadElements.elementId_actionTopRow1,
	GamepadElements.elementId_actionTopRow2,
	GamepadElements.elementId_leftBumper,
	GamepadElements.elementId_rightBumper,
	GamepadElements.elementId_leftTrigger,
	GamepadElements.elementId_rightTrigger,
	GamepadElements.elementId_dPadUp,
	GamepadElements.elementId_dPadDown,
	GamepadElements.elementId_dPadLeft,
	GamepadElements.elementId_dPadRight,
	GamepadElements.elementId_start,
	GamepadElements.elementId_back,
	GamepadElements.elementId_guide,
};

public TextMeshProUGUI title;
public TextMeshProUGUI label;
public TextMeshProUGUI timerLabel;
System.Action<bool> callback;

float inputDelay;
float timer;
int displayed;

InputAsset.Input input;
InputAsset.Input.ConfigurationMode mode;
List<KeyCode> keycodes;
/// <summary>
/// Frames left before closing after a successful bind; 0 means the popup is still listening.
/// </summary>
int hideIn;

void Start() {
	// Built once and scanned in enum order each frame; the first accepted key that went down wins.
	keycodes = new List<KeyCode>((KeyCode[])System.Enum.GetValues(typeof(KeyCode)));
}

public void Show(InputAsset.Input input, InputAsset.Input.ConfigurationMode mode, System.Action<bool> callback) {
	base.Show();
	enabled = true;
	this.input = input;
	this.mode = mode;
	this.callback = callback;
	inputDelay = 0.1f;
	// Starting at 3.99 makes FloorToInt give 3 at once, matching displayed and the "3" label. The
	// label then reads 2, 1 and 0, and the popup closes when the timer reaches 0, about 3.99 s
	// after Show.
	timer = 4-0.01f;
	label.text = Translator.TranslateUI("assign_action", "Action: &0;", new List<string>(){Translator.TranslateUI("input_" + input.type.ToString().ToLower())});
	displayed = 3;
	timerLabel.text = "3";
	hideIn = 0;
	title.text = mode == InputAsset.Input.ConfigurationMode.Keyboard ? Translator.TranslateUI("press_a_key", "Press a key to assign") : Translator.TranslateUI("press_a_button", "Press a button to assign");
}

void Update() {
	// After a bind, the timer and polling are skipped for the one remaining frame, then the popup
	// hides and reports success.
	if (hideIn > 0) {
		hideIn--;
		if (hideIn == 0) {
			Hide();
			callback?.Invoke(true);
		}
		return;
	}
	timer -= Time.unscaledDeltaTime;
	int seconds = Mathf.FloorToInt(timer);
	if (seconds != displayed) {
		displayed = seconds;
		timerLabel.text = seconds.ToString();
	}
	if (timer <= 0) {
		Hide();
		callback(false);
		return;
	}

	// The countdown still runs during this delay; only the reading of presses waits.
	if (inputDelay > 0) {
		inputDelay -= Time.unscaledDeltaTime;
		return;
	}
	if (mode == InputAsset.Input.ConfigurationMode.Keyboard) {
		foreach (KeyCode code in keycodes) {
			if (Input.GetKeyDown(code) && SetupKeyCode(code)) {
				hideIn = 1;
				return;
			}
		}
	} else {
		foreach (GamepadElements control in controls) {
			if (InputManager.GetElementState(control).justPressed && SetupControl(control)) {
				hideIn = 1;
				return;
			}
		}
	}
}

/// <summary>
/// Visits every input, including the target. Any input with an overlapping scope loses the element,
/// unless that input's mode is Both or Keyboard, which makes the element reserved and aborts with
/// an error. Reset is called after the add.
/// </summary>
bool SetupControl(GamepadElements control) {
	if (Application.isEditor) {
		Debug.Log("Trying " + control);
	}

	foreach (var keyvalue in InputManager.instance.inputs) {
		InputAsset.Input input = keyvalue.Value;
		if (ScopesMatch(this.input, input)) {
			if (input.config.controllerElements.Contains(control)) {
				if (input.mode == InputAsset.Input.ConfigurationMode.Both || input.mode == InputAsset.Input.ConfigurationMode.Keyboard) {
					ShowError("reserved_button");
					return false;
				}
				input.config.controllerElements.Remove(control);
			}
		}
	}
	this.input.config.controllerElements.Add(control);
	this.input.Reset();
	return true;
}

/// <summary>
/// Turns off Update so polling and the countdown stop, then replaces the popup with an alert. The
/// callback reports true because inputs visited before the reserved one may already have lost the
/// binding.
/// </summary>
void ShowError(string error) {
	enabled = false;
	DelayManager.Delay(1, () => {
		Hide();
		ButtonModal.Alert(
			Translator.TranslateUI("oops", "Oops"),
			Translator.TranslateUI(error),
			() => {
				callback?.Invoke(true);
			}
		);
	});
}

/// <summary>
/// Controller-only inputs are skipped. An overlapping input in Both mode reserves the key; any
/// other overlapping input just loses it before the target gains it.
/// </summary>
bool SetupKeyCode(KeyCode code) {
	foreach (var keyvalue in InputManager.instance.inputs) {
		InputAsset.Input input = keyvalue.Value;
		if (input.mode == InputAsset.Input.ConfigurationMode.Controller) {
			continue;
		}
		if (ScopesMatch(this.input, input) && input.config.keyCodes.Contains(code)) {
			if (input.mode == InputAsset.Input.ConfigurationMode.Both) {
				ShowError("reserved_key");
				return false;
			} else {
				input.config.keyCodes.Remove(code);
			}
		}
	}
	this.input.config.keyCodes.Add(code);
	this.input.Reset();
	return true;
}

/// <summary>
/// Decides whether two inputs may not share a binding. If either is Pause-scoped, they clash unless
/// the other allows pause keys. Otherwise Both clashes with everything, and Game or Menu clashes
/// with itself and with Both. Example: a Menu input and a Game input return false, so one key can
/// serve both.
/// </summary>
bool ScopesMatch(InputAsset.Input input1, InputAsset.Input input2) {
	bool matches = false;
	if (input1.scope == InputAsset.Input.Scope.Pause) {
		return !input2.allowPauseKeys;
	}

	if (input2.scope == InputAsset.Input.Scope.Pause) {
		return !input1.allowPauseKeys;
	}

	if (input1.scope == InputAsset.Input.Scope.Both) {
		matches = true;
	} else if (input1.scope == InputAsset.Input.Scope.Game) {
		if (input2.scope == InputAsset.Input.Scope.Game || input2.scope == InputAsset.Input.Scope.Both) {
			matches = true;
		}
	} else if (input1.scope == InputAsset.Input.Scope.Menu) {
		if (input2.scope == InputAsset.Input.Scope.Menu || input2.scope == InputAsset.Input.Scope.Both) {
			matches = true;
		}
	}
	return matches;
}
}
