/*
 * Instruction bubble for the fireball state. Showing it halts the fireball and disables its input,
 * and input returns after the timer reaches 0.5, about 0.1 s. The bubble hides when something else
 * clears the halt; if the player leaves the fireball state, it clears the halt itself before
 * hiding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ZigZagInstructions : MonoBehaviour, ISerializationCallbackReceiver
{
	public static ZigZagInstructions instance;

	public TextMeshProUGUI label;

	public RectTransform bubble;

	private bool visible;

	public AnimationCurve scaleCurve;

	private float timer;

	public void OnAfterDeserialize()
	{
		ZigZagInstructions.instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	/// <summary>
	/// Starts hidden unless ShowInternal has already made it visible.
	/// </summary>
	private void Awake()
	{
		if (!this.visible)
		{
			base.gameObject.SetActive(false);
		}
	}

	public static void Show()
	{
		ZigZagInstructions.instance.ShowInternal();
	}

	private void ShowInternal()
	{
		if (this.visible)
		{
			return;
		}
		// Sets both flags before the bubble appears, so the fireball is held from the first frame
		// of showing.
		Miremex.LevelManager.instance.player.states.fireball.halted = true;
		Miremex.LevelManager.instance.player.states.fireball.inputDisabled = true;
		base.gameObject.SetActive(true);
		// The layout is rebuilt first so the bubble has its current size before it is scaled in.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.bubble);
		this.visible = true;
		this.bubble.localScale = Vector2.zero;
		this.timer = 0f;
	}

	private void Update()
	{
		Miremex.Player player = Miremex.LevelManager.instance.player;
		if (!player.states.fireball.halted)
		{
			base.gameObject.SetActive(false);
			this.visible = false;
			return;
		}
		if (player.state != player.states.fireball)
		{
			player.states.fireball.halted = false;
			base.gameObject.SetActive(false);
			this.visible = false;
			return;
		}
		this.timer += Utilities.deltaTime * 5f;
		// The timer runs at 5 per second, so 0.5 is reached after about 0.1 s; input then stays
		// enabled while the bubble keeps animating.
		if (this.timer >= 0.5f)
		{
			Miremex.LevelManager.instance.player.states.fireball.inputDisabled = false;
		}
		this.bubble.localScale = Vector2.one * this.scaleCurve.Evaluate(this.timer);
	}
}
