using UnityEngine;
using System.Collections.Generic;
using System;

[CreateAssetMenu]
public class InputAsset : ScriptableObject {
    public List<Input> inputs;
	public List<ControllerIcon> controllerIcons;
	public List<KeyboardIcons> keyboardIcons;
    
    [Serializable]
    public class Input : ISerializationCallbackReceiver
    {
        [HideInInspector]
        public string                   name;                       //name of the button for user editing in inspector
        [NonSerialized]
        public bool                     pressedThisFrame;           //has the input initiated this frame?
        [NonSerialized]
        public bool                     isPressed;                  //is this input being held down?
        [NonSerialized]
        public bool                     releasedThisFrame;          //did the input release this frame?
        [NonSerialized]
        public bool                     requirePress;               //if true, the input will not register a press until it is first released, then pressed again
        /// <summary>
        /// Set only by Press and cleared only by Release. While it is set, Update ignores real keys
        /// and gamepad elements.
        /// </summary>
        bool                            virtuallyPressed;           //if true, this can be virtually pressed/released from code
        public Type                     type;                       //what "type" is this input, like UI Left/Right/Down/Up/Confirm, Game Left/Right/Up/Down/Jump/Dash
        public ConfigurationMode        mode;                       //at any time, we have a set of "active keycodes/controllercodes" that depend based on user key config
        public Scope                    scope;                      //what kind of scene does this input belong in?
        public bool                     optional;                   //if true, this is not a mandatory input (eg. up/down on game mode)
        public bool                     allowPauseKeys;             //if true, the player can use all other keys to pause the game
        [SerializeField] Config         defaultConfig;                   //the default keys used for keyboard/controller inputs
        [NonSerialized] public Config   config = new Config();           //the current keycodes/elements that dictate this input
        /// <summary>
        /// Stays null until SetupPrevious runs. Update reads it whenever
        /// InputManager.usePreviousConfig is true.
        /// </summary>
        [NonSerialized] public Config   previous;                   //the previous keycodes/elements used pre pause (pause opens menu and menu needs to to still use the desired inputs)

        public enum Type {
            PlayerLeft,
            PlayerRight,
            PlayerDown,
            PlayerJump,
            PlayerDash,
            Pause,
            MenuLeft,
            MenuRight,
            MenuUp,
            MenuDown,
            MenuConfirm,
            MenuBack,
            Skip,
            Clear,
			QuickRestart,
			OpenSpeedrunMenu,
            None = -1
        }

        [Serializable]
        public class Config {
            public List<KeyCode>            keyCodes                    = new List<KeyCode>();                                                   
            public List<int>                controllerInputs            = new List<int>();                                                       
            public List<GamepadElements>    controllerElements          = new List<GamepadElements>();                                           
        }

        public enum ConfigurationMode {
            Both,
            Keyboard,
			Controller,
			None,
        }

