/*
 * Plays a chapter-ending camera effect. Show enables two filters at zero, and Update raises them
 * until dissipation nears its peak. At that point it flashes the background, hides the boomer and
 * cat actors and advances the level, then waits 0.25 s. It then lowers the filters back to zero
 * before calling the callback and deactivating itself. Nothing advances while the level is paused.
 */
using UnityEngine;

public class Chapter2Ending : MonoBehaviour, ISerializationCallbackReceiver
{
	public static Chapter2Ending instance;

	private bool visible;

	public CameraFilterPack_Distortion_Dissipation dissipation;

	public CameraFilterPack_FX_DigitalMatrixDistortion distortion;

	private bool dissipating;

	private float delay;

	private System.Action callback;

	public void OnAfterDeserialize()
	{
		instance = this;
	}

	public void OnBeforeSerialize()
	{
	}

	/// <summary>
	/// Stays hidden at load unless Show has already set visible.
	/// </summary>
	private void Awake()
	{
		if (!visible)
		{
			base.gameObject.SetActive(false);
		}
	}

	public void Show(System.Action callback)
	{
		visible = true;
		base.gameObject.SetActive(true);
		dissipation.enabled = true;
		distortion.enabled = true;
		dissipation.Dissipation = 0f;
		distortion.Distortion = 0f;
		dissipating = true;
		delay = 0f;
		this.callback = callback;
	}

	private void OnDisable()
	{
		if ((bool)dissipation)
		{
			dissipation.enabled = false;
		}
		if ((bool)distortion)
		{
			distortion.enabled = false;
		}
	}

	private void Update()
	{
		if (Miremex.LevelManager.instance.paused)
		{
			return;
		}
		if (delay > 0f)
		{
			delay -= Utilities.deltaTime;
		}
		else if (dissipating)
		{
			dissipation.Dissipation = Mathf.Lerp(dissipation.Dissipation, 2.99f, Utilities.deltaTime * 5f);
			distortion.Distortion = Mathf.Lerp(distortion.Distortion, 2f, Utilities.deltaTime * 5f);
			// Checks 2.9 rather than the 2.99 target because Lerp only approaches its target.
			if (dissipation.Dissipation >= 2.9f)
			{
				BackgroundFlash.instance.Show(1f);
				Miremex.LevelManager.instance.boomer.gameObject.SetActive(false);
				Miremex.LevelManager.instance.cat.gameObject.SetActive(false);
				Miremex.LevelManager.instance.Next(true, false);
				dissipating = false;
				delay = 0.25f;
			}
		}
		else
		{
			dissipation.Dissipation = Mathf.Lerp(dissipation.Dissipation, 0f, Utilities.deltaTime * 5f);
			distortion.Distortion = Mathf.Lerp(distortion.Distortion, 0f, Utilities.deltaTime * 5f);
			if (dissipation.Dissipation <= 0.01f)
			{
				// callback must be non-null, since it is invoked here without a check.
				dissipation.enabled = false;
				distortion.enabled = false;
				callback();
				base.gameObject.SetActive(false);
			}
		}
	}
}
