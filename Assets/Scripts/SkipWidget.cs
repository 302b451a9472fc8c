/*
 * Hold-to-skip meter for scripted sequences. When quick skip is off, each press jumps progress to
 * the next whole step, and holding fills it at a rising rate. Once the player lets go, it decays
 * after a delay, and the fill image eases toward progress/3. When progress reaches 3 and the fill
 * is nearly full, or at once with quick skip while skip is held, it sets skippingScript and hides.
 * After a pause, skip must be released and one more frame passes before input counts again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SkipWidget : MonoBehaviour, ISerializationCallbackReceiver
{
	public static SkipWidget instance;

	private bool visible;

	/// <summary>
	/// Ranges from 0 to 3; each whole number is one step of the meter.
	/// </summary>
	private float progress;

	/// <summary>
	/// Fill rate while held; it grows by 0.08 each held frame and resets to 1.1 otherwise.
	/// </summary>
	private float upSpeed = 1f;

	public Image fill;

	/// <summary>
	/// Time after a press before progress may start to decay.
	/// </summary>
	private float delayDown;

	/// <summary>
	/// Time after a press before holding starts to add progress.
	/// </summary>
	private float delayUp;

	public Transform bubble;

	private bool waitForRelease;

	private int skipFrames;

	public void OnAfterDeserialize()
	{
		SkipWidget.instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	private void Awake()
	{
		if (!this.visible)
		{
			base.gameObject.SetActive(false);
		}
	}

	public static void Show()
	{
		SkipWidget.instance.ShowInternal();
	}

	public static void Hide()
	{
		SkipWidget.instance.HideInternal();
	}

	private void ShowInternal()
	{
		this.visible = true;
		this.delayDown = 0f;
		this.delayUp = 0f;
		this.fill.fillAmount = 0f;
		this.progress = 0f;
		this.upSpeed = 1f;
		base.gameObject.SetActive(true);
	}

	private void Update()
	{
		// While paused, this arms the release wait and a one-frame skip so that the input used to
		// leave the pause does not count.
		if (Miremex.LevelManager.instance.paused)
		{
			this.waitForRelease = true;
			this.skipFrames = 1;
			return;
		}
		if (this.waitForRelease)
		{
			if (!InputManager.instance.inputs[InputAsset.Input.Type.Skip].isPressed)
			{
				this.waitForRelease = false;
			}
			else
			{
				return;
			}
		}
		if (this.skipFrames > 0)
		{
			this.skipFrames--;
			return;
		}
		if (UserSettings.quickSkip)
		{
			if (InputManager.instance.inputs[InputAsset.Input.Type.Skip].isPressed)
			{
				Miremex.LevelManager.instance.skippingScript = true;
				SkipWidget.Hide();
			}
			return;
		}
		int maxProgress = 3;
		this.bubble.localScale = Vector2.Lerp(this.bubble.localScale, Vector2.one, Utilities.deltaTime * 10f);
		if (InputManager.instance.inputs[InputAsset.Input.Type.Skip].pressedThisFrame)
		{
			// A press jumps to the next whole step: 0 becomes 1, 1.5 becomes 2, and 2 becomes 3
			// because ceil(2.2) is 3.
			this.progress = Mathf.Ceil(this.progress + 0.2f);
			this.delayDown = 0.3f;
			this.delayUp = 0.15f;
			this.bubble.localScale = Vector2.one * 1.1f;
			this.upSpeed = 1.1f;
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.Skip].isPressed && this.delayUp <= 0f)
		{
			float prevProgress = this.progress;
			this.progress += Utilities.deltaTime * 1f * this.upSpeed;
			this.upSpeed += 0.08f;
			// The bubble pulses each time progress crosses a whole number.
			if (Mathf.Floor(this.progress) != Mathf.Floor(prevProgress))
			{
				this.bubble.localScale = Vector2.one * 1.1f;
			}
		}
		else if (this.delayDown <= 0f && this.progress < maxProgress)
		{
			this.progress -= Utilities.deltaTime;
			this.upSpeed = 1.1f;
		}
		else
		{
			this.upSpeed = 1.1f;
		}
		if (this.delayDown > 0f)
		{
			this.delayDown -= Utilities.deltaTime;
		}
		if (this.delayUp > 0f)
		{
			this.delayUp -= Utilities.deltaTime;
		}
		this.progress = Mathf.Clamp(this.progress, 0f, maxProgress);
		// Fill eases at rate 20 once progress is full, or 10 otherwise; completion waits for the
		// fill to reach 0.995.
		this.fill.fillAmount = Mathf.Lerp(this.fill.fillAmount, this.progress / maxProgress, Utilities.deltaTime * ((this.progress == maxProgress) ? 20f : 10f));
		if (this.progress >= maxProgress && this.fill.fillAmount >= 0.995f)
		{
			Miremex.LevelManager.instance.skippingScript = true;
			SkipWidget.Hide();
		}
	}

	public void HideInternal()
	{
		base.gameObject.SetActive(false);
		this.visible = false;
	}
}
