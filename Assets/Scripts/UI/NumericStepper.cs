/*
 * An integer setting edited with menu left/right, with confirm, which cycles past max, or with
 * plus and minus buttons shown only while the cursor is visible and the item is selected. User
 * edits go through valueSFX, which plays the down or up sound and pulses the scale before
 * assigning value; value clamps to min..max and, on a real change, fires OnChange and updates the
 * label. Bars fade in for positions below value.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NumericStepper : MonoBehaviour {
    [System.Serializable]
    public class IntEvent : UnityEvent<int> {

    }
    
    public IntEvent OnChange;
    public int min;
    public int max = 10;
    public List<Image> bars;

    public GameObject btnMin;
    public GameObject btnPlus;

    [SerializeField]
    private int _value;
    public int value {
        get {
            return _value;
        }
        set {
            // Clamped before comparing, so a write that clamps to the current value fires nothing.
            value = Mathf.Clamp(value, min, max);
            if (_value == value)
                return;

            _value = value;
            UpdateStatus();
        }
    }

    public TextMeshProUGUI label;

    SelectionItem selectionItem;

    /// <summary>
    /// Compares the raw new value with _value to pick the sound and a 0.97 or 1.03 scale pulse,
    /// then stores through value for clamping.
    /// </summary>
    int valueSFX {
        get {
            return value;
        }
        set {
            if (_value == value)
                return;

            if (value < _value) {
                transform.localScale = Vector2.one * 0.97f;
                FmodSoundPlayer.volumeDown.start();
            } else {
                transform.localScale = Vector2.one * 1.03f;
                FmodSoundPlayer.volumeUp.start();
            }
            this.value = value;
        }
    }

    void UpdateStatus() {
        OnChange.Invoke(value);
        label.text = value.ToString();
    }

    void Awake() {
        selectionItem = GetComponent<SelectionItem>();
        // Pushes the serialized starting value to the label and OnChange listeners once; bars
        // start transparent and fade in from Update.
        UpdateStatus();
        for (int i = 0; i < bars.Count; i++) {
            Image bar = bars[i];
            bar.color = new Color(bar.color.r, bar.color.g, bar.color.b, 0f);
        }
    }

    float delay;

    void Update() {
        for (int i = 0; i < bars.Count; i++) {
            Image bar = bars[i];
            // Bar i lights when i is below value: with value 3, bars 0, 1 and 2 fade to 0.8 alpha.
            bar.color = new Color(bar.color.r, bar.color.g, bar.color.b, Mathf.Lerp(bar.color.a, i <= value - 1 ? 0.8f : 0, Time.unscaledDeltaTime * 10));
        }

        if (delay > 0) {
            delay -= Time.unscaledDeltaTime;
        }
        
        if (selectionItem.selected) {
            if (InputManager.instance.inputs[InputAsset.Input.Type.MenuLeft].pressedThisFrame) {
                // A fresh press steps at once and waits 0.3 s before repeating; holding then steps
                // every 0.15 s.
                delay = 0.3f;
                valueSFX--;
            } else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuLeft].isPressed) {
                if (delay <= 0) {
                    delay = 0.15f;
                    valueSFX--;
                }
            }

            if (InputManager.instance.inputs[InputAsset.Input.Type.MenuRight].pressedThisFrame) {
                delay = 0.3f;
                valueSFX++;
            } else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuRight].isPressed) {
                if (delay <= 0) {
                    delay = 0.15f;
                    valueSFX++;
                }
            }

            if (InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame) {
                // At max, confirm wraps to 0, which the value setter raises to min if min is above
                // 0.
                if (value == max) {
                    valueSFX = 0;
                } else {
                    valueSFX++;
                }
            }
        }

        btnMin.SetActive(Cursor.visible && selectionItem.selected);
        btnPlus.SetActive(Cursor.visible && selectionItem.selected);
    }

    public void Plus() {
        valueSFX++;
    }
    public void Min() {
        valueSFX--;
    }
}
