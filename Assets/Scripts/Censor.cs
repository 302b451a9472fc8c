/*
 * Fades a sprite's alpha in after Activate and out after Deactivate, and turns the GameObject off
 * once it is fully transparent; the static instance is assigned when Unity deserializes the
 * component.
 */
using UnityEngine;

public class Censor : MonoBehaviour, ISerializationCallbackReceiver {

    public static Censor instance;
    public SpriteRenderer sprite;

    bool active;
    float alpha;

    public void OnAfterDeserialize () {
        // Assigned on deserialization, so the static reference does not depend on Awake.
        instance = this;
    }

    public void OnBeforeSerialize () { }

    internal void Activate () {
        gameObject.SetActive (true);
        sprite.color = new Color (1, 1, 1, 0);
        alpha = 0f;
        active = true;
    }

    void Update () {
        if (active) {
            // The fade-in factor of 15 is faster than the fade-out factor of 10.
            alpha = Mathf.Lerp (alpha, 1, Utilities.deltaTime * 15);
        } else {
            alpha = Mathf.Lerp (alpha, 0, Utilities.deltaTime * 10);
            // Lerp toward 0 only approaches it, so below .0001 alpha is snapped to 0 and the
            // object is deactivated.
            if (alpha <= .0001f) {
                alpha = 0f;
                gameObject.SetActive (false);
            }
        }
        sprite.color = new Color (1, 1, 1, alpha);
    }

    internal void Deactivate () {
        active = false;
    }
}
