/*
 * A sprite flash with a static instance that deserialization publishes. Show sets the sprite's
 * alpha to an intensity when the flickering setting allows it. Each Update lowers alpha toward
 * zero by deltaTime × 3.
 */
using UnityEngine;

public class BackgroundFlash : MonoBehaviour, ISerializationCallbackReceiver
{
	public static BackgroundFlash instance;

	public SpriteRenderer sprite;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	public void Show(float intensity)
	{
		if (UserSettings.flickering)
		{
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, intensity);
		}
	}

	private void Update()
	{
		Color color = sprite.color;
		color.a = Utilities.Approach(color.a, 0f, Utilities.deltaTime * 3f);
		sprite.color = color;
	}
}
