/*
 * One modal button. Init stores its index, label and callback, and Click reports the index after
 * hiding the modal when autoHide is set. Clicks are ignored until 0.2 seconds of unscaled time
 * have passed since Init, and that countdown keeps running while timeScale is 0.
 */
using TMPro;
using UnityEngine;
using System;

public class ButtonModalItem : MonoBehaviour
{
	public TextMeshProUGUI label;

	private int id;
	private Action<int> callback;

	private ButtonModal buttonModal;

	public SelectionItem selectionItem;

	public float delay;

	internal void Init (ButtonModal buttonModal, int id, string text, Action<int> callback)
	{
		if ( selectionItem == null )
		{
			selectionItem = GetComponent<SelectionItem> ();
		}
		delay = 0.2f;
		label.text = text;
		this.id = id;
		this.callback = callback;
		this.buttonModal = buttonModal;
	}

	void Update ()
	{
		delay -= Time.unscaledDeltaTime;
	}

	public void Click ()
	{
		if ( delay > 0 ) return;
		
		if ( buttonModal.autoHide )
		{
			buttonModal.Hide ();
		}
		callback?.Invoke (id);
	}
}
