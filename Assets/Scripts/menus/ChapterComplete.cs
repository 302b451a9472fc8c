/*
 * Drives the end-of-chapter popup. Show fills in deaths, time, best values and collectibles,
 * decides which of the next-chapter, continue and back-to-menu buttons appear, and defers the show
 * animation to the next Update. The handlers load the menu or game scene through a transition,
 * roll credits, or, when the chapter already has progress, ask through ButtonModal whether to
 * continue, start over or cancel. A 0.35-second unscaled delay blocks the menu, restart and
 * next-chapter handlers right after showing.
 */
using FMOD.Studio;
using Miremex;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ChapterComplete :  ModalPopup, ISerializationCallbackReceiver
{
	public static ChapterComplete instance;

	internal int chapterIndex;
	public SelectionGroup selectionGroup;

	public TextMeshProUGUI lblTitle;
	public TextMeshProUGUI lblDeathsCurrent, lblDeathsBest;
	public TextMeshProUGUI lblTimeCurrent, lblTimeBest;
	public Animator deathsBestAnimator, timeBestAnimator;
	public Material regularFontMaterial, skippedFontMaterial;
	private float delay;
	
	public GameObject skippedAhead;
	public GameObject flawless;
	public Animator animator;
	public bool startAnimationNextFrame;
	public Transform popup;

	public GameObject nextChapter, backToMenu, continueButton;

	public GameObject collectibles;
	public TextMeshProUGUI lblCollectibles, lblCollectiblesPlus;

	public static bool fromGame;
	
	public void OnAfterDeserialize ()
	{
		instance = this;
	}
	public void OnBeforeSerialize () { }

	public void Show (int chapterIndex, int deaths, long time, bool isNewBestDeaths, bool isNewBestTime, int prevBestDeaths, long prevBestTime, bool skipped, bool usedAccessibility, int newCollectibles)
	{
		// Animator and sound failures are only logged, so the popup still opens.
		try{ animator.StopPlayback (); }
		catch(Exception e){ Debug.LogError(e); }

		animator.enabled = false;

		Show ();

		try
		{
			FmodSoundPlayer.chapterComplete.start ();
		}
		catch ( Exception e )
		{
			Debug.LogError( e );
		}
		// The popup starts near zero scale; Update re-enables the animator and plays PopupShow
		// from time 0 on the next frame.
		popup.localScale = Vector2.one*0.001f;
		startAnimationNextFrame = true;
		delay = 0.35f;
		
		this.chapterIndex = chapterIndex;
		if ( Application.isEditor )
		{
			Debug.Log ("Chapter index :: "+chapterIndex);
		}
		// chapter is null when there is no current state; the best-value and collectible branches
		// check for that before using it.
		State.Chapter chapter = State.Current?.chapters [chapterIndex];

		// A skipped chapter shows its numbers in the skipped material and never counts as a new
		// best or as flawless.
		if ( skipped )
		{
			lblTimeCurrent.fontMaterial = lblDeathsCurrent.fontMaterial = skippedFontMaterial;
			isNewBestTime = isNewBestDeaths = false;

			flawless.gameObject.SetActive (false);
		}
		else
		{
			lblTimeCurrent.fontMaterial = lblDeathsCurrent.fontMaterial = regularFontMaterial;

			// Flawless requires zero deaths and no accessibility use.
			flawless.gameObject.SetActive (deaths == 0 && !usedAccessibility);
		}
		
		lblDeathsCurrent.text = deaths.ToString ();
		lblTimeCurrent.text = Utilities.FormatTicks (time).ToString ();

		deathsBestAnimator.enabled = isNewBestDeaths;
		timeBestAnimator.enabled = isNewBestTime;

		skippedAhead.SetActive (skipped);
		
		// A new best shows the previous value. Otherwise the stored best appears only after more
		// than one completion, e.g. timesCompleted 1 with no new best disables the label.
		if ( isNewBestDeaths )
		{
			lblDeathsBest.text = "<color=#ffffff88>Prev Best:</color> "+prevBestDeaths;
		}
		else if ( chapter != null && chapter.timesCompleted > 1 )
		{
			lblDeathsBest.text = ("<color=#ffffff88>Best:</color> " + chapter.fewestDeaths);
		}
		else
		{
			lblDeathsBest.enabled = false;
		}
		if ( isNewBestTime )
		{
			lblTimeBest.SetText ("<color=#ffffff88>Prev Best:</color> " + Utilities.FormatTicks (prevBestTime));
		}
		else if ( chapter != null && chapter.timesCompleted > 1 )
		{
			lblTimeBest.SetText ("<color=#ffffff88>Best:</color> " + Utilities.FormatTicks (chapter.bestTime));
		}
		else
		{
			lblTimeBest.enabled = false;
		}
		LevelData.Chapter chapterData = LevelData.chapters [chapterIndex];
		
		// Final-type chapters (the last real chapter, hard-mode variants, and chapters needing all
		// gems or all chapters) hide Next Chapter. Outside the demo, the last real chapter shows
		// Continue and selects index 1. Otherwise completion is recorded in PlayerPrefs,
		// separately for easy mode, and index 2 is selected.
		if ( chapterData.lastRealChapter || chapterData.hardModeFor != null || chapterData.needAllGems || chapterData.needsAllChapters ) 
		{
			if ( chapterData.lastRealChapter && !BuildManager.instance.activePreset.demoVersion )
			{
				nextChapter.SetActive (false);
				continueButton.SetActive (true);
				backToMenu.SetActive (false);
				
				selectionGroup.selectedIndex = 1;
				// The same index is applied again on the next Update through selectOnUpdate.
				selectOnUpdate = 1;
			}
			else
			{
				nextChapter.SetActive (false);
				continueButton.SetActive (false);
				
				if ( !State.Current.EasyMode )
				{
					PlayerPrefs.SetInt ("has_completed_game", 1);
				}
				else
				{
					PlayerPrefs.SetInt ("has_completed_zen", 1);
				}
				PlayerPrefs.Save ();

				selectionGroup.selectedIndex = 2;
				selectOnUpdate = 2;
			}
		}
		else
		{
			continueButton.SetActive (false);
			
			selectionGroup.selectedIndex = 0;
			selectOnUpdate = 0;
		}

		lblTitle.text = Translator.Translate (Translator.Group.UI, "chapter_x_complete_title", "&0; COMPLETE", new List<string> {chapterData.mode.niceName});
		
		// Collectibles appear only with a state chapter, gems in the chapter, and easy mode off.
		collectibles.SetActive (chapter != null && chapterData.gems.Count > 0 && !State.Current.EasyMode);
		if ( chapter != null )
		{
			lblCollectibles.text = (chapter.gemsPersistent.Count + " <size=-3><alpha=#aa>/ " + chapterData.gems.Count + "</size>");
			// The +N label appears only when new gems differ from the persisted total, e.g. 2 new
			// of 5 persisted shows +2, while 3 new of 3 persisted hides it.
			lblCollectiblesPlus.gameObject.SetActive (newCollectibles > 0 && newCollectibles != chapter.gemsPersistent.Count);
		}
		lblCollectiblesPlus.text = ("+" + newCollectibles);

		try
		{
			AchievementManager.CheckAchievements (State.Current, -1);
		}
		catch ( Exception e )
		{
			Debug.LogError( e );
		}
		
	}

	public void BackToMenu ()
	{
		if ( delay > 0 ) return;
		fromGame = true;
		LoadScene("Menus");
	}

	public void RestartChapter ()
	{
		if ( delay > 0 ) return;
		// Makes this chapter current and clears its progress before reloading the game scene.
		State.Current.ChapterIndex = chapterIndex;
		State.Current.ClearChapter (State.Current.chapter);
		LoadScene("Game");
	}

	public void Continue ()
	{
		Hide ();
		LevelManager.instance.RollCredits ();
	}

	void LoadScene(string scene)
	{
		// Game time is frozen before the popup hides and the scene name is handed to
		// Transition.Show.
		Time.timeScale = 0;
		
		Hide ();
		Transition.Show(scene, true);
	}
	
	
	int selectOnUpdate = -1;
	public void NextChapter ()
	{
		if ( delay > 0 ) return;
		State.Chapter chapter = State.Current.chapter;

		// Progress means a level index above 0 or any deaths; in that case the player chooses,
		// otherwise the chapter is cleared and started fresh.
		if ( chapter.LevelIndex > 0 || chapter.deaths > 0 )
		{
			ShowContinuePopup ();
			return;
		}

		State.Current.ClearChapter (chapter);
		StartNextChapter ();
	}

	void ShowContinuePopup ()
	{
		Hide ();
		// Shows chapterIndex+2, e.g. 5 after chapter index 3. backID 2 makes back act as Cancel,
		// which reopens this popup.
		ButtonModal.Show (Translator.TranslateUI("chapter_in_progress", "Chapter &0; In Progress",  new List<string>{(chapterIndex+2).ToString ()}),
			Translator.TranslateUI("continue_or_start_over", "Would you like to continue where you left off,\nor restart chapter &0; from the beginning?", new List<string>{(chapterIndex+2).ToString ()}),
			new List<string>{Translator.TranslateUI("continue", "Continue"), Translator.TranslateUI("start_over", "Start Over"), Translator.TranslateUI("cancel", "Cancel")}, 0, 2,
			delegate (int result)
			{
				if ( result == 0 )
				{
					// continue
					StartNextChapter ();
				}
				else if ( result == 1 )
				{
					// restart
					State.Current.ClearChapter (State.Current.chapter);
					StartNextChapter ();
				}
				else if ( result == 2 )
				{
					Show ();
				}
			});
	}
	
	/// <summary>
	/// Only loads the game scene; the chapter played is whatever State.Current already points to.
	/// </summary>
	void StartNextChapter ()
	{
		LoadScene("Game");
	}

	void Update ()
	{
		// Reapplies the chosen selection one frame after Show, then disarms with -1.
		if ( selectOnUpdate >= 0 )
		{
			selectionGroup.selectedIndex = selectOnUpdate;
			selectOnUpdate = -1;
		}

		if ( delay > 0 )
		{
			delay -= Time.unscaledDeltaTime;
		}

		if ( startAnimationNextFrame )
		{
			animator.enabled = true;
			animator.Play ("PopupShow", -1, 0);

			startAnimationNextFrame = false;
		}
	}
}
