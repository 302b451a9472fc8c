/*
 * Base for popups. Show makes every input require a fresh press, activates the object and records
 * it as activePopup. Hide deactivates it and clears activePopup only if it still points here.
 */
using System;
using UnityEngine;

public class ModalPopup : MonoBehaviour
{
	public static ModalPopup activePopup = null;

	[NonSerialized]
	public bool visible;
	private void Awake ()
	{
		// Objects not already marked visible switch themselves off on Awake.
		if ( !visible )
		{
			gameObject.SetActive (false);
		}
	}

	public virtual void Show ()
	{
		visible = true;
		foreach ( var entry in InputManager.instance.inputs )
		{
			entry.Value.requirePress = true;
		}

		gameObject.SetActive (true);
		activePopup = this;
	}
	
	public void Hide ()
	{
		gameObject.SetActive (false);
		visible = false;
		if ( activePopup == this )
		{
			activePopup = null;
		}
	}
}
