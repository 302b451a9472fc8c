/*
 * A checkbox-style control whose isChecked setter, on a real change, fires Changed, shows the
 * translated on or off label and sets the box alpha to 0.75 or 0.35. Awake runs UpdateStatus once
 * so the serialized starting state is displayed and reported, and Toggle flips the state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Toggler : MonoBehaviour {
    [System.Serializable]
    public class BoolEvent : UnityEvent<bool> {

    }

    [SerializeField]
    private bool _isChecked;
    public bool isChecked {
        get {
            return _isChecked;
        }
        set {
            // An unchanged value returns early, so Changed fires only on real changes.
            if (value == _isChecked)
                return;

            _isChecked = value;
            UpdateStatus();
        }
    }

    public Image box;
    public TextMeshProUGUI label;

    public string onLabel = "toggle_on";
    public string offLabel = "toggle_off";
    public BoolEvent Changed;

    SelectionItem selectionItem;
    void UpdateStatus() {
        Changed.Invoke(_isChecked);
        if (_isChecked) {
            label.text = Translator.TranslateUI(onLabel, onLabel);
        } else {
            label.text = Translator.TranslateUI(offLabel, offLabel);
        }

        if (box != null) {
            Color c = box.color;
            c.a = _isChecked ? 0.75f : 0.35f;
            box.color = c;
        }
    }

    public void Awake() {
        selectionItem = GetComponent<SelectionItem>();
        // Changed also fires here once with the starting state.
        UpdateStatus();
    }

    void Update() {
        if (selectionItem.selected) {
            bool confirmPressed = InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame;
        }
    }

    public void Toggle() {
        isChecked = !isChecked;
    }
}
