/*
 * Shows a chapter's levels in the pause menu as a grid of tiles, six to a row, and loads the
 * chosen level. The player can move a cursor with the menu inputs, or scroll with the mouse wheel
 * or by dragging. Setup must run before the page is enabled: it builds the tiles and sets
 * scrollMax, which OnEnable, Update and the scroll helpers all read. Each frame Update handles
 * input, then fades the tiles, then smooths the scroll, using unscaled time because the game is
 * paused. The quick restart dialogs and the death warning go through ButtonModal, whose callbacks
 * change LevelManager or save state and refresh the affected tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseMenuLevelSelect : PauseMenuPage, ISerializationCallbackReceiver
{
	/// <summary>
	/// Set in OnAfterDeserialize, so it points at whichever copy was deserialized last.
	/// </summary>
	public static PauseMenuLevelSelect instance;

	/// <summary>
	/// Level that is currently loaded; its tile is tinted differently, and confirming it just
	/// unpauses.
	/// </summary>
	internal int levelIndex;

	/// <summary>
	/// Index of the highlighted tile; CheckInput clamps it to 0..items.Count-1.
	/// </summary>
	internal int cursorAt;

	/// <summary>
	/// Stays -1 until Setup runs; OnEnable skips the speedrun flag while it is negative, and Setup
	/// compares against it to skip rebuilding.
	/// </summary>
	int chapterIndex = -1;

	public RectTransform container;

	public LevelSelectItem template;

	/// <summary>
	/// One tile per level of the chapter, in level order, so a list index is also a level index.
	/// </summary>
	List<LevelSelectItem> items = new List<LevelSelectItem>();

	/// <summary>
	/// Offset actually applied to the container; it eases toward scrollTarget each frame.
	/// </summary>
	public float scroll;

	public float scrollTarget;

	/// <summary>
	/// Largest in-range offset; any target below 0 or above this springs back once the pointer is
	/// released.
	/// </summary>
	public float scrollMax;

	/// <summary>
	/// Seconds left before a held direction repeats; the value is shared by all four directions.
	/// </summary>
	float delay;

	/// <summary>
	/// Current repeat interval; it shrinks by 0.7 on each repeat, down to 0.05.
	/// </summary>
	float speed;

	public Camera cam;

	bool pointerDown;

	bool scrolling;

	Vector2 startMousePos;

	Vector2 prevMousePos;

	/// <summary>
	/// Active only while a drag is scrolling the grid.
	/// </summary>
	public GameObject blocker;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	/// <summary>
	/// Tiles were deactivated in OnDisable, so each opening resets the scroll, re-runs each tile's
	/// Setup, puts the cursor back on the loaded level, centres it, and reveals the tiles again
	/// over several frames.
	/// </summary>
	public void OnEnable()
	{
		if (chapterIndex >= 0)
		{
			InstructionWidget.instance.speedrunVisible = State.Current.chapters[chapterIndex].timesCompleted > 0;
		}
		InstructionWidget.instance.backVisible = true;
		this.scrollTarget = (this.scroll = 0f);
		foreach (LevelSelectItem levelSelectItem in this.items)
		{
			levelSelectItem.Setup();
		}
		this.cursorAt = this.levelIndex;
		this.CenterOnCursor();
		base.StartCoroutine(this.CoShowItems());
	}

	/// <summary>
	/// Waits a frame before indices 5, 11, 17 and so on, so the first frame activates tiles 0 to 4
	/// and each later frame activates six more.
	/// </summary>
	private IEnumerator CoShowItems()
	{
		for (int i = 0; i < this.items.Count; i++)
		{
			if (i % 6 == 5)
			{
				yield return null;
			}
			this.items[i].gameObject.SetActive(true);
		}
		yield break;
	}

	/// <summary>
	/// Rows are 51 units tall, and the cursor's row is centred 157.5 units into the view. For
	/// cursorAt 14 (row 2): 2.5*51-157.5 = -30, which clamps to 0. Scroll and target are set equal
	/// so the view jumps there without easing.
	/// </summary>
	private void CenterOnCursor()
	{
		this.scroll = (Mathf.Floor(this.cursorAt / 6f) + 0.5f) * 51f - 157.5f;
		this.scroll = Mathf.Clamp(this.scroll, 0f, this.scrollMax);
		this.scrollTarget = this.scroll;
	}

	/// <summary>
	/// Last index that may be selected: every tile once the chapter has been completed or in debug
	/// mode, otherwise the chapter's HighestLevel.
	/// </summary>
	public int highest
	{
		get
		{
			if (UserSettings.debugMode || State.Current.chapters[this.chapterIndex].timesCompleted > 0)
			{
				return this.items.Count - 1;
			}
			return State.Current.chapters[this.chapterIndex].HighestLevel;
		}
	}

	private void Update()
	{
		// While any modal is open, neither input nor scrolling is processed.
		if (ModalPopup.activePopup != null)
		{
			return;
		}
		// Quick restart options are offered only after the chapter has been completed. Which
		// dialog appears depends on whether a restart point exists and whether the cursor is on
		// it.
		if (State.Current.chapters[this.chapterIndex].timesCompleted > 0 && InputManager.instance.inputs[InputAsset.Input.Type.QuickRestart].pressedThisFrame)
		{
			FmodSoundPlayer.buttonClick.start();
			// The old point is captured so that each callback can refresh both the old tile and
			// the new one.
			int quickRestartPoint = Miremex.LevelManager.instance.quickRestartPoint;
			// No point is set yet, so only Set or Cancel is offered; Cancel is option 1.
			if (quickRestartPoint == -1)
			{
				string setTitle = Translator.Translate(Translator.Group.UI, "quick_restart_options_title", "Quick Restart Options", null, null);
				string setText = Translator.Translate(Translator.Group.UI, "quick_restart_options_description", "If you set a quick restart point, pressing the quick restart button will take you to that level.", null, null);
				List<string> setOptions = new List<string>();
				setOptions.Add(Translator.Translate(Translator.Group.UI, "quick_restart_options_set", "Set Quick Restart Point", null, null));
				setOptions.Add(Translator.Translate(Translator.Group.UI, "quick_restart_options_cancel", "Cancel", null, null));
				ButtonModal.Show(setTitle, setText, setOptions, 0, 1, delegate(int option)
				{
					if (option == 0)
					{
						Miremex.LevelManager.instance.quickRestartPoint = this.cursorAt;
					}
					this.CheckQuickRestartPoint(quickRestartPoint);
					this.CheckQuickRestartPoint(Miremex.LevelManager.instance.quickRestartPoint);
				}, 0f, 0, 0, null);
				return;
			}
			// The cursor is on the current point, so only Clear or Cancel is offered.
			if (quickRestartPoint == this.cursorAt)
			{
				string clearTitle = Translator.Translate(Translator.Group.UI, "quick_restart_options_title", "Quick Restart Options", null, null);
				string clearText = Translator.Translate(Translator.Group.UI, "quick_restart_options_description", "If you set a quick restart point, pressing the quick restart button will take you to that level.", null, null);
				List<string> clearOptions = new List<string>();
				clearOptions.Add(Translator.Translate(Translator.Group.UI, "quick_restart_options_clear", "Clear Quick Restart Point", null, null));
				clearOptions.Add(Translator.Translate(Translator.Group.UI, "quick_restart_options_cancel", "Cancel", null, null));
				ButtonModal.Show(clearTitle, clearText, clearOptions, 0, 1, delegate(int option)
				{
					if (option == 0)
					{
						Miremex.LevelManager.instance.quickRestartPoint = -1;
					}
					this.CheckQuickRestartPoint(quickRestartPoint);
					this.CheckQuickRestartPoint(Miremex.LevelManager.instance.quickRestartPoint);
				}, 0f, 0, 0, null);
				return;
			}
			// A point is set on another tile, so Set moves it there, Clear removes it, and Cancel
			// is option 2.
			string title = Translator.Translate(Translator.Group.UI, "quick_restart_options_title", "Quick Restart Options", null, null);
			string text = Translator.Translate(Translator.Group.UI, "quick_restart_options_description", "If you set a quick restart point, pressing the quick restart button will take you to that level.", null, null);
			List<string> options = new List<string>();
			options.Add(Translator.Translate(Translator.Group.UI, "quick_restart_options_set", "Set Quick Restart Point", null, null));
			options.Add(Translator.Translate(Translator.Group.UI, "quick_restart_options_clear", "Clear Quick Restart Point", null, null));
			options.Add(Translator.Translate(Translator.Group.UI, "quick_restart_options_cancel", "Cancel", null, null));
			ButtonModal.Show(title, text, options, 0, 2, delegate(int option)
			{
				if (option == 0)
				{
					Miremex.LevelManager.instance.quickRestartPoint = this.cursorAt;
				}
				if (option == 1)
				{
					Miremex.LevelManager.instance.quickRestartPoint = -1;
				}
				this.CheckQuickRestartPoint(quickRestartPoint);
				this.CheckQuickRestartPoint(Miremex.LevelManager.instance.quickRestartPoint);
			}, 0f, 0, 0, null);
			return;
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame)
		{
			FmodSoundPlayer.PlayBackSound();
			PauseMenu.instance.ShowPage("Main");
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame)
		{
			Miremex.LevelManager.instance.Setpaused(false, true);
		}
		this.CheckInput();
		this.UpdateItems();
		float axis = Input.GetAxis("Mouse ScrollWheel");
		// Each unit of wheel axis moves the target by 30; a positive axis lowers the offset.
		this.scrollTarget -= axis * 30f;
		// Converts the mouse to world units times 100. A drag can only begin at y <= 360 and x <=
		// 535.
		Vector2 mousePos = this.cam.ScreenToWorldPoint(Input.mousePosition) * 100f;
		if (Input.GetMouseButtonDown(0) && mousePos.y <= 360f && mousePos.x <= 535f)
		{
			this.pointerDown = true;
			this.startMousePos = mousePos;
		}
		// A modal opened earlier this frame, for example by CheckInput, cancels any drag.
		if (ModalPopup.activePopup != null)
		{
			this.pointerDown = false;
		}
		if (this.pointerDown)
		{
			if (!Input.GetMouseButton(0))
			{
				this.pointerDown = false;
				this.scrolling = false;
			}
			else if (!this.scrolling)
			{
				// The drag only starts scrolling once the pointer has moved more than 3 units
				// vertically from where it was pressed.
				if (Mathf.Abs((mousePos - this.startMousePos).y) > 3f)
				{
					this.scrolling = true;
				}
			}
			else
			{
				// Past either bound the drag is damped linearly to zero over 100 units of
				// overshoot; at a target of -50 the factor is 0.5, and Lerp's clamping gives 0
				// beyond 100.
				Vector2 delta = mousePos - this.prevMousePos;
				if (this.scrollTarget < 0f)
				{
					delta.y *= Mathf.Lerp(1f, 0f, -this.scrollTarget / 100f);
				}
				if (this.scrollTarget > this.scrollMax)
				{
					delta.y *= Mathf.Lerp(1f, 0f, (this.scrollTarget - this.scrollMax) / 100f);
				}
				this.scrollTarget += delta.y;
			}
			// Updated on every held frame, including frames under the threshold, so the first
			// scrolling delta is measured from the previous frame rather than from the press
			// point.
			this.prevMousePos = mousePos;
		}
		else
		{
			// After release, overshoot eases back into range at a rate of 4 per unscaled second.
			if (this.scrollTarget < 0f)
			{
				this.scrollTarget = Mathf.Lerp(this.scrollTarget, 0f, Time.unscaledDeltaTime * 4f);
			}
			if (this.scrollTarget > this.scrollMax)
			{
				this.scrollTarget = Mathf.Lerp(this.scrollTarget, this.scrollMax, Time.unscaledDeltaTime * 4f);
			}
		}
		this.blocker.SetActive(this.scrolling);
		this.scroll = Mathf.Lerp(this.scroll, this.scrollTarget, Time.unscaledDeltaTime * 10f);
		// The offset is rounded to a tenth of a unit before it is applied.
		this.container.anchoredPosition = new Vector2(0f, Mathf.Round(this.scroll * 10f) / 10f);
	}

	/// <summary>
	/// A value of -1 means no restart point, so only non-negative indices are refreshed.
	/// </summary>
	private void CheckQuickRestartPoint(int point)
	{
		if (point >= 0)
		{
			this.items[point].CheckQuickRestartPoint();
		}
	}

	/// <summary>
	/// The cursor tile fades toward full selection. Tiles past the chapter's HighestLevel get
	/// fadeColor2 and a 0.4 label. Other tiles get an image fade of 0.6 for the loaded level or
	/// 0.75 otherwise. The locked test uses HighestLevel rather than highest, so tiles look locked
	/// by progress even when debug mode or a completed chapter makes them selectable.
	/// </summary>
	private void UpdateItems()
	{
		for (int i = 0; i < this.items.Count; i++)
		{
			LevelSelectItem levelSelectItem = this.items[i];
			if (i == this.cursorAt)
			{
				levelSelectItem.imageFade = Mathf.Lerp(levelSelectItem.imageFade, 0f, Time.unscaledDeltaTime * 10f);
				levelSelectItem.selectionAlpha = Mathf.Lerp(levelSelectItem.selectionAlpha, 1f, Time.unscaledDeltaTime * 10f);
			}
			else
			{
				if (i > State.Current.chapters[this.chapterIndex].HighestLevel)
				{
					levelSelectItem.image.color = Color.Lerp(levelSelectItem.image.color, levelSelectItem.fadeColor2, Time.unscaledDeltaTime * 10f);
					levelSelectItem.labelAlpha = Mathf.Lerp(levelSelectItem.labelAlpha, 0.4f, Time.unscaledDeltaTime * 5f);
				}
				else
				{
					if (i == this.levelIndex)
					{
						levelSelectItem.imageFade = Mathf.Lerp(levelSelectItem.imageFade, 0.6f, Time.unscaledDeltaTime * 5f);
					}
					else
					{
						levelSelectItem.imageFade = Mathf.Lerp(levelSelectItem.imageFade, 0.75f, Time.unscaledDeltaTime * 5f);
					}
					levelSelectItem.labelAlpha = Mathf.Lerp(levelSelectItem.labelAlpha, 0.75f, Time.unscaledDeltaTime * 5f);
				}
				levelSelectItem.selectionAlpha = Mathf.Lerp(levelSelectItem.selectionAlpha, 0f, Time.unscaledDeltaTime * 10f);
			}
		}
	}

	/// <summary>
	/// A first press moves the cursor at once and waits 0.3 s. Holding then repeats at intervals of
	/// 0.21, 0.147, 0.103, 0.072, and then 0.05 s each.
	/// </summary>
	private void CheckInput()
	{
		if (this.delay > 0f)
		{
			this.delay -= Time.unscaledDeltaTime;
		}
		int prevCursorAt = this.cursorAt;
		if (InputManager.instance.inputs[InputAsset.Input.Type.MenuLeft].pressedThisFrame)
		{
			this.delay = 0.3f;
			this.speed = 0.3f;
			// Left and right step through the linear index, so they wrap to the end of the
			// previous row or the start of the next one.
			this.cursorAt--;
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuLeft].isPressed && this.delay <= 0f)
		{
			this.speed *= 0.7f;
			this.speed = Mathf.Clamp(this.speed, 0.05f, 1f);
			this.delay = this.speed;
			this.cursorAt--;
		}
		if (InputManager.instance.inputs[InputAsset.Input.Type.MenuRight].pressedThisFrame)
		{
			this.delay = 0.3f;
			this.speed = 0.3f;
			this.cursorAt++;
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuRight].isPressed && this.delay <= 0f)
		{
			this.speed *= 0.7f;
			this.speed = Mathf.Clamp(this.speed, 0.05f, 1f);
			this.delay = this.speed;
			this.cursorAt++;
		}
		if (InputManager.instance.inputs[InputAsset.Input.Type.MenuUp].pressedThisFrame)
		{
			this.delay = 0.3f;
			this.speed = 0.3f;
			if (this.cursorAt >= 6)
			{
				this.cursorAt -= 6;
			}
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuUp].isPressed && this.delay <= 0f)
		{
			this.speed *= 0.7f;
			this.speed = Mathf.Clamp(this.speed, 0.05f, 1f);
			this.delay = this.speed;
			if (this.cursorAt >= 6)
			{
				this.cursorAt -= 6;
			}
		}
		if (InputManager.instance.inputs[InputAsset.Input.Type.MenuDown].pressedThisFrame)
		{
			this.delay = 0.3f;
			this.speed = 0.3f;
			// If a full row exists below, the cursor moves down six. Otherwise, if it is not
			// already on the last row, it jumps to the last tile. With 20 tiles, 15 goes to 19
			// (row 2 to row 3), and 18 stays put (both on row 3).
			if (this.cursorAt + 6 < this.items.Count)
			{
				this.cursorAt += 6;
			}
			else if (Mathf.FloorToInt(this.cursorAt / 6f) != Mathf.FloorToInt((this.items.Count - 1) / 6f))
			{
				this.cursorAt = this.items.Count - 1;
			}
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.MenuDown].isPressed && this.delay <= 0f)
		{
			this.speed *= 0.7f;
			this.speed = Mathf.Clamp(this.speed, 0.05f, 1f);
			this.delay = this.speed;
			if (this.cursorAt + 6 < this.items.Count)
			{
				this.cursorAt += 6;
			}
			else if (Mathf.FloorToInt(this.cursorAt / 6f) != Mathf.FloorToInt((this.items.Count - 1) / 6f))
			{
				this.cursorAt = this.items.Count - 1;
			}
		}
		this.cursorAt = Mathf.Clamp(this.cursorAt, 0, this.items.Count - 1);
		// The sound plays and the view scrolls only when the cursor actually moved.
		if (this.cursorAt != prevCursorAt)
		{
			FmodSoundPlayer.selection.start();
			this.EnsureItemIsInView();
		}
		if (InputManager.instance.inputs[InputAsset.Input.Type.MenuConfirm].pressedThisFrame)
		{
			// Once the warning has been seen, or when the cursor is on the loaded level, selection
			// is immediate. Otherwise a warning is shown first, and its callback marks it seen
			// whatever the answer. Tiles past highest get neither.
			if (State.Current.shownLevelSelectDeathPopup || this.levelIndex == this.cursorAt)
			{
				this.SelectLevel(false);
			}
			else if (this.cursorAt <= this.highest)
			{
				ButtonModal.Confirm(Translator.Translate(Translator.Group.UI, "death_popup_title", "Warning", null, null), Translator.Translate(Translator.Group.UI, "death_popup_text", "Selecting a level will count as a death.", null, null), Translator.Translate(Translator.Group.UI, "death_popup_yes", "That's fine", null, null), Translator.Translate(Translator.Group.UI, "death_popup_no", "Cancel", null, null), 0, delegate(bool result)
				{
					State.Current.shownLevelSelectDeathPopup = true;
					if (result)
					{
						this.SelectLevel(false);
					}
				}, 0f);
			}
		}
		InstructionWidget.instance.confirmDisabled = (this.cursorAt > this.highest);
	}

	/// <summary>
	/// Tiles past highest are ignored, and re-selecting the loaded level without forceReload just
	/// unpauses. Any other choice counts as a death, sets skippedAhead when jumping past
	/// HighestLevel, stores the new level and reloads the active scene with time stopped.
	/// </summary>
	internal void SelectLevel(bool forceReload = false)
	{
		if (this.cursorAt > this.highest)
		{
			return;
		}
		FmodSoundPlayer.buttonClick.start();
		if (this.levelIndex != this.cursorAt || forceReload)
		{
			this.levelIndex = this.cursorAt;
			State.Current.RecordDeath();
			if (this.levelIndex > State.Current.chapters[this.chapterIndex].HighestLevel)
			{
				State.Current.chapter.skippedAhead = true;
			}
			State.Current.SetLevel(this.chapterIndex, this.levelIndex);
			State.Current.EnterScriptCompleted = false;
			Miremex.LevelManager.instance.skippingScript = false;
			PauseMenu.instance.Hide(false);
			Transition.Show(SceneManager.GetActiveScene().name, false, true, false);
			Time.timeScale = 0f;
			return;
		}
		Miremex.LevelManager.instance.Setpaused(false, false);
	}

	/// <summary>
	/// Moves the target as little as needed so the cursor's row fits the 306-unit view, which is
	/// six rows. For cursorAt 40 (row 6, bottom 357) with a target of 0, the target becomes 357-306
	/// = 51.
	/// </summary>
	private void EnsureItemIsInView()
	{
		float rowTop = Mathf.Floor(this.cursorAt / 6f) * 51f;
		float rowBottom = (Mathf.Floor(this.cursorAt / 6f) + 1f) * 51f;
		if (this.scrollTarget > rowTop)
		{
			this.scrollTarget = rowTop;
			this.scrollTarget = Mathf.Clamp(this.scrollTarget, 0f, this.scrollMax);
		}
		if (this.scrollTarget < rowBottom - 306f)
		{
			this.scrollTarget = rowBottom - 306f;
			this.scrollTarget = Mathf.Clamp(this.scrollTarget, 0f, this.scrollMax);
		}
	}

	/// <summary>
	/// Always resets the loaded level and the cursor, but rebuilds the tiles only when the chapter
	/// changes.
	/// </summary>
	public void Setup(int chapterIndex, int levelIndex)
	{
		this.levelIndex = levelIndex;
		this.cursorAt = levelIndex;
		if (this.chapterIndex == chapterIndex)
		{
			return;
		}
		this.chapterIndex = chapterIndex;
		LevelData.Chapter mode = LevelData.chapters[chapterIndex].mode;
		// The template is active while it is cloned and hidden again afterwards, so the clones
		// start active while the template stays hidden.
		this.template.gameObject.SetActive(true);
		for (int i = 0; i < this.items.Count; i++)
		{
			UnityEngine.Object.Destroy(this.items[i].gameObject);
		}
		this.items.Clear();
		for (int j = 0; j < mode.levels.Count; j++)
		{
			Level level = mode.levels[j];
			LevelSelectItem levelSelectItem = UnityEngine.Object.Instantiate<LevelSelectItem>(this.template);
			levelSelectItem.transform.SetParent(this.container, false);
			levelSelectItem.Setup(j, level);
			this.items.Add(levelSelectItem);
		}
		// Total row height minus the 306-unit view, never below 0. For 40 levels: 7*51-306 = 51.
		// For 20 levels: 204-306 is negative, so it becomes 0.
		this.scrollMax = Mathf.Ceil(this.items.Count / 6f) * 51f - 306f;
		if (this.scrollMax < 0f)
		{
			this.scrollMax = 0f;
		}
		this.template.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears the instruction widget flags and hides every tile, so CoShowItems can reveal them
	/// again the next time the page opens.
	/// </summary>
	private void OnDisable()
	{
		InstructionWidget.instance.confirmDisabled = false;
		InstructionWidget.instance.speedrunVisible = false;
		for (int i = 0; i < this.items.Count; i++)
		{
			this.items[i].gameObject.SetActive(false);
		}
	}
}
