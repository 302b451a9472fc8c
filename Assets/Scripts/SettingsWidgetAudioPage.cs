/*
 * Binds six numeric steppers to the stored volume and equaliser settings. Awake loads the stored
 * values into the steppers, and the Set methods write changes back. The setters ignore calls until
 * Start has run, so stepper assignments made in Awake never write back, even if they raise change
 * events. When the parent widget is in game mode, the paused music snapshot is stopped while this
 * page is enabled and restarted when it is disabled.
 */
using UnityEngine;
using Miremex;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SettingsWidgetAudioPage : SettingsWidgetPage
{
	public NumericStepper master, sfx, music, bass, mid, high;

	public override void Awake ()
	{
		base.Awake ();
		
		master.value = UserSettings.masterVolume;
		sfx.value = UserSettings.sfxVolume;
		music.value = UserSettings.musicVolume;
		bass.value = UserSettings.eqBass;
		mid.value = UserSettings.eqMid;
		high.value = UserSettings.eqHigh;
	}

	bool initialized;
	public void Start ()
	{
		initialized = true;
	}

	void Update ()
	{
		// The back input returns to the main settings page rather than closing the widget.
		if ( InputManager.instance.inputs [InputAsset.Input.Type.MenuBack].pressedThisFrame )
		{
			FmodSoundPlayer.PlayBackSound ();
			settingsWidget.ShowPage ("Main");
		}
	}

	public void SetSFXVolume (int value)
	{
		if ( !initialized ) return;
		UserSettings.sfxVolume = value;
	}

	public void SetMusicVolume (int value)
	{
		if ( !initialized ) return;
		UserSettings.musicVolume = value;
	}

	public void SetMasterVolume (int value)
	{
		if ( !initialized ) return;
		UserSettings.masterVolume = value;
	}

	public void SetBass (int value)
	{
		if ( !initialized ) return;
		UserSettings.eqBass = value;
	}
	public void SetMid (int value)
	{
		if ( !initialized ) return;
		UserSettings.eqMid = value;
	}
	public void SetHigh (int value)
	{
		if ( !initialized ) return;
		UserSettings.eqHigh = value;
	}

	/// <summary>
	/// Sets all six settings to 7, then pushes the stored values into the steppers so the controls
	/// match. Unlike the Set methods, this is not gated by initialized.
	/// </summary>
	public void Reset ()
	{
		UserSettings.sfxVolume = 7;
		UserSettings.musicVolume = 7;
		UserSettings.masterVolume = 7;
		UserSettings.eqBass = 7;
		UserSettings.eqMid = 7;
		UserSettings.eqHigh = 7;
		sfx.value = UserSettings.sfxVolume;
		music.value = UserSettings.musicVolume;
		master.value = UserSettings.masterVolume;
		bass.value = UserSettings.eqBass;
		mid.value = UserSettings.eqMid;
		high.value = UserSettings.eqHigh;
	}

	public SelectionGroup selectionGroup;
	void OnEnable ()
	{
		if ( settingsWidget.gameMode ) FModMusicPlayer.snapshotPaused.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		
		// The page's own selection always restarts at its first item.
		selectionGroup.selectedIndex = 0;
	}

	void OnDisable ()
	{
		if ( settingsWidget.gameMode ) FModMusicPlayer.snapshotPaused.start ();
	}
}
