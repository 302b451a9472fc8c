/*
 * Pause menu settings page: it shows the back prompt, and the pause input unpauses the game only
 * when neither the keyboard nor the controller config subpage is open and back was not also
 * pressed that frame.
 */
using System;
using UnityEngine;

public class PauseMenuSettingsPage : PauseMenuPage, ISerializationCallbackReceiver
{
	public static PauseMenuSettingsPage instance;

	public SettingsWidgetPage keyboardConfig;

	public SettingsWidgetPage controllerConfig;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	public virtual bool CanUnpause
	{
		get
		{
			return !this.keyboardConfig.gameObject.activeInHierarchy && !this.controllerConfig.gameObject.activeInHierarchy;
		}
	}

	public void Update()
	{
		if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame && !InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame && this.CanUnpause)
		{
			Miremex.LevelManager.instance.Setpaused(false, true);
		}
	}

	public void OnEnable()
	{
		InstructionWidget.instance.backVisible = true;
	}
}
