/*
 * Builds one tile of the level-select grid. Setup(index, level) draws a one-pixel-per-cell minimap
 * of the level. The parameterless Setup then refreshes the label, the lock, the current-level
 * mark, the collectible icons and the quick-restart mark from the saved State. The item owns its
 * generated texture and destroys the old one before replacing it. Hovering with a visible cursor
 * moves the level-select cursor here, and clicking also selects the level.
 */
using System;
using FMODUnity;
using Miremex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelSelectItem : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
{
	public Image selection;

	public Image current;

	public Image lockSprite;

	private int index;

	private Level level;

	public TMPro.TextMeshProUGUI label;

	public RawImage image;

	public Texture2D texture;

	public Image collectible;

	public Image collected;

	public Image quickRestartPoint;

	private float _imageFade;

	public Color colorBG;

	public Color colorTile;

	public Color fadeColor;

	public Color fadeColor2;

	public float selectionAlpha
	{
		get
		{
			return selection.color.a;
		}
		set
		{
			Color color = selection.color;
			color.a = value;
			selection.color = color;
		}
	}

	public float labelAlpha
	{
		get
		{
			return label.color.a;
		}
		set
		{
			Color color = label.color;
			color.a = value;
			label.color = color;
		}
	}

	public float imageFade
	{
		get
		{
			return _imageFade;
		}
		set
		{
			_imageFade = value;
			Color a = Color.white;
			Color b = fadeColor;
			// Both ends get the image's current alpha, so the fade changes only the tint; a value
			// of 0 is white and 1 is fadeColor.
			a.a = (b.a = imageAlpha);
			image.color = Color.Lerp(a, b, value);
		}
	}

	public float imageAlpha
	{
		get
		{
			return image.color.a;
		}
		set
		{
			Color color = image.color;
			color.a = value;
			image.color = color;
		}
	}

	internal void Setup(int index, Level level)
	{
		this.index = index;
		this.level = level;
		if (texture)
		{
			// Destroys the previously generated texture so that repeated setups do not leave
			// textures behind.
			UnityEngine.Object.Destroy(texture);
		}
		texture = GenerateTexture();
		image.texture = texture;
		imageFade = 1f;
		Setup();
	}

	internal void Setup()
	{
		// Level numbers are 1-based; index 2 in chapter code A reads "A-3".
		label.text = level.chapter.code + "-" + (index + 1);
		// Reached levels (index at or below HighestLevel), or any level in debug mode, are drawn
		// at 0.95 alpha; the rest at 0.65.
		label.color = new Color(1f, 1f, 1f, index <= State.Current.chapters[level.chapterIndex].HighestLevel || UserSettings.debugMode ? 0.95f : 0.65f);
		current.gameObject.SetActive(index == PauseMenuLevelSelect.instance.levelIndex);
		// Once the chapter has been completed, every level is unlocked.
		if (State.Current.chapters[level.chapterIndex].timesCompleted > 0)
		{
			lockSprite.gameObject.SetActive(false);
			image.enabled = true;
			collectible.gameObject.SetActive(level.hasCollectible);
			CheckCollectible();
		}
		else
		{
			bool locked = index > State.Current.chapters[level.chapterIndex].HighestLevel;
			lockSprite.gameObject.SetActive(locked);
			// Debug mode shows the map even for a locked level, with the lock sprite still on it.
			image.enabled = !locked || UserSettings.debugMode;
			if (!locked)
			{
				collectible.gameObject.SetActive(level.hasCollectible && !locked);
				CheckCollectible();
			}
			else
			{
				collectible.gameObject.SetActive(false);
			}
		}
		CheckQuickRestartPoint();
	}

	private void CheckCollectible()
	{
		// Without a collectible, both icons are left as they are.
		if (level.hasCollectible)
		{
			if (State.Current.gems.Contains(level.collectibleID))
			{
				collectible.enabled = false;
				collected.enabled = true;
			}
			else
			{
				collectible.enabled = true;
				collected.enabled = false;
			}
		}
	}

	private void Update()
	{
	}

	public void CheckQuickRestartPoint()
	{
		quickRestartPoint.gameObject.SetActive(index == LevelManager.instance.quickRestartPoint);
	}

	private Texture2D GenerateTexture()
	{
		// One pixel per map cell; point filtering keeps the cells sharp when the image is scaled.
		int width = level.map.Size.x;
		int height = level.map.Size.y;
		Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGBA32, mipChain: false);
		texture2D.filterMode = FilterMode.Point;
		texture2D.wrapMode = TextureWrapMode.Clamp;
		ThemeManager.Theme theme = ThemeManager.instance.GetTheme(level.theme);
		Color[] pixels = new Color[width * height];
		for (int i = 0; i < width * height; i++)
		{
			pixels[i] = theme.mapBGColor;
		}
		foreach (Level.Layer layer in level.layers)
		{
			foreach (Level.Entity entity in layer.entities)
			{
				// Entities without a pool, or whose template has no map mode, are not drawn.
				if (!LevelManager.instance.entityPools.ContainsKey(entity.original.Entity))
				{
					continue;
				}
				EntityBase template = LevelManager.instance.entityPools[entity.original.Entity].template;
				if (template.mapMode == EntityBase.MapMode.None)
				{
					continue;
				}
				// Example: an entity at (4,2) with size (2,1) and no offset has centre (4.5,2.5),
				// min (3.5,2) and max (5.5,3), which fills pixels (3,2) and (4,2).
				Vector2 center = new Vector2(entity.position.x, entity.position.y) + Vector2.one / 2f + (Vector2)template.mapOffset;
				Vector2 size = ((template.mapMode == EntityBase.MapMode.CustomSize) ? ((Vector2)template.mapSize) : ((Vector2)entity.original.Size));
				Vector2 min = center - size / 2f;
				Vector2 max = center + size / 2f;
				// Rectangles wholly outside the map are skipped; partly outside ones are clamped
				// to it.
				if ((min.x >= width) || (max.x < 0f) || (min.y >= height) || (max.y < 0f))
				{
					continue;
				}
				min.x = Mathf.Clamp(min.x, 0f, width - 1);
				min.y = Mathf.Clamp(min.y, 0f, height - 1);
				max.x = Mathf.Clamp(max.x, 0f, width);
				max.y = Mathf.Clamp(max.y, 0f, height);
				// The 0.01 nudge keeps values such as 2.9999 flooring to 3.
				for (int x = Mathf.FloorToInt(min.x + 0.01f); x < Mathf.FloorToInt(max.x + 0.01f); x++)
				{
					for (int y = Mathf.FloorToInt(min.y + 0.01f); y < Mathf.FloorToInt(max.y + 0.01f); y++)
					{
						Color mapColor = template.GetMapColor(theme);
						Color opaqueColor = mapColor;
						opaqueColor.a = 1f;
						// Blends by the map colour's alpha; an alpha of 0.5 gives a half-way mix
						// with whatever is drawn underneath.
						pixels[y * width + x] = Color.Lerp(pixels[y * width + x], opaqueColor, mapColor.a);
					}
				}
			}
			foreach (Level.Tile tile in layer.tiles)
			{
				// Tiles overwrite the pixels of this layer's entities, and later layers draw over
				// earlier ones.
				pixels[tile.position.y * width + tile.position.x] = theme.mapTileColor;
			}
		}
		texture2D.SetPixels(pixels);
		texture2D.Apply();
		return texture2D;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Only reacts while the mouse cursor is visible.
		if (Cursor.visible)
		{
			PauseMenuLevelSelect.instance.cursorAt = index;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (Cursor.visible)
		{
			PauseMenuLevelSelect.instance.cursorAt = index;
			PauseMenuLevelSelect.instance.SelectLevel(false);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}
}
