/*
 * Shows a translated speech bubble beside a ScriptActor and runs a callback when the player
 * dismisses it. The bubble sits in a pixel space of 100 per world unit, held between x 20 and 620,
 * and flips below the actor when it would run off the top. Update re-translates the text if the
 * language changes, and skips the frame after a pause. It then waits out an input delay and
 * dismisses the bubble on click, confirm, jump or dash. Every frame it eases the bubble and its
 * pointers toward freshly computed positions, so they follow a moving actor. GetBubblePos sets
 * showTopPointer, which picks the pointer that is shown.
 */
using System;
using System.IO;
using FMOD.Studio;
using FMODUnity;
using Miremex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour, ISerializationCallbackReceiver
{
	public static Dialog instance;

	public TextMeshProUGUI label;

	private Action callback;

	public RectTransform container;

	public RectTransform bubble;

	public RectTransform pointer;

	public RectTransform pointerTop;

	private bool visible;

	public bool showTopPointer;

	private ScriptActor actor;

	private float inputDelay;

	public AnimationCurve scaleCurve;

	private int skipFrames;

	internal bool hasShowThisScript;

	private string key;

	private Translator.Language prevLang;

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
			this.gameObject.SetActive(false);
		}
	}

	public static void Say(ScriptActor actor, string key, Script.IntrinsicCallback callback)
	{
		if (LevelManager.instance.skippingScript)
		{
			// While a script is being skipped, the callback fires at once with null and no bubble
			// is shown.
			callback(null);
		}
		else
		{
			Say(actor, key, () =>
			{
				callback(null);
			});
		}
	}

	public static void Say(ScriptActor actor, string key, Action callback)
	{
		instance.SayInternal(actor, key, callback);
	}

	private void SayInternal(ScriptActor actor, string key, Action callback)
	{
		this.actor = actor;
		// The first line of a script blocks input for 0.75 s, later lines for 0.35 s.
		inputDelay = ((!hasShowThisScript) ? 0.75f : 0.35f);
		hasShowThisScript = true;
		this.key = key;
		prevLang = Translator.Lang;
		label.text = Translator.TranslateDialog(key);
		this.gameObject.SetActive(true);
		// Both layouts are rebuilt so that sizeDelta is current before GetBubblePos reads it.
		LayoutRebuilder.ForceRebuildLayoutImmediate(bubble);
		LayoutRebuilder.ForceRebuildLayoutImmediate(container);
		this.callback = callback;
		container.localScale = Vector2.zero;
		// Must run before the pointer positions, because GetPointerPos reads
		// container.anchoredPosition.
		container.anchoredPosition = GetBubblePos();
		pointer.anchoredPosition = GetPointerPos(top: false);
		pointerTop.anchoredPosition = GetPointerPos(top: true);
		visible = true;
		pointer.gameObject.SetActive(!showTopPointer);
		pointerTop.gameObject.SetActive(showTopPointer);
	}

	private void Log(string actorName, string text)
	{
		File.AppendAllText(Path.Combine(Application.dataPath, "miremex-script-new.txt"), actorName + ": " + text + "\n\n");
	}

	private Vector2 GetBubblePos()
	{
		showTopPointer = false;
		// The x offset is multiplied by localScale.x, so it mirrors when the actor flips. Example:
		// actor x 3, offset 0.5, scale -1 gives (3 - 0.5 + 0.08) * 100 = 258.
		Vector2 result = new Vector2(actor.transform.position.x + actor.dialogOffset.x * actor.transform.localScale.x + 0.08f, actor.transform.position.y + actor.dialogOffset.y + 0.08f) * 100f;
		// Keeps the bubble between 20 and 620. Example: width 200 at x 50 gives 50 - 100 < 20, so
		// x becomes 120.
		if (result.x - bubble.sizeDelta.x / 2f < 20f)
		{
			result.x = 20f + bubble.sizeDelta.x / 2f;
		}
		if (result.x + bubble.sizeDelta.x / 2f > 620f)
		{
			result.x = 620f - bubble.sizeDelta.x / 2f;
		}
		int maxTop = 350;
		// The ceiling drops to 300 on the right side while either clock is enabled.
		if (result.x > 450f && (UserSettings.gameClock || UserSettings.chapterClock))
		{
			maxTop = 300;
		}
		// When the top would pass the ceiling, the bubble is placed below the actor's position,
		// and the top pointer is used instead.
		if (result.y + bubble.sizeDelta.y > maxTop)
		{
			result.y = (actor.transform.position.y - 0.08f) * 100f - bubble.sizeDelta.y;
			showTopPointer = true;
		}
		return result;
	}

	private Vector2 GetPointerPos(bool top)
	{
		Vector2 result = default(Vector2);
		float actorX = actor.transform.position.x + actor.dialogOffset.x * actor.transform.localScale.x + 0.08f;
		actorX *= 100f;
		// Relative to the container, so the pointer still aims at the actor when the bubble has
		// been clamped sideways.
		result.x = actorX - container.anchoredPosition.x;
		if (top)
		{
			result.y = bubble.sizeDelta.y - 0.11f;
		}
		else
		{
			result.y = 0.11f;
		}
		return result;
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
		visible = false;
	}

	private void Update()
	{
		if (Translator.Lang != prevLang)
		{
			prevLang = Translator.Lang;
			label.text = Translator.TranslateDialog(key);
		}
		if (LevelManager.instance.paused)
		{
			// The first frame after the pause ends is skipped, so input from that frame cannot
			// dismiss the bubble.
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
			// Skipping that starts mid-dialog closes the bubble and continues the script.
			Hide();
			callback?.Invoke();
			return;
		}
		if (inputDelay > 0f)
		{
			inputDelay -= Utilities.deltaTime;
		}
		else if (Input.GetMouseButtonDown(0) || InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame || InputManager.instance.inputs[InputAsset.Input.Type.PlayerJump].pressedThisFrame || InputManager.instance.inputs[InputAsset.Input.Type.PlayerDash].pressedThisFrame)
		{
			Hide();
			FmodSoundPlayer.PlayEndOFFrame(FmodSoundPlayer.dialogAppear);
			callback?.Invoke();
		}
		// Easing uses 10 times the delta time per frame, moving a fraction of the remaining
		// distance each frame.
		container.localScale = Vector2.Lerp(container.localScale, Vector2.one, Utilities.deltaTime * 10f);
		container.anchoredPosition = Vector2.Lerp(container.anchoredPosition, GetBubblePos(), Utilities.deltaTime * 10f);
		pointer.anchoredPosition = Vector2.Lerp(pointer.anchoredPosition, GetPointerPos(top: false), Utilities.deltaTime * 10f);
		pointerTop.anchoredPosition = Vector2.Lerp(pointerTop.anchoredPosition, GetPointerPos(top: true), Utilities.deltaTime * 10f);
		pointer.gameObject.SetActive(!showTopPointer);
		pointerTop.gameObject.SetActive(showTopPointer);
	}
}