        public enum Scope {
            Game,
            Menu,
            Both,
			Pause,
        }
        bool                            gameReloaded;                   //is game reloaded one frame earlier
        /// <summary>
        /// InputManager sets this to 5 on focus loss, right after Reset. Update skips that many
        /// frames, so all flags stay false meanwhile.
        /// </summary>
        public int waitFrames;
        /// <summary>
        /// Every bound key and element is ORed into one state, so any single binding counts. A
        /// release is found by comparing against isPressed from the previous Update.
        /// </summary>
        public void Update() {
			// The early return also skips clearing gameReloaded, so a reload flagged during the
			// wait still applies on the first real frame. Because Reset left isPressed false, a
			// key let go while unfocused never reports a release.
			if (waitFrames > 0) {
				waitFrames--;
				return;
			}
            var input = InputManager.usePreviousConfig ? previous : config;       //determine whether to read from current config or pre-pause config
            pressedThisFrame = false;                                       //default to false, allows us to set false immediately after a check

            // Both fields start false, so an input with no keys and no elements is only ever
            // pressed virtually.
            InputManager.ElementState state = new InputManager.ElementState();

            for (int i = 0; i < input.keyCodes.Count; i++) {                         //for every key in this config's keyCodes list
                var code = input.keyCodes[i];
                if (UnityEngine.Input.GetKey(code)) {                       //if the key is down, we're in a pressed state
                    // The setter raises its event only on an actual change, so assigning this
                    // every held frame does not spam listeners.
                    InputManager.instance.lastUsedDevice = InputManager.DeviceType.Keyboard;
					state.pressed = true;                                                                //was the button held down?
                    if (UnityEngine.Input.GetKeyDown(code))                 //if the button was pressed, mark it as "just pressed" rather than simply held down
						state.justPressed = true;                                                        //was the button just initiated?
                }
            }
            for (int i = 0; i < input.controllerElements.Count; i++) {                     //for every element in this config's controllerElements list
                var code = input.controllerElements[i];
                var elementState = InputManager.GetElementState(code);
				if (elementState.pressed) {                       //if the element is down, we're in a pressed state
                    InputManager.instance.lastUsedDevice = InputManager.DeviceType.Controller;
					state.pressed = true;                                                                //was the button held down?
					if (elementState.justPressed)                 //if the button was pressed, mark it as "just pressed" rather than simply held down
						state.justPressed = true;
				}
			}

            pressedThisFrame = false;                                       //default to false, allows us to set false immediately after a check
            releasedThisFrame = false;                                      //default to false, allows us to set false immediately after a check
            bool lastState = isPressed;                                     //store the last isPressed state temporarily

            if (virtuallyPressed) {                                         //if the button is virtually being held down (eg. UI button on screen)
                if (!isPressed)                                             //and isn't already pressed (aka the user just pressed it)
                    pressedThisFrame = true;                                //mark that the button was "just pressed" this frame
                isPressed = true;                                           //always be pressed while the button is held
            }
            else {
                isPressed = state.pressed;                         //assume the isPressed value matches the result of keyCodes
                pressedThisFrame = state.justPressed;              //if the button was pressed this frame, set this
				// The reload shortcut is skipped while requirePress is set, so a key held through
				// a reload cannot satisfy the re-press requirement.
				if (isPressed && gameReloaded && !requirePress)             //if the game restarted and the button is already held down, we trigger the "justpressed" automatically
                    pressedThisFrame = true;

                // requirePress stays set until a real just-pressed edge arrives. A key held since
                // the flag was set is reported as not pressed until it is released and pressed
                // again.
                if (requirePress) {                                         //if a key forces the user to need to press the key again before it being recognized
                    if (pressedThisFrame) {                                 //if the button has indeed been pressed
                        requirePress = false;                               //then we can toggle this off
                    }
                    else {
                        isPressed = false;                                  //ignore input at this point, user hasn't tapped the button yet
                    }
                }                
            }

            if (!isPressed && lastState)                            //if the input WAS just isPressed previously, but we're not isPressed now
                releasedThisFrame = true;

            gameReloaded = false;                                           //this exists to allow the code to presume the user is still holding the key down

        }

        /// <summary>
        /// Only Keyboard or Controller are accepted; Both and None throw.
        /// </summary>
        public void Clear(ConfigurationMode mode) {                                 //clear the input of any keys 
            if (mode == ConfigurationMode.Keyboard)
                config.keyCodes.Clear();
            else if (mode == ConfigurationMode.Controller)
                config.controllerElements.Clear();
            else
                throw new Exception("wtf r u doing bruh");
        }

        /// <summary>
        /// The next Update sees isPressed already true, so pressedThisFrame lasts until that
        /// Update. Afterwards the input reads as held until Release.
        /// </summary>
        public void Press() {                                           //when pressed, the code is made to think the key was "just pressed"
            releasedThisFrame = false;                                      //we're not releasing, we're pressing
            pressedThisFrame = true;                                        //not just pressing (yet), but just pressing
            isPressed = true;                                               //assume we're now pressed
            virtuallyPressed = true;                                        //assume we're virtually pressed, will be reset upon release
        }

