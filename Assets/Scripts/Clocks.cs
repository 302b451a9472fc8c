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
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	private void Update()
	{
		if (!UserSettings.chapterClock && !UserSettings.gameClock && !PauseMenu.instance.visible)
		{
			lblGame.gameObject.SetActive(value: false);
			lblChapter.gameObject.SetActive(value: false);
			((TMP_Text)lblGame).transform.localScale = new Vector3(1f, 0f, 1f);
			((TMP_Text)lblChapter).transform.localScale = new Vector3(1f, 0f, 1f);
			bg.enabled = false;
			return;
		}
		Vector2 anchoredPosition = rectTransform.anchoredPosition;
		_ = PauseMenu.instance.visible;
		lblGame.gameObject.SetActive(UserSettings.gameClock || (PauseMenu.instance.visible && (((Component)PauseMenuMainPage.instance).gameObject.activeInHierarchy || ((Component)PauseMenuLevelSelect.instance).gameObject.activeInHierarchy)));
		lblChapter.gameObject.SetActive(UserSettings.chapterClock);
		bg.enabled = true;
		if (UserSettings.gameClock || PauseMenu.instance.visible)
		{
			((TMP_Text)lblGame).transform.localScale = Vector3.Lerp(((TMP_Text)lblGame).transform.localScale, new Vector3(1f, 1f, 1f), Time.unscaledDeltaTime * 10f);
		}
		else
		{
			((TMP_Text)lblGame).transform.localScale = new Vector3(1f, 0f, 1f);
		}
		if (UserSettings.chapterClock)
		{
			((TMP_Text)lblChapter).transform.localScale = Vector3.Lerp(((TMP_Text)lblChapter).transform.localScale, new Vector3(1f, 1f, 1f), Time.unscaledDeltaTime * 10f);
		}
		else
		{
			((TMP_Text)lblChapter).transform.localScale = new Vector3(1f, 0f, 1f);
		}
		rectTransform.anchoredPosition = anchoredPosition;
		if (LevelManager.instance.chapterCompleted)
		{
			((TMP_Text)lblGame).SetText(Utilities.FormatTicks(State.Current.totalTime, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
			((TMP_Text)lblChapter).SetText(Utilities.FormatTicks(LevelManager.instance.completionTime, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
		}
		else
		{
			if (!State.Current.chapter.inProgress)
			{
				return;
			}
			_ = Transition.instance.visible;
			((TMP_Text)lblChapter).fontMaterial = (((TMP_Text)lblGame).fontMaterial = (State.Current.chapter.skippedAhead ? redFontMaterial : regularFontMaterial));
			((TMP_Text)lblGame).SetText(Utilities.FormatTicks(State.Current.totalTime, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
			((TMP_Text)lblChapter).SetText(Utilities.FormatTicks(GameTimer.instance.stopWatchChapter.ElapsedTicks, mono: true, "<size=-5><color=#aaaaaa>", "</color></size>", "<size=-3><color=#aaaaaa>:</color></size>"));
		}
	}
}
