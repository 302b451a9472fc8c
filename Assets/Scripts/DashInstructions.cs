/*
 * Shows a dash prompt bubble at most once. Show can also stop the player and restrict them to
 * dashing. Update pops the bubble in along a curve. It hides the bubble as soon as the player's
 * regular-state modifier becomes the dash, or the level index moves away from the one recorded at
 * show time. Because hasShown stays true after the first showing, later Show calls do nothing.
 */
using FMODUnity;
using Miremex;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DashInstructions : MonoBehaviour, ISerializationCallbackReceiver
{
	public static DashInstructions instance;

	public TextMeshProUGUI label;

	public RectTransform bubble;

	private bool visible;

	internal bool hasShown;

	private int levelIndex;

	public AnimationCurve scaleCurve;

	private float timer;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	private void Awake()
	{
		// The object starts inactive unless it has already been shown.
		if (!visible)
		{
			gameObject.SetActive(false);
		}
	}

	public static void Show(bool blockOtherControls)
	{
		instance.ShowInternal(blockOtherControls);
	}

	private void ShowInternal(bool blockOtherControls)
	{
		if (!hasShown)
		{
			if (blockOtherControls)
			{
				// With blocking on, the player is forced into the regular state, horizontal
				// velocity and the modifier are cleared, and only dashing is allowed.
				LevelManager.instance.player.onlyDash = true;
				Player player = LevelManager.instance.player;
				player.SetState(player.states.regular);
				player.states.regular.velocity.x = 0f;
				player.states.regular.extraVelocity.x = 0f;
				player.states.regular.modifier = null;
			}
			gameObject.SetActive(true);
			// Rebuilt now so the bubble's size matches its text before the scale animation starts.
			LayoutRebuilder.ForceRebuildLayoutImmediate(bubble);
			visible = true;
			bubble.localScale = Vector2.zero;
			timer = 0f;
			hasShown = true;
			// Recorded so the prompt hides itself when the player reaches another level.
			levelIndex = LevelManager.instance.levelIndex;
		}
	}

	private void Update()
	{
		Player player = LevelManager.instance.player;
		if (LevelManager.instance.player.states.regular.modifier == player.states.regular.modifiers.dash)
		{
			Hide();
			return;
		}
		// The timer grows by 5 per second, so a curve key at 1 is reached after 0.2 seconds.
		timer += Utilities.deltaTime * 5f;
		bubble.localScale = Vector2.one * scaleCurve.Evaluate(timer);
		if (levelIndex != LevelManager.instance.levelIndex)
		{
			Hide();
		}
	}

	internal void Hide()
	{
		gameObject.SetActive(false);
		visible = false;
	}
}
