/*
 * Displays one save slot from State.states in one of three views: an error, an empty slot, or play
 * time with a completion percentage. Selecting it makes that state current and opens the chapters
 * page. While the slot is selected and not empty, the Clear input asks for confirmation through
 * ButtonModal, clears the slot and redraws it.
 */
using Miremex;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveGamePageItem : MonoBehaviour
{
	public TextMeshProUGUI lblSlot;
	public TextMeshProUGUI lblTime;
	public TextMeshProUGUI lblProgress;
	public GameObject timeContainer;
	public GameObject progressContainer;
	public GameObject emptyContainer;
	public GameObject errorContainer;

	private int id;
	private SelectionItem selectionItem;

	public void Awake ()
	{
		selectionItem = GetComponent<SelectionItem> ();
	}

	internal void Init (int id)
	{
		State state = State.states [id];
		this.id = id;
		// The slot label is 1-based: id 0 shows Slot 1.
		lblSlot.text = Translator.TranslateUI ("slot_nr", "Slot &0;", new List<string> { ( id + 1 ).ToString () } );
		if ( state.error )
		{
			timeContainer.SetActive (false);
			progressContainer.SetActive (false);
			emptyContainer.SetActive (false);
			errorContainer.SetActive (true);
		}
		else
		{
			if ( state.empty )
			{
				timeContainer.SetActive (false);
				progressContainer.SetActive (false);
				emptyContainer.SetActive (true);
				errorContainer.SetActive (false);
			}
			else
			{
				lblTime.SetText (Utilities.FormatTicks (state.totalTime));
				int total = 0, totalDone = 0;
				foreach ( LevelData.Chapter chapter in LevelData.chapters )
				{
					// Only regular chapters count toward progress; hard-mode, easy-mode, all-gems
					// and all-chapters variants are skipped.
					if ( chapter.hardModeFor != null || chapter.needAllGems || chapter.needsAllChapters || chapter.easyModeFor != null )
					{
						continue;
					}
					total += chapter.levels.Count;
					// A completed chapter counts all its levels; otherwise HighestLevel counts,
					// capped at the level count.
					if ( state.chapters [chapter.index].timesCompleted > 0 )
					{
						totalDone += chapter.levels.Count;
					}
					else
					{
						totalDone += Math.Min (chapter.levels.Count, state.chapters [chapter.index].HighestLevel);
					}
				}
				totalDone = Mathf.Min (totalDone, total);
				float progress = ( totalDone / (float)total );
				// Floors to two decimals, e.g. 37 of 120 levels gives 0.308333, then 3083.33, then
				// 3083, shown as 30.83%.
				lblProgress.text = ( Mathf.Floor (progress * 100 * 100) / 100f ) + "%";
				timeContainer.SetActive (true);
				progressContainer.SetActive (true);
				emptyContainer.SetActive (false);
				errorContainer.SetActive (false);
			}
		}
	}

	public void Select ()
	{
		State.SelectState (id);
		MenuManager.instance.ShowPage ("ChaptersRedesign");
	}

	public void Update ()
	{
		if ( selectionItem.selected )
		{
			// The shared clear hint is shown only while this slot is selected and non-empty.
			SaveGamePage.instance.clearMessage.gameObject.SetActive (!State.states [id].empty);
		}
		if ( !State.states [id].empty && selectionItem.selected && InputManager.instance.inputs [InputAsset.Input.Type.Clear].pressedThisFrame )
		{
			Clear (id, delegate (bool result)
			{
				if ( result )
				{
					Init (id);
				}
				// The selection group is reactivated whether or not the slot was cleared.
				selectionItem.selectionGroup.active = true;
			});
		}
	}

	public static void Clear (int id, Action<bool> callback)
	{
		// Slot id 4 gets the clear-progress wording instead of delete-slot. The default selection
		// is 1 (No), and because Confirm uses backID 1, the back input also yields No.
		ButtonModal.Confirm (
			Translator.TranslateUI ("are_you_sure", "Are you sure?"),
			(
				id == 4
				? Translator.TranslateUI ("confirm_delete_easy", "Are you sure you want to clear your progress?", new List<string> { ( id + 1 ).ToString () } )
				: Translator.TranslateUI ("confirm_delete_slot", "Are you sure you want to delete slot &0;?", new List<string> { ( id + 1 ).ToString () } )
			), 1, delegate (bool result)
			{
			if ( result )
			{
				State.Clear (id);
			}
			callback?.Invoke (result);
			}
		);
	}
}
