/*
 * Gives each part its own copy of the platform's flame template, placed 0.14 units below the part;
 * the initialized guard keeps repeat Init calls from adding copies.
 */
using UnityEngine;

public class FlamingPlatformPart : BoxSpritePart
{
	private bool initialized;

	public FlamingPlatformFlame flame;

	public void Init(FlamingPlatform platform)
	{
		if (initialized)
		{
			return;
		}
		initialized = true;
		flame = Object.Instantiate<FlamingPlatformFlame>(platform.flame);
		flame.transform.parent = transform;
		flame.gameObject.SetActive(true);
		flame.transform.localPosition = new Vector2(0f, -0.14f);
	}
}
