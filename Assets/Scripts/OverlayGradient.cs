/*
 * Keeps the UI gradient's colors in line with the current level theme's overlay gradient. Start
 * copies it at once, and Update eases the stored gradient toward it by 10 × Utilities.deltaTime
 * per frame, so theme changes blend in.
 */
using InControl;
using Miremex;
using UiEffect;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class OverlayGraient : MonoBehaviour, ISerializationCallbackReceiver
{
    public static OverlayGraient instance;
    public GradientColor gradientComponent;
    internal ThemeManager.Gradient gradient;

    /// <summary>
    /// Assigns the singleton whenever Unity deserializes this component.
    /// </summary>
    public void OnAfterDeserialize()
    {
        instance = this;
    }

    public void OnBeforeSerialize(){}

    void Start()
    {
        var theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
        this.gradient = theme.overlayGradient;
        gradientComponent.colorTop = gradient.colorTop;
        gradientComponent.colorBottom = gradient.colorBottom;
    }

    void Update()
    {
        var theme = ThemeManager.instance.GetTheme(LevelManager.instance.level.theme);
        gradient = ThemeManager.Gradient.Lerp(gradient, theme.overlayGradient, Utilities.deltaTime * 10);
        gradientComponent.colorTop = gradient.colorTop;
        gradientComponent.colorBottom = gradient.colorBottom;
    }
}
