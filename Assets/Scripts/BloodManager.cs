/*
 * Spawns one sprite for each blood splatter stored in the current game state, and shows or hides
 * all of them together based on the user setting and the level theme. Start waits until
 * State.Current exists before building the sprites. AddSplatter clones a hidden template renderer
 * for each splatter. Update and Reset work out visibility again and pass it to ToggleBlood.
 * bloodVisible caches the last applied state, so renderers are only touched when it changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Miremex;

public class BloodManager : MonoBehaviour, ISerializationCallbackReceiver {

    /// <summary>
    /// Assigned in OnAfterDeserialize rather than Awake; BloodParticles reaches the manager through
    /// this field.
    /// </summary>
    public static BloodManager instance;

    public List<SpriteRenderer> splatters = new List<SpriteRenderer>();
    public SpriteRenderer bloodSprite;
    public List<Sprite> sprites;

    /// <summary>
    /// Starts true because newly instantiated renderers are enabled. ToggleBlood relies on this
    /// flag matching their real state.
    /// </summary>
    private bool bloodVisible = true;

    IEnumerator Start()
    {
        // The template stays inactive so it never draws itself; each clone is activated in
        // AddSplatter.
        bloodSprite.gameObject.SetActive(false);

        //While loop here because waiting for state to be loaded
        while (State.Current == null) {
            yield return null;
        }
        ShowSplatters();
    }

    void ShowSplatters()
    {
        //gets splatter info from state
        var sp = State.Current.bloodSplatters;
        // Set back to true because Reset calls this after destroying every splatter, and the new
        // clones start out enabled.
        bloodVisible = true;
        for (int i = 0; i < sp.Count; i++)
        {
            var s = sp[i];
            // Restored splatters get the base opacity (multiplier 1); BloodParticles passes 1.5
            // for a fresh one.
            AddSplatter(s, 1);
        }

        if (!UserSettings.blood) {
            ToggleBlood(false);
        }
    }

    private void ToggleBlood(bool enabled) {
        // Returns early when the requested state is already applied, so Update can call this every
        // frame without looping over all renderers.
        if (enabled == bloodVisible) {
            return;
        }

        for (int i = 0; i < splatters.Count; i++) {
            splatters[i].enabled = enabled;
        }
        bloodVisible = enabled;
    }

    //adds a splatter to the list
    public void AddSplatter(State.BloodSplatter splatter, float multiplier)
    {
        var s = Instantiate(bloodSprite);
        s.transform.position = splatter.position;
        s.transform.eulerAngles = new Vector3(0, 0, splatter.rotation);
        // Alpha falls linearly from 0.15 at fade 0 to 0 at fade 1, then is scaled by the
        // multiplier. For example, fade 0.5 with multiplier 1.5 gives 0.075 × 1.5 = 0.1125.
        // Mathf.Lerp clamps fade to 0..1.
        s.color = new Color(1, 1, 1, Mathf.Lerp(0.15f, 0, splatter.fade) * multiplier);
        // The modulo wraps the stored index onto the available sprites; for example, index 7 with
        // 3 sprites picks sprite 1.
        s.sprite = sprites[splatter.index % sprites.Count];
        s.gameObject.SetActive(true);

        // New splatters must match the current hidden state, because ToggleBlood does nothing when
        // the state is unchanged.
        if (!bloodVisible) {
            s.enabled = false;
        }
        splatters.Add(s);
    }

    void Update()
    {
        // While paused, visibility isn't re-evaluated, so setting or theme changes take effect on
        // resume.
        if (LevelManager.instance.paused)
        {
            return;
        }

        // Blood shows only when both the user setting and the current level's theme allow it.
        bool newVisible = UserSettings.blood && ThemeManager.instance.GetTheme(LevelManager.instance.level.theme).showBlood;
        ToggleBlood(newVisible);
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        instance = this;
    }

    internal void Reset() {
        for (int i = 0; i < splatters.Count; i++) {
            Destroy(splatters[i].gameObject);
        }
        splatters.Clear();

        // ShowSplatters checks only the user setting; the next line also applies the theme rule.
        ShowSplatters();
        ToggleBlood(UserSettings.blood && ThemeManager.instance.GetTheme(LevelManager.instance.level.theme).showBlood);
    }
}
