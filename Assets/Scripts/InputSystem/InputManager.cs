/*
 * Keeps one persistent manager that turns the asset's input list into a lookup by type and updates
 * every input each frame. It also tracks which device and gamepad were used last, and maps
 * bindings to icons and text. Each InputAsset.Input reads keys itself and calls GetElementState
 * for gamepad elements. Those reads write lastUsedDevice and lastUsedController, which the icon,
 * text and style members then read. Connected gamepads come from Rewired templates and are rebuilt
 * whenever Rewired starts or a controller connects or disconnects.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class InputManager : MonoBehaviour
{
	public Dictionary<InputAsset.Input.Type, InputAsset.Input> inputs = new Dictionary<InputAsset.Input.Type, InputAsset.Input>();
	public Dictionary<GamepadElements, InputAsset.ControllerIcon> controllerIconLookup = new Dictionary<GamepadElements, InputAsset.ControllerIcon>();
	public Dictionary<KeyCode, InputAsset.KeyboardIcons> keyboardIconLookup = new Dictionary<KeyCode, InputAsset.KeyboardIcons>();
	private static InputManager _instance;
	private DeviceType _lastUsedDevice;
	public InputAsset asset;
	public List<IGamepadTemplate> connectedGamepads = new List<IGamepadTemplate>();
	/// <summary>
	/// Creating the manager inside the getter means any first use builds it, loads the asset and
	/// runs Init, including a static GetElementState call. DontDestroyOnLoad keeps it across scene
	/// loads.
	/// </summary>
	public static InputManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("InputManager").AddComponent<InputManager>();
				DontDestroyOnLoad(_instance.gameObject);

				_instance.Init(Resources.Load<InputAsset>("InputAsset"));
			}
			return _instance;
		}
	}
	public Sprite GetIcon(KeyCode key)
	{
		if (keyboardIconLookup.ContainsKey(key))
		{
			return keyboardIconLookup[key].sprite;
		}
		return null;
	}

	/// <summary>
	/// Checks only the binding list of the last used device. Like the members below, it indexes the
	/// dictionary directly, so a type missing from the asset throws KeyNotFoundException.
	/// </summary>
	public bool HasKeys(InputAsset.Input.Type type)
	{
		if (lastUsedDevice == DeviceType.Keyboard)
		{
			return inputs[type].config.keyCodes.Count > 0;
		}
		return inputs[type].config.controllerElements.Count > 0;
	}

	/// <summary>
	/// Uses the first binding for the last used device and falls back to the other device's first
	/// binding. Example: keyboard last used, no keyCodes, controllerElements holds
	/// actionBottomRow1, so that element's controller icon is returned. Returns null when both
	/// lists are empty or no icon is mapped.
	/// </summary>
	public Sprite GetIcon(InputAsset.Input.Type type)
	{
		if (lastUsedDevice == DeviceType.Keyboard)
		{
			if (inputs[type].config.keyCodes.Count > 0)
			{
				return GetIcon(inputs[type].config.keyCodes[0]);
			}
			if (inputs[type].config.controllerElements.Count > 0)
			{
				return GetIcon(inputs[type].config.controllerElements[0]);
			}
		}
		else
		{
			if (inputs[type].config.controllerElements.Count > 0)
			{
				return GetIcon(inputs[type].config.controllerElements[0]);
			}
			if (inputs[type].config.keyCodes.Count > 0)
			{
				return GetIcon(inputs[type].config.keyCodes[0]);
			}
		}
		return null;
	}

	/// <summary>
	/// Same preference order as GetIcon(type), but returns the enum member's name as text.
	/// </summary>
	public string GetText(InputAsset.Input.Type type)
	{
		if (lastUsedDevice == DeviceType.Keyboard)
		{
			if (inputs[type].config.keyCodes.Count > 0)
			{
				return inputs[type].config.keyCodes[0].ToString();
			}
			if (inputs[type].config.controllerElements.Count > 0)
			{
				return inputs[type].config.controllerElements[0].ToString();
			}
		}
		else
		{
			if (inputs[type].config.controllerElements.Count > 0)
			{
				return inputs[type].config.controllerElements[0].ToString();
			}
			if (inputs[type].config.keyCodes.Count > 0)
			{
				return inputs[type].config.keyCodes[0].ToString();
			}
		}
		return null;
	}

	public enum DeviceType
	{
		Keyboard,
		Controller
	}

	public static event Action OnLastUsedDeviceChanged;
	public DeviceType lastUsedDevice
	{
		get
		{
			return _lastUsedDevice;
		}
		// The device is written every frame a key or element is held, so the equality check keeps
		// the event to real device switches.
		set
		{
			if (_lastUsedDevice == value)
			{
				return;
			}
			_lastUsedDevice = value;
			OnLastUsedDeviceChanged?.Invoke();
		}
	}

	/// <summary>
	/// Reads the gamepad that GetElementState last saw pressed. A null template or controller, or a
	/// name not in the list, gives Style.Default.
	/// </summary>
	public Style style
	{
		get
		{
			if (lastUsedController == null)
			{
				return Style.Default;
			}
			var controller = lastUsedController.controller;
			if (controller == null)
			{
				return Style.Default;
			}
			switch (controller.name)
			{
				case "Sony DualShock 4":
					return Style.PS4;
				case "Sony DualShock 2":
					return Style.PS4;
				case "Sony DualShock 3":
					return Style.PS4;
				case "PS3 Controller":
					return Style.PS4;
				case "Sony DualSense":
					return Style.PS4;
				case "Pro Controller":
					return Style.Switch;
				default:
					return Style.Default;
			}
		}
	}

	/// <summary>
	/// Picks the sprite field that matches the current style and uses the default sprite otherwise.
	/// Returns null only when the element has no lookup entry; the chosen sprite field itself may
	/// still be empty.
	/// </summary>
	public Sprite GetIcon(GamepadElements key)
	{
		var currentStyle = style;
		if (controllerIconLookup.ContainsKey(key))
		{
			if (currentStyle == Style.PS4)
			{
				return controllerIconLookup[key].spritePS4;
			}
			if (currentStyle == Style.Switch)
			{
				return controllerIconLookup[key].spriteSwitch;
			}
			if (currentStyle == Style.Xbox)
			{
				return controllerIconLookup[key].spriteXbox;
			}
			return controllerIconLookup[key].spriteDefault;
		}
		return null;
	}

	private void Init(InputAsset inputAsset)
	{
		// Dictionary.Add throws ArgumentException if two inputs in the asset share a type.
		for (int i = 0; i < inputAsset.inputs.Count; i++)
		{                                                   //create a dictionary of our asset's inputs so we don't have to search through the list each frame
			var input = inputAsset.inputs[i];
			input.Init();                                                           //initialize this input to default values
			inputs.Add(input.type, input);                                          //add to dictionary with key value of this input's "type" (example: InputAsset.Input.Type.UIConfirm)
		}

		for (int i = 0; i < inputAsset.keyboardIcons.Count; i++)
		{                                                   //create a lookup of our icons so lookup is fast
			var keyboardIcon = inputAsset.keyboardIcons[i];
			// For duplicate key codes or elements, the first icon entry in the asset wins and
			// later ones are skipped.
			if (!keyboardIconLookup.ContainsKey(keyboardIcon.keyCode))
			{
				keyboardIconLookup.Add(keyboardIcon.keyCode, keyboardIcon);
			}
		}

		for (int i = 0; i < inputAsset.controllerIcons.Count; i++)
		{                                                   //create a lookup of our icons so lookup is fast
			var controllerIcon = inputAsset.controllerIcons[i];
			if (!controllerIconLookup.ContainsKey(controllerIcon.controlType))
			{
				controllerIconLookup.Add(controllerIcon.controlType, controllerIcon);
			}
		}


		ReInput.ControllerConnectedEvent += ReInput_ControllerConnectedEvent;
		ReInput.ControllerDisconnectedEvent += ReInput_ControllerDisconnectedEvent;
		// If Rewired is already running, gamepads are read now; otherwise InitializedEvent fills
		// them later. Raising the device event lets listeners refresh icons for the new gamepad
		// set.
		if (ReInput.isReady)
		{
			connectedGamepads = new List<IGamepadTemplate>(ReInput.controllers.GetControllerTemplates<IGamepadTemplate>());
			OnLastUsedDeviceChanged?.Invoke();
		}
		ReInput.InitializedEvent += ReInput_InitializedEvent;
	}

	private void ReInput_InitializedEvent()
	{
		connectedGamepads = new List<IGamepadTemplate>(ReInput.controllers.GetControllerTemplates<IGamepadTemplate>());
		OnLastUsedDeviceChanged?.Invoke();
	}

	private void ReInput_ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
	{
		// The list is replaced with a new one rather than edited, so a loop over the old list is
		// not disturbed.
		connectedGamepads = new List<IGamepadTemplate>(ReInput.controllers.GetControllerTemplates<IGamepadTemplate>());
		OnLastUsedDeviceChanged?.Invoke();
	}

	private void ReInput_ControllerDisconnectedEvent(ControllerStatusChangedEventArgs obj)
	{
		connectedGamepads = new List<IGamepadTemplate>(ReInput.controllers.GetControllerTemplates<IGamepadTemplate>());
		OnLastUsedDeviceChanged?.Invoke();
	}

	/// <summary>
	/// When true, every Input.Update reads its previous config, the copy made by SetupPrevious,
	/// instead of the live one.
	/// </summary>
	public static bool usePreviousConfig = false;
	/// <summary>
	/// Written by GetElementState whenever a gamepad element is held, and read by style.
	/// </summary>
	internal IGamepadTemplate lastUsedController;

	/// <summary>
	/// Each input then treats a key still held on its next Update as just pressed, unless it
	/// requires a fresh press.
	/// </summary>
	public void GameReload() {
        foreach (var item in inputs) {
            item.Value.GameReload();
        }
    }

    void Update() {                                                         //for each frame, update all the inputs (to check keystates again)
        foreach (var item in inputs) {
            item.Value.Update();
        }
    }

    /// <summary>
    /// Each input is written to PlayerPrefs, then PlayerPrefs.Save flushes them once at the end.
    /// </summary>
    public void ResetToDefaults(InputAsset.Input.ConfigurationMode mode) {       //reset all the keycodes (only want to use this from in-game menu)
        foreach (var item in inputs) {
            item.Value.ResetToDefault(mode);
            item.Value.Save();
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Clears only the press flags; bindings and waitFrames are left as they are.
    /// </summary>
    public void Reset() {                                                   //reset the key states if application exits (problem if you use alt-tab while holding key down)
        foreach (var item in inputs) {
            item.Value.Reset();
        }
	}

	public struct ElementState
	{
		public bool pressed;
		public bool justPressed;
	}

	/// <summary>
	/// Combines the element across every connected gamepad, so a press on any pad counts. The four
	/// left-stick directions are worked out from stick axes; every other id is passed to the
	/// template as an element number.
	/// </summary>
	public static ElementState GetElementState(GamepadElements id)
	{
		ElementState state = new ElementState();
		for (int i = 0; i < instance.connectedGamepads.Count; i++)
		{
			IGamepadTemplate gamepad = instance.connectedGamepads[i];
			IControllerTemplateElement elem = null;
			if(id == GamepadElements.elementId_leftStickLeft)
			{
				var axis = gamepad.leftStick.horizontal;
				// A half-tilt threshold, with justPressed only when the previous value was on the
				// other side. Example: value -0.7 and valuePrev -0.3 give pressed and justPressed.
				// The next frame, valuePrev -0.7 gives pressed only.
				if(axis.value <= -0.5f)
				{
					instance.lastUsedController = gamepad;
					state.pressed = true;
					if (axis.valuePrev > -0.5f)
						state.justPressed = true;
				}
			}
			else if(id == GamepadElements.elementId_leftStickRight)
			{
				var axis = gamepad.leftStick.horizontal;
				if (axis.value >= 0.5f)
				{
					instance.lastUsedController = gamepad;
					state.pressed = true;
					if (axis.valuePrev < 0.5f)
						state.justPressed = true;
				}
			}
			else if(id == GamepadElements.elementId_leftStickDown)
			{
				var axis = gamepad.leftStick.vertical;
				if(axis.value <= -0.5f)
				{
					instance.lastUsedController = gamepad;
					state.pressed = true;
					if (axis.valuePrev > -0.5f)
						state.justPressed = true;
				}
			}
			else if(id == GamepadElements.elementId_leftStickUp)
			{
				var axis = gamepad.leftStick.vertical;
				if (axis.value >= 0.5f)
				{
					instance.lastUsedController = gamepad;
					state.pressed = true;
					if (axis.valuePrev < 0.5f)
						state.justPressed = true;
				}
			}
			else
			{
				elem = gamepad.GetElement((int)id);
				// Axes are read through their button view, so triggers and similar axes count as
				// on or off. justPressed alone does not update lastUsedController.
				if (elem is IControllerTemplateButton)
				{
					if (((IControllerTemplateButton)elem).value)
					{
						instance.lastUsedController = gamepad;
						state.pressed = true;
					}
					if (((IControllerTemplateButton)elem).justPressed)
					{
						state.justPressed = true;
					}
				}
				else if (elem is IControllerTemplateAxis)
				{
					if (((IControllerTemplateAxis)elem).AsButton.value)
					{
						instance.lastUsedController = gamepad;
						state.pressed = true;
					}
					if (((IControllerTemplateAxis)elem).AsButton.justPressed)
					{
						state.justPressed = true;
					}
				}
			}
			
		}
		return state;
	}

	/// <summary>
	/// On losing focus, the flags are cleared and Input.Update skips its next 5 frames. Keys
	/// released while the window was unfocused therefore cannot leave an input stuck as held.
	/// </summary>
	private void OnApplicationFocus(bool focus) {
        if (!focus) {
            foreach (var item in inputs) {
                item.Value.Reset();
                item.Value.waitFrames = 5;
            }
        }
    }

	public enum Style
	{
		Default,
		PS4,
		Xbox,
		Switch
	}
}
