/*
 * Switches among the child settings pages by name so that only the page whose GameObject name
 * matches is active, and reports closing through OnClose after playing the back sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class SettingsWidget : MonoBehaviour
{
	List<SettingsWidgetPage> pages;
	public UnityEvent OnClose;

	public SelectionGroup mainSelectionGroup;
	
	void Awake ()
	{
		// Passing true includes inactive children, so pages that start hidden are still found.
		pages = new List<SettingsWidgetPage>(GetComponentsInChildren<SettingsWidgetPage> (true));
	}

	public bool gameMode;
	void OnEnable ()
	{
		ShowPage ("Main");
		
		mainSelectionGroup.selectedIndex = ( Translator.UseLanguages ? 0 : 1 );
	}

	public void ShowPage (string pageName)
	{
		foreach ( var page in pages )
		{
			page.gameObject.SetActive (false);
		}
		foreach ( var page in pages )
		{
			// Matching is by GameObject name; a name with no match leaves every page hidden.
			if ( page.name == pageName )
			{
				page.gameObject.SetActive (true);
			}
		}
	}

	public void Close ()
	{
		FmodSoundPlayer.PlayBackSound ();
		OnClose.Invoke ();
	}
}
