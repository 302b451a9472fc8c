/*
 * Crossfades the background on theme changes: sprite1 takes the new theme's sprite while sprite2
 * gets the old one at full opacity, and Update fades sprite2 toward transparent every frame.
 */
using UnityEngine;

public class Background : MonoBehaviour, ISerializationCallbackReceiver
{
	public static Background instance;

	public SpriteRenderer sprite1;

	public SpriteRenderer sprite2;

	private int prev = -1;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	public void SetBackground(Level.Theme theme)
	{
		int themeIndex = ThemeManager.instance.GetThemeIndex(theme);
		if (themeIndex != prev)
		{
			ThemeManager.Theme theme2 = ThemeManager.instance.GetTheme(themeIndex);
			// A prev of -1 means nothing has been shown yet, so the first theme appears without a
			// fade.
			if (prev == -1)
			{
				sprite2.color = new Color(1f, 1f, 1f, 0f);
			}
			else
			{
				sprite2.sprite = sprite1.sprite;
				sprite2.color = new Color(1f, 1f, 1f, 1f);
			}
			sprite1.sprite = theme2.background;
			prev = themeIndex;
		}
	}

	private void Update()
	{
		sprite2.color = Color.Lerp(sprite2.color, new Color(1f, 1f, 1f, 0f), Utilities.deltaTime * 10f);
	}
}
