/*
 * Shows one chapter as a row in a selection list. The row eases open when its SelectionItem is the
 * selected item of its group and eases shut otherwise. Init must be called with a chapter index
 * before the row is used. It snaps the row shut and fills the title, progress, deaths and time
 * labels from State.Current.chapters, showing either the unlocked or the locked panel. Select
 * checks the unlock flag, then StartGame writes the chapter and level into State.Current and
 * starts the "Game" transition.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class ChaptersPageItem : MonoBehaviour {

	public TextMeshProUGUI lblTitle;
	private SelectionItem selectionItem;
	private Button button;
	private int chapterIndex;

	public TextMeshProUGUI lblProgress;
	public TextMeshProUGUI lblProgressCollapsed;
	public Image progressFill;

	public TextMeshProUGUI lblCurrent;
	public TextMeshProUGUI lblDeathsCurrent;
	public TextMeshProUGUI lblDeathsBest;
	public TextMeshProUGUI lblDeathsTotal;
	public TextMeshProUGUI lblTimeCurrent;
	public TextMeshProUGUI lblTimeBest;
	public TextMeshProUGUI lblTimeTotal;

	public CanvasGroup panelGroup;
	public CanvasGroup panelGroupLocked;

	public RectTransform rectTransform {
		get {
			return transform as RectTransform;
		}
	}

	/// <summary>
	/// Caches sibling components; Update reads selectionItem every frame, so this GameObject needs
	/// a SelectionItem component.
	/// </summary>
	public void Awake () {
		selectionItem = GetComponent<SelectionItem>();
		button = GetComponent<Button>();
	}

	/// <summary>
	/// Each property eases toward its target with a lerp factor of deltaTime*10, so at 60 fps about
	/// a sixth of the remaining gap closes per frame. The height target is 115 when open and 24
	/// when shut.
	/// </summary>
	public void Update () {

		if (selectionItem.selectionGroup.selectedItem == selectionItem) {
			rectTransform.sizeDelta = Vector2.Lerp(rectTransform.sizeDelta, new Vector2(rectTransform.sizeDelta.x, 115), Utilities.deltaTime * 10f);
			panelGroup.alpha = Mathf.Lerp(panelGroup.alpha, 1f, Utilities.deltaTime * 10f);
			(panelGroup.transform as RectTransform).localScale = Vector2.Lerp((panelGroup.transform as RectTransform).localScale, new Vector2(1f, 1f), Utilities.deltaTime * 10f);
			// When the row is open, the short progress label fades out because the full panel
			// already shows the percentage.
			lblProgressCollapsed.color = Color.Lerp(lblProgressCollapsed.color, new Color(1f, 1f, 1f, 0f), Time.deltaTime * 15f);
		}
		else {
			rectTransform.sizeDelta = Vector2.Lerp(rectTransform.sizeDelta, new Vector2(rectTransform.sizeDelta.x, 24f), Utilities.deltaTime * 10f);
			panelGroup.alpha = Mathf.Lerp(panelGroup.alpha, 0f, Utilities.deltaTime * 10f);
			(panelGroup.transform as RectTransform).localScale = Vector2.Lerp((panelGroup.transform as RectTransform).localScale, new Vector2(1f, 0f), Utilities.deltaTime * 10f);
			lblProgressCollapsed.color = Color.Lerp(lblProgressCollapsed.color, new Color(1f, 1f, 1f, 0.5f), Time.deltaTime * 15f);
		}
		// The locked panel copies the unlocked panel's alpha and scale, so whichever panel is
		// active animates the same way.
		panelGroupLocked.alpha = panelGroup.alpha;
		(panelGroupLocked.transform as RectTransform).localScale = (panelGroup.transform as RectTransform).localScale;
	}

	/// <summary>
	/// The starting values equal the shut targets in Update, so the first frame after Init does not
	/// jump.
	/// </summary>
	internal void Init (int chapterIndex) {

		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 24f);
		panelGroup.alpha = 0f;
		(panelGroup.transform as RectTransform).localScale = new Vector2(1f, 0f);
		panelGroupLocked.alpha = panelGroup.alpha;
		(panelGroupLocked.transform as RectTransform).localScale = (panelGroup.transform as RectTransform).localScale;

		this.chapterIndex = chapterIndex;

		// chapterIndex indexes State.Current.chapters directly and must be in range.
		var chapter = State.Current.chapters[chapterIndex];

		panelGroup.gameObject.SetActive(chapter.unlocked);
		panelGroupLocked.gameObject.SetActive(!chapter.unlocked);

		if (chapter.unlocked) {
			lblTitle.text = Translator.TranslateUI("chapter_x", "Chapter &0;", new List<string> {
				(chapterIndex + 1).ToString()
			}) + ": <color=#ffffffaa>" + Translator.TranslateUI("chapter_name_" + chapterIndex) + "</color>";
		}
		else {
			lblTitle.text = "<color=#ffffff66>" + Translator.TranslateUI("chapter_x", "Chapter &0;", new List<string> {
				(chapterIndex + 1).ToString()
			}) + ":</color> <color=#ffffff55>???</color>";
		}
		// A completed chapter that has not been restarted shows 100% and the stats of its latest
		// run.
		if (!chapter.inProgress && chapter.timesCompleted > 0) {
			lblProgress.text = "100%";
			lblProgressCollapsed.text = "100%";
			progressFill.fillAmount = 1f;
			lblDeathsCurrent.text = chapter.latestDeaths.ToString();
			lblTimeCurrent.SetText(Utilities.FormatTicks(chapter.latestTime));
			lblCurrent.text = "Latest";
		}
		else {
			// Progress is HighestLevel divided by the level count. For example, 7 of 12 levels
			// gives 0.58333, and Floor(5833.33)/100 gives "58.33%".
			float progress = (float)chapter.HighestLevel / LevelData.chapters[chapterIndex].levels.Count;
			progressFill.fillAmount = progress;
			lblProgress.text = (Mathf.Floor(progress * 100 * 100) / 100).ToString() + "%";
			lblProgressCollapsed.text = lblProgress.text;
			if (chapter.inProgress) {
				lblDeathsCurrent.text = chapter.deaths.ToString();
				lblTimeCurrent.SetText(Utilities.FormatTicks(chapter.timer));
			}
			else {
				lblDeathsCurrent.text = "-";
				lblTimeCurrent.text = "-";
			}
			lblCurrent.text = "Current";
		}
		// Best values exist only after at least one completion.
		if (chapter.timesCompleted > 0) {
			lblDeathsBest.text = chapter.fewestDeaths.ToString();
			lblTimeBest.SetText(Utilities.FormatTicks(chapter.bestTime));
		}
		else {
			lblDeathsBest.text = "-";
			lblTimeBest.text = "-";
		}
		// Totals appear once the chapter has been started or completed.
		if (chapter.timesCompleted > 0 || chapter.inProgress) {
			lblDeathsTotal.text = chapter.totalDeaths.ToString();
			lblTimeTotal.SetText(Utilities.FormatTicks(chapter.totalTime));
		}
		else {
			lblDeathsTotal.text = "-";
			lblTimeTotal.text = "-";
		}
	}

	/// <summary>
	/// Selecting a locked row does nothing.
	/// </summary>
	public void Select () {
		if (!State.Current.chapters[chapterIndex].unlocked) {
			return;
		}
		StartGame();
	}

	private void StartGame () {
		State.Current.ChapterIndex = chapterIndex;
		// Play resumes at HighestLevel, the same value the progress bar uses.
		State.Current.chapter.LevelIndex = State.Current.chapter.HighestLevel;
		Transition.Show("Game");
	}

	private void ShowContinuePopup () {
		List<string> args = new List<string>() { (chapterIndex + 1).ToString() };
		string title = Translator.TranslateUI("chapter_x", "Chapter &0;", args);
		string desc = Translator.TranslateUI("continue_or_start_over", "Would you like to continue where you left off,\nor restart chapter &0; from the beginning?", args);
		// Button results are 0 Continue, 1 Start Over and 2 Cancel. Every result re-activates the
		// selection group afterwards.
		ButtonModal.Show(title, desc, new List<string>() { "Continue", "Start Over", "Cancel" }, 0, 2, (int result) => {
			switch (result) {
				case 0:
					StartGame();
					break;
				case 1:
					// Start Over clears stored progress through ClearChapter before starting the
					// game.
					State.Current.ClearChapter(State.Current.chapter);
					StartGame();
					break;
				case 2:
					// Do nothing
					break;
			}
			selectionItem.selectionGroup.active = true;
		},0,0,0);
	}

}
