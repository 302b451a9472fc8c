/*
 * Manages the pause-menu page of assist toggles. OnEnable copies State into the togglers with
 * initialized false, so a Toggle run during that copy writes nothing back. Toggle writes all six
 * options into State and latches usage flags for each one that is on. Back returns to the "Main"
 * page, and Pause resumes the game.
 */
using System;
using UnityEngine;

public class PauseMenuAccessibilityPage : PauseMenuPage, ISerializationCallbackReceiver
{
	public static PauseMenuAccessibilityPage instance;

	private bool initialized;

	public Toggler invincibility;

	public Toggler infiniteDashes;

	public Toggler infiniteJumps;

	public Toggler breakGlassByTouching;

	public Toggler higherJumps;

	public Toggler higherDoubleJumps;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	public void Update()
	{
		// Back is checked first; if Back and Pause are pressed on the same frame, only Back is
		// handled.
		if (InputManager.instance.inputs[InputAsset.Input.Type.MenuBack].pressedThisFrame)
		{
			FmodSoundPlayer.PlayBackSound();
			PauseMenu.instance.ShowPage("Main");
		}
		else if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame)
		{
			Miremex.LevelManager.instance.Setpaused(value: false, playSound: true);
		}
	}

	public void OnEnable()
	{
		InstructionWidget.instance.backVisible = true;
		// Stays false while the togglers are loaded from State, which makes Toggle return without
		// writing.
		initialized = false;
		invincibility.isChecked = State.Current.invincibility;
		infiniteDashes.isChecked = State.Current.infiniteDashes;
		infiniteJumps.isChecked = State.Current.infiniteJumps;
		breakGlassByTouching.isChecked = State.Current.breakGlassByTouching;
		higherJumps.isChecked = State.Current.higherJumps;
		higherDoubleJumps.isChecked = State.Current.higherDoubleJumps;
		initialized = true;
	}

	public void Toggle()
	{
		if (!initialized)
		{
			return;
		}
		// All six values are written on every call, whichever toggle changed.
		State.Current.invincibility = invincibility.isChecked;
		State.Current.infiniteDashes = infiniteDashes.isChecked;
		State.Current.infiniteJumps = infiniteJumps.isChecked;
		State.Current.breakGlassByTouching = breakGlassByTouching.isChecked;
		State.Current.higherJumps = higherJumps.isChecked;
		State.Current.higherDoubleJumps = higherDoubleJumps.isChecked;
		// The usage flags only ever get set here: turning invincibility on and then off leaves
		// usedInvincibility, usedAccessibility and the chapter's UsedAccessibility all true.
		if (State.Current.invincibility)
		{
			State.Current.usedInvincibility = true;
			State.Current.usedAccessibility = true;
			State.Current.chapter.UsedAccessibility = true;
		}
		if (State.Current.infiniteDashes)
		{
			State.Current.usedInfiniteDashes = true;
			State.Current.usedAccessibility = true;
			State.Current.chapter.UsedAccessibility = true;
		}
		if (State.Current.infiniteJumps)
		{
			State.Current.usedInfiniteJumps = true;
			State.Current.usedAccessibility = true;
			State.Current.chapter.UsedAccessibility = true;
		}
		if (State.Current.breakGlassByTouching)
		{
			State.Current.usedBreakGlassByTouching = true;
			State.Current.usedAccessibility = true;
			State.Current.chapter.UsedAccessibility = true;
		}
		if (State.Current.higherJumps)
		{
			State.Current.usedHigherJumps = true;
			State.Current.usedAccessibility = true;
			State.Current.chapter.UsedAccessibility = true;
		}
		if (State.Current.higherDoubleJumps)
		{
			State.Current.usedHigherDoubleJumps = true;
			State.Current.usedAccessibility = true;
			State.Current.chapter.UsedAccessibility = true;
		}
	}
}
