/*
 * Runs a full-screen colour flash that advances the level. Show starts from zero alpha, waiting
 * 0.5 s first unless told to be immediate. Update fades the flash toward opaque; once it is fully
 * opaque it calls LevelManager.Next, 0.5 s later when slow. It then fades back out and
 * deactivates. If the player enters the death state, the flash is cleared at once.
 */
using Miremex;
using UnityEngine;
using UnityEngine.UI;

public class FlashTransition : MonoBehaviour, ISerializationCallbackReceiver
{
	public static FlashTransition instance;

	private bool slow;

	internal bool visible;

	public bool showing;

	public Image image;

	private float delay;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	private void Awake()
	{
		if (!visible)
		{
			gameObject.SetActive(false);
		}
	}

	public static void Show(bool immediate, Color color, bool slow = false)
	{
		instance.ShowInternal(immediate, color, slow);
	}

	public static void Hide()
	{
		instance.HideInternal();
	}

	public float alpha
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

	private void ShowInternal(bool immediate, Color color, bool slow)
	{
		// A Show during an active flash is ignored, so a flash is never restarted.
		if (!visible)
		{
			this.slow = slow;
			visible = true;
			gameObject.SetActive(true);
			image.color = color;
			// Only the colour's hue is kept; the fade always starts from transparent.
			alpha = 0f;
			showing = true;
			delay = ((!immediate) ? 0.5f : 0f);
		}
	}

	private void HideInternal()
	{
		visible = false;
		gameObject.SetActive(false);
	}

	private void Update()
	{
		if (LevelManager.instance.player.state == LevelManager.instance.player.states.death)
		{
			alpha = 0f;
			HideInternal();
		}
		else if (delay > 0f)
		{
			delay -= Utilities.deltaTime;
		}
		else if (showing)
		{
			// The Lerp never reaches 1 on its own, so the 0.99 snap below sets it, and the
			// following frame triggers Next.
			alpha = Mathf.Lerp(alpha, 1f, Time.unscaledDeltaTime * (slow ? 5f : 20f));
			if (alpha == 1f)
			{
				if (slow)
				{
					// Holds the fade-out for the same 0.5 s that the delayed Next waits.
					delay = 0.5f;
					DelayManager.Delay(0.5f, delegate
					{
						LevelManager.instance.Next(true, true);
					});
				}
				else
				{
					LevelManager.instance.Next(true, true);
				}
				// Switches to the fade-out branch.
				showing = false;
			}
			else if (alpha >= 0.99f)
			{
				alpha = 1f;
			}
		}
		else
		{
			// Fades out at a fixed rate of 5 and hides once alpha is 0.01 or lower.
			alpha = Mathf.Lerp(alpha, 0f, Time.unscaledDeltaTime * 5f);
			if (alpha <= 0.01f)
			{
				HideInternal();
			}
		}
	}
}
