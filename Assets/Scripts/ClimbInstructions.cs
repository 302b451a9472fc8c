/*
 * Shows a scaling hint bubble while the player hangs. Show is ignored while the bubble is already
 * up, can restrict the player to one control, and records the level. Update hides the bubble once
 * the player stops hanging or the level changes.
 */
using UnityEngine;
using TMPro;
using Miremex;
using UnityEngine.UI;

public class ClimbInstructions : MonoBehaviour, ISerializationCallbackReceiver
{
	public static ClimbInstructions instance;
	public TextMeshProUGUI label;
	public RectTransform bubble;
	bool visible;
	int levelIndex;
	public AnimationCurve scaleCurve;
	float timer;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize() { }

	void Awake()
	{
		if (!visible)
		{
			gameObject.SetActive(false);
		}
	}

	public static void Show(bool blockOtherControls = false)
	{
		instance.ShowInternal(blockOtherControls);
	}

	private void ShowInternal(bool blockOtherControls)
	{
		if (visible)
			return;

		if (blockOtherControls)
		{
			// Only set here, never cleared.
			LevelManager.instance.player.onlyLeft = true;
		}
		gameObject.SetActive(true);
		LayoutRebuilder.ForceRebuildLayoutImmediate(bubble);
		visible = true;
		bubble.localScale = Vector2.zero;
		timer = 0;
		levelIndex = LevelManager.instance.levelIndex;
	}

	void Update()
	{
		var player = LevelManager.instance.player;
		if (LevelManager.instance.player.state != player.states.hanging)
		{
			gameObject.SetActive(false);
			visible = false;
			return;
		}

		// The curve is read at five times the elapsed seconds, so 0.2 s reaches curve time 1.
		timer += Utilities.deltaTime * 5;
		bubble.localScale = Vector2.one * scaleCurve.Evaluate(timer);

		if (levelIndex != LevelManager.instance.levelIndex)
		{
			gameObject.SetActive(false);
			visible = false;
		}
	}
}
