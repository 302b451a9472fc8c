/*
 * Sets the object's light color from the current theme's lightColor, keeping the existing alpha.
 * It writes to the LightSource's sprite if there is one, else to its own SpriteRenderer, and acts
 * only when unpaused and the theme index has changed.
 */
using LightsOut;
using Miremex;
using UnityEngine;

public class LightSourceColorizer : MonoBehaviour
{
    private LightSource lightSource;
    private SpriteRenderer sprite;

    void Awake()
    {
        lightSource = GetComponent<LightSource>();
        if (lightSource == null)
        {
            sprite = GetComponent<SpriteRenderer>();
        }
    }

    /// <summary>
    /// Starts at -1 so the first check differs from any non-negative theme index.
    /// </summary>
    private int prev = -1;

    void LateUpdate()
    {
        if (LevelManager.instance.paused)
        {
            return;
        }

        int theme = ThemeManager.instance.GetThemeIndex();
        if (theme == prev)
        {
            return;
        }
        prev = theme;

        if (lightSource != null)
        {
            float alpha = lightSource.sprite.color.a;
            Color color = ThemeManager.instance.GetTheme(theme).lightColor;
            color.a = alpha;
            lightSource.sprite.color = color;
        }
        else if (sprite != null)
        {
            float alpha = sprite.color.a;
            Color color = ThemeManager.instance.GetTheme(theme).lightColor;
            color.a = alpha;
            sprite.color = color;
        }
    }
}
