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
			return ((Graphic)selection).color.a;
		}
		set
		{
			Color color = ((Graphic)selection).color;
			color.a = value;
			((Graphic)selection).color = color;
		}
	}

	public float labelAlpha
	{
		get
		{
			return ((Graphic)label).color.a;
		}
		set
		{
			Color color = ((Graphic)label).color;
			color.a = value;
			((Graphic)label).color = color;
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
			a.a = (b.a = imageAlpha);
			((Graphic)image).color = Color.Lerp(a, b, value);
		}
	}

	public float imageAlpha
	{
		get
		{
			return ((Graphic)image).color.a;
		}
		set
		{
			Color color = ((Graphic)image).color;
			color.a = value;
			((Graphic)image).color = color;
		}
	}

	internal void Setup(int index, Level level)
	{
		this.index = index;
		this.level = level;
		if ((bool)texture)
		{
			UnityEngine.Object.Destroy(texture);
		}
		texture = GenerateTexture();
		image.texture = texture;
		imageFade = 1f;
		Setup();
	}

	internal void Setup()
	{
		((TMP_Text)label).text = level.chapter.code + "-" + (index + 1);
		((Graphic)label).color = new Color(1f, 1f, 1f, (float)index <= (float)State.Current.chapters[level.chapterIndex].HighestLevel || UserSettings.debugMode ? 0.95f : 0.65f);
		current.gameObject.SetActive(index == PauseMenuLevelSelect.instance.levelIndex);
		if (State.Current.chapters[level.chapterIndex].timesCompleted > 0)
		{
			lockSprite.gameObject.SetActive(false);
			((Behaviour)image).enabled = true;
			collectible.gameObject.SetActive(level.hasCollectible);
			CheckCollectible();
		}
		else
		{
			bool flag = index > State.Current.chapters[level.chapterIndex].HighestLevel;
			lockSprite.gameObject.SetActive(flag);
			((Behaviour)image).enabled = !flag || UserSettings.debugMode;
			if (!flag)
			{
				collectible.gameObject.SetActive(level.hasCollectible && !flag);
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
		if (level.hasCollectible)
		{
			if (State.Current.gems.Contains(level.collectibleID))
			{
				((Behaviour)collectible).enabled = false;
				((Behaviour)collected).enabled = true;
			}
			else
			{
				((Behaviour)collectible).enabled = true;
				((Behaviour)collected).enabled = false;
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
		int width = level.map.Size.x;
		int height = level.map.Size.y;
		Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGBA32, mipChain: false);
		((Texture)texture2D).filterMode = FilterMode.Point;
		((Texture)texture2D).wrapMode = TextureWrapMode.Clamp;
		ThemeManager.Theme theme = ThemeManager.instance.GetTheme(level.theme);
		Color[] array = new Color[width * height];
		for (int i = 0; i < width * height; i++)
		{
			array[i] = theme.mapBGColor;
		}
		foreach (Level.Layer layer in level.layers)
		{
			foreach (Level.Entity entity in layer.entities)
			{
				if (!LevelManager.instance.entityPools.ContainsKey(entity.original.Entity))
				{
					continue;
				}
				EntityBase template = LevelManager.instance.entityPools[entity.original.Entity].template;
				if (template.mapMode == EntityBase.MapMode.None)
				{
					continue;
				}
				Vector2 vector = new Vector2((float)entity.position.x, (float)entity.position.y) + Vector2.one / 2f + (Vector2)template.mapOffset;
				Vector2 vector2 = ((template.mapMode == EntityBase.MapMode.CustomSize) ? ((Vector2)template.mapSize) : ((Vector2)entity.original.Size));
				Vector2 vector3 = vector - vector2 / 2f;
				Vector2 vector4 = vector + vector2 / 2f;
				if ((vector3.x >= (float)width) || (vector4.x < 0f) || (vector3.y >= (float)height) || (vector4.y < 0f))
				{
					continue;
				}
				vector3.x = Mathf.Clamp(vector3.x, 0f, width - 1);
				vector3.y = Mathf.Clamp(vector3.y, 0f, height - 1);
				vector4.x = Mathf.Clamp(vector4.x, 0f, width);
				vector4.y = Mathf.Clamp(vector4.y, 0f, height);
				for (int j = Mathf.FloorToInt(vector3.x + 0.01f); j < Mathf.FloorToInt(vector4.x + 0.01f); j++)
				{
					for (int k = Mathf.FloorToInt(vector3.y + 0.01f); k < Mathf.FloorToInt(vector4.y + 0.01f); k++)
					{
						Color mapColor = template.GetMapColor(theme);
						Color a = mapColor;
						a.a = 1f;
						array[k * width + j] = Color.Lerp(array[k * width + j], a, mapColor.a);
					}
				}
			}
			foreach (Level.Tile tile in layer.tiles)
			{
				array[tile.position.y * width + tile.position.x] = theme.mapTileColor;
			}
		}
		texture2D.SetPixels(array);
		texture2D.Apply();
		return texture2D;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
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
