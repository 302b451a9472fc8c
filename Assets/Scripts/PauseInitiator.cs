/*
 * Pauses on the pause input in LateUpdate, ignoring it while the credits are visible and for the
 * first frame after the game unpauses.
 */
using UnityEngine;

public class PauseInitiator : MonoBehaviour
{
	private bool waitFrame;

	private void LateUpdate()
	{
		if (!Credits.instance.visible)
		{
			if (Miremex.LevelManager.instance.paused)
			{
				waitFrame = true;
			}
			else if (waitFrame)
			{
				waitFrame = false;
			}
			else if (InputManager.instance.inputs[InputAsset.Input.Type.Pause].pressedThisFrame)
			{
				Miremex.LevelManager.instance.Setpaused(true, true);
			}
		}
	}
}
