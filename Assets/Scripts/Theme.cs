/*
 * Defines theme data and applies the current level's theme to letterboxes, tile and background
 * materials and fog each unpaused frame. ThemeAsset holds the theme list and pads it to 18 entries
 * on load. ThemeManager maps a level theme to an index by modulo, and CompleteTransition also sets
 * the overlay gradient and clears the second background sprite. HSBESettings pushes hue,
 * brightness, contrast, saturation, gamma and tint into material properties, with optional
 * brightness flicker, and can read them back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Miremex;
using UnityEngine.Serialization;

[CreateAssetMenu]
public class ThemeAsset : ScriptableObject
{
	public List<ThemeManager.Theme> themes;

	public void OnValidate()
	{
		if (Application.isPlaying)
		{
			// Editing the asset in play mode resets prev to -1.
			ThemeManager.instance.prev = -1;
		}
	}

	void OnEnable()
	{
        // Add three more themes
        if (themes.Count == 15)
        {
            // The checks fall through, so a list of 15 grows to 18 in one call with copies of
            // entries 8, 6 and 0. A list already at 18 is unchanged. The JSON round trip makes a
            // new Theme with its own nested settings, not a shared reference.
            themes.Add(JsonUtility.FromJson<ThemeManager.Theme>(JsonUtility.ToJson(themes[8])));
        }
        if (themes.Count == 16)
        {
            themes.Add(JsonUtility.FromJson<ThemeManager.Theme>(JsonUtility.ToJson(themes[6])));
	    }
        if (themes.Count == 17)
        {
            themes.Add(JsonUtility.FromJson<ThemeManager.Theme>(JsonUtility.ToJson(themes[0])));
        }
    }
}

public class ThemeManager : MonoBehaviour, ISerializationCallbackReceiver
{
	public static ThemeManager instance;
	public List<SpriteRenderer> letterboxes;
	[FormerlySerializedAs("mainMaterial")]
	public Material tileMaterial;
	public Material bgMaterial;

	public ThemeAsset themeAsset;
	public List<Theme> themes => themeAsset.themes;

	internal int prev = -1;

	public int GetThemeIndex()
	{
		return GetThemeIndex(LevelManager.instance.level.theme);
	}

	public int GetThemeIndex(Level.Theme theme)
	{
		// Wraps theme values past the list length: with 18 themes, value 20 maps to 2.
		return (int)theme % themes.Count;
	}

	public Theme GetTheme(Level.Theme theme)
	{
		int ti = GetThemeIndex(theme);
		return themes[ti];
	}

	public Theme GetTheme(int index)
	{
		return themes[index];
	}

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	void Update()
	{
		if (LevelManager.instance.paused)
		{
			return;
		}

		int ti = GetThemeIndex();
		// prev is written every unpaused frame.
		prev = ti;
		var theme = GetTheme(ti);

		foreach (var letterbox in letterboxes)
		{
			letterbox.color = theme.letterBoxColor;
		}

		theme.tileSettings.ApplyTo(tileMaterial, theme.flickerTiles);
		theme.bgSettings.ApplyTo(bgMaterial, theme.flickerBg);

		var fogMain = FogManager.instance.particles.main;
		fogMain.startColor = theme.fogColor;
	}

	internal void CompleteTransition()
	{
		int ti = GetThemeIndex();
		var theme = GetTheme(ti);

		OverlayGraient.instance.gradient = theme.overlayGradient;
		// Sets the second background sprite's alpha to zero.
		Background.instance.sprite2.color = new Color(1, 1, 1, 0);

		theme.tileSettings.ApplyTo(tileMaterial, theme.flickerTiles);
		theme.bgSettings.ApplyTo(bgMaterial, theme.flickerBg);

		var fogMain = FogManager.instance.particles.main;
		fogMain.startColor = theme.fogColor;
	}

	[Serializable]
	public class HSBESettings
	{
		public float hue = 1;
		public float brightness = 1;
		public float contrast = 1;
		public float saturation = 1;
		public float gamma;

		public Color tint = Color.white;

		internal void ApplyTo(Material material, float flicker)
		{
			material.SetFloat("_Hue", hue);
			float val = brightness;
			if (flicker != 0)
			{
				// Brightness swings by ±flicker about every 0.79 s: brightness 1 with flicker 0.1
				// ranges from 0.9 to 1.1.
				val += Mathf.Sin(Time.time * 8) * flicker;
			}
			material.SetFloat("_Brightness", val);
			material.SetFloat("_Contrast", contrast);
			material.SetFloat("_Saturation", saturation);
			material.SetFloat("_Gamma", gamma);
			material.SetColor("_Color", tint);
		}

		internal void GrabFrom(Material material)
		{
			// Reads back the same properties that ApplyTo writes.
			hue = material.GetFloat("_Hue");
			brightness = material.GetFloat("_Brightness");
			contrast = material.GetFloat("_Contrast");
			saturation = material.GetFloat("_Saturation");
			gamma = material.GetFloat("_Gamma");
			tint = material.GetColor("_Color");
		}
	}

	[Serializable]
	public struct Gradient
	{
		public Color colorTop;
		public Color colorBottom;

		/// <summary>
		/// Blends both colors by t, where t 0 gives from and t 1 gives to.
		/// </summary>
		public static Gradient Lerp(Gradient from, Gradient to, float t)
		{
			return new Gradient
			{
				colorTop = Color.Lerp(from.colorTop, to.colorTop, t),
				colorBottom = Color.Lerp(from.colorBottom, to.colorBottom, t)
			};
		}
	}

	[Serializable]
	public class Theme
	{
		public string name;
		public Sprite background;
		public bool showBlood;
		public Color lightColor;
		public Color letterBoxColor;
		public Color fogColor;

		[FormerlySerializedAs("mainHSBE")]
		public HSBESettings tileSettings;
		public HSBESettings bgSettings;

		public Sprite spikesUp;
		public Sprite spikesUpBlood;
		public Sprite spikesLeft;
		public Sprite spikesLeftBlood;
		public Sprite spikesRight;
		public Sprite spikesRightBlood;
		public Sprite spikeEdgeLeft;
		public Sprite spikeEdgeRight;

		public float spikeBoxHeight = 0.08f;

		public Sprite trapBrickSprite;
		public BoxSprite fallingBox;
		public Material fallingBoxMaterial;
		public BoxSprite startBlock;
		public Material railMateral;
		public Material bgRailMateral;
		public Texture2D lut;
		public float lutAmount;
		public Gradient overlayGradient;
		public float flickerTiles;
		public float flickerBg;
		public Color mapBGColor;
		public Color mapTileColor;
		public Color mapFallingBlockColor = Color.white;
		public Color mapThwompColor = Color.white;
		public Color fallingBlockUnderlayColor;

		public bool tileShadows;

		public Material vineMaterial;

		public Sprite tileDecoration;

		public BoxSprite bridgeBox;
	}
}
