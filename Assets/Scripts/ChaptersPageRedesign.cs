/*
 * Runs a horizontal carousel of chapters. Show returns the old pooled items and builds one item
 * per listed chapter, skipping hard and easy variants and gated chapters that are still locked. It
 * then picks the selection from the saved chapter and fills the overall totals. Update merges
 * arrow-key stepping with key repeat and mouse dragging with elastic edges into a fractional
 * scrollPos, which SetScrollerPosition maps onto item positions. When the selected chapter
 * changes, the stats panel refills and grows back open after a short delay. A coroutine shows
 * unlock notices one modal at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Serializable so the pool can be set up in the inspector.
/// </summary>
[Serializable]
public class ChaptersPageRedesignItemPool : Pool<ChaptersPageRedesignItem> {

}

public class ChaptersPageRedesign : MenuPage {

	public ChaptersPageRedesignItemPool pool;
	public RectTransform scroller;
	public RectTransform scrollerContainer;
	/// <summary>
	/// Items in display order; a list index here is not a LevelData chapter index.
	/// </summary>
	private List<ChaptersPageRedesignItem> items = new List<ChaptersPageRedesignItem>();
	/// <summary>
	/// Index into items, not into LevelData.chapters.
	/// </summary>
	internal int selected;
	private int dir;
	private float delay;
	private float delayMax;
	public TextMeshProUGUI lblTime;
	public TextMeshProUGUI lblGems;
	public GameObject icnGems;
	public TextMeshProUGUI lblDeaths;
	public RectTransform statsContainer;
	/// <summary>
	/// The integer part is an item index and the fraction moves toward the next item. Values below
	/// 0 or at least items.Count mean the list is dragged past an end.
	/// </summary>
	public float scrollPos;

	public TextMeshProUGUI lblDeathsCurrent;
	public TextMeshProUGUI lblDeathsBest;
	public TextMeshProUGUI lblTimeCurrent;
	public TextMeshProUGUI lblTimeBest;
	public TextMeshProUGUI lblChapterGems;
	public TextMeshProUGUI lblCurrent;

	public RectTransform chapterStatsContainer;

	private bool pointerDown;
	public Camera cam;
	private Vector2 prevMousePos;
	private Vector2 startMousePos;
	public GameObject blocker;

	public GameObject cubeContainer;
	public GameObject flawless;
	public List<Sprite> covers;
	public TextMeshProUGUI lblTitle;

	internal bool scrolling = false;

	private float statsContainerDelay;
	private LevelData.Chapter prevSelectedChapter;

	void Awake () {
		pool.Init(7);
	}

	public override void Show () {
		base.Show();
		// Resetting frames keeps the selection sound silent on the first Update after showing.
		frames = 0;

		bool isEasyMode = State.Current.EasyMode;
		lblTitle.text = Translator.Translate(Translator.Group.UI, State.Current.EasyMode ? "select_chapter_easy_mode" : "select_chapter");

		lblGems.gameObject.SetActive(!isEasyMode);
		icnGems.SetActive(!isEasyMode);

		// Detaches the previous items and returns them to the pool before rebuilding.
		for (int i = 0; i < items.Count; i++) {
			items[i].transform.SetParent(null, false);
			pool.Return(items[i]);
		}
		items.Clear();

		// Check unlocks
		List<LevelData.Unlock> unlocks = LevelData.CheckUnlocks();
		// The coroutine yields a frame before its first modal, so the items below are built first.
		if (unlocks.Count > 0) {
			StartCoroutine(CoShowUnlocks(unlocks));
		}

		int itemIndex = 0;
		for (int i = 0; i < LevelData.chapters.Count; i++) {
			// Variant chapters never get their own item; gated chapters stay hidden until they are
			// unlocked.
			if (LevelData.chapters[i].hardModeFor != null) {
				continue;
			}
			if (LevelData.chapters[i].easyModeFor != null) {
				continue;
			}
			State.Chapter chapter = State.Current.chapters[i];
			if (LevelData.chapters[i].needAllGems && !chapter.unlocked) {
				continue;
			}
			if (LevelData.chapters[i].needsAllChapters && !chapter.unlocked) {
				continue;
			}
			ChaptersPageRedesignItem item = pool.Get();
			item.Init(this, LevelData.chapters[i], chapter, itemIndex, i);
			// Parenting under the template's parent places new items in the same layout as the
			// template.
			item.transform.SetParent(pool.template.transform.parent, false);
			items.Add(item);
			itemIndex++;
		}

		// Make sure we're showing the right chapter
		LevelData.Chapter savedChapter = LevelData.chapters[State.Current.ChapterIndex];
		// The saved chapter's index is used as the item index and clamped to the last item. A
		// hard-mode chapter selects the chapter it is a variant of.
		if (savedChapter.hardModeFor == null) {
			selected = savedChapter.index;
			if (selected >= items.Count) {
				selected = items.Count - 1;
			}
			items[selected].selectionGroup.selectedIndex = 0;
		}
		else {
			selected = savedChapter.hardModeFor.index;
		}
		// scrollPos snaps to the selection, so opening the page shows no scroll animation.
		scrollPos = selected;

		SetScrollerPosition();
		delay = 0f;

		lblGems.text = State.Current.gems.Count + "/" + LevelData.gemCount;
		lblDeaths.text = State.Current.deaths.ToString();
		lblTime.SetText(Utilities.FormatTicks(State.Current.totalTime));

		// Rebuilding the layout now sizes the totals container before the first frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate(statsContainer);
		SetupChapterStats();
	}

	/// <summary>
	/// Maps scrollPos to the scroller offset. Below 0, the offset is -scrollPos directly. Past the
	/// end, it is the last item's x plus the overshoot. Otherwise it lerps between neighbouring
	/// items: for example, scrollPos 2.25 with items at 400 and 600 gives -450.
	/// </summary>
	private void SetScrollerPosition () {
		if (scrollPos < 0f) {
			scroller.anchoredPosition = new Vector2(-scrollPos, scroller.anchoredPosition.y);
		}
		else if (scrollPos >= items.Count) {
			float x = items[items.Count - 1].rectTransform.anchoredPosition.x;
			float f = scrollPos - items.Count;
			scroller.anchoredPosition = new Vector2(-(x + f), scroller.anchoredPosition.y);
		}
		else {
			float x1 = items[Mathf.FloorToInt(scrollPos)].rectTransform.anchoredPosition.x;
			float x2 = scrollPos < items.Count - 1 ? items[Mathf.FloorToInt(scrollPos + 1)].rectTransform.anchoredPosition.x : x1;
			float f = scrollPos - Mathf.FloorToInt(scrollPos);
			scroller.anchoredPosition = new Vector2(-Mathf.Lerp(x1, x2, f), scroller.anchoredPosition.y);
		}
	}

	public override void Update () {
		base.Update();
		int prevSelected = selected;

		CheckCheatCode();

		CheckKey(InputAsset.Input.Type.MenuLeft, -1);
		CheckKey(InputAsset.Input.Type.MenuRight, 1);

		if (delay > 0f) {
			delay -= Time.unscaledDeltaTime;
		}

		// Clamping after key input keeps a held key at the first or last item.
		selected = Mathf.Clamp(selected, 0, items.Count - 1);
		for (int i = 0; i < items.Count; i++) {
			items[i].DoUpdate();
		}
		LayoutRebuilder.ForceRebuildLayoutImmediate(scroller);
		LayoutRebuilder.ForceRebuildLayoutImmediate(statsContainer);


		// The mouse position is converted to world units and scaled by 100. A drag can only start
		// inside the band from -85 to 135 in y.
		Vector2 mousePos = cam.ScreenToWorldPoint(Input.mousePosition) * 100f;

		if (Input.GetMouseButtonDown(0) && mousePos.y <= 135 && mousePos.y > -85f) {
			pointerDown = true;
			startMousePos = mousePos;
		}
		// An open modal or a visible transition cancels any drag.
		if (ModalPopup.activePopup != null) {
			pointerDown = false;
		}
		if (Transition.instance.visible) {
			pointerDown = false;
		}

		if (pointerDown) {
			if (!Input.GetMouseButton(0)) {
				pointerDown = false;
				scrolling = false;
			}
			else if (!scrolling) {
				// Movement must exceed 3 units before a press counts as a drag. Until then the
				// blocker stays off and clicks reach the items.
				if (Mathf.Abs((mousePos - startMousePos).x) > 3f) {
					scrolling = true;
				}
			}
			else {
				Vector2 delta = mousePos - prevMousePos;
				Vector2 anchoredPos = scroller.anchoredPosition;
				float maxScroll = items[items.Count - 1].rectTransform.anchoredPosition.x;
				// Past either end, drag movement shrinks linearly and reaches zero at 200 units of
				// overshoot; 100 units past an end halves the movement.
				if (anchoredPos.x > 0f) {
					delta.x *= Mathf.Lerp(1f, 00f, anchoredPos.x / 200f);
				}
				if (anchoredPos.x < -maxScroll) {
					delta.x *= Mathf.Lerp(1f, 00f, (-(anchoredPos.x + maxScroll) / 200f));
				}

				anchoredPos.x += delta.x;

				scroller.anchoredPosition = anchoredPos;

				// Get the closest item
				int closest = 0;
				float smallestDist = float.MaxValue;
				for (int i = 0; i < items.Count; i++) {
					float dist = Mathf.Abs(items[i].transform.position.x);
					if (dist < smallestDist) {
						closest = i;
						smallestDist = dist;
					}
				}

				float closestPosX = items[closest].transform.position.x;
				if (closestPosX < 0f) {
					if (closest < items.Count - 1) {
						float posX2 = items[closest + 1].transform.position.x;
						float closeness2 = Mathf.InverseLerp(closestPosX, posX2, 0f);
						scrollPos = (closest + closeness2);
					}
					else {
						// Past the last item, scrollPos is items.Count plus the overshoot, the
						// inverse of SetScrollerPosition's past-the-end branch.
						float overscroll = -(maxScroll + scroller.anchoredPosition.x);
						scrollPos = items.Count + overscroll;
					}
				}
				else if (closest > 0) {
					float posX2 = items[closest - 1].transform.position.x;
					float closeness2 = Mathf.InverseLerp(posX2, closestPosX, 0f);
					scrollPos = (closest - 1 + closeness2);
				}
				else {
					scrollPos = -scroller.anchoredPosition.x;
				}
				selected = closest;
			}
			prevMousePos = mousePos;
		}
		else {
			// When not dragging, scrollPos eases toward the selected item at deltaTime*8 and sets
			// the scroller from it.
			scrollPos = Mathf.Lerp(scrollPos, selected, Time.deltaTime * 8f);
			SetScrollerPosition();
		}

		// The frames check keeps the selection set by Show from playing the sound.
		if (selected != prevSelected && frames > 0) {
			FmodSoundPlayer.chapterSelection.start();
		}
		LevelData.Chapter chapter = items[selected].chapter;
		// Stats refill only when the selected chapter's reference changes.
		if (chapter != prevSelectedChapter) {
			SetupChapterStats();
			prevSelectedChapter = chapter;
		}
		frames += 1;
		blocker.SetActive(scrolling);

		// The stats panel stays at zero height for statsContainerDelay (0.35 s, set in
		// SetupChapterStats), then eases back to full scale.
		if (statsContainerDelay > 0f) {
			statsContainerDelay -= Time.deltaTime;
		}
		else {
			chapterStatsContainer.localScale = Vector2.Lerp(chapterStatsContainer.localScale, Vector2.one, Time.deltaTime * 10f);
		}
	}

	/// <summary>
	/// Ten MenuUp presses, each within 0.25 s of the last, open a confirm dialog. If the timer runs
	/// out, the count resets. Confirming marks chapters unlocked and rebuilds the page through
	/// Show.
	/// </summary>
	private void CheckCheatCode () {
		if (cheatTimer > 0f) {
			cheatTimer -= Utilities.deltaTime;
			if (cheatTimer <= 0f) {
				cheatCounter = 0;
			}
		}

		if (InputManager.instance.inputs[InputAsset.Input.Type.MenuUp].pressedThisFrame && !ButtonModal.instance.visible) {
			cheatCounter += 1;
			cheatTimer = 0.25f;
			if (cheatCounter >= 10) {
				cheatCounter = 0;
				ButtonModal.Confirm("Cheat Code Activated", "Do you want to unlock all chapters?", 1, (result) => {
					if (result) {
						for (int i = 0; i < State.Current.chapters.Count; i++) {
							State.Current.chapters[i].unlocked = true;
							Show();
						}
					}
				});
			}
		}
	}

	/// <summary>
	/// Uses the same branching as the list row: latest run for a completed chapter not in progress,
	/// current run for one in progress, dashes otherwise.
	/// </summary>
	private void SetupChapterStats () {
		State.Chapter chapter = State.Current.chapters[items[selected].chapter.index];
		// Deaths current
		if (!chapter.inProgress && chapter.timesCompleted > 0) {
			lblDeathsCurrent.text = chapter.latestDeaths.ToString();
			lblTimeCurrent.text = Utilities.FormatTicks(chapter.latestTime).ToString();;
			lblCurrent.text = Translator.TranslateUI("stats_latest", "Latest");
		}
		else {
			if (chapter.inProgress) {
				lblDeathsCurrent.text = chapter.deaths.ToString();
				lblTimeCurrent.text = Utilities.FormatTicks(chapter.timer).ToString();
			}
			else {
				lblDeathsCurrent.text = "-";
				lblTimeCurrent.text = "-";
			}
			lblCurrent.text = Translator.TranslateUI("stats_current", "Current");
		}

		if (chapter.timesCompleted > 0) {
			lblDeathsBest.text = chapter.fewestDeaths.ToString();
			lblTimeBest.text = Utilities.FormatTicks(chapter.bestTime).ToString();
		}
		else {
			lblDeathsBest.text = "-";
			lblTimeBest.text = "-";
		}
		lblChapterGems.text = chapter.gemsPersistent.Count + "/" + LevelData.chapters[selected].gems.Count;
		// Collapses the panel and starts the delay; Update grows it back.
		chapterStatsContainer.localScale = new Vector2(1f, 0f);
		statsContainerDelay = 0.35f;

		cubeContainer.SetActive(items[selected].chapter.gems.Count > 0 && !State.Current.EasyMode);
		// Turning the object off first makes OnEnable run again on each refresh while flawless is
		// true.
		flawless.SetActive(false);
		flawless.SetActive(chapter.flawless);
	}

	int frames;
	int cheatCounter;
	float cheatTimer = 0f;

	/// <summary>
	/// The first press moves one step and waits 0.25 s. Holding the key repeats each time the delay
	/// runs out, and each repeat shortens it by 0.05 s down to 0.1 s, giving 0.25, 0.2, 0.15, 0.1,
	/// 0.1 and so on.
	/// </summary>
	void CheckKey (InputAsset.Input.Type inputType, int dir) {
		if (Transition.instance.visible) {
			return;
		}
		if (ModalPopup.activePopup != null) {
			return;
		}

		if (InputManager.instance.inputs[inputType].pressedThisFrame) {
			this.dir = dir;
			selected += dir;
			delay = 0.25f;
			delayMax = delay;
		}
		else if (InputManager.instance.inputs[inputType].isPressed && delay <= 0f) {
			this.dir = dir;
			selected += dir;

			delayMax -= 0.05f;
			delayMax = Mathf.Max(delayMax, 0.1f);
			delay = delayMax;
		}
	}

	/// <summary>
	/// Goes back to the easy-mode page or the save-game page, depending on the current mode.
	/// </summary>
	public void GoBack () {
		if (State.Current.EasyMode) {
			MenuManager.instance.ShowPage("EasyMode");
		}
		else {
			MenuManager.instance.ShowPage("SaveGames");
		}
	}

	/// <summary>
	/// No notices in easy mode. Each unlock waits one frame, shows an alert, then waits until the
	/// modal closes before showing the next.
	/// </summary>
	private IEnumerator CoShowUnlocks (List<LevelData.Unlock> unlocks) {
		if (State.Current.EasyMode) {
			yield break;
		}

		for (int i = 0; i < unlocks.Count; i++) {
			yield return null;
			LevelData.Unlock unlock = unlocks[i];
			string title;
			// The title depends on whether the unlocked chapter is a hard-mode variant.
			if (unlock.chapter.hardModeFor != null) {
				title = Translator.Translate(Translator.Group.UI, "hard_mode_unlocked_title", "Hard Mode Unlocked");
			}
			else {
				title = Translator.Translate(Translator.Group.UI, "lost_levels_unlocked_title", "Lost Levels Unlocked");
			}
			string desc = Translator.Translate(Translator.Group.UI, "u_unlocked_chapter", "You unlocked &0;",new List<string>() {
				unlock.chapter.niceNameLong
			});
			ButtonModal.Alert(title, desc, unlock.cubes, unlock.cubesTotal);
			while (ButtonModal.instance.visible) {
				yield return null;
			}
		}
		yield break;
	}
}
