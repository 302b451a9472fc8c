/*
 * Shows the back button only while the cursor is visible, showBack is set and no modal popup is
 * open, and can play a back sound on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPopup : MonoBehaviour
{
	public GameObject back;
	public bool backSound = false;
	public bool showBack = true;

	private void Awake()
	{
		if (backSound && back != null)
		{
			// The listener is added only when backSound is set and a back object exists.
			back.GetComponent<Button>().onClick.AddListener(this.PlayBack);
		}
	}

	private void PlayBack()
	{
		FmodSoundPlayer.PlayBackSound();
	}

	// Update is called once per frame
	void Update()
	{
		if (Cursor.visible)
		{
			if (showBack && ModalPopup.activePopup == null)
			{
				back.SetActive(true);
			}
			else
			{
				back.SetActive(false);
			}
		}
		else
		{
			back.SetActive(false);
		}
	}
}
