/*
 * Draws the button-hint bar: confirm dims to half alpha when confirmDisabled, the back and
 * speedrun hints fade with their flags, and the whole bar fades out while the mouse cursor is
 * visible. The static instance is set in OnAfterDeserialize, when Unity deserializes the
 * component, and the two visibility properties wrap serialized fields so inspector values are
 * used.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class InstructionWidget : MonoBehaviour, ISerializationCallbackReceiver {
    public static InstructionWidget instance;

    public CanvasGroup canvasGroup;
    
    public bool backVisible {
        get {
            return _backVisible;
        }
        set {
            _backVisible = value;
        }
    }
    
    public bool speedrunVisible {
        get {
            return _speedrunVisible;
        }
        set {
            _speedrunVisible = value;
        }
    }
    [SerializeField] private bool _backVisible;
    [SerializeField] private bool _speedrunVisible;

    public bool confirmDisabled;
    
    public GameObject backContainer;
    public CanvasGroup confirmGroup;
    public CanvasGroup backGroup;
    public CanvasGroup speedrunGroup;
    
    public void OnAfterDeserialize() {
        instance = this;
    }

    public void OnBeforeSerialize() {
    }

    void Start() {
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    void OnEnable() {
        // Snaps alpha to the flag on enable so hints don't fade from a stale value.
        if (backGroup) backGroup.alpha = backVisible ? 1 : 0;
        if (speedrunGroup) speedrunGroup.alpha = speedrunVisible ? 1 : 0;
    }

    void Update() {
        // Rebuilt every frame so the bar follows hint size changes immediately.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        if (confirmGroup)
            confirmGroup.alpha = Mathf.Lerp(confirmGroup.alpha, confirmDisabled ? 0.5f : 1f, Time.unscaledDeltaTime*10);
        
        if (backGroup)
            backGroup.alpha = Mathf.Lerp(backGroup.alpha, backVisible ? 1f : 0f, Time.unscaledDeltaTime*10);
        
        if (speedrunGroup) {
            speedrunGroup.alpha = Mathf.Lerp(speedrunGroup.alpha, speedrunVisible ? 1f : 0f, Time.unscaledDeltaTime*10);
            // The speedrun hint is shown only while OpenSpeedrunMenu has a key bound.
            speedrunGroup.gameObject.SetActive(InputManager.instance.HasKeys(InputAsset.Input.Type.OpenSpeedrunMenu));
        }

        // Stepped by Utilities.Approach at 5 times unscaled delta toward 0 with the cursor visible
        // and 1 without.
        canvasGroup.alpha = Utilities.Approach(canvasGroup.alpha, Cursor.visible ? 0 : 1, Time.unscaledDeltaTime*5);
    }

    private void OnValidate() {
        backVisible = _backVisible;
    }
}
