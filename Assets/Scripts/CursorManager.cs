/*
 * Keeps one persistent cursor controller: the system cursor starts hidden, LateUpdate reveals it
 * on mouse movement, scrolling or clicks, and hides it after five seconds without movement or when
 * any bound input is pressed. prevMousePosition, stored at the end of LateUpdate, measures
 * movement between frames.
 */
using System.Collections.Generic;
using LightsOut;
using UnityEngine;
using Cursor = UnityEngine.Cursor;
using Input = UnityEngine.Input;

public class CursorManager : MonoBehaviour {
    public static CursorManager instance;
    
    Vector3 prevMousePosition;

    public Texture2D texture;

    void Awake() {
        // A second copy disables itself, so the first instance, kept across scene loads, stays the
        // only one.
        if (instance != null) {
            this.gameObject.SetActive(false);
            return;
        }
        
        instance = this;
        DontDestroyOnLoad(this.gameObject);
        Cursor.visible = false;
        prevMousePosition = Input.mousePosition;
    }
    
    private float timerHide;


    void Update() {
        foreach (KeyValuePair<InputAsset.Input.Type, InputAsset.Input> bind in InputManager.instance.inputs) {
            if (bind.Value.isPressed) {
                if (Cursor.visible) {
                    Cursor.visible = false;
                }

                timerHide = 0;
                break;
            }
        }
    }

    void LateUpdate() {
        if (!Cursor.visible) {
            timerHide = 0;
        
            // Movement counts only if it is at least 3 pixels since last frame and
            // FullscreenManager's countdown has run out; scrolling or a held left or right button
            // shows the cursor regardless.
            if ((FullscreenManager.disableMouseOverCountDown <= 0 && Vector2.Distance(Input.mousePosition, prevMousePosition) >= 3) || Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0.01f || Input.GetMouseButton(0) || Input.GetMouseButton(1)) {
                if (!Cursor.visible) {
                    Cursor.visible = true;
                }
            } else {
                Cursor.visible = false;
            }

        } else {
            // Unscaled time keeps the hide timer running while the game is paused.
            timerHide += Time.unscaledDeltaTime;
            if (timerHide >= 5) {
                Cursor.visible = false;
                timerHide = 5;
            }

            if (Input.mousePosition != prevMousePosition) {
                timerHide = 0;
            }
            
        }

        // Runs after the reveal check, so a bound input pressed this frame wins over mouse
        // activity.
        foreach (KeyValuePair<InputAsset.Input.Type, InputAsset.Input> bind in InputManager.instance.inputs) {
            if (bind.Value.isPressed) {
                if (Cursor.visible) {
                    Cursor.visible = false;
                }

                timerHide = 0;
                break;
            }
        }

        prevMousePosition = Input.mousePosition;
    }
}
