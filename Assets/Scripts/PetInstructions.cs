/*
 * Speech bubble placed above a cat, shown at most once while visible, which scales in along an
 * animation curve. It hides itself once the player starts petting or the level index changes from
 * the one recorded when it was shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PetInstructions : MonoBehaviour, ISerializationCallbackReceiver
{
	public static PetInstructions instance;

	public TextMeshProUGUI label;

	public RectTransform bubble;

	private bool visible;

	/// <summary>
	/// Set on the first show and never cleared in this class.
	/// </summary>
	internal bool hasShown;

	private int levelIndex;

	public AnimationCurve scaleCurve;

	private float timer;

	public void OnAfterDeserialize()
	{
		PetInstructions.instance = this;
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

	public static void Show(CatController cat)
	{
		PetInstructions.instance.ShowInternal(cat);
	}

	private void ShowInternal(CatController cat)
	{
		if (this.visible)
		{
			return;
		}
		base.gameObject.SetActive(true);
		// The layout is rebuilt first so the bubble has its current size before it is positioned
		// and scaled.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this.bubble);
		// Converts the cat's world x into bubble space; a cat at x = 3 gives 300-320+8 = -12.
		this.bubble.anchoredPosition = new Vector2(cat.transform.position.x * 100f - 320f + 8f, this.bubble.anchoredPosition.y);
		this.visible = true;
		this.bubble.localScale = Vector2.zero;
		this.timer = 0f;
		this.hasShown = true;
		this.levelIndex = Miremex.LevelManager.instance.levelIndex;
	}

	private void Update()
	{
		Miremex.Player player = Miremex.LevelManager.instance.player;
		if (Miremex.LevelManager.instance.player.state == Miremex.LevelManager.instance.player.states.petting)
		{
			this.Hide();
			return;
		}
		// The curve is sampled five times faster than delta time, so one curve unit takes about
		// 0.2 s.
		this.timer += Utilities.deltaTime * 5f;
		this.bubble.localScale = Vector2.one * this.scaleCurve.Evaluate(this.timer);
		if (this.levelIndex != Miremex.LevelManager.instance.levelIndex)
		{
			this.Hide();
		}
	}

	internal void Hide()
	{
		if (!this.visible)
		{
			return;
		}
		base.gameObject.SetActive(false);
		this.visible = false;
	}
}
