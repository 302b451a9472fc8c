/*
 * Shows the game and chapter timers as a HUD panel. Each frame, Update reads the user clock
 * settings and the pause menu's state to show or hide the two labels and to ease their height
 * open. It then writes formatted tick counts into them. Once the chapter is completed, the labels
 * show the total time and the stored completion time. Otherwise they show the running chapter
 * stopwatch, but only while the chapter is in progress, and both turn red when the chapter was
 * skipped ahead.
 */
using FMODUnity;
using Miremex;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Clocks : MonoBehaviour, ISerializationCallbackReceiver
{
	public TextMeshProUGUI lblGame;

	public TextMeshProUGUI lblChapter;

	public static Clocks instance;

	public Image bg;

	public GameObject spacer;

	public Material regularFontMaterial;

	public Material redFontMaterial;

	public RectTransform rectTransform => base.transform as RectTransform;

	public void OnAfterDeserialize()
	{
		// Set in the deserialization callback, so the static points at this component as soon as
		// it is loaded.
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	private void Update()
	{
		// With both clocks off and no pause menu, the labels are flattened to zero height, so
		// turning a clock on later grows it from flat.
		if (!UserSettings.chapterClock && !UserSettings.gameClock && !PauseMenu.instance.visible)
		{
			lblGame.gameObject.SetActive(value: false);
			lblChapter.gameObject.SetActive(value: false);
			lblGame.transform.localScale = new Vector3(1f, 0f, 1f);
			lblChapter.transform.localScale = new Vector3(1f, 0f, 1f);
			bg.enabled = false;
			return;
		}
		// This position is written back after the label changes below, which keeps the panel where
		// it was at the start of the frame.
		Vector2 anchoredPosition = rectTransform.anchoredPosition;
		// The game clock also appears in the pause menu, but only while its main page or
		// level-select page is active.
		lblGame.gameObject.SetActive(UserSettings.gameClock || (PauseMenu.instance.visible && (PauseMenuMainPage.instance.gameObject.activeInHierarchy || PauseMenuLevelSelect.instance.gameObject.activeInHierarchy)));
		lblChapter.gameObject.SetActive(UserSettings.chapterClock);
		bg.enabled = true;
		if (UserSettings.gameClock || PauseMenu.instance.visible)
		{
			// Uses unscaled time, so the label still animates while the game is paused; at 60 fps
			// it closes about a sixth of the remaining gap each frame.
			lblGame.transform.localScale = Vector3.Lerp(lblGame.transform.localScale, new Vector3(1f, 1f, 1f), Time.unscaledDeltaTime * 10f);
		}
		else
		{
			lblGame.transform.localScale = new Vector3(1f, 0f, 1f);
		}
		if (UserSettings.chapterClock)
		{
			lblChapter.transform.localScale = Vector3.Lerp(lblChapter.transform.localScale, new Vector3(1f, 1f, 1f), Time.unscaledDeltaTime * 10f);
		}
		else
		{
			lblChapter.transform.localScale = new Vector3(1f, 0f, 1f);
		}
		rectTransform.anchoredPosition = anchoredPosition;
		if (LevelManager.instance.chapterCompleted)
		{
			lblGame.SetText(Utilities.FormatTicks(State.Current.totalTime, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
			lblChapter.SetText(Utilities.FormatTicks(LevelManager.instance.completionTime, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
		}
		else
		{
			if (!State.Current.chapter.inProgress)
			{
				// Leaves both labels showing whatever text they last held.
				return;
			}
			// Both labels share one material, red when the chapter was skipped ahead.
			lblChapter.fontMaterial = (lblGame.fontMaterial = (State.Current.chapter.skippedAhead ? redFontMaterial : regularFontMaterial));
			lblGame.SetText(Utilities.FormatTicks(State.Current.totalTime, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
			lblChapter.SetText(Utilities.FormatTicks(GameTimer.instance.stopWatchChapter.ElapsedTicks, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
		}
	}
}