        /// <summary>
        /// The next Update clears releasedThisFrame and reads real keys again, so a key still held
        /// makes the input pressed once more.
        /// </summary>
        public void Release() {                                         //when released, the code detections all revert to isPressed's state
            releasedThisFrame = true;                                       //we're releasing, not pressing
            pressedThisFrame = false;                                       //not just pressing anymore
            isPressed = false;                                              //assume we're now not pressed, because we're releasing
            virtuallyPressed = false;                                       //assume we're not virtually pressed anymore, we're releasing
        }

		/// <summary>
		/// The key is built from the enum name, e.g. MenuConfirm gives "input_config_menuconfirm".
		/// Renaming an enum member loses the saved binding for it.
		/// </summary>
		string serializationKey => $"input_config_{type.ToString().ToLower()}";
        /// <summary>
        /// This writes only to PlayerPrefs memory. PlayerPrefs.Save must be called afterwards to
        /// flush it, as ResetToDefaults does.
        /// </summary>
        public void Save() {                                      
            var json = JsonUtility.ToJson(config, true);
            PlayerPrefs.SetString(serializationKey, json);
		}

        public void Reset() {                                                   //resetting the current state of the button (allows for alt-tabbing, very important!)
            pressedThisFrame = false;                                               //not pressed
            isPressed = false;                                                      //not being held
            releasedThisFrame = false;                                              //not being released
        }

        public void SetupPrevious() {                                           //store the pre-pause config for later, the pause menu will swap to this config
            // The JSON round trip builds new lists, so later rebinding of config does not change
            // previous.
            previous = JsonUtility.FromJson<Config>(JsonUtility.ToJson(config));
		}

		public void OnBeforeSerialize() {
			// Mirrors the type into the hidden name field, so inspector list entries are labelled
			// by their type.
			name = type.ToString();
		}

		public void OnAfterDeserialize() {
        }

        public void Init() {                                                    //called when the InputManager initializes
            string json = PlayerPrefs.GetString(serializationKey, "");       //get the config from playerpref if it exists
            if (string.IsNullOrEmpty(json)) {                                   //there is no playerpref, meaning no keys have been set yet and this is a default setup
                ResetToDefault(ConfigurationMode.Both);                              //set config to default
            }
            else {                                                              //we have a json from playerpref
                config = JsonUtility.FromJson<Config>(json);                    //parse json to config
                // JsonUtility leaves missing fields at their initialised empty lists, which is why
                // an empty element list marks an older save.
                if (config.controllerElements.Count == 0) {                     //old version of controller binds use KeyCodes, these get saved as empty lists
					ResetToDefault(ConfigurationMode.Controller);                    //we'll simply reset the controller bind in this case (keyboard version works fine as it's still type [List<KeyCode]
                }
            }
        }

        /// <summary>
        /// The lists are copied, so editing config never writes into defaultConfig on the asset.
        /// Mode None changes nothing.
        /// </summary>
        public void ResetToDefault(ConfigurationMode mode) {                        //resets the keycode(s) set to the default in input asset
			if (mode == ConfigurationMode.Keyboard || mode == ConfigurationMode.Both)
				config.keyCodes = new List<KeyCode>(defaultConfig.keyCodes);
			if (mode == ConfigurationMode.Controller || mode == ConfigurationMode.Both)
				config.controllerElements = new List<GamepadElements>(defaultConfig.controllerElements);
		}

        internal void GameReload() {
            gameReloaded = true;
        }
    }
    [Serializable]
	public class ControllerIcon {
		public GamepadElements controlType;
		public Sprite spriteDefault;
		public Sprite spritePS4;
		public Sprite spriteXbox;
		public Sprite spriteSwitch;
	}

	[Serializable]
	public class KeyboardIcons {
		public KeyCode keyCode;
		public Sprite sprite;
	}
}
