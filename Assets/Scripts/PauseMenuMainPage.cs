/*
 * Main page of the pause menu: it resumes, retries the level, restarts the chapter or returns to
 * the menus scene. Pause or back pressed while it is shown resumes the game, and retry either
 * kills the active player or reloads the level.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenuMainPage : PauseMenuPage, ISerializationCallbackReceiver
{
	public static PauseMenuMainPage instance;

	public GameObject devTools;

	public void OnEnable()
	{
		InstructionWidget.instance.backVisible = false;
	}

	/// <summary>
	/// Hides the menu, marks the level manager as exiting, transitions to the active scene and
	/// stops time.
	/// </summary>
	private void ReloadScene(bool stopMusic, bool reloadScene)
	{
		PauseMenu.instance.Hide(false);
		Miremex.LevelManager.instance.exiting = true;
		Transition.Show(SceneManager.GetActiveScene().name, stopMusic, reloadScene, false);
		Time.timeScale = 0f;
	}

	/// <summary>
	/// Unpauses first; an active player dies a normal death, while an inactive one leads to a
	/// direct reload.
	/// </summary>
	public void Retry()
	{
		Miremex.LevelManager.instance.Setpaused(false, false);
		Miremex.Player player = Miremex.LevelManager.instance.player;
		if (player.isActiveAndEnabled)
		{
			player.Die(TELMEVIO.PlatformActor.DeathMode.Normal, true);
			return;
		}
		Miremex.LevelManager.instance.Reload(true);
	}

	public void Resume()
	{
		Miremex.LevelManager.instance.Setpaused(false, true);
	}

	public void RestartChapter()
	{
		// The confirm defaults to option 1. The selection group is re-enabled whatever the answer;
		// on yes the chapter's progress is cleared, the scene reloads with the music stopped, and
		// the timer stops tracking the chapter.
		ButtonModal.Confirm(Translator.TranslateUI("are_you_sure", "Are you sure?", null), Translator.TranslateUI("restart_confirm", "Do you want to restart this chapter?", null), 1, delegate(bool result)
		{
			this.selectionGroup.active = true;
			if (result)
			{
				State.Current.ClearChapter(State.Current.chapter);
				this.ReloadScene(true, true);
				GameTimer.instance.stopTrackingChapter = true;
			}
		}, 0f);
	}

	public void BackToMenu()
	{
		// Set before the transition so that the menus scene knows it was entered from gameplay.
		ChapterComplete.fromGame = true;
		Transition.Show("Menus", true, false, false);
	}

	public void Update()
	{
		if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame || InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame)
		{
			this.Resume();
		}
	}

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		instance = this;
	}
}
