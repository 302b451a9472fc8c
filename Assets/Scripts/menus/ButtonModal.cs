/*
 * Shows one shared modal with a header, optional text, image, cube count and countdown, plus one
 * button per label, and reports the chosen index to a callback. The static Alert, Confirm and Show
 * helpers all route to the instance registered during deserialization. Each show clones the hidden
 * template button into its original parent, and the clones are destroyed when the object is
 * disabled. The back input or an expired timer reports backID as the result. autoHide decides
 * whether the modal hides itself before the callback runs.
 */
using System;
using System.Collections.Generic;
using Miremex;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = System.Random;

public class ButtonModal : ModalPopup, ISerializationCallbackReceiver
{
	public static ButtonModal instance;

	public TextMeshProUGUI lblHeader, lblText, lblTimer;
	public ButtonModalItem template;
	public SelectionGroup selectionGroup;
	public GameObject cubeContainer;
	public TextMeshProUGUI lblCubes;

	public Image image;
	public GameObject imageContainer;
	
	private Action<int> callback;
	private int backID;

	private Transform container;
	private List<ButtonModalItem> buttons = new List<ButtonModalItem> ();

	private float timeout;
	public bool autoHide;

	private int prevTimer;
	
	/// <summary>
	/// Registers this component as the static instance whenever Unity deserializes it, which is
	/// what lets the static helpers reach it.
	/// </summary>
	public void OnAfterDeserialize ()
	{
		instance = this;
	}
	public void OnBeforeSerialize () { }

	public static List<string> YesNoList
	{
		get
		{
			List<string> list = new List<string>();
			list.Add(Translator.TranslateUI("yes", "Yes"));
			list.Add(Translator.TranslateUI("no", "No"));
			return list;
		}
	}

	public static void Alert(string header, Action callback)
	{
		Alert(header, null, callback);
	}

	public static void Alert(string header, string text, Action callback)
	{
		Show(header, text, new List<string> { Translator.TranslateUI("ok", "Ok") }, 0, 0, delegate(int result)
		{
			callback?.Invoke();
		});
	}

	public static void Alert(string header, string text, int cubes, int cubesTotal, Action callback = null)
	{
		Show(header, text, new List<string> { Translator.TranslateUI("ok", "Ok") }, 0, 0, delegate(int result)
		{
			callback?.Invoke();
		}, 0, cubes, cubesTotal);
	}
	
	public static void Confirm(string header, Action<bool> callback, float timeout = 0)
	{
		Confirm(header, null, callback, timeout);
	}

	public static void Confirm(string header, int selected, Action<bool> callback, float timeout = 0)
	{
		Confirm(header, null, selected, callback, timeout);
	}

	public static void Confirm(string header, string text, Action<bool> callback, float timeout = 0)
	{
		Confirm(header, text, 0, callback, timeout);
	}

	public static void Confirm(string header, string text, int selected, Action<bool> callback, float timeout = 0)
	{
		// Index 0 maps to true. Because backID is 1, both the back input and a timeout yield
		// false.
		Show(header, text, YesNoList, selected, 1, delegate(int result)
		{
			callback(result == 0);
		}, timeout);
	}

	public static void Confirm (string header, string text, string yes, string no, int selected, Action<bool> callback, float timeout = 0)
	{
		Show(header, text, new List<string>{yes, no}, selected, 1, delegate(int result)
		{
			callback(result == 0);
		}, timeout);
	}

	public static void Show(string header, string text, List<string> buttonTexts, int selected, int backID, Action<int> callback, float timeout = 0, int cubes = 0, int cubesTotal = 0, Sprite sprite = null)
	{
		instance.ShowInternal(header, text, buttonTexts, selected, backID, callback, timeout, cubes, cubesTotal, sprite);
	}

	void ShowInternal (string header, string text, List<string> buttonTexts, int selected, int backID, Action<int> callback, float timeout, int cubes, int cubesTotal, Sprite sprite)
	{
		FmodSoundPlayer.popupAppear.start ();
		// The total is raised to at least the count, e.g. 5 cubes of 3 displays as 5 / 5.
		if ( cubes > cubesTotal ) cubesTotal = cubes;

		this.callback = callback;
		this.backID = backID;
		
		template.gameObject.SetActive (false);
		buttons.Clear ();
		
		lblHeader.text = header;
		lblText.text = text;

		imageContainer.SetActive( sprite != null );
		image.sprite = sprite;

		// autoHide is reset to true on every show, so a caller that wants the modal to stay open
		// must clear it after showing.
		autoHide = true;
		
		// The container is remembered on first use. The template is then detached so it is not
		// among the container's children, and each clone is parented back into the container.
		if ( container == null) container = template.transform.parent;
		template.transform.SetParent (null, false);
		for ( int i = 0; i < buttonTexts.Count; i++ )
		{
			string buttonText = buttonTexts [i];
			ButtonModalItem button = Instantiate (template);
			button.transform.SetParent (container, false);
			button.gameObject.SetActive (true);

			button.Init(this, i, buttonText, callback);

			buttons.Add(button);

			// The button whose index equals backID plays the back sound instead of the click
			// sound.
			button.selectionItem.buttonSound = ( backID==i ? FmodSoundPlayer.ButtonSounds.Back : FmodSoundPlayer.ButtonSounds.Click );
		}

		Show ();

		if ( timeout <= 0 ) lblTimer.gameObject.SetActive (false);
		else lblTimer.gameObject.SetActive (true);
		
		if ( cubes > 0 && cubesTotal > 0 )
		{
			cubeContainer.SetActive (true);
			lblCubes.SetText (cubes + " <size=-3><alpha=#aa>/ " + cubesTotal + "</size>");
		}
		else
		{
			cubeContainer.SetActive (false);
		}

		this.timeout = timeout;

		// The countdown shows whole seconds rounded up, e.g. a timeout of 2.3 displays 3.
		prevTimer = Mathf.CeilToInt (timeout);
		lblTimer.text = prevTimer.ToString ();
		
		// The group is reinitialised after the new buttons exist, so the requested index refers to
		// them.
		selectionGroup.active = true;
		selectionGroup.ReInit ();
		selectionGroup.selectedIndex = selected;
	}

	/// <summary>
	/// Destroying the clones here means hiding the modal leaves no buttons behind for the next
	/// show.
	/// </summary>
	void OnDisable ()
	{
		for ( int i = 0; i < buttons.Count; i++ )
		{
			Destroy (buttons [i].gameObject);
		}
		buttons.Clear ();
	}

	void Update ()
	{
		// The callback receives backID even when autoHide is false, in which case the modal stays
		// open.
		if ( InputManager.instance.inputs [InputAsset.Input.Type.MenuBack].pressedThisFrame )
		{
			if ( autoHide )
			{
				Hide ();
			}
			FmodSoundPlayer.PlayBackSound ();
			callback?.Invoke (backID);
		}
		if ( timeout > 0 )
		{
			// Uses scaled deltaTime, so the countdown does not advance while Time.timeScale is 0.
			timeout -= Time.deltaTime;
			int newTimer = Mathf.CeilToInt (timeout);
			if ( newTimer != prevTimer )
			{
				lblTimer.text = newTimer.ToString ();
				prevTimer = newTimer;
			}
			// Crossing zero reports backID once; after that, timeout is no longer above 0, so this
			// block does not run again.
			if ( timeout <= 0 )
			{
				if ( autoHide )
				{
					Hide ();
				}
				callback?.Invoke (backID);
				
			}
		}
	}
}
