/*
 * Builds 256×1 lookup textures that map a red-channel index (0–255) to a replacement colour, and
 * feeds one of them to the sprite's shared material as "_SwapTex". In the editor, OnValidate
 * rebuilds each swap list by comparing the src texture pixel by pixel against a destination
 * texture, then regenerates the lookups. Each LateUpdate picks the dash or dashless lookup from
 * IsEnabled. Switching IsEnabled from False to True shows the flash lookup and flash hair material
 * for one frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorSwapper : MonoBehaviour
{
	[System.Serializable]
	public class ColorSwap
	{
		public int original;

		public Color target;
	}

	public SpriteRenderer sprite;

	public MeshRenderer hairRenderer;

	public List<ColorSwap> colorSwapsDash;

	public List<ColorSwap> colorSwapsDashless;

	public List<ColorSwap> colorSwapsFlash;

	public Texture2D src;

	public Texture2D destDash;

	public Texture2D destDashless;

	public Texture2D destFlash;

	internal bool flashing;

	private UserSettings.NBool isEnabled;

	private Texture2D normalTexture;

	private Texture2D dashTexture;

	private Texture2D dashlessTexture;

	public Texture2D flashTexture;

	private Material material;

	public Material materialHair;

	public Material materialHairFlash;

	private void OnEnable()
	{
		GenerateSwaps();
	}

	public bool IsEnabled
	{
		get
		{
			// Null counts as enabled, so an unset value behaves like True.
			return isEnabled == UserSettings.NBool.True || isEnabled == UserSettings.NBool.Null;
		}
		set
		{
			// The setter acts only on a real change, and only the False-to-True change sets
			// flashing; Null-to-True does not flash.
			if ((value && isEnabled != UserSettings.NBool.True) || (!value && isEnabled != UserSettings.NBool.False))
			{
				if (value && isEnabled == UserSettings.NBool.False)
				{
					flashing = true;
				}
				isEnabled = (value ? UserSettings.NBool.True : UserSettings.NBool.False);
			}
		}
	}

	private void OnValidate()
	{
		if (!Application.isPlaying)
		{
			GrabColors(colorSwapsDash, destDash);
			GrabColors(colorSwapsDashless, destDashless);
			GrabColors(colorSwapsFlash, destFlash);
			GenerateSwaps();
		}
	}

	/// <summary>
	/// Scans src column by column and keys each fully opaque pixel by its quantized red channel:
	/// r=0.5 gives floor(128)=128, and r=1.0 gives 256, clamped to 255. The first pixel seen for a
	/// key wins, and its target is the dest pixel at the same coordinates.
	/// </summary>
	private void GrabColors(List<ColorSwap> swaps, Texture2D dest)
	{
		swaps.Clear();
		Dictionary<int, Color> colors = new Dictionary<int, Color>();
		for (int i = 0; i < src.width; i++)
		{
			for (int j = 0; j < src.height; j++)
			{
				Color pixel = src.GetPixel(i, j);
				if (pixel.a == 1f)
				{
					int key = Mathf.Min(Mathf.FloorToInt(pixel.r * 256f), 255);
					if (!colors.ContainsKey(key))
					{
						Color targetColor = dest.GetPixel(i, j);
						colors.Add(key, targetColor);
					}
				}
			}
		}
		foreach (KeyValuePair<int, Color> item in colors)
		{
			swaps.Add(new ColorSwap
			{
				original = item.Key,
				target = item.Value
			});
		}
	}

	private void GenerateSwaps()
	{
		// Textures set on sharedMaterial reach every renderer that uses this material.
		material = sprite.sharedMaterial;
		// Destroys the textures from any earlier run, because OnEnable and OnValidate can both
		// call this repeatedly.
		foreach (Texture2D old in new[] { normalTexture, dashTexture, dashlessTexture, flashTexture })
		{
			if (old != null)
			{
				DestroyImmediate(old);
			}
		}
		normalTexture = new Texture2D(256, 1, TextureFormat.ARGB32, false, false);
		normalTexture.filterMode = FilterMode.Point;
		for (int i = 0; i < normalTexture.width; i++)
		{
			normalTexture.SetPixel(i, 0, new Color(0f, 0f, 0f, 0f));
		}
		normalTexture.Apply();
		dashTexture = SetupSwapTexture(colorSwapsDash);
		dashlessTexture = SetupSwapTexture(colorSwapsDashless);
		flashTexture = SetupSwapTexture(colorSwapsFlash);
		material.SetTexture("_SwapTex", dashTexture);
	}

	/// <summary>
	/// Starts fully transparent and writes each target at x = original, so indices with no swap
	/// keep alpha 0. Point filtering stops a lookup from blending neighbouring entries.
	/// </summary>
	private Texture2D SetupSwapTexture(List<ColorSwap> swaps)
	{
		Texture2D texture = new Texture2D(256, 1, TextureFormat.ARGB32, false, false);
		texture.filterMode = FilterMode.Point;
		for (int i = 0; i < texture.width; i++)
		{
			texture.SetPixel(i, 0, new Color(0f, 0f, 0f, 0f));
		}
		texture.Apply();
		for (int j = 0; j < swaps.Count; j++)
		{
			ColorSwap colorSwap = swaps[j];
			texture.SetPixel(colorSwap.original, 0, colorSwap.target);
		}
		texture.Apply();
		return texture;
	}

	private void LateUpdate()
	{
		// flashing is cleared after one frame, so the flash lookup lasts exactly one LateUpdate.
		if (flashing)
		{
			material.SetTexture("_SwapTex", flashTexture);
			hairRenderer.sharedMaterial = materialHairFlash;
			flashing = false;
		}
		else
		{
			material.SetTexture("_SwapTex", IsEnabled ? dashTexture : dashlessTexture);
			hairRenderer.sharedMaterial = materialHair;
		}
	}
}
