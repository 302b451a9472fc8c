/*
 * Runs the credits screen. Show activates it, starts the credits music and hides the clocks, which
 * OnDisable brings back. Holding confirm, back, pause, jump or the mouse button ramps the animator
 * toward 12× speed; releasing ramps it back to 1×. After the animation finishes, confirm returns
 * to the menus; pressing pause before then asks whether to skip. The animator stops while the app
 * is unfocused, and the first two LateUpdates after Show force layout rebuilds.
 */
using Miremex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Credits : MonoBehaviour, ISerializationCallbackReceiver {

    public static Credits instance;
    
    /// <summary>
    /// Set only by Show. While false, Awake deactivates the object and focus changes are ignored.
    /// </summary>
    internal bool visible;
    public Animator animator;

    private int frameCount;
    public List<RectTransform> rectTransforms;

    /// <summary>
    /// The singleton is assigned on deserialization rather than in Awake, so the field is set even
    /// though the object usually starts inactive.
    /// </summary>
    public void OnAfterDeserialize() {
        instance = this;
    }

    public void OnBeforeSerialize() {
    }

    public void Show() {
        visible = true;
        gameObject.SetActive(true);
        FModMusicPlayer.PlaySong(FMODMusic.Credits);
        Clocks.instance.gameObject.SetActive(false);
        // Restarts the two-frame relayout in LateUpdate.
        frameCount = 0;
    }

    void OnDisable() {
        // A destroyed Unity object converts to false, which can happen when this is disabled
        // during scene teardown.
        if (Clocks.instance) {
            Clocks.instance.gameObject.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        // Removes the static event handler so it isn't invoked on a destroyed instance.
        SwitchUtils.FocusChanged -= SwitchUtils_FocusChanged;
    }

    void Awake() {
        SwitchUtils.FocusChanged += SwitchUtils_FocusChanged;

        // The handler is subscribed before this early deactivation, so it stays registered while
        // the credits are hidden.
        if (!visible) {
            gameObject.SetActive(false);
            return;
        }
    }

    private void SwitchUtils_FocusChanged(bool focused)
    {
        if (visible)
            OnApplicationPause(!focused);
    }

    void Update() {
        if(SwitchUtils.focused)
        {
            animator.enabled = true;
        }
        else
        {
            animator.enabled = false;
        }

        if (InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].isPressed ||
            InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].isPressed ||
            InputManager.instance.inputs[InputAsset.Input.Type.Pause].isPressed ||
            InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump].isPressed ||
            Input.GetMouseButtonDown(0)) {
            // Held input ramps playback toward 12× in small steps; on release the speed returns
            // toward 1× in larger steps.
            animator.speed = Utilities.Approach(animator.speed, 12, 0.04f);
        } else {
            animator.speed = Utilities.Approach(animator.speed, 1, 0.1f);
        }
        // A normalizedTime of 1 or more means the credits animation has played through; only then
        // does confirm leave.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 && InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame) {
            FmodSoundPlayer.buttonClick.start();
            BackToMenu();
        }
        if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame) {
            // Pause after the credits have finished does nothing here.
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) {
                // Disabling this component and the animator freezes the credits while the modal is
                // open. Both are re-enabled only if the player declines.
                enabled = false;
                animator.enabled = false;
                ButtonModal.Confirm(
                    Translator.Translate(Translator.Group.UI, "skip_credits_title", "Skip Credits?"),
                    Translator.Translate(Translator.Group.UI, "skip_credits_description", "Do you want to skip the credits and go back to the menu?"),
                    1,
                    (bool result) => {
                        if (result) {
                            BackToMenu();
                        } else {
                            animator.enabled = true;
                            enabled = true;
                        }
                    }
                );
            }
        }
    }

    void LateUpdate() {
        // Runs while frameCount is 0 or 1, so exactly two LateUpdates after Show rebuild the
        // layout.
        if(frameCount <= 1) {
            ReLayout();
            frameCount++;
        }
    }

    private void ReLayout() {
        // Rebuilds the root first, then each listed child.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        foreach (var item in rectTransforms) {
            LayoutRebuilder.ForceRebuildLayoutImmediate(item);
        }
    }

    void BackToMenu() {
        ChapterComplete.fromGame = true;

        Transition.Show("Menus", true);
    }

    void OnApplicationPause(bool pause) {
        // Also called by Unity on application pause. Note that Update sets animator.enabled from
        // SwitchUtils.focused every frame.
        animator.enabled = !pause;
    }

}
