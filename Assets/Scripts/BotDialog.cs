/*
 * Shows a translated speech bubble for a script line and blocks the script until the player
 * dismisses it. Say either answers the callback at once while the script is being skipped, or
 * calls Show to fill and place the bubble. Update then grows the bubble from zero scale, waits out
 * an input delay, and on a click, jump, dash or confirm press hides the bubble and invokes the
 * stored callback. The key and language are kept so the text can be re-translated when the
 * language changes.
 */
using UnityEngine;
using TMPro;
using System;
using Miremex;
using UnityEngine.UI;

public class BotDialog : MonoBehaviour, ISerializationCallbackReceiver
{
	public static BotDialog instance;
	Script.IntrinsicCallback callback;
	float inputDelay;
	bool visible;
	int skipFrames;

	public TextMeshProUGUI label;
	public RectTransform container;
	string key;
	Translator.Language prevLang;

	internal static void Say(string key, Script.IntrinsicCallback callback)
	{
		// While the script is being skipped, no bubble is shown and the callback is answered at
		// once with null.
		if (LevelManager.instance.skippingScript)
		{
			callback(null);
		}
		else
		{
			instance.Show(key, callback);
		}
	}

	private void Show(string key, Script.IntrinsicCallback callback)
	{
		this.callback = callback;

		FmodSoundPlayer.mysteriousVoice.start();
		FmodSoundPlayer.CancelEndOfFrame(FmodSoundPlayer.dialogAppear);

		// The first bubble in a script waits 0.75 s before input is accepted, and later ones wait
		// 0.35 s.
		inputDelay = Dialog.instance.hasShowThisScript ? 0.35f : 0.75f;
		Dialog.instance.hasShowThisScript = true;
		visible = true;
		label.text = Translator.Translate(Translator.Group.Dialog, key, key);
		gameObject.SetActive(true);
		// The layout is rebuilt at full scale so sizes are correct, then the scale is set to zero
		// so Update can grow it.
		container.localScale = Vector2.one;
		LayoutRebuilder.ForceRebuildLayoutImmediate(container);
		container.localScale = Vector2.zero;
		this.key = key;
		prevLang = Translator.Lang;

		if (ScriptActor.actors.ContainsKey("gianthead"))
		{
			// Example: a head at world x 3.2 gives 3.2*100 - 320 + 8 = 8.
			container.anchoredPosition = new Vector2(ScriptActor.actors["gianthead"].transform.position.x * 100 - 320 + 8, -100);
		}
		else if (SpiderBoss.instance != null && SpiderBoss.instance.isActiveAndEnabled)
		{
			container.anchoredPosition = new Vector2(0, -100);
		}
		else
		{
			container.anchoredPosition = new Vector2(0, 40);
		}
	}

	void Awake()
	{
		// If Show ran before the first activation, Awake runs during SetActive(true) with visible
		// already true, so the bubble stays on.
		if (!visible)
		{
			gameObject.SetActive(false);
		}
	}

	public void OnAfterDeserialize()
	{
		// The singleton is assigned during deserialization, before Awake, so it is set even while
		// the object is inactive.
		instance = this;
	}

	public void OnBeforeSerialize() { }

	void Update()
	{
		if (Translator.Lang != prevLang)
		{
			prevLang = Translator.Lang;
			label.text = Translator.TranslateDialog(key, "", null);
			label.RecalculateClipping();
			label.RecalculateMasking();
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(container);
		}

		if (LevelManager.instance.paused)
		{
			// The first unpaused frame is also skipped, so input on that frame cannot dismiss the
			// bubble.
			skipFrames = 1;
			return;
		}

		if (skipFrames > 0)
		{
			skipFrames--;
			return;
		}

		if (LevelManager.instance.skippingScript)
		{
			gameObject.SetActive(false);
			callback?.Invoke(null);
			return;
		}

		if (inputDelay > 0)
		{
			inputDelay -= Utilities.deltaTime;
		}
		else
		{
			if (Input.GetMouseButtonDown(0) ||
				InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump].pressedThisFrame ||
				InputManager.instance.inputs[InputAsset.Input.Type.PlayerDash].pressedThisFrame ||
				InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame
				)
			{
				gameObject.SetActive(false);
				FmodSoundPlayer.PlayEndOFFrame(FmodSoundPlayer.dialogAppear);
				callback?.Invoke(null);
			}
		}

		// Each frame closes a share of the gap to full size: at deltaTime 0.016, about 16%.
		container.localScale = Vector2.Lerp(container.localScale, Vector2.one, Utilities.deltaTime * 10);
	}
}
