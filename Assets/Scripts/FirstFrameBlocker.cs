/*
 * Leaves the image untouched for the first Update after enabling, then fades it out on unscaled
 * time and deactivates once it is almost transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class FirstFrameBlocker : MonoBehaviour
{
	private int cnt;

	public Image image;

	private void OnEnable()
	{
		cnt = 0;
	}

	private void Update()
	{
		cnt++;
		if (cnt >= 2)
		{
			Color color = image.color;
			color.a = Mathf.Lerp(color.a, 0f, Utilities.unscaledDeltaTime * 10f);
			image.color = color;
			if (color.a < 0.01f)
			{
				base.gameObject.SetActive(false);
			}
		}
	}
}
