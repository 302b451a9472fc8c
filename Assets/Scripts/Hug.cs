/*
 * Runs a modal popup that fades in and, after 2 seconds, shows its instructions and accepts a
 * click, confirm, jump or dash. On that input it runs the callback at once, waits 0.5 s, fades out
 * and then hides. Show(Action) stores the callback before running the shared show logic.
 */
using System;
using FMODUnity;
using Miremex;
using UnityEngine;
using UnityEngine.UI;

public class Hug : ModalPopup, ISerializationCallbackReceiver
{
	public static Hug instance;

	public CanvasGroup canvasGroup;

	private Action callback;

	private float delay;

	public InstructionWidget instructions;

	private bool hiding;

	public void Show(Action callback)
	{
		this.callback = callback;
		Show();
	}

	public override void Show()
	{
		base.Show();
		visible = true;
		canvasGroup.alpha = 0f;
		// Input is ignored and instructions stay hidden for these 2 seconds.
		delay = 2f;
		instructions.gameObject.SetActive(false);
		hiding = false;
		FmodSoundPlayer.popupAppear.start();
	}

	private void Update()
	{
		if (hiding)
		{
			if (delay > 0f)
			{
				delay -= Utilities.deltaTime;
			}
			else
			{
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, Time.unscaledDeltaTime * 4f);
				if (canvasGroup.alpha <= 0.01f)
				{
					Hide();
				}
			}
			return;
		}
		canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, Time.unscaledDeltaTime * 5f);
		if (delay > 0f)
		{
			delay -= Utilities.deltaTime;
			// The instructions appear on the frame the delay crosses zero.
			if (delay <= 0f)
			{
				instructions.gameObject.SetActive(true);
			}
		}
		else if (Input.GetMouseButtonDown(0) || InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame || InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump].pressedThisFrame || InputManager.instance.inputs[InputAsset.Input.Type.PlayerDash].pressedThisFrame)
		{
			hiding = true;
			FmodSoundPlayer.dialogAppear.start();
			delay = 0.5f;
			instructions.gameObject.SetActive(false);
			// The callback runs at the moment of dismissal, before the fade-out.
			callback?.Invoke();
		}
	}

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}
}
