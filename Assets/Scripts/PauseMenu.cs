/*
 * Runs the pause overlay and switches between its child pages. Awake collects every PauseMenuPage
 * child, and ShowPage activates those whose GameObject name matches. Show resets both selection
 * groups to their first item, opens the "Main" page and starts the paused FMOD snapshot. Hide
 * stops that snapshot with fade-out, and OnDestroy stops it as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELMEVIO;

public class PauseMenu : MonoBehaviour, ISerializationCallbackReceiver
{
	public static PauseMenu instance;

	private List<PauseMenuPage> pages;

	public SelectionGroup mainSelectionGroup;

	public SelectionGroup devSelectionGroup;

	private CanvasGroup canvasGroup;

	private List<Body> results = new List<Body>();

	public bool visible { get; private set; }

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	public void Awake()
	{
		if (!visible)
		{
			this.gameObject.SetActive(false);
		}
		// Inactive pages are included so that ShowPage can reach them.
		pages = new List<PauseMenuPage>(this.GetComponentsInChildren<PauseMenuPage>(includeInactive: true));
		canvasGroup = this.GetComponent<CanvasGroup>();
	}

	public void Toggle(bool paused, bool playSound)
	{
		if (paused)
		{
			Show(playSound);
		}
		else
		{
			Hide(playSound);
		}
	}

	public void Show(bool playSound)
	{
		visible = true;
		this.gameObject.SetActive(true);
		ShowPage("Main");
		mainSelectionGroup.selectedIndex = 0;
		devSelectionGroup.selectedIndex = 0;
		// Transparent on the opening frame; Update restores full alpha every frame after that.
		canvasGroup.alpha = 0f;
		FModMusicPlayer.snapshotPaused.start();
		if (playSound)
		{
			FmodSoundPlayer.pause.start();
		}
	}

	private void Update()
	{
		canvasGroup.alpha = 1f;
	}

	public void ShowPage(string pageName)
	{
		// All pages are turned off first. An unknown name leaves every page hidden, and pages
		// sharing a name are all shown.
		foreach (PauseMenuPage page in pages)
		{
			page.gameObject.SetActive(false);
		}
		foreach (PauseMenuPage page in pages)
		{
			if (page.name == pageName)
			{
				page.gameObject.SetActive(true);
			}
		}
	}

	public void Hide(bool playSound)
	{
		visible = false;
		this.gameObject.SetActive(false);
		FModMusicPlayer.snapshotPaused.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		if (playSound)
		{
			FmodSoundPlayer.unpause.start();
		}
	}

	private void OnDestroy()
	{
		FModMusicPlayer.snapshotPaused.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
	}
}
